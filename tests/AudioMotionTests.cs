using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AudioMotionTests : ProgramTest
{
    /// <summary>
    /// Prefix for Run commands, which take an object path, then Component.Member, then the
    /// arguments.
    /// </summary>
    const string Motion = "GameController MotionManager.";

    static AudioSource Advanced => Get<AudioSource>("Audio");
    static AudioSource Delayed => Get<AudioSource>("LipSync");
    static MotionManager Motions => Get<MotionManager>("GameController");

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

    [Fact]
    public void AudioLoadsIntoBothSourcesPlaysWithDelayAndKeepsMicrophoneSettings()
    {
        StartTracking();
        Run("Canvas/Panels/AudioPanel LoadAudio.LoadAudioFile", WriteWav(1));

        Assert.Equal("voice.wav", Get<Text>("Canvas/Panels/AudioPanel/FileName").text);
        AudioClip clip = Advanced.clip;
        Assert.Same(clip, Delayed.clip);

        Run("LipSync AudioShortcut.SetDelay 0.25");
        Run("LipSync AudioShortcut.PlayPause");
        // At 1/60 s per frame (the 2/60 tolerance below), 9 frames (0.15 s) is still inside the
        // 0.25 s delay and 19 frames (about 0.32 s) is past it.
        Run("wait 9");
        Assert.True(Advanced.isPlaying);
        Assert.False(Delayed.isPlaying);
        Run("wait 10");
        Assert.True(Delayed.isPlaying);
        // The advanced source leads by the delay, give or take two frames.
        Assert.InRange(Advanced.time - Delayed.time, 0.25f, 0.25f + 2 / 60f);
        Run("LipSync AudioShortcut.PlayPause");
        Assert.False(Advanced.isPlaying || Delayed.isPlaying);
        Run("LipSync AudioShortcut.Stop");
        // Stop rewinds both sources, not just the one that was playing.
        Assert.Equal((0f, 0f), (Advanced.time, Delayed.time));

        // First run: the microphone settings are seeded from the component; a saved choice comes back.
        SerializedConfig.Configuration config = ConfigSaver.instance.configuration;
        Assert.Equal((100f, 100f), (config.micSensitivity, config.micVolume));
        config.useMicrophone = true;
        config.micSensitivity = 40;
        // Reloading the scene checks that the changed configuration, not the component default,
        // reaches the microphone.
        SceneManager.LoadScene("Tracking");
        Run("wait 2");
        OVRLipSyncMicInput mic = Get<OVRLipSyncMicInput>("LipSync");
        Assert.True(mic.enabled);
        Assert.Equal(40f, mic.Sensitivity);
        // An upper-case extension must load too.
        string upper = Path.Combine(folder, "VOICE.WAV");
        File.Move(WriteWav(1), upper);
        Run("Canvas/Panels/AudioPanel LoadAudio.LoadAudioFile", upper);
        Assert.Equal("VOICE.WAV", Get<Text>("Canvas/Panels/AudioPanel/FileName").text);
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
        Run(Motion + "SaveMotion", Path.Combine(folder, "take.trmotion"));
        int stops = 0;
        Motions.onPlayStopEvent.AddListener(() => stops++);

        // The second pass plays the copy loaded from disk at the end of the first, so saving and
        // loading must keep the take unchanged.
        for (int pass = 0; pass < 2; pass++)
        {
            Run(Motion + "StartPlayback");
            Run("wait 3");
            Assert.True(Motions.playing);
            Assert.False(LoadAvatar.avatarIk.enabled);
            // Root x, muscle 0 and the blend-shape weight were recorded in the same frame (i, i,
            // 10·i). So the weight must equal 10·x, while x may run up to two frames ahead of the
            // muscle.
            float x = root.localPosition.x, muscle = LivePose().muscles[0];
            Assert.InRange(x, muscle, muscle + 2);
            Assert.Equal(10 * x, face.GetBlendShapeWeight(0), 3);
            Run("wait 10");
            Assert.False(Motions.playing);
            Assert.True(LoadAvatar.avatarIk.enabled);
            Run(Motion + "LoadMotion", Path.Combine(folder, "take.trmotion"));
        }
        // Each pass runs to its end, so the stop event fires once per pass.
        Assert.Equal(2, stops);
        Assert.Equal("", errors.ToString());

        // The window is hidden first so that the assert below proves the bad load reopened it.
        Run("Canvas/ErrorWindow/Window GameObject.SetActive false");
        File.WriteAllText("bad.trmotion", "bad");
        Run(Motion + "LoadMotion", Path.Combine(folder, "bad.trmotion"));
        Assert.True(Find("Canvas/ErrorWindow/Window").activeSelf);
        // The 3-byte file ends before the motion header can be read.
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
        // German culture uses a comma as the decimal separator, so "0.5" only gives 0.5 if the
        // delay is parsed invariantly.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Run("LipSync AudioShortcut.SetDelay " + text); }
        finally { CultureInfo.CurrentCulture = culture; }
        Run("LipSync AudioShortcut.PlayPause");
        // 40 frames (about 0.67 s) is longer than the largest delay here, 0.5 s.
        Run("wait 40");

        Assert.True(Delayed.isPlaying);
        Assert.InRange(Advanced.time - Delayed.time, delay, delay + 2 / 60f);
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
        // The live pose is changed after playback starts, so eye and hand values can only come
        // from live tracking.
        LivePose(m => { m[15] = m[18] = m[20] = 0.4f; });
        Run("wait");

        float[] muscles = LivePose().muscles;
        Assert.Equal((0.4f, 0.4f, 0f), (muscles[15], muscles[18], muscles[20]));
        Assert.Equal(0.75f, muscles[55 + 4]);
        Assert.Equal(0.75f, muscles[75 + 19]);
        // Muscle 0 still comes from the recording (1 to 5) with eyes and hands off.
        Assert.InRange(muscles[0], 1, 5);
    }
}
