/*
 * Exercises the Tracking scene after StartTracking. Devices are placed with the device command,
 * calibration is run with and without a countdown, and the tests check which tracked point ends up
 * holding each IK target or bend goal. Other tests cover device connection and removal, the size
 * sliders and their saved values, and the external camera config file and its reload. Parent names
 * the object a target is attached to.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using VRM;
using Xunit;

public class TrackingTests : ProgramTest
{
    static IKSolverVR Solver => LoadAvatar.avatarIk.solver;

    /// <summary>
    /// An unassigned target gives null, which the tests compare against.
    /// </summary>
    static string Parent(Transform target) => target?.parent.name;

    static ReferencePoint[] Points => Object.FindObjectsOfType<ReferencePoint>();

    [Fact]
    public void CalibrationCountsDownThenGivesTrackersTheirTargetsAndASecondCallResets()
    {
        StartTracking();
        // Head and hands (initial objects), then trackers at the waist, toes and left elbow.
        string[] at = { "0 1.55 0", "-0.65 1.4 0", "0.65 1.4 0", "0 1 0", "-0.1 0 0.1", "0.1 0 0.1", "-0.4 1.4 0" };
        // Each new device takes the next free point, so devices 3, 4 and 6 become Tracker1,
        // Tracker2 and Tracker4.
        for (int i = 0; i < at.Length; i++) Run("device " + i + " " + at[i]);
        Assert.Equal(10, Points.Count(p => p.transform.position == p.bone.position));

        Run("GameController Calibrator.Calibrate 3");
        Text countdown = Get<Text>("Canvas/Countdown");
        var shown = new List<string>();
        // Stops once the countdown text is empty, or after 200 frames, keeping each distinct value
        // and checking that no head target appears early.
        for (int i = 0; i < 200 && countdown.text != ""; i++)
        {
            if (!shown.Contains(countdown.text)) shown.Add(countdown.text);
            Assert.Null(Solver.spine.headTarget);
            Run("wait");
        }

        Assert.Equal(new[] { "3", "2", "1" }, shown);
        // Head and waist targets hang off the tracked points themselves, the left arm's off the
        // copies in ScaledArea, and bend goals with no tracker nearby off the avatar's Chest or
        // Hips.
        Assert.Equal("Head", Parent(Solver.spine.headTarget));
        Assert.Equal("Tracker1", Parent(Solver.spine.pelvisTarget));
        Assert.Equal("Copy LeftHand", Parent(Solver.leftArm.target));
        Assert.Equal("Copy Tracker4", Parent(Solver.leftArm.bendGoal));
        Assert.Equal("Chest", Parent(Solver.rightArm.bendGoal));
        Assert.Equal("Tracker2", Parent(Solver.leftLeg.target));
        Assert.Equal("Hips", Parent(Solver.rightLeg.bendGoal));
        Assert.Equal(1f, Solver.IKPositionWeight);
        Assert.Same(Solver.spine.pelvisTarget, LoadAvatar.avatarIk.GetComponent<VRIKRootController>().pelvisTarget);
        Assert.False(Find("[CameraRig]/Head/Model").activeSelf);
        Assert.False(Find("[CameraRig]/ScaledArea/Copy Head/0").activeSelf);
        Assert.Empty(Points);
        Assert.True(Get<VRMSpringBone>("avatar").enabled);
        Assert.Equal("Reset", Get<Text>("Canvas/CalibrateButton/Text").text);

        // With tracking active, a second call resets at once, without a countdown.
        Run("GameController Calibrator.Calibrate 3");

        Assert.Null(Solver.spine.headTarget);
        Assert.Null(Solver.leftArm.bendGoal);
        Assert.Equal(0f, Solver.IKPositionWeight);
        Assert.True(Find("[CameraRig]/Head/Model").activeSelf);
        Assert.Equal(10, Points.Length);
        Assert.False(Get<VRMSpringBone>("avatar").enabled);
        Assert.Equal("TPose", Get<Animator>("avatar").runtimeAnimatorController.name);
        Assert.Equal("Calibrate", Get<Text>("Canvas/CalibrateButton/Text").text);
        Assert.Null(LoadAvatar.avatarIk.GetComponent<VRIKRootController>());

        // Calibrating again gives the waist tracker the pelvis at full weight, with one root controller.
        Run("GameController Calibrator.Calibrate 0");
        Assert.Equal((1f, 1f), (Solver.spine.pelvisPositionWeight, Solver.spine.pelvisRotationWeight));
        Assert.Single(LoadAvatar.avatarIk.GetComponents<VRIKRootController>());
        Assert.Equal("", errors.ToString());
    }

    [Theory]
    [InlineData(0.8f, "Head")]
    [InlineData(1.2f, null)]
    public void OnlyTheFirstTrackerWithinOneUnitOfAPointGetsIt(float distance, string holder)
    {
        StartTracking();
        // Two trackers above the head, farther than 1 unit from every other point.
        string above = " 0 " + (1.55f + distance).ToString(CultureInfo.InvariantCulture) + " 0";
        Run("device 0" + above);
        Run("device 1" + above);
        // A countdown of 0 sets the targets within this one command.
        Run("GameController Calibrator.Calibrate 0");

        // At 0.8 device 0 claims the head; at 1.2 nothing is within one unit. Device 1 gets no
        // point either way, since the head is the only point close enough and device 0 took it
        // first.
        Assert.Equal(holder, Parent(Solver.spine.headTarget));
        Assert.Null(Solver.leftArm.target);
        Assert.Null(Solver.spine.pelvisTarget);
    }

    [Fact]
    public void ASecondCallDuringTheCountdownCancelsItAndAResetFreesEveryPoint()
    {
        StartTracking();
        Run("device 0 0 1.55 0");
        Run("GameController Calibrator.Calibrate 3");
        // The second call cancels the running countdown, so 200 frames later no target is set and
        // the text is cleared.
        Run("GameController Calibrator.Calibrate 3");
        Run("wait 200");

        Assert.Null(Solver.spine.headTarget);
        Assert.Equal("", Get<Text>("Canvas/Countdown").text);

        // The first call calibrates, the second resets and must free every point, and the third
        // calibrates again, so the head is claimed anew.
        Run("GameController Calibrator.Calibrate 0");
        Run("GameController Calibrator.Calibrate 0");
        Assert.DoesNotContain(Points, p => p.assigned);
        Run("GameController Calibrator.Calibrate 0");
        Assert.Equal("Head", Parent(Solver.spine.headTarget));
    }

    [Fact]
    public void EachNewDeviceTakesTheNextFreePointAndShowsItsCopy()
    {
        StartTracking();
        // Devices arrive out of index order; each takes the next free point, and the fifth point
        // stays at -1 with its copy hidden.
        foreach (int device in new[] { 5, 2, 9, 7 }) Run("device " + device + " 0 1 0");

        string[] points = { "Head", "LeftHand", "RightHand", "Tracker1", "Tracker2" };
        Assert.Equal(new[] { 5, 2, 9, 7, -1 }, points.Select(p => Get<TrackedPoint>("[CameraRig]/" + p).index));
        Assert.True(Find("[CameraRig]/ScaledArea/Copy Tracker1").activeSelf);
        Assert.False(Find("[CameraRig]/ScaledArea/Copy Tracker2").activeSelf);

        // Disconnecting device 2 frees LeftHand and hides its copy, so the next new device, 4,
        // takes that point.
        SteamVR_Events.DeviceConnected.Send(2, false);
        Assert.Equal(-1, Get<TrackedPoint>("[CameraRig]/LeftHand").index);
        Assert.False(Find("[CameraRig]/ScaledArea/Copy LeftHand").activeSelf);
        Run("device 4 0 1 0");
        Assert.Equal(4, Get<TrackedPoint>("[CameraRig]/LeftHand").index);
        Assert.Equal("", errors.ToString());
    }

    static SerializedConfig.Configuration Saved() =>
        JsonUtility.FromJson<SerializedConfig.Configuration>(File.ReadAllText("config.dat"));

    [Fact]
    public void SizeSlidersScaleTheRigAndTheCopiesAndSaveOnRelease()
    {
        StartTracking();
        Run("device 0 0 1.5 0");
        // Each scale is twice its slider value: height 0.6 gives 1.2 and length 3.5 gives 7, saved
        // once the grab ends.
        Run("[CameraRig]/HeightSlider LinearMapping.value 0.6");
        Run("grab RightHand [CameraRig]/HeightSlider 3");
        Run("[CameraRig]/LengthSlider LinearMapping.value 3.5");
        Run("grab LeftHand [CameraRig]/LengthSlider 3");

        Transform rig = Find("[CameraRig]").transform, area = Find("[CameraRig]/ScaledArea").transform;
        Assert.Equal(Vector3.one * 1.2f, rig.localScale);
        Assert.Equal(Vector3.one * 7f, area.localScale);
        Assert.Equal((1.2f, 7f), (Saved().heightScale, Saved().lengthScale));
        Transform copy = Find("[CameraRig]/ScaledArea/Copy Head").transform;
        // The copy sits at the head's offset from the scaled area; its material alpha is expected
        // at 0.6 here and 0 after both resets.
        Assert.Equal(Find("[CameraRig]/Head").transform.localPosition - area.localPosition, copy.localPosition);
        Assert.Equal(0.6f, copy.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Alpha"), 4);

        Run("[CameraRig] SizeManager.ResetHeight");
        Run("[CameraRig] SizeManager.ResetLength");

        Assert.Equal(Vector3.one, rig.localScale);
        Assert.Equal(Vector3.one, area.localScale);
        // Reset puts the height slider back to 0.5, which matches a scale of 1.
        Assert.Equal(0.5f, Get<Valve.VR.InteractionSystem.LinearMapping>("[CameraRig]/HeightSlider").value);
        Assert.Equal((1f, 1f), (Saved().heightScale, Saved().lengthScale));
        Assert.Equal(0f, copy.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Alpha"));
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void AStoredZeroSizeIsIgnored()
    {
        // A stored height of 0 leaves the rig at scale 1, while the length of 1.5 is still
        // applied.
        File.WriteAllText("config.dat", "{\"heightScale\":0,\"lengthScale\":1.5}");
        StartTracking();

        Assert.Equal(Vector3.one, Find("[CameraRig]").transform.localScale);
        Assert.Equal(Vector3.one * 1.5f, Find("[CameraRig]/ScaledArea").transform.localScale);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void ExternalCameraFollowsTheConfigFileAndItsChanges()
    {
        StartTracking();
        string cfg = Path.Combine(folder, "externalcamera.cfg");
        // Each line is key=value: x, y and z set the local position, rx, ry and rz the Euler
        // angles, and fov the field of view.
        File.WriteAllText(cfg, "x=1\ny=2\nz=3\nrx=10\nry=20\nrz=30\nfov=45\n");
        Run("MainCamera ExternalMode.ActivateMode", cfg);

        Camera camera = Get<Camera>("[CameraRig]/MainCamera");
        Transform t = camera.transform;
        Assert.Same(TrackedManager.trackingReference.transform, t.parent);
        Assert.Equal(new Vector3(1, 2, 3), t.localPosition);
        Assert.True(Quaternion.Angle(Quaternion.Euler(10, 20, 30), t.localRotation) < 0.01f);
        Assert.Equal(45f, camera.fieldOfView);
        Assert.False(Get<Camera>("[CameraRig]/Head").enabled);

        // OpenVR's matrix: 90° about y, at (1, 2, 3); it wins over x and rx. Malformed lines are skipped.
        File.WriteAllText(cfg, "m=0,0,1,1,0,1,0,2,-1,0,0,3\nx=7\nrx=40\nfov=30\nno value\nm=1,2\nz=1=2\n");
        // The change shows up over later frames, so the loop sleeps and waits, up to 100 times,
        // until both fov and z match.
        for (int i = 0; i < 100 && (camera.fieldOfView != 30f || t.localPosition.z != -3f); i++)
        {
            Thread.Sleep(20);
            Run("wait");
        }

        Assert.Equal(30f, camera.fieldOfView);
        // Converting into Unity's left-handed axes flips z, so position (1, 2, 3) becomes (1, 2,
        // -3) and the 90° turn about y becomes -90°.
        Assert.Equal(new Vector3(1, 2, -3), t.localPosition);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, -90, 0), t.localRotation) < 0.01f);
        Assert.Equal("", errors.ToString());
    }
}
