// Stand-in for Oculus Lipsync's base types (OVRLipSync.Frame, OVRLipSyncContextBase,
// OVRLipSyncMicInput): plain holders of the viseme frame and the microphone settings.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class OVRLipSync
{
    /// <summary>One frame of the 15 viseme weights.</summary>
    [Serializable]
    public class Frame
    {
        public float[] Visemes = new float[15];

        public void CopyInput(Frame input) => Array.Copy(input.Visemes, Visemes, Visemes.Length);
    }
}

public class OVRLipSyncContextBase : MonoBehaviour
{
    public AudioSource audioSource;
    /// <summary>
    /// The frame stays all zeros in this stub, whereas Oculus Lipsync's context fills it from the
    /// processed audio.
    /// </summary>
    OVRLipSync.Frame frame = new OVRLipSync.Frame();

    public int Smoothing { get; set; }

    protected OVRLipSync.Frame Frame => frame;

    public OVRLipSync.Frame GetCurrentPhonemeFrame() => frame;

    void Awake()
    {
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
    }

    public override string ToString() =>
        "OVRLipSyncContext(visemes " + string.Join(" ", frame.Visemes.Select(v => v.ToString(CultureInfo.InvariantCulture))) + ")";
}

public class OVRLipSyncMicInput : MonoBehaviour
{
    public string SelectedDevice { get; set; } = "";
    public float Sensitivity { get; set; } = 100f;
    public float SourceVolume { get; set; } = 100f;

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "OVRLipSyncMicInput(device \"{0}\", sensitivity {1}, volume {2})",
        SelectedDevice, Sensitivity, SourceVolume);
}
