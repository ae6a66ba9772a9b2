// Stand-in for Unity's audio (AudioClip, AudioSource, Microphone) and for WWW loading audio from
// "file://" URLs: .wav is decoded with NAudio, .ogg with NVorbis. Nothing is heard; a playing source
// only advances its time and stops at the clip's end.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NAudio.Wave;
using NVorbis;

namespace UnityEngine
{
    public enum AudioDataLoadState { Loaded, Failed }

    public class AudioClip : Object
    {
        float[] data = new float[0];

        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Samples per channel.</summary>
        public int samples { get; private set; }
        public float length => frequency == 0 ? 0f : (float)samples / frequency;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        internal static AudioClip Failed() => new AudioClip { loadState = AudioDataLoadState.Failed };

        /// <summary>Writes interleaved samples starting at sample offsetSamples.</summary>
        public bool SetData(float[] samples, int offsetSamples)
        {
            Array.Copy(samples, 0, data, offsetSamples * channels, Math.Min(samples.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : MonoBehaviour
    {
        public AudioClip clip;
        bool paused;

        public bool isPlaying { get; private set; }
        public float time { get; private set; }

        /// <summary>Starts from the beginning, or resumes where Pause left off.</summary>
        public void Play()
        {
            if (clip == null) return;
            if (!paused) time = 0f;
            paused = false;
            isPlaying = true;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            paused = true;
        }

        public void Stop()
        {
            isPlaying = paused = false;
            time = 0f;
        }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (clip == null || time >= clip.length) Stop();
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "AudioSource(clip {0}, {1}, time {2:F2})",
            clip == null ? "none" : clip.name, isPlaying ? "playing" : paused ? "paused" : "stopped", time);
    }

    public static class Microphone
    {
        public static string[] devices => new string[0];
    }

    /// <summary>WWW for "file://" URLs: the file is read at once, so it is done as soon as it is made.</summary>
    public class WWW : CustomYieldInstruction
    {
        readonly string path;
        readonly byte[] bytes;

        public override bool keepWaiting => false;

        public WWW(string url)
        {
            path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception) { }
        }

        /// <summary>Decodes .wav or .ogg by the URL's extension; a clip that cannot be decoded has loadState Failed.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            if (bytes == null) return AudioClip.Failed();
            try
            {
                var samples = new List<float>();
                var buffer = new float[4096];
                int channels, frequency, read;
                string extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension == ".wav")
                {
                    using var reader = new WaveFileReader(new MemoryStream(bytes));
                    var provider = reader.ToSampleProvider();
                    channels = provider.WaveFormat.Channels;
                    frequency = provider.WaveFormat.SampleRate;
                    while ((read = provider.Read(buffer, 0, buffer.Length)) > 0) samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                }
                else if (extension == ".ogg")
                {
                    using var reader = new VorbisReader(new MemoryStream(bytes), true);
                    channels = reader.Channels;
                    frequency = reader.SampleRate;
                    while ((read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0) samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                }
                else return AudioClip.Failed();
                var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), samples.Count / channels, channels, frequency, stream);
                clip.SetData(samples.ToArray(), 0);
                return clip;
            }
            catch (Exception e)
            {
                Debug.LogError("Error decoding " + path + ": " + e.Message);
                return AudioClip.Failed();
            }
        }
    }
}
