/*
 * Holds the shared configuration as a singleton, reading it as JSON from config.dat on Awake and
 * writing it back when disabled or when SaveConfig is called. ConfigExists tells other components
 * whether a saved file was read.
 */
using System.IO;
using System.Text;
using UnityEngine;

public class ConfigSaver : MonoBehaviour
{
    public Transform sizeScaler;
    public Transform lengthScaler;
    private static ConfigSaver singleton;

    public static ConfigSaver instance => singleton;

    public SerializedConfig.Configuration configuration;

    public bool ConfigExists { get; private set; }

    private ConfigSaver()
    {
        singleton = this;
    }

    private void Awake()
    {
        LoadConfig();
    }

    private void OnDisable()
    {
        SaveConfig();
    }

    public void SaveConfig()
    {
        using (StreamWriter stream = new StreamWriter("config.dat", false, Encoding.UTF8))
            stream.WriteLine(JsonUtility.ToJson(configuration));
    }

    public void LoadConfig()
    {
        try
        {
            // A missing file leaves ConfigExists false and the configuration at its serialized
            // values; other read errors are not caught here.
            using (StreamReader stream = new StreamReader("config.dat", Encoding.UTF8))
                configuration = JsonUtility.FromJson<SerializedConfig.Configuration>(stream.ReadToEnd());
            ConfigExists = true;
        }
        catch (FileNotFoundException)
        {
        }
    }
}
