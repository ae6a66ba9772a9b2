/*
 * Every frame that the assigned desktop monitor has new content, copies a 64 by 32 pixel block at
 * (x, y) into a texture shown on this object's renderer. It also logs the color under the cursor.
 */
using UnityEngine;
using uDesktopDuplication;

public class GetPixelsExample : MonoBehaviour
{
    [SerializeField]
    uDesktopDuplication.Texture uddTexture;

    const int width = 64;
    const int height = 32;

    public Texture2D texture;

    [SerializeField]
    int x = 100;

    [SerializeField]
    int y = 100;

    void Start()
    {
        texture = new Texture2D(width, height, TextureFormat.BGRA32, false);
        GetComponent<Renderer>().material.mainTexture = texture;
    }

    /// <summary>
    /// Reused each frame; its 2048 entries match the texture's pixel count, as SetPixels32
    /// requires.
    /// </summary>
    Color32[] colors = new Color32[width * height];

    void Update()
    {
        Manager.primary.useGetPixels = true;
        var monitor = uddTexture.monitor;
        if (!monitor.hasBeenUpdated)
        {
            return;
        }
        if (monitor.GetPixels(colors, x, y, width, height))
        {
            texture.SetPixels32(colors);
            texture.Apply();
        }

        Debug.Log(monitor.GetPixel(monitor.cursorX, monitor.cursorY));
    }
}
