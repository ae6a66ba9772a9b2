using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AudioMotionTests : ProgramTest
{
    const string Motion = "GameController MotionManager.";

    string WriteWav(float seconds)
    {
        string path = Path.Combine(folder, "voice.wav");
        using (var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
            writer.WriteSamples(new float[(int)(8000 * seconds)], 0, (int)(8000 * seconds));
        return path;
    }

    static AudioSource Advanced => Get<AudioSource>("Audio");
    static AudioSource Delayed => Get<AudioSource>("LipSync");
    static MotionManager Motions => Get<MotionManager>("GameController");

    static HumanPose LivePose(Action<float[]> change = null)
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

    /// <summary>Records n frames, setting muscle 0 of the live pose to 1, 2, ... before each.</summary>
    void Record(int n)
    {
        Run(Motion + "StartRecording");
        for (int i = 1; i <= n; i++)
        {
            LivePose(m => m[0] = i);
            Run("wait");
        }
        Run(Motion + "StopRecording");
    }

    byte[] Save(string name)
    {
        Run(Motion + "SaveMotion", Path.Combine(folder, name));
        return File.ReadAllBytes(name);
    }

    /// <summary>Muscle 0 of each frame of a .trmotion file.</summary>
    static List<float> FirstMuscles(byte[] file)
    {
        var reader = new BinaryReader(new MemoryStream(file));
        var result = new List<float>();
        while (reader.ReadString() != "---") reader.ReadInt32();
        while (reader.BaseStream.Position < file.Length)
        {
            float[] muscles = Enumerable.Range(0, reader.ReadInt32()).Select(_ => reader.ReadSingle()).ToArray();
            result.Add(muscles[0]);
            reader.ReadBytes(reader.ReadInt32() * 28 + 28);
            for (int r = reader.ReadInt32(); r > 0; r--)
            {
                reader.ReadInt32();
                reader.ReadBytes(reader.ReadInt32() * 4);
            }
        }
        return result;
    }

    [Fact]
    public void AudioLoadsIntoBothSourcesPlaysWithDelayAndKeepsMicrophoneSettings()
    {
        StartTracking();
        Run("Canvas/Panels/AudioPanel LoadAudio.LoadAudioFile", WriteWav(1));

        Assert.Equal("voice.wav", Get<Text>("Canvas/Panels/AudioPanel/FileName").text);
        AudioClip clip = Advanced.clip;
        Assert.Same(clip, Delayed.clip);
        Assert.Equal((1, 8000, 8000, 1f), (clip.channels, clip.frequency, clip.samples, clip.length));

        Run("LipSync AudioShortcut.SetDelay 0.25");
        Run("LipSync AudioShortcut.PlayPause");
        Run("wait 9");
        Assert.True(Advanced.isPlaying);
        Assert.False(Delayed.isPlaying);
        Run("wait 10");
        Assert.True(Delayed.isPlaying);
        Assert.InRange(Advanced.time - Delayed.time, 0.25f, 0.25f + 2 / 60f);
        Run("LipSync AudioShortcut.PlayPause");
        Assert.False(Advanced.isPlaying || Delayed.isPlaying);
        Run("LipSync AudioShortcut.Stop");
        Assert.Equal((0f, 0f), (Advanced.time, Delayed.time));

        // First run: the microphone settings are seeded from the component; a saved choice comes back.
        SerializedConfig.Configuration config = ConfigSaver.instance.configuration;
        Assert.Equal((100f, 100f), (config.micSensitivity, config.micVolume));
        config.useMicrophone = true;
        config.micSensitivity = 40;
        SceneManager.LoadScene("Tracking");
        Run("wait 2");
        OVRLipSyncMicInput mic = Get<OVRLipSyncMicInput>("LipSync");
        Assert.True(mic.enabled);
        Assert.Equal(40f, mic.Sensitivity);
        Assert.Equal("", errors.ToString());

        File.WriteAllText("bad.wav", "bad");
        Run("Canvas/Panels/AudioPanel LoadAudio.LoadAudioFile", Path.Combine(folder, "bad.wav"));
        Text label = Get<Text>("Canvas/Panels/AudioPanel/FileName");
        Assert.Equal(("Error", Color.red), (label.text, label.color));
    }

    [Fact]
    public void MotionIsRecordedPlayedSavedLoadedAndABadFileShowsItsError()
    {
        StartTracking();
        Transform root = LoadAvatar.avatarIk.references.root;
        SkinnedMeshRenderer face = root.GetComponentInChildren<SkinnedMeshRenderer>();
        Run(Motion + "StartRecording");
        for (int i = 1; i <= 10; i++)
        {
            LivePose(m => m[0] = i);
            root.localPosition = new Vector3(i, 0, 0);
            face.SetBlendShapeWeight(0, 10 * i);
            Run("wait");
        }
        Run(Motion + "StopRecording");
        root.localPosition = Vector3.zero;
        face.SetBlendShapeWeight(0, 0);
        Save("take.trmotion");

        for (int pass = 0; pass < 2; pass++)
        {
            Run(Motion + "StartPlayback");
            Run("wait 3");
            Assert.True(Motions.playing);
            Assert.False(LoadAvatar.avatarIk.enabled);
            float x = root.localPosition.x, muscle = LivePose().muscles[0];
            Assert.InRange(x, muscle, muscle + 2);
            Assert.Equal(10 * x, face.GetBlendShapeWeight(0), 3);
            Run("wait 10");
            Assert.False(Motions.playing);
            Assert.True(LoadAvatar.avatarIk.enabled);
            Run(Motion + "LoadMotion", Path.Combine(folder, "take.trmotion"));
        }
        Assert.Equal("", errors.ToString());

        Run("Canvas/ErrorWindow/Window GameObject.SetActive false");
        File.WriteAllText("bad.trmotion", "bad");
        Run(Motion + "LoadMotion", Path.Combine(folder, "bad.trmotion"));
        Assert.True(Find("Canvas/ErrorWindow/Window").activeSelf);
        Assert.StartsWith("Error: Unable to read beyond the end", Get<Text>("Canvas/ErrorWindow/Window/Message").text);
    }

    [Theory]
    [InlineData("abc", 0f)]
    [InlineData("-2", 0f)]
    [InlineData("0.5", 0.5f)]
    public void TheDelayIsReadInvariantlyAndNeverNegative(string text, float delay)
    {
        StartTracking();
        Run("Canvas/Panels/AudioPanel LoadAudio.LoadAudioFile", WriteWav(2));
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Run("LipSync AudioShortcut.SetDelay " + text); }
        finally { CultureInfo.CurrentCulture = culture; }
        Run("LipSync AudioShortcut.PlayPause");
        Run("wait 40");

        Assert.True(Delayed.isPlaying);
        Assert.InRange(Advanced.time - Delayed.time, delay, delay + 2 / 60f);
    }

    [Fact]
    public void ASavedRecordingLoadsTheSameFramesAndDropsATruncatedLastFrame()
    {
        StartTracking();
        Record(8);
        byte[] first = Save("take.trmotion");
        Run(Motion + "LoadMotion", Path.Combine(folder, "take.trmotion"));
        Assert.Equal(first, Save("again.trmotion"));

        File.WriteAllBytes("cut.trmotion", first.Take(first.Length - 4).ToArray());
        Run(Motion + "LoadMotion", Path.Combine(folder, "cut.trmotion"));
        byte[] cut = Save("cut-again.trmotion");
        List<float> frames = FirstMuscles(first);
        Assert.Equal(frames.Take(frames.Count - 1), FirstMuscles(cut));
        Assert.Equal(first.Take(cut.Length), cut);
    }

    [Fact]
    public void PlaybackStopsItselfOneFrameBeforeTheLastAndSaysSo()
    {
        StartTracking();
        Record(8);
        List<float> frames = FirstMuscles(Save("take.trmotion"));
        int stops = 0;
        Motions.onPlayStopEvent.AddListener(() => stops++);

        var shown = new List<float>();
        Run(Motion + "StartPlayback");
        while (Motions.playing)
        {
            shown.Add(LivePose().muscles[0]);
            Run("wait");
        }

        // Frame times jitter by one frame either way, so the last frame shown is one of the two before the last.
        Assert.Contains(shown.Last(), frames.Skip(frames.Count - 3).Take(2));
        Assert.DoesNotContain(frames.Last(), shown);
        Assert.Equal(1, stops);
    }

    [Fact]
    public void ReplayWithEyesAndHandsOffKeepsThemLive()
    {
        StartTracking();
        Record(5);
        Run("Canvas/Panels/GesturePanel GestureEdit.ResetFlat");
        Run("Canvas/Panels/MotionPanel/ReplayEyes Toggle.isOn false");
        Run("Canvas/Panels/MotionPanel/ReplayHands Toggle.isOn false");
        Run(Motion + "StartPlayback");
        LivePose(m => { m[15] = m[18] = m[20] = 0.4f; });
        Run("wait");

        float[] muscles = LivePose().muscles;
        Assert.Equal((0.4f, 0.4f, 0f), (muscles[15], muscles[18], muscles[20]));
        Assert.Equal(0.75f, muscles[55 + 4]);
        Assert.Equal(0.75f, muscles[75 + 19]);
        Assert.InRange(muscles[0], 1, 5);
    }
}
