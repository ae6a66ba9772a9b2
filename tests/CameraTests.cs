using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CameraTests : ProgramTest
{
    const string Slots = "Canvas/Panels/CameraPanel/Slots/";
    static Transform View => Find("MainCamera").transform;
    static Camera Cam => Get<Camera>("MainCamera");

    internal static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);

    /// <summary>Pointer down on the background with one button, a drag holding some buttons, release.</summary>
    void Drag(int pressed, string held, float dx, float dy, int frames = 1)
    {
        Run("press Canvas/Background " + pressed);
        Run($"mouse {held} {dx} {dy} {frames}");
        Run("mouse - 0 0");
    }

    [Fact]
    public void DragsTurnPanOrbitAndDollyAndTheWheelZooms()
    {
        StartTracking();
        Run("press Canvas/Background 0");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Run("mouse 0 10 5");
        Run("mouse - 0 0");
        Assert.True(Cursor.visible);
        Near(new Vector3(350, 200, 0), View.eulerAngles);

        Vector3 start = View.position;
        Drag(1, "1", 10, 0);
        Near(start + View.right, View.position);

        Vector3 pelvis = LoadAvatar.avatarIk.references.pelvis.position;
        float distance = Vector3.Distance(pelvis, View.position);
        start = View.position;
        Drag(2, "2", 10, 0);
        Assert.NotEqual(start, View.position);
        Assert.Equal(distance, Vector3.Distance(pelvis, View.position), 4);
        Assert.Equal(0f, View.eulerAngles.z, 3);

        start = View.position;
        Drag(0, "01", 0, 10);
        Near(start + View.forward, View.position);

        Run("scroll Canvas/Background 10");
        Assert.Equal(45f, Cam.fieldOfView);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void PitchStaysWithin90DegreesAndFovWithin1To180()
    {
        StartTracking();
        Drag(0, "0", 0, 5, 20);
        Run("scroll Canvas/Background 200");
        Assert.Equal(270f, View.eulerAngles.x, 3);
        Assert.Equal(1f, Cam.fieldOfView);
    }

    [Fact]
    public void ASavedSlotBringsTheViewBackAndResetGoesToTheStartView()
    {
        StartTracking();
        Assert.False(Get<Button>(Slots + "2").interactable);
        Run(Slots.TrimEnd('/') + " CameraPositionPanel.ToggleSaveMode");
        Assert.True(Get<Button>(Slots + "2").interactable);
        Run("scroll Canvas/Background 10");
        Drag(0, "0", 10, 0);
        Run(Slots + "2 CameraPositionButton.TriggerPosition");
        Assert.True(Get<Button>(Slots + "2").interactable);
        Assert.False(Get<Button>(Slots + "3").interactable);

        Run("GameController CameraPositionManager.ResetPosition");
        Near(new Vector3(0, 1.2f, 2.5f), View.position);
        Assert.Equal(60f, Cam.fieldOfView);
        Run(Slots + "2 CameraPositionButton.TriggerPosition");
        Assert.Equal(200f, View.eulerAngles.y, 3);
        Assert.Equal(45f, Cam.fieldOfView);

        Run("GameController CameraPositionManager.ResetPosition");
        Run("key Alpha3");
        Assert.Equal(45f, Cam.fieldOfView);
    }

    [Theory]
    [InlineData(10)]
    [InlineData(5)]
    public void EmptyAndOutOfRangeSlotsLeaveTheView(int slot)
    {
        StartTracking();
        Run("GameController CameraPositionManager.SavePosition 2");
        Run("scroll Canvas/Background 10");
        Run("GameController CameraPositionManager.LoadPosition " + slot);
        Assert.Equal(45f, Cam.fieldOfView);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void TenSlotsAreKeptAcrossASaveAndALoad()
    {
        StartTracking();
        Run("GameController CameraPositionManager.SavePosition 9");
        Run("GameController CameraPositionManager.SavePosition 10");
        SceneManager.LoadScene("Tracking");
        Run("wait 2");

        Assert.Equal(10, ConfigSaver.instance.configuration.cameraPositions.Length);
        Assert.True(Get<Button>(Slots + "9").interactable);
        Assert.False(Get<Button>(Slots + "0").interactable);
        Assert.Equal("", errors.ToString());
    }
}
