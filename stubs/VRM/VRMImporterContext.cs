// Stand-in for UniVRM's importer (VRMImporterContext) and meta object: reads the .vrm file's GLB
// header and JSON chunk for real (no mesh data) and builds the avatar: node hierarchy, humanoid
// Animator, skinned meshes with their blend-shape names, blend-shape clips, meta, look-at and
// spring-bone groups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace VRM
{
    public enum AllowedUser { OnlyAuthor, ExplicitlyLicensedPerson, Everyone }

    public enum UssageLicense { Disallow, Allow }

    public enum LicenseType { Redistribution_Prohibited, CC0, CC_BY, CC_BY_NC, CC_BY_SA, CC_BY_NC_SA, CC_BY_ND, CC_BY_NC_ND, Other }

    public class VRMMetaObject : ScriptableObject
    {
        public string Title, Version, Author, ContactInformation, Reference, OtherLicenseUrl;
        public AllowedUser AllowedUser;
        public UssageLicense ViolentUssage, SexualUssage, CommercialUssage;
        public LicenseType LicenseType;
    }

    public class VRMImporterContext
    {
        public GameObject Root { get; private set; }
        public VRMMetaObject Meta { get; private set; }

        /// <summary>Throws if the file is missing or is not a GLB 2.0 file with a JSON chunk.</summary>
        public void Load(string path)
        {
            using var doc = JsonDocument.Parse(ReadJsonChunk(File.ReadAllBytes(path)));
            var gltf = doc.RootElement;
            var vrm = Get(Get(gltf, "extensions"), "VRM");
            Root = new GameObject(Path.GetFileNameWithoutExtension(path));

            // Nodes. glTF is right-handed, Unity left-handed: mirrored along x, so a position becomes
            // (-x, y, z) and a rotation (x, -y, -z, w). Names are made unique (bones are found by name).
            var nodeDefs = Items(gltf, "nodes").ToArray();
            var nodes = new Transform[nodeDefs.Length];
            var names = new HashSet<string> { Root.name };
            for (int i = 0; i < nodes.Length; i++)
            {
                string name = Str(nodeDefs[i], "name");
                if (name == "") name = "node";
                if (!names.Add(name)) names.Add(name = name + "_" + i);
                nodes[i] = new GameObject(name).transform;
            }
            var isChild = new bool[nodes.Length];
            for (int i = 0; i < nodes.Length; i++)
                foreach (var c in Items(nodeDefs[i], "children"))
                {
                    nodes[c.GetInt32()].SetParent(nodes[i], false);
                    isChild[c.GetInt32()] = true;
                }
            for (int i = 0; i < nodes.Length; i++)
            {
                if (!isChild[i]) nodes[i].SetParent(Root.transform, false);
                if (Floats(nodeDefs[i], "translation") is float[] t) nodes[i].localPosition = new Vector3(-t[0], t[1], t[2]);
                if (Floats(nodeDefs[i], "rotation") is float[] r) nodes[i].localRotation = new Quaternion(r[0], -r[1], -r[2], r[3]);
                if (Floats(nodeDefs[i], "scale") is float[] s) nodes[i].localScale = new Vector3(s[0], s[1], s[2]);
            }

            // Meshes: blend-shape names only. A mesh's bindings go to the first node that uses it.
            var meshes = Items(gltf, "meshes").Select(m =>
            {
                var mesh = new Mesh { name = Str(m, "name") };
                var targetNames = Get(Get(m, "extras"), "targetNames");
                if (targetNames.ValueKind != JsonValueKind.Array) targetNames = Get(Get(Items(m, "primitives").FirstOrDefault(), "extras"), "targetNames");
                foreach (var n in Items(targetNames)) mesh.AddBlendShapeFrame(n.GetString(), 100f, null, null, null);
                return mesh;
            }).ToArray();
            var meshNodes = new Transform[meshes.Length];
            for (int i = 0; i < nodes.Length; i++)
                if (nodeDefs[i].TryGetProperty("mesh", out var m))
                {
                    // Every node with a mesh gets a SkinnedMeshRenderer here, whereas UniVRM gives
                    // a mesh with neither skin nor blend shapes a MeshFilter and MeshRenderer.
                    nodes[i].gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = meshes[m.GetInt32()];
                    meshNodes[m.GetInt32()] ??= nodes[i];
                }

            // Humanoid: VRM bone names are HumanBodyBones names starting in lower case.
            var human = Items(Get(vrm, "humanoid"), "humanBones").Select(b => new HumanBone
            {
                boneName = nodes[b.GetProperty("node").GetInt32()].name,
                humanName = Upper(Str(b, "bone")),
            }).ToArray();
            Root.AddComponent<Animator>().avatar = AvatarBuilder.BuildHumanAvatar(Root, new HumanDescription { human = human });

            var avatar = ScriptableObject.CreateInstance<BlendShapeAvatar>();
            avatar.name = Root.name + "BlendShapeAvatar";
            foreach (var group in Items(Get(vrm, "blendShapeMaster"), "blendShapeGroups"))
            {
                var clip = ScriptableObject.CreateInstance<BlendShapeClip>();
                clip.name = clip.BlendShapeName = Str(group, "name");
                clip.Preset = Parse<BlendShapePreset>(group, "presetName");
                clip.Values = Items(group, "binds").Where(b => meshNodes[b.GetProperty("mesh").GetInt32()] != null).Select(b => new BlendShapeBinding
                {
                    RelativePath = RelativePath(meshNodes[b.GetProperty("mesh").GetInt32()]),
                    Index = b.GetProperty("index").GetInt32(),
                    Weight = b.TryGetProperty("weight", out var w) ? w.GetSingle() : 0f,
                }).ToArray();
                avatar.Clips.Add(clip);
            }
            Root.AddComponent<VRMBlendShapeProxy>().BlendShapeAvatar = avatar;
            Root.AddComponent<VRMLookAtHead>();
            // Each group yields one empty VRMSpringBone on the root, without the group's bones,
            // stiffness or colliders that UniVRM copies into it.
            foreach (var _ in Items(Get(vrm, "secondaryAnimation"), "boneGroups")) Root.AddComponent<VRMSpringBone>();

            var meta = Get(vrm, "meta");
            // The meta object is kept only on this context, whereas UniVRM's importer also puts it
            // on a VRMMeta component of the root.
            Meta = ScriptableObject.CreateInstance<VRMMetaObject>();
            Meta.name = Root.name + "Meta";
            Meta.Title = Str(meta, "title");
            Meta.Version = Str(meta, "version");
            Meta.Author = Str(meta, "author");
            Meta.ContactInformation = Str(meta, "contactInformation");
            Meta.Reference = Str(meta, "reference");
            Meta.AllowedUser = Parse<AllowedUser>(meta, "allowedUserName");
            Meta.ViolentUssage = Parse<UssageLicense>(meta, "violentUssageName");
            Meta.SexualUssage = Parse<UssageLicense>(meta, "sexualUssageName");
            Meta.CommercialUssage = Parse<UssageLicense>(meta, "commercialUssageName");
            Meta.OtherLicenseUrl = Str(meta, "otherLicenseUrl");
            Meta.LicenseType = Parse<LicenseType>(meta, "licenseName");
        }

        /// <summary>GLB: header (magic "glTF", version 2, total length), then the first chunk, which must be JSON.</summary>
        static string ReadJsonChunk(byte[] bytes)
        {
            if (bytes.Length < 20 || BitConverter.ToUInt32(bytes, 0) != 0x46546C67 || BitConverter.ToUInt32(bytes, 4) != 2
                || BitConverter.ToUInt32(bytes, 8) > bytes.Length)
                throw new InvalidDataException("Not a GLB 2.0 file");
            uint length = BitConverter.ToUInt32(bytes, 12);
            if (BitConverter.ToUInt32(bytes, 16) != 0x4E4F534A || length > bytes.Length - 20)
                throw new InvalidDataException("GLB file without a JSON chunk");
            return Encoding.UTF8.GetString(bytes, 20, (int)length);
        }

        string RelativePath(Transform t)
        {
            string path = t.name;
            for (t = t.parent; t != Root.transform; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        static string Upper(string s) => s == "" ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);

        static JsonElement Get(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? v : default;

        static IEnumerable<JsonElement> Items(JsonElement e, string name) => Items(Get(e, name));

        static IEnumerable<JsonElement> Items(JsonElement e) =>
            e.ValueKind == JsonValueKind.Array ? e.EnumerateArray() : Enumerable.Empty<JsonElement>();

        static string Str(JsonElement e, string name) => Get(e, name) is var v && v.ValueKind == JsonValueKind.String ? v.GetString() : "";

        static float[] Floats(JsonElement e, string name) =>
            Get(e, name).ValueKind == JsonValueKind.Array ? Items(e, name).Select(x => x.GetSingle()).ToArray() : null;

        static T Parse<T>(JsonElement e, string name) where T : struct, Enum => Enum.TryParse(Str(e, name), true, out T v) ? v : default;
    }
}
