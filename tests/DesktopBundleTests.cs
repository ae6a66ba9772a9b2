using System;
using System.Collections.Generic;
using System.IO;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using VRM;
using Xunit;
using Object = UnityEngine.Object;

public class DesktopBundleTests : ProgramTest
{
    /// <summary>
    /// Registers a bundle holding an avatar made for this program: humanoid Animator, a Face mesh,
    /// ExpressionInfo (Joy: 0, 80, -5; A: 100), LipSyncInfo (only "aa" named), IKTwist on both forearms, EyeTrack.
    /// </summary>
    string RegisterBundleAvatar()
    {
        GameObject holder = new GameObject("Bundle");
        holder.SetActive(false);
        Object.DontDestroyOnLoad(holder);
        GameObject root = new GameObject("BundleAvatar");
        root.transform.SetParent(holder.transform, false);
        var human = new List<HumanBone>();
        Transform Bone(string name, Transform parent, float x, float y, float z)
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = new Vector3(x, y, z);
            human.Add(new HumanBone { boneName = name, humanName = name });
            return t;
        }
        Transform hips = Bone("Hips", root.transform, 0, 1, 0);
        Transform chest = Bone("Chest", Bone("Spine", hips, 0, 0.1f, 0), 0, 0.15f, 0);
        Transform head = Bone("Head", Bone("Neck", chest, 0, 0.2f, 0), 0, 0.1f, 0);
        Bone("LeftEye", head, 0.03f, 0.08f, 0.05f);
        Bone("RightEye", head, -0.03f, 0.08f, 0.05f);
        foreach (var (side, s) in new[] { ("Left", 1f), ("Right", -1f) })
        {
            Transform lower = Bone(side + "LowerArm", Bone(side + "UpperArm", Bone(side + "Shoulder", chest, s * 0.05f, 0.15f, 0), s * 0.1f, 0, 0), s * 0.25f, 0, 0);
            IKTwist twist = lower.gameObject.AddComponent<IKTwist>();
            twist.targetBone = Bone(side + "Hand", lower, s * 0.25f, 0, 0);
            twist.crossfade = 1;
            twist.amount = 0.4f;
            Transform foot = Bone(side + "Foot", Bone(side + "LowerLeg", Bone(side + "UpperLeg", hips, s * 0.1f, -0.05f, 0), 0, -0.45f, 0), 0, -0.45f, 0);
            Bone(side + "Toes", foot, 0, -0.05f, 0.1f);
        }
        Animator animator = root.AddComponent<Animator>();
        animator.avatar = AvatarBuilder.BuildHumanAvatar(root, new HumanDescription { human = human.ToArray() });
        Mesh mesh = new Mesh();
        foreach (string shape in new[] { "A", "Joy", "Angry" }) mesh.AddBlendShapeFrame(shape, 100, null, null, null);
        GameObject face = new GameObject("Face");
        face.transform.SetParent(root.transform, false);
        face.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
        root.AddComponent<ExpressionInfo>().expressions = new[] {
            new BlendExpression { name = "Joy", morphArrays = new[] { new MotionManager.BlendshapeData("Face", new[] { 0f, 80f, -5f }) } },
            new BlendExpression { name = "A", morphArrays = new[] { new MotionManager.BlendshapeData("Face", new[] { 100f, 0f, 0f }) } } };
        root.AddComponent<LipSyncInfo>().blendshapeExpression[10] = "A";
        root.AddComponent<EyeTrack>();
        string path = Path.Combine(folder, "avatar.bundle");
        AssetBundle.Register(path, new Dictionary<string, Object> { ["assets/bundleavatar.prefab"] = root });
        return path;
    }

    void TrackBundleAvatar()
    {
        LoadAvatar.avatarFilePath = RegisterBundleAvatar();
        Run("Menu SelectAvatar.StartTracking");
        Run("wait 2");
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

    [Theory]
    [InlineData(960, 540, 1 / 3f, 0.2037f)]
    [InlineData(1900, 1070, 2 / 3f, 0.4074f)]
    [InlineData(10, 10, 0f, 0f)]
    public void TheLoupeClipsAroundTheCursorInsideTheTexture(int x, int y, float clipX, float clipY)
    {
        StartTracking();
        Run("grab LeftHand Desktop 5");
        SendKey.SetCursorPos(new Vector2(x, y));
        Run("wait");

        var loupe = Get<uDesktopDuplication.Texture>("Desktop/Monitors/Loupe");
        Assert.True(loupe.useClip);
        Assert.Equal((clipX, clipY), (loupe.clipPos.x, loupe.clipPos.y), (a, b) => Math.Abs(a.Item1 - b.Item1) < 1e-3 && Math.Abs(a.Item2 - b.Item2) < 1e-3);
        Assert.Equal((1 / 3f, 0.5926f), (loupe.clipScale.x, loupe.clipScale.y), (a, b) => Math.Abs(a.Item1 - b.Item1) < 1e-3 && Math.Abs(a.Item2 - b.Item2) < 1e-3);
    }

    [Fact]
    public void LoadingASceneBundleAddsItsFirstScene()
    {
        StartTracking();
        Engine.RegisterScene("Room", () => new GameObject("RoomFloor"));
        Engine.RegisterScene("Hall", () => new GameObject("HallFloor"));
        string path = Path.Combine(folder, "room.trscene");
        AssetBundle.Register(path, null, "Room", "Hall");

        Run("Canvas/Panels/OtherPanel LoadScene.DoLoadScene", path);
        Assert.NotNull(Find("RoomFloor"));
        Assert.Throws<ArgumentException>(() => Find("HallFloor"));
        Assert.NotNull(Find("Desktop"));
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void ABundleAvatarIsChosenAndTrackedWithIkEyesTwistExpressionsAndLipSync()
    {
        Run("Menu SelectAvatar.OpenAvatar", RegisterBundleAvatar());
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
        ExpressionLipSync lipSync = Object.FindObjectOfType<ExpressionLipSync>();
        Assert.Same(proxy, lipSync.blendShapeProxy);
        Assert.Equal(15, lipSync.visemeKeys.Length);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void BundleExpressionsKeepOnlyPositiveMorphsAndUnnamedVisemesGetNoKey()
    {
        TrackBundleAvatar();

        VRMBlendShapeProxy proxy = LoadAvatar.avatarIk.GetComponent<VRMBlendShapeProxy>();
        BlendShapeBinding joy = Assert.Single(proxy.BlendShapeAvatar.Clips[0].Values);
        Assert.Equal(("Face", 1, 80f), (joy.RelativePath, joy.Index, joy.Weight));
        BlendShapeKey[] keys = Object.FindObjectOfType<ExpressionLipSync>().visemeKeys;
        Assert.Equal(new BlendShapeKey("A"), keys[10]);
        Assert.Equal(default(BlendShapeKey), keys[0]);
        Assert.Equal(default(BlendShapeKey), keys[14]);
    }

    [Theory]
    [InlineData("Camera")]
    [InlineData("Mouse")]
    public void EyeTrackTurnsBothEyesTowardTheTargetWithinMaxAngle(string mode)
    {
        TrackBundleAvatar();
        Run("Canvas/Panels/EyePanel/" + mode + " Toggle.isOn true");
        Run("wait");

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
}
