using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using Xunit;

public class PanelTests : ProgramTest
{
    const string Panels = "Canvas/Panels/";
    static Camera Cam => Get<Camera>("MainCamera");

    [Fact]
    public void ColourSlidersSetTheCameraBackground()
    {
        StartTracking();
        Run(Panels + "ColorPanel/Red/Slider Slider.value 255");
        Run(Panels + "ColorPanel/Blue/Slider Slider.value 0");

        Assert.Equal(1f, Cam.backgroundColor.r);
        Assert.Equal(0f, Cam.backgroundColor.b);
        Assert.Equal("255", Get<InputField>(Panels + "ColorPanel/Red/Field").text);
        Assert.Equal(Cam.backgroundColor, ConfigSaver.instance.configuration.backgroundColor);
        Assert.Equal("", errors.ToString());
    }

    [Theory]
    [InlineData("", "0", 0)]
    [InlineData("300", "255", 255)]
    [InlineData("17", "17", 17)]
    public void ColourFieldsReadEmptyAsZeroAndClampAt255(string text, string shown, int value)
    {
        StartTracking();
        Run(Panels + "ColorPanel/Green ColorComponent.ChangeField " + text);

        Assert.Equal(shown, Get<InputField>(Panels + "ColorPanel/Green/Field").text);
        Assert.Equal(value, Get<Slider>(Panels + "ColorPanel/Green/Slider").value);
        Assert.Equal(value / 255f, Cam.backgroundColor.g);
    }

    [Fact]
    public void LightingSlidersStartFromTheSceneAndMoveTheSun()
    {
        StartTracking();
        Assert.Equal(330f, Get<Slider>(Panels + "LightingPanel/Yaw").value, 3);
        Run(Panels + "LightingPanel/Yaw Slider.value 90");
        Run(Panels + "LightingPanel/Pitch Slider.value 30");
        Run(Panels + "LightingPanel/Intensity Slider.value 2");
        Run(Panels + "LightingPanel/Ambient Slider.value 0.5");

        CameraTests.Near(new Vector3(30, 90, 0), RenderSettings.sun.transform.eulerAngles);
        Assert.Equal(2f, RenderSettings.sun.intensity);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), RenderSettings.ambientLight);
        SerializedConfig.LightingInfo kept = ConfigSaver.instance.configuration.lightingInfo;
        Assert.Equal((90f, 30f, 2f, 0.5f), (kept.sunYaw, kept.sunPitch, kept.sunIntensity, kept.ambientIntensity));
    }

    [Fact]
    public void EyeTogglesChooseWhatTheEyesFollow()
    {
        StartTracking();
        string eyes = Panels + "EyePanel/";
        Transform target = Object.FindObjectOfType<EyeManagement>().transform;
        Assert.True(Get<Toggle>(eyes + "None").isOn);

        Run(eyes + "Camera Toggle.isOn true");
        Assert.False(Get<Toggle>(eyes + "None").isOn);
        CameraTests.Near(Cam.transform.position, target.position);
        Run(eyes + "Mouse Toggle.isOn true");
        Run("mouse - 1920 1080");
        CameraTests.Near(new Vector3(3, 3, 0), target.localPosition);
        Run(eyes + "None Toggle.isOn true");
        CameraTests.Near(Vector3.zero, target.localPosition);
        Run(eyes + "Point Toggle.isOn true");
        Assert.True(Find("EyePoint").activeSelf);
        CameraTests.Near(Find("EyePoint").transform.position, target.position);
        Run(Panels + "EyePanel GameObject.SetActive false");
        Assert.False(Find("EyePoint").activeSelf);
        Assert.Contains("\"eyeControlType\":3", File.ReadAllText("config.dat"));
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void AnExpressionSliderSetsItsClipOnTheMeshes()
    {
        StartTracking();
        string smile = Panels + "ExpressionPanel/Container/2/";
        Assert.Equal(3, Find(Panels + "ExpressionPanel/Container").transform.childCount);
        Assert.Equal("Smile", Get<Text>(smile + "Text").text);
        Run(smile + "Slider Slider.value 0.6");
        Run("wait 2");

        Assert.Equal(0.6f, Get<Slider>(smile + "Slider").value);
        Assert.Equal(0.6f, Get<VRMBlendShapeProxy>("avatar").GetValue(new BlendShapeKey("Smile")));
        Assert.Equal(30f, Get<SkinnedMeshRenderer>("avatar/Hips/Spine/Chest/Neck/Head/Face").GetBlendShapeWeight(2), 3);
        Assert.Equal(60f, Get<SkinnedMeshRenderer>("avatar/Body").GetBlendShapeWeight(0), 3);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void PanelsCloseTogetherSetTheirControlsAndShowErrors()
    {
        StartTracking();
        Assert.False(Find(Panels + "OtherPanel/Advanced").activeSelf);
        Run(Panels + "MotionPanel InteractPanel.Interactable false");
        Assert.All(Find(Panels + "MotionPanel").GetComponentsInChildren<Button>(), b => Assert.False(b.interactable));

        Run("Canvas/ErrorWindow/Window GameObject.SetActive false");
        Run("Canvas/ErrorWindow ErrorWindow.DisplayErrorWindow Something failed");
        Assert.True(Find("Canvas/ErrorWindow/Window").activeSelf);
        Assert.Equal("Something failed", Get<Text>("Canvas/ErrorWindow/Window/Message").text);

        Run(Panels + "ConfigPanel GameObject.SetActive false");
        Assert.All(Find("Canvas/Panels").GetComponentsInChildren<ShowHidePanel>(true), p => Assert.False(p.gameObject.activeSelf));
        Assert.Equal("", errors.ToString());
    }

    [Theory]
    [InlineData("abc", "0")]
    [InlineData("2.5", "2.5")]
    public void APositiveFieldReplacesOtherTextWithZero(string text, string shown)
    {
        StartTracking();
        Run(Panels + "AudioPanel/Delay InputField.text " + text);
        Assert.Equal(shown, Get<InputField>(Panels + "AudioPanel/Delay").text);
    }

    [Fact]
    public void SmallPartsRunEveryFrameWithoutError()
    {
        StartTracking();
        Run("mouse - 1440 810");
        Run("wait 3");

        CameraTests.Near(new Vector3(0.75f, 0.75f, 0), Find("MainCamera/MouseTarget").transform.localPosition);
        Assert.False(Find("DebugTools").activeSelf);
        Assert.Equal("", errors.ToString());
    }
}
