/*
 * Drives the Startup menu through command lines, with the open dialog reading the answers given to
 * Run. The tests check the meta and preview shown for a chosen file, the Start button's state, the
 * IK and VRM parts wired when tracking starts, the return to Startup for a path that fails to
 * load, and a scripted run ending in Quit.
 */
using System;
using System.IO;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using Xunit;

public class StartupTests : ProgramTest
{
    [Fact]
    public void ChoosingAVrmShowsItsMetaAndEnablesStart()
    {
        Run("Menu SelectAvatar.OpenAvatar", WriteVrm());

        Assert.Equal("Test Avatar", Get<Text>("Menu/Info/Title").text);
        Assert.Equal("Tester", Get<Text>("Menu/Info/Author").text);
        Assert.Equal("Everyone", Get<Text>("Menu/Info/AllowedUser").text);
        Assert.Equal("Disallow", Get<Text>("Menu/Info/Violent").text);
        Assert.Equal("Allow", Get<Text>("Menu/Info/Commercial").text);
        Assert.Equal("CC BY", Get<Text>("Menu/Info/License").text);
        Assert.Equal("https://example.com/licence", Get<Text>("Menu/Info/OtherLicense").text);
        Assert.True(Find("Menu/Info").activeSelf);
        Assert.True(Get<Button>("Menu/Start").interactable);
        // The preview object takes the file's base name, here avatar, and plays the Idle
        // controller.
        Animator preview = Get<Animator>("avatar");
        Assert.True(preview.isHuman);
        Assert.Equal("Idle", preview.runtimeAnimatorController.name);
    }

    [Fact]
    public void AnUpperCaseVrmIsPreviewedAndAPathThatDoesNotLoadDisablesStart()
    {
        // The upper-case .VRM extension must still be previewed, and the preview is then named
        // AVATAR.
        string upper = Path.Combine(folder, "AVATAR.VRM");
        File.Move(WriteVrm(), upper);
        Run("Menu SelectAvatar.OpenAvatar", upper);
        Assert.Equal("Test Avatar", Get<Text>("Menu/Info/Title").text);
        Assert.Equal("Idle", Get<Animator>("AVATAR").runtimeAnimatorController.name);

        // A missing file must turn Start off without writing to the error stream.
        Run("Menu SelectAvatar.OpenAvatar", Path.Combine(folder, "missing.avatar"));
        Assert.False(Get<Button>("Menu/Start").interactable);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void AnEmptyAnswerChangesNothing()
    {
        // An empty dialog answer must leave the path unset and Start disabled.
        Run("Menu SelectAvatar.OpenAvatar", "");

        Assert.False(Get<Button>("Menu/Start").interactable);
        Assert.Null(LoadAvatar.avatarFilePath);
    }

    [Fact]
    public void StartingTrackingLoadsTheVrmWithIkEyesTwistAndLipSync()
    {
        StartTracking();

        VRIK ik = LoadAvatar.avatarIk;
        Assert.True(LoadAvatar.isVRM);
        Assert.Equal("LeftLowerArm", ik.references.leftForearm.name);
        Assert.Equal("RightFoot", ik.references.rightFoot.name);
        // The look-at target must be the scene's EyeManagement object, and each forearm's
        // TwistRelaxer must keep its own hand fixed.
        Assert.Same(UnityEngine.Object.FindObjectOfType<EyeManagement>().transform, ik.GetComponent<VRMLookAtHead>().Target);
        Assert.Same(ik.references.leftHand, ik.references.leftForearm.GetComponent<TwistRelaxer>().fixedChild);
        Assert.Same(ik.references.rightHand, ik.references.rightForearm.GetComponent<TwistRelaxer>().fixedChild);
        Assert.Same(ik.GetComponent<VRMBlendShapeProxy>(), UnityEngine.Object.FindObjectOfType<ExpressionLipSync>().blendShapeProxy);
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void APathThatDoesNotLoadGoesBackToStartup()
    {
        // The path is set directly, skipping the menu, so tracking starts with a file that does
        // not exist.
        LoadAvatar.avatarFilePath = Path.Combine(folder, "missing.avatar");
        Run("Menu SelectAvatar.StartTracking");
        Run("wait");

        Assert.NotNull(Find("Menu"));
        Assert.Contains("Not found", errors.ToString());
    }

    [Fact]
    public void QuitEndsTheLoopAndSavesTheSettings()
    {
        // The session is fed to Program.Run as one script: the VRM path is the line the open
        // dialog reads, and show comes after Quit.
        string script = string.Join("\n", "Menu SelectAvatar.OpenAvatar", WriteVrm(), "Menu SelectAvatar.StartTracking",
            "wait 2", "AvatarLoader LoadAvatar.Quit", "show AvatarLoader");
        Console.SetIn(new StringReader(script));

        Program.Run(Console.In);

        Assert.True(File.Exists("config.dat"));
        // With no AvatarLoader output, the loop must have stopped at Quit before running show.
        Assert.DoesNotContain("AvatarLoader:", output.ToString());
    }
}
