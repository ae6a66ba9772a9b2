using System;
using System.IO;
using System.Linq;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Valve.VR;
using VRM;
using Xunit;
using Object = UnityEngine.Object;

public class DesktopBundleTests : ProgramTest
{
    /// <summary>Builds a bundle avatar with the host's build step; its path.</summary>
    string BundleAvatar()
    {
        string path = Path.Combine(folder, "avatar.bundle");
        Run("bundle avatar " + path);
        return path;
    }

    /// <summary>Shows the monitors, unlocks, and connects the head (device 0) and both controllers.</summary>
    void ShowDesktop(string left, string right)
    {
        StartTracking();
        Run("grab LeftHand Desktop 5");
        Run("wait");
        Run("Desktop/LockSwitch LockSwitch.Trigger");
        Run("device 0 0 1.6 0");
        Run("device 1 " + left);
        Run("device 2 " + right);
    }

    static float AngleBetween(Vector3 a, Vector3 b) =>
        (float)(Math.Acos(Mathf.Clamp(Vector3.Dot(a, b) / (a.magnitude * b.magnitude), -1f, 1f)) * 180 / Math.PI);

    [Fact]
    public void DesktopShowsMovesTheCursorClicksLocksAndHides()
    {
        ShowDesktop("0.5 1.75 0.5", "5 1.5 0.5");
        Assert.True(Find("Desktop/Monitors").activeSelf && Find("Desktop/LockSwitch").activeSelf);

        Run("vr InteractUI LeftHand");
        Assert.Equal((1500, 270, true), (SendKey.cursorX, SendKey.cursorY, SendKey.buttons[0]));
        Run("wait");
        Assert.False(SendKey.buttons[0]);
        var loupe = Get<uDesktopDuplication.Texture>("Desktop/Monitors/Loupe");
        Assert.Equal(1500 / 1920f - 1 / 6f, loupe.clipPos.x, 3);
        Assert.Equal(0f, loupe.clipPos.y, 3);

        Run("Desktop/LockSwitch LockSwitch.Trigger");
        Run("device 1 0 1.5 0.5");
        Run("vr InteractUI LeftHand");
        Assert.Equal((1500, 270, false), (SendKey.cursorX, SendKey.cursorY, SendKey.buttons[0]));

        Run("grab LeftHand Desktop 5");
        Assert.False(Find("Desktop/Monitors").activeSelf);
        Assert.False(Find("Desktop/LockSwitch").activeSelf);

        // Held in a hand under the rig scaled by 1.2, a desktop that enforces its scale keeps world size 1.
        Run("Desktop GrabInteract.enforceScale true");
        Run("[CameraRig]/HeightSlider LinearMapping.value 0.6");
        Run("grab RightHand [CameraRig]/HeightSlider 3");
        Run("grab LeftHand Desktop 4");
        Assert.Equal(1f, Find("Desktop").transform.lossyScale.x, 4);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void TheRaycastKeepsThePressingHandUntilReleaseAndLetsGoWhenLocked()
    {
        ShowDesktop("5 1.5 0.5", "-0.5 1.25 0.5");
        SteamVR_Action_Boolean click = Scenes.actions["InteractUI"];
        var line = Get<LineRenderer>("Desktop/Monitors");
        click.SetState(SteamVR_Input_Sources.RightHand, true);
        Run("wait");
        Assert.Equal((420, 810, true), (SendKey.cursorX, SendKey.cursorY, SendKey.buttons[0]));

        Run("device 1 0.5 1.75 0.5");
        Assert.Equal((420, 810), (SendKey.cursorX, SendKey.cursorY));
        Run("device 2 5 1.5 0.5");
        Assert.False(line.enabled);
        Assert.Equal((420, 810, true), (SendKey.cursorX, SendKey.cursorY, SendKey.buttons[0]));
        click.SetState(SteamVR_Input_Sources.RightHand, false);
        Run("wait");
        Assert.False(SendKey.buttons[0]);

        Run("wait");
        Assert.True(line.enabled);
        Assert.Equal((1500, 270), (SendKey.cursorX, SendKey.cursorY));
        click.SetState(SteamVR_Input_Sources.LeftHand, true);
        Run("wait");
        Assert.True(SendKey.buttons[0]);
        Run("Desktop/LockSwitch LockSwitch.Trigger");
        Assert.False(SendKey.buttons[0]);
        Assert.False(line.enabled);
    }

    [Fact]
    public void LoadingASceneBundleAddsItsFirstScene()
    {
        StartTracking();
        string path = Path.Combine(folder, "room.trscene");
        Run("bundle scene " + path);

        Run("Canvas/Panels/OtherPanel LoadScene.DoLoadScene", "");
        Assert.Throws<ArgumentException>(() => Find("Room"));
        Run("Canvas/Panels/OtherPanel LoadScene.DoLoadScene", path);
        Assert.NotNull(Find("Room"));
        Assert.NotNull(Find("Desktop"));
        Run("Canvas/Panels/OtherPanel LoadScene.DoLoadScene", path);
        Assert.Equal(2, Engine.RootObjects().Count(o => o.name == "Room"));
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void ABundleAvatarIsChosenAndTrackedWithIkEyesTwistExpressionsAndLipSync()
    {
        Run("Menu SelectAvatar.OpenAvatar", BundleAvatar());
        Animator preview = Get<Animator>("BundleAvatar(Clone)");
        Assert.True(preview.isHuman);
        Assert.Equal("Idle", preview.runtimeAnimatorController.name);
        Assert.True(Get<Button>("Menu/Start").interactable);

        Run("Menu SelectAvatar.StartTracking");
        Run("wait 2");
        VRIK ik = LoadAvatar.avatarIk;
        Assert.False(LoadAvatar.isVRM);
        Assert.Equal("BundleAvatar", ik.name);
        Assert.Equal("LeftLowerArm", ik.references.leftForearm.name);
        Assert.Same(Object.FindObjectOfType<EyeManagement>().transform, ik.GetComponent<EyeTrack>().target);
        TwistRelaxer twist = ik.references.rightForearm.GetComponent<TwistRelaxer>();
        Assert.Equal((ik.references.rightHand, 1f, 0.4f, ik), (twist.fixedChild, twist.parentChildCrossfade, twist.weight, twist.ik));
        VRMBlendShapeProxy proxy = ik.GetComponent<VRMBlendShapeProxy>();
        Assert.Equal(new[] { "Joy", "A" }, proxy.BlendShapeAvatar.Clips.ConvertAll(c => c.BlendShapeName));
        // Only positive morph values become bindings; visemes without a name get no key.
        BlendShapeBinding joy = Assert.Single(proxy.BlendShapeAvatar.Clips[0].Values);
        Assert.Equal(("Face", 1, 80f), (joy.RelativePath, joy.Index, joy.Weight));
        ExpressionLipSync lipSync = Object.FindObjectOfType<ExpressionLipSync>();
        Assert.Same(proxy, lipSync.blendShapeProxy);
        Assert.Equal(15, lipSync.visemeKeys.Length);
        Assert.Equal(new BlendShapeKey("A"), lipSync.visemeKeys[10]);
        Assert.Equal(default(BlendShapeKey), lipSync.visemeKeys[0]);
        Assert.Equal(default(BlendShapeKey), lipSync.visemeKeys[14]);

        // The Tracking scene loaded again loads the same file again.
        SceneManager.LoadScene("Tracking");
        Run("wait 2");
        Assert.Equal("BundleAvatar", LoadAvatar.avatarIk.name);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void EyeTrackTurnsBothEyesTowardTheTargetWithinMaxAngle()
    {
        StartTracking(BundleAvatar());
        Run("Canvas/Panels/EyePanel/Mouse Toggle.isOn true");
        Run("mouse - 1920 1080");

        Animator animator = LoadAvatar.avatarIk.GetComponent<Animator>();
        Transform target = Object.FindObjectOfType<EyeManagement>().transform;
        foreach (Transform eye in new[] { animator.GetBoneTransform(HumanBodyBones.LeftEye), animator.GetBoneTransform(HumanBodyBones.RightEye) })
        {
            Vector3 toTarget = target.position - eye.parent.position - new Vector3(0, 0.08f, 0.05f);
            float wanted = AngleBetween(Vector3.forward, toTarget), turned = Mathf.Min(wanted, 16f);
            Assert.Equal(turned, Quaternion.Angle(eye.localRotation, Quaternion.identity), 1);
            Assert.InRange(AngleBetween(eye.forward, toTarget), wanted - turned - 0.1f, wanted - turned + 2f);
        }
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void EyeTrackWithoutEyeBonesTurnsItselfOff()
    {
        string path = BundleAvatar();
        Find("Bundle/BundleAvatar/Hips/Spine/Chest/Neck/Head/LeftEye").name = "Eye";
        StartTracking(path);

        Assert.False(LoadAvatar.avatarIk.GetComponent<EyeTrack>().enabled);
        Assert.Equal("", errors.ToString());
    }
}
