/*
 * Configuration gathers the saved settings (background colour, camera positions, lighting, eye
 * control, gestures, height and length scales, microphone and shortcuts) as public fields of
 * [Serializable] classes, which is what JsonUtility reads and writes. SerialVector3 and
 * SerialQuaternion hold plain float components and convert implicitly both ways to Unity's Vector3
 * and Quaternion, so either can be assigned to the other without a cast. ShortcutSerialized stores
 * one shortcut as its type, id, key and change time.
 */
using System;
using UnityEngine;

/// <summary>
/// The data written to config.dat by ConfigSaver through JsonUtility.
/// </summary>
public class SerializedConfig
{
    [Serializable]
    public class Configuration
    {
        public Color backgroundColor;
        public CameraPositionManager.CameraPosition[] cameraPositions;
        public LightingInfo lightingInfo;
        /// <summary>
        /// JsonUtility writes enums as their integer values, so reordering the members of
        /// EyeControlType changes what an existing config.dat means.
        /// </summary>
        public EyeManagement.EyeControlType eyeControlType;
        public Vector3 eyeTargetPosition;
        public Gesture[] gestures;
        public int defaultGesture;
        public float heightScale;
        public float lengthScale;
        public bool useMicrophone;
        public string micName;
        public float micSensitivity;
        public float micVolume;
        public ShortcutSerialized[] shortcuts;
    }

    [Serializable]
    public class LightingInfo
    {
        public float sunYaw;
        public float sunPitch;
        public float sunIntensity;
        public float ambientIntensity;
    }

    [Serializable]
    public struct SerialVector3
    {
        public float x;
        public float y;
        public float z;

        public SerialVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator Vector3(SerialVector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        /// <summary>
        /// Component for component with no rounding: Vector3(1.5, 2, -3) becomes x 1.5, y 2, z -3
        /// and converts back to the same vector.
        /// </summary>
        public static implicit operator SerialVector3(Vector3 v)
        {
            return new SerialVector3(v.x, v.y, v.z);
        }
    }

    [Serializable]
    public struct SerialQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public SerialQuaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// Components pass through unnormalised, so a default SerialQuaternion becomes (0, 0, 0, 0)
        /// rather than the identity rotation.
        /// </summary>
        public static implicit operator Quaternion(SerialQuaternion q)
        {
            return new Quaternion(q.x, q.y, q.z, q.w);
        }

        public static implicit operator SerialQuaternion(Quaternion q)
        {
            return new SerialQuaternion(q.x, q.y, q.z, q.w);
        }
    }

    /// <summary>
    /// Saved by number like every enum through JsonUtility: Application is 0, Expression 1 and
    /// Gesture 2, so new members belong at the end.
    /// </summary>
    public enum ShortcutType
    {
        Application,
        Expression,
        Gesture
    }

    [Serializable]
    public class ShortcutSerialized
    {
        public ShortcutType type;
        public string id;
        public ShortcutManager.ActionKey key;
        public float changeTime;

        public ShortcutSerialized(ShortcutType type, string id, ShortcutManager.ActionKey key, float changeTime)
        {
            this.type = type;
            this.id = id;
            this.key = key;
            this.changeTime = changeTime;
        }
    }
}
