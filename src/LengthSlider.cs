/*
 * Couples a SteamVR LinearMapping to SizeManager's length at half scale, so a slider value of 0.5
 * means length 1. Releasing the hand saves the length to the config.
 */
using Valve.VR.InteractionSystem;

public class LengthSlider : UnityEngine.MonoBehaviour
{
    public SizeManager manager;

    private LinearMapping linearMapping;

    void Start()
    {
        linearMapping = GetComponent<LinearMapping>();
        // This only allows for the default direction (compress)
        linearMapping.value = manager.Length / 2f;
    }

    protected virtual void HandAttachedUpdate(Hand hand)
    {
        // Keeps the current height and changes only the length while the slider is held.
        manager.SetScale(manager.Height, linearMapping.value * 2);
    }

    void OnDetachedFromHand(Hand hand)
    {
        ConfigSaver.instance.configuration.lengthScale = manager.Length;
        ConfigSaver.instance.SaveConfig();
    }

}
