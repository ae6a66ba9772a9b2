// Stand-in for UniVRM's blend-shape parts (BlendShapeKey, BlendShapePreset, BlendShapeBinding,
// BlendShapeClip, BlendShapeAvatar, VRMBlendShapeProxy): a clip's value sets its bindings' weights
// (Weight × value) on the avatar's SkinnedMeshRenderers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace VRM
{
    public enum BlendShapePreset
    {
        Unknown, Neutral, A, I, U, E, O, Blink, Joy, Angry, Sorrow, Fun,
        LookUp, LookDown, LookLeft, LookRight, Blink_L, Blink_R,
    }

    /// <summary>Names a clip. Equal by name and preset; a key with a preset is named after the preset.</summary>
    [Serializable]
    public struct BlendShapeKey : IEquatable<BlendShapeKey>
    {
        [SerializeField] string m_name;
        [SerializeField] BlendShapePreset m_preset;

        public BlendShapeKey(string name) : this(name, BlendShapePreset.Unknown) { }
        public BlendShapeKey(BlendShapePreset preset) : this(null, preset) { }
        public BlendShapeKey(string name, BlendShapePreset preset)
        {
            m_name = preset != BlendShapePreset.Unknown ? preset.ToString() : name;
            m_preset = preset;
        }

        /// <summary>"" for an empty key (Unity's serializer leaves null strings as "").</summary>
        public string Name => m_name ?? "";

        public bool Equals(BlendShapeKey other) => Name == other.Name && m_preset == other.m_preset;
        public override bool Equals(object obj) => obj is BlendShapeKey k && Equals(k);
        public override int GetHashCode() => HashCode.Combine(Name, m_preset);
        public override string ToString() => Name;
    }

    /// <summary>One blend shape of one renderer; RelativePath is the renderer's path under the proxy's object.</summary>
    [Serializable]
    public struct BlendShapeBinding
    {
        public string RelativePath;
        public int Index;
        public float Weight;
    }

    public class BlendShapeClip : ScriptableObject
    {
        public string BlendShapeName;
        public BlendShapePreset Preset;
        public BlendShapeBinding[] Values;

        internal BlendShapeKey Key => new BlendShapeKey(BlendShapeName, Preset);
    }

    public class BlendShapeAvatar : ScriptableObject
    {
        public List<BlendShapeClip> Clips;

        public BlendShapeClip GetClip(BlendShapeKey key) => Clips.FirstOrDefault(c => c != null && c.Key.Equals(key));
    }

    public class VRMBlendShapeProxy : MonoBehaviour
    {
        public BlendShapeAvatar BlendShapeAvatar;
        [NonSerialized] Dictionary<BlendShapeKey, float> current = new Dictionary<BlendShapeKey, float>();

        /// <summary>Sets the clip's bindings to Weight × value; a key without a clip is ignored.</summary>
        public void SetValue(BlendShapeKey key, float value)
        {
            var clip = BlendShapeAvatar == null ? null : BlendShapeAvatar.GetClip(key);
            if (clip == null) return;
            current[key] = value;
            foreach (var binding in clip.Values)
            {
                var target = string.IsNullOrEmpty(binding.RelativePath) ? transform : transform.Find(binding.RelativePath);
                var renderer = target == null ? null : target.GetComponent<SkinnedMeshRenderer>();
                if (renderer != null) renderer.SetBlendShapeWeight(binding.Index, binding.Weight * value);
            }
        }

        public void SetValues(Dictionary<BlendShapeKey, float> values)
        {
            foreach (var pair in values) SetValue(pair.Key, pair.Value);
        }

        public float GetValue(BlendShapeKey key) => current.TryGetValue(key, out var v) ? v : 0f;

        public override string ToString() => "VRMBlendShapeProxy(" + string.Join(", ", current.Where(p => p.Value != 0)
            .Select(p => p.Key.Name + " " + p.Value.ToString(CultureInfo.InvariantCulture))) + ")";
    }
}
