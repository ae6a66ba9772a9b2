/*
 * Starts tracking with no config.dat and checks that the configuration takes the camera's scene
 * colour, then moves the red slider and reloads the scene to see the value stored and read back.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The settings file, config.dat.</summary>
public class SettingsTests : ProgramTest
{
    [Fact]
    public void FirstRunSeedsTheSceneValuesAndSavedValuesComeBack()
    {
        StartTracking();
        Assert.False(ConfigSaver.instance.ConfigExists);
        Color sceneColour = Get<Camera>("MainCamera").backgroundColor;
        Assert.Equal(sceneColour, ConfigSaver.instance.configuration.backgroundColor);

        Run("Canvas/Panels/ColorPanel/Red/Slider Slider.value 255");
        SceneManager.LoadScene("Tracking");
        Run("wait 2");

        Assert.True(ConfigSaver.instance.ConfigExists);
        // A red slider value of 255 is expected to become a red of 1, with green, blue and alpha
        // kept from the scene.
        Assert.Equal(new Color(1, sceneColour.g, sceneColour.b, sceneColour.a), Get<Camera>("MainCamera").backgroundColor);
        Assert.Contains("\"backgroundColor\":{\"r\":1", File.ReadAllText("config.dat"));
    }
}
