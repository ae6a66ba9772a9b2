/*
 * Lets the user pick an audio file and loads it into both audio sources. WAV and OGG go through a
 * WWW request. Any other chosen file is decoded as MP3 with NAudio on a background task, while a
 * coroutine waits frame by frame. Both paths end in CompleteLoading, which either assigns the clip
 * to both sources and shows its name, or shows a red "Error".
 */
using Crosstales.FB;
using NAudio.Wave;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class LoadAudio : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioSource secondAudioSource;
    public Text fileNameText;

    private ExtensionFilter[] extensionFilters;

    void Start()
    {
        extensionFilters = new ExtensionFilter[1];
        extensionFilters[0] = new ExtensionFilter("Audio file", "wav", "ogg", "mp3");
    }

    public void LoadAudioFile()
    {
        string path = FileBrowser.OpenSingleFile("Open Audio File", string.Empty, extensionFilters);
        if (path != null && path.Length > 0)
        {
            // The extension test is a case-insensitive suffix match; any other file the browser
            // allows is sent to the MP3 decoder.
            if (path.ToLower().EndsWith("wav") || path.ToLower().EndsWith("ogg"))
            {
                StartCoroutine(LoadingAudioWWW(path));
            }
            else
            {
                StartCoroutine(LoadingAudioCompressed(path));
            }
            // The coroutine has already started but stops at its first yield, so "Loading..." is
            // shown until CompleteLoading overwrites it.
            fileNameText.color = Color.black;
            fileNameText.text = "Loading...";
        }
    }

    private void CompleteLoading(AudioClip clip)
    {
        // A clip that exists but did not reach the Loaded state counts as a failure.
        if (clip == null || clip.loadState != AudioDataLoadState.Loaded)
        {
            fileNameText.color = Color.red;
            fileNameText.text = "Error";
            return;
        }

        audioSource.clip = clip;
        secondAudioSource.clip = clip;

        fileNameText.text = clip.name;
    }

    private IEnumerator LoadingAudioWWW(string fileName)
    {
        WWW www = new WWW("file://" + fileName);
        yield return www;

        AudioClip clip = www.GetAudioClip(false, false);
        clip.name = Path.GetFileName(fileName);

        CompleteLoading(clip);
    }

    private IEnumerator LoadingAudioCompressed(string fileName)
    {
        AudioClip clip = null;

        using (var fileReader = new Mp3FileReader(fileName))
        {
            var sampleProvider = fileReader.ToSampleProvider();

            // Decoded bytes divided by bytes per sample gives the interleaved sample count;
            // 4,000,000 bytes of 16-bit audio gives 2,000,000 floats.
            float[] buffer = new float[fileReader.Length / (fileReader.WaveFormat.BitsPerSample / 8)];

            // The decode runs off the main thread and touches only the buffer, and WaitUntil
            // re-checks completion every frame.
            Task t = new Task(() =>
            {
                sampleProvider.Read(buffer, 0, buffer.Length);
            });

            t.Start();
            yield return new WaitUntil(() => t.IsCompleted);

            // A failed decode is reported as an error instead of becoming a silent clip.
            if (t.IsFaulted)
            {
                CompleteLoading(null);
                yield break;
            }

            // The length passed is the sample count of one channel.
            clip = AudioClip.Create(Path.GetFileName(fileName),
                buffer.Length / sampleProvider.WaveFormat.Channels,
                sampleProvider.WaveFormat.Channels,
                sampleProvider.WaveFormat.SampleRate,
                false);
            // Clip creation and SetData run back on the main thread, after the wait, and inside
            // the using block that disposes the reader.
            clip.SetData(buffer, 0);
        }

        CompleteLoading(clip);
    }
}
