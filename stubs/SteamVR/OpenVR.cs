// Stand-in for SteamVR's OpenVR bindings, SteamVR_Utils and SteamVR_ExternalCamera's config: no
// runtime is started; the matrix conversion to Unity's pose is real.
using UnityEngine;

namespace Valve.VR
{
    public enum EVRInitError { None }

    public enum EVRApplicationType { VRApplication_Background }

    /// <summary>OpenVR's right-handed 3x4 row-major pose matrix.</summary>
    public struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11;
    }

    public static class OpenVR
    {
        public static void Init(ref EVRInitError peError, EVRApplicationType eApplicationType)
        {
            peError = EVRInitError.None;
        }
    }

    public static class SteamVR_Utils
    {
        public struct RigidTransform
        {
            public Vector3 pos;
            public Quaternion rot;

            /// <summary>Flips the z axis: OpenVR's right-handed pose becomes Unity's left-handed one.</summary>
            public RigidTransform(HmdMatrix34_t pose)
            {
                pos = new Vector3(pose.m3, pose.m7, -pose.m11);
                rot = Quaternion.LookRotation(new Vector3(-pose.m2, -pose.m6, pose.m10), new Vector3(pose.m1, pose.m5, -pose.m9));
            }
        }

        public static float GetLossyScale(Transform t) => t.lossyScale.x;
    }

    public static class SteamVR_ExternalCamera
    {
        public struct Config
        {
            public float x, y, z;
            public float rx, ry, rz;
            public float fov;
        }
    }
}

// ExternalMode imports this namespace but uses nothing from it; a type must exist for the namespace to.
namespace Valve.VR.Extras
{
    internal static class ExtrasNamespace { }
}
