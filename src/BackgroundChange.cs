/*
 * Keeps the camera's background colour in step with the configuration: Start loads the saved
 * colour or records the camera's own, and setting bgColor updates both.
 */
using UnityEngine;

public class BackgroundChange : MonoBehaviour
{
    public Color bgColor
    {
        // Reads colorCamera, so use it only after Start has assigned it.
        get => colorCamera.backgroundColor;
        set
        {
            colorCamera.backgroundColor = value;
            ConfigSaver.instance.configuration.backgroundColor = value;
        }
    }

    public Camera colorCamera { get; private set; }

    private void Start()
    {
        colorCamera = GetComponent<Camera>();
        if (!ConfigSaver.instance.ConfigExists)
        {
            ConfigSaver.instance.configuration.backgroundColor = colorCamera.backgroundColor;
        }
        else
        {
            colorCamera.backgroundColor = ConfigSaver.instance.configuration.backgroundColor;
        }
    }
}
