using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SettingsTests : ProgramTest
{
    static void BuildSettingsScene()
    {
        new GameObject("Config").AddComponent<ConfigSaver>();
        GameObject camera = new GameObject("Camera");
        camera.AddComponent<Camera>().backgroundColor = new Color(0.2f, 0.4f, 0.6f);
        camera.AddComponent<BackgroundChange>();
        GameObject sun = new GameObject("Sun");
        sun.transform.rotation = Quaternion.Euler(30, 60, 0);
        RenderSettings.sun = sun.AddComponent<Light>();
        sun.AddComponent<LightingControl>();
    }

    [Fact]
    public void FirstRunSeedsTheSceneValuesAndSavedValuesComeBack()
    {
        Engine.RegisterScene("Settings", BuildSettingsScene);
        SceneManager.LoadScene("Settings");
        Run("wait");

        Assert.False(ConfigSaver.instance.ConfigExists);
        SerializedConfig.Configuration seeded = ConfigSaver.instance.configuration;
        Assert.Equal(new Color(0.2f, 0.4f, 0.6f), seeded.backgroundColor);
        Assert.Equal(60f, seeded.lightingInfo.sunYaw, 3);
        Assert.Equal(30f, seeded.lightingInfo.sunPitch, 3);
        Assert.Equal(1f, seeded.lightingInfo.sunIntensity);

        Get<BackgroundChange>("Camera").bgColor = Color.red;
        Get<LightingControl>("Sun").SetSunIntensity(2.5f);
        ConfigSaver.instance.SaveConfig();
        Assert.True(File.Exists("config.dat"));

        SceneManager.LoadScene("Settings");
        Run("wait");

        Assert.True(ConfigSaver.instance.ConfigExists);
        Assert.Equal(Color.red, Get<Camera>("Camera").backgroundColor);
        Assert.Equal(2.5f, RenderSettings.sun.intensity);
        Assert.Equal(60f, ConfigSaver.instance.configuration.lightingInfo.sunYaw, 3);
    }
}
