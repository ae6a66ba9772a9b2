using System;
using System.IO;
using NAudio.Wave;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the program as the example starts it, in a temporary working folder, with its output kept.
/// </summary>
public abstract class ProgramTest : IDisposable
{
    protected readonly string folder;
    protected readonly StringWriter output = new StringWriter();
    protected readonly StringWriter errors = new StringWriter();
    readonly string previousFolder = Directory.GetCurrentDirectory();
    readonly TextWriter previousOut = Console.Out;
    readonly TextWriter previousError = Console.Error;

    protected ProgramTest()
    {
        folder = Directory.CreateTempSubdirectory("tracking").FullName;
        Directory.SetCurrentDirectory(folder);
        Console.SetOut(output);
        Console.SetError(errors);
        // Each test is a fresh start of the player, whose statics start empty.
        LoadAvatar.avatarFilePath = null;
        LoadAvatar.avatarIk = null;
        Program.Start();
    }

    public void Dispose()
    {
        Engine.Shutdown();
        Console.SetOut(previousOut);
        Console.SetError(previousError);
        Directory.SetCurrentDirectory(previousFolder);
        Directory.Delete(folder, true);
    }

    /// <summary>Runs one input line; the answers are the lines file dialogs read.</summary>
    protected void Run(string line, params string[] answers)
    {
        Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
        Assert.True(Program.Execute(line));
    }

    protected static GameObject Find(string path) => Program.Find(path);

    protected static T Get<T>(string path) => Find(path).GetComponent<T>();

    protected string WriteVrm()
    {
        string path = Path.Combine(folder, "avatar.vrm");
        TestAvatar.WriteVrm(path);
        return path;
    }

    /// <summary>A silent mono .wav of that length in the test folder.</summary>
    protected string WriteWav(float seconds)
    {
        string path = Path.Combine(folder, "voice.wav");
        using (var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
            writer.WriteSamples(new float[(int)(8000 * seconds)], 0, (int)(8000 * seconds));
        return path;
    }

    /// <summary>The avatar's human pose, after letting change write its muscles.</summary>
    protected static HumanPose LivePose(Action<float[]> change = null)
    {
        var handler = new HumanPoseHandler(null, LoadAvatar.avatarIk.transform);
        HumanPose pose = new HumanPose();
        handler.GetHumanPose(ref pose);
        if (change != null)
        {
            change(pose.muscles);
            handler.SetHumanPose(ref pose);
        }
        return pose;
    }

    /// <summary>Chooses the avatar file (the test VRM unless given) in Startup and starts the Tracking scene with it.</summary>
    protected void StartTracking(string avatar = null)
    {
        Run("Menu SelectAvatar.OpenAvatar", avatar ?? WriteVrm());
        Run("Menu SelectAvatar.StartTracking");
        Run("wait 2");
    }
}
