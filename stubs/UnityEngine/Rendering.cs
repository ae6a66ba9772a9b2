// Stand-in for Unity's rendering components and assets. Nothing is drawn: they only keep the state
// the scripts set and read (colours, field of view, materials, blend-shape weights, line points).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float fieldOfView = 60f;
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabledCalled && c.CompareTag("MainCamera"));
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Camera(enabled {0}, fov {1}, background {2})", enabled, fieldOfView, backgroundColor);
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Light(intensity {0})", intensity);
    }

    public static class RenderSettings
    {
        public static Light sun { get; set; }
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f);
    }

    public class Material : Object
    {
        public Texture mainTexture;
        Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var v) ? v : 0f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = { new Material() };
        bool instanced;

        public Material sharedMaterial { get => sharedMaterials[0]; set => sharedMaterials = new[] { value }; }

        /// <summary>As in Unity, the first read gives this renderer its own copies of its materials.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced) { sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray(); instanced = true; }
                return (Material[])sharedMaterials.Clone();
            }
            set { sharedMaterials = (Material[])value.Clone(); instanced = true; }
        }

        public Material material { get => materials[0]; set => materials = new[] { value }; }
    }

    public class MeshRenderer : Renderer
    {
        public override string ToString() => "MeshRenderer(material " + sharedMaterial?.name + ")";
    }

    public class Mesh : Object
    {
        readonly List<string> blendShapeNames = new List<string>();
        public int blendShapeCount => blendShapeNames.Count;
        public string GetBlendShapeName(int index) => blendShapeNames[index];
        /// <summary>
        /// Adds a new shape name on each call and keeps no deltas, while Unity adds the frame to an
        /// existing shape of the same name.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) =>
            blendShapeNames.Add(shapeName);
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
        Dictionary<int, float> weights = new Dictionary<int, float>();

        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh == null || index < 0 || index >= sharedMesh.blendShapeCount)
                Debug.LogError("SetBlendShapeWeight: index " + index + " out of range");
            else weights[index] = value;
        }

        public override string ToString() => "SkinnedMeshRenderer(" + string.Join(", ", Enumerable.Range(0, sharedMesh?.blendShapeCount ?? 0)
            .Select(i => sharedMesh.GetBlendShapeName(i) + " " + GetBlendShapeWeight(i).ToString(CultureInfo.InvariantCulture))) + ")";
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public void SetPositions(Vector3[] points) => positions = (Vector3[])points.Clone();
        public override string ToString() => "LineRenderer(enabled " + enabled + ", " + string.Join(" ", positions) + ")";
    }

    public enum TextureFormat { BGRA32 = 14 }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
        }
        /// <summary>
        /// Keeps no pixels here, while Unity stores them and Apply uploads them to the GPU.
        /// </summary>
        public void SetPixels32(Color32[] colors) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing here, while Unity renders source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }
}
