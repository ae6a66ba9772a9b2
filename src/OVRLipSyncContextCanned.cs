using UnityEngine;

// This script handles the playback of an OVRLipSyncSequence
[RequireComponent(typeof(AudioSource))]
public class OVRLipSyncContextCanned : OVRLipSyncContextBase
{
    // currently played animation sequence
    public OVRLipSyncSequence currentSequence;

    // update
    void Update()
    {
        // only update if the audio source is playing and a sequence is selected
        if (audioSource.isPlaying && currentSequence != null)
        {
            // The frame is looked up by the audio source's own playback time, so lip movement
            // follows where the clip actually is.
            OVRLipSync.Frame frame = currentSequence.GetFrameAtTime(audioSource.time);

            // copy the current frame into the Frame object ready for playback by the material update
            Frame.CopyInput(frame);
        }
    }
}
