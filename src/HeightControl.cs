using Valve.VR;

public class HeightControl : UnityEngine.MonoBehaviour
{
    public SteamVR_TrackedObject trigger;
    private UnityEngine.Vector3 lastPosition;
    private bool controlling;

    // Use this for initialization
    void Start()
    {
        controlling = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing is done yet even when the tracked object has a valid index.
        if (trigger.index != SteamVR_TrackedObject.EIndex.None)
        {
        }
    }

}
