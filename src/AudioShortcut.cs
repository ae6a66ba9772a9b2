/*
 * Plays two audio sources together, starting the main one after an optional delay once the
 * advanced one is playing. At startup it either applies the saved microphone settings to the
 * lip-sync mic input or, with no saved config, fills the config from the first device and the
 * component's current values. Update counts the delay down only while the advanced source plays.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;

public class AudioShortcut : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioSource audioSourceAdvanced;
    public float delay;
    /// <summary>
    /// Seconds left before the main source starts; Update counts it down only while it is above
    /// zero.
    /// </summary>
    private float currentDelay;

    private void Start()
    {
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        if (ConfigSaver.instance.ConfigExists)
        {
            OVRLipSyncMicInput micInput = GetComponent<OVRLipSyncMicInput>();
            micInput.enabled = ConfigSaver.instance.configuration.useMicrophone;
            // The saved device is selected only if it is still connected; otherwise the component
            // keeps its current device.
            if (Microphone.devices.Contains(ConfigSaver.instance.configuration.micName))
                micInput.SelectedDevice = ConfigSaver.instance.configuration.micName;
            micInput.Sensitivity = ConfigSaver.instance.configuration.micSensitivity;
            micInput.SourceVolume = ConfigSaver.instance.configuration.micVolume;
        }
        else
        {
            if (Microphone.devices.Length > 0)
                ConfigSaver.instance.configuration.micName = Microphone.devices[0];
            OVRLipSyncMicInput micInput = GetComponent<OVRLipSyncMicInput>();
            ConfigSaver.instance.configuration.micSensitivity = micInput.Sensitivity;
            ConfigSaver.instance.configuration.micVolume = micInput.SourceVolume;
        }
    }

    private void Update()
    {
        // Pausing the advanced source freezes the countdown, so the main source keeps its offset.
        if (currentDelay > 0 && audioSourceAdvanced.isPlaying)
        {
            currentDelay -= Time.deltaTime;
            if (currentDelay <= 0)
            {
                audioSource.Play();
            }
        }
    }

    public void SetDelay(string delayString)
    {
        // Invariant culture parses "0.5" the same on every locale; unparsable or negative text
        // gives a delay of 0, which makes Play start both sources at once.
        if (!float.TryParse(delayString, NumberStyles.Float | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out delay))
            delay = 0;
        if (delay < 0) delay = 0;
    }

    public void PlayPause()
    {
        if (audioSourceAdvanced.isPlaying)
            Pause();
        else
            Play();
    }

    public void Play()
    {
        audioSourceAdvanced.Play();
        if (delay == 0)
            audioSource.Play();
        else
            currentDelay = delay;
    }

    public void Pause()
    {
        audioSource.Pause();
        audioSourceAdvanced.Pause();
    }

    public void Stop()
    {
        audioSource.Stop();
        audioSourceAdvanced.Stop();
    }
}
