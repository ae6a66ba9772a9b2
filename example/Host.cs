using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

/// <summary>
/// The host's VR input: actions held, devices connected and placed, hands gripping objects.
/// </summary>
public static class Host
{
    static readonly HashSet<int> connected = new HashSet<int>();

    public static void Reset()
    {
        connected.Clear();
    }

    public static void HoldAction(string name, SteamVR_Input_Sources source, int frames)
    {
        SteamVR_Action_Boolean action = Scenes.actions[name];
        action.SetState(source, true);
        Program.Frames(frames);
        action.SetState(source, false);
    }

    /// <summary>Raises the device-connected event the first time, then places the point holding the device.</summary>
    public static void ConnectDevice(int index, Vector3 position)
    {
        if (connected.Add(index)) SteamVR_Events.DeviceConnected.Send(index, true);
        foreach (TrackedPoint point in Object.FindObjectsOfType<TrackedPoint>().Where(p => p.index == index))
            point.transform.position = position;
    }

    /// <summary>The hand hovers the object and grips for some frames, attaching it if its own code did not, then lets go.</summary>
    public static void Grab(string handName, GameObject target, int frames)
    {
        Hand hand = Object.FindObjectsOfType<Hand>().First(h => h.name == handName);
        hand.hoveringObject = target;
        for (int i = 0; i < frames && !Engine.QuitRequested; i++)
        {
            hand.grip = true;
            Program.Frames(1);
            if (!hand.ObjectIsAttached(target)) hand.AttachObject(target, GrabTypes.Grip, Hand.AttachmentFlags.ParentToHand);
        }
        hand.grip = false;
        Program.Frames(1);
        if (hand.ObjectIsAttached(target)) hand.DetachObject(target);
        hand.hoveringObject = null;
    }
}
