using System.Linq;
using UnityEngine;
using Valve.VR;

/// <summary>
/// Gives each newly connected SteamVR device the next free tracked point, initial objects first.
/// </summary>
public class TrackedManager : MonoBehaviour
{
    public static TrackedManager instance;
    /** Root of the tracking space */
    public static GameObject trackingReference;

    public GameObject[] initialObjects;
    public GameObject[] objects;

    private void Awake()
    {
        instance = this;
        trackingReference = gameObject;
    }

    private void OnEnable()
    {
        SteamVR_Events.DeviceConnected.AddListener(OnDeviceConnected);
    }

    private void OnDisable()
    {
        SteamVR_Events.DeviceConnected.RemoveListener(OnDeviceConnected);
    }

    private void OnDeviceConnected(int index, bool connected)
    {
        foreach (GameObject tracked in initialObjects.Concat(objects))
        {
            int current = tracked.GetComponent<TrackedPoint>().index;
            // A connected device takes the first free point; a disconnected one frees its point.
            if (connected ? current == -1 : current == index)
            {
                tracked.SendMessage("SetDeviceIndex", connected ? index : -1);
                return;
            }
        }
    }
}
