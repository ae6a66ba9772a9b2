using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OVRLipSyncSequence : ScriptableObject
{
    // length of the animation sequence in seconds
    public float length;

    // list of frames in the sequence
    public List<OVRLipSync.Frame> entries = new List<OVRLipSync.Frame>();

    // retrieves a single frame of data for a given time in the sequence
    public OVRLipSync.Frame GetFrameAtTime(float time)
    {
        OVRLipSync.Frame frame = null;
        // Requiring time below length keeps the index under Count; at or past the end, or with no
        // entries, null is returned.
        if (time < length && entries.Count > 0)
        {
            float currentTimePercent = time / length;
            // Time maps proportionally onto the list: with 100 entries and a length of 2 s, time
            // 0.5 gives index 25.
            frame = entries[(int)(entries.Count * currentTimePercent)];
        }
        return frame;
    }
}
