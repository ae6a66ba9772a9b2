// Stand-in for the SteamVR Unity plugin's tracking and input parts: tracked objects and poses take
// their device index from the `SetDeviceIndex` message, the events are plain, and the host feeds the
// boolean actions and sends the device-connected event.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources { Any, LeftHand, RightHand, LeftFoot, RightFoot, Waist, Chest, Head, Camera }

    public class SteamVR_TrackedObject : MonoBehaviour
    {
        public enum EIndex { None = -1, Hmd, Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8, Device9, Device10, Device11, Device12, Device13, Device14, Device15 }

        public EIndex index = EIndex.None;

        private void SetDeviceIndex(int index)
        {
            this.index = (EIndex)index;
        }

        public override string ToString() => "SteamVR_TrackedObject(index " + index + ")";
    }

    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Input_Sources inputSource;
        int deviceIndex = -1;

        public int GetDeviceIndex() => deviceIndex;

        private void SetDeviceIndex(int index)
        {
            deviceIndex = index;
        }

        public override string ToString() => "SteamVR_Behaviour_Pose(" + inputSource + ", device " + deviceIndex + ")";
    }

    public class SteamVR_RenderModel : MonoBehaviour
    {
        public string renderModelName;
    }

    public static class SteamVR_Events
    {
        public class Event<T0, T1> : UnityEvent<T0, T1>
        {
            public void Send(T0 arg0, T1 arg1) => Invoke(arg0, arg1);
        }

        public static readonly Event<SteamVR_RenderModel, bool> RenderModelLoaded = new Event<SteamVR_RenderModel, bool>();

        /// <summary>Host: Send(deviceIndex, true) when a device connects, (deviceIndex, false) when it goes.</summary>
        public static readonly Event<int, bool> DeviceConnected = new Event<int, bool>();
    }

    /// <summary>
    /// One boolean action, shared by reference like SteamVR's actions. The host sets it per source
    /// between frames; Down/Up are true in the frame after the state changed. Any = any source held.
    /// </summary>
    public class SteamVR_Action_Boolean
    {
        readonly Dictionary<SteamVR_Input_Sources, bool> held = new Dictionary<SteamVR_Input_Sources, bool>();
        readonly Dictionary<SteamVR_Input_Sources, int> changedFrame = new Dictionary<SteamVR_Input_Sources, int>();

        /// <summary>Host: before a frame, whether the action is held on that source during the frame.</summary>
        public void SetState(SteamVR_Input_Sources source, bool state)
        {
            bool anyBefore = GetState(SteamVR_Input_Sources.Any);
            held.TryGetValue(source, out bool before);
            held[source] = state;
            if (before != state) changedFrame[source] = Time.frameCount + 1;
            if (GetState(SteamVR_Input_Sources.Any) != anyBefore) changedFrame[SteamVR_Input_Sources.Any] = Time.frameCount + 1;
        }

        public bool GetState(SteamVR_Input_Sources source) =>
            source == SteamVR_Input_Sources.Any ? held.ContainsValue(true) : held.TryGetValue(source, out bool h) && h;

        public bool GetStateDown(SteamVR_Input_Sources source) => GetState(source) && ChangedNow(source);

        public bool GetStateUp(SteamVR_Input_Sources source) => !GetState(source) && ChangedNow(source);

        bool ChangedNow(SteamVR_Input_Sources source) => changedFrame.TryGetValue(source, out int f) && f == Time.frameCount;
    }
}
