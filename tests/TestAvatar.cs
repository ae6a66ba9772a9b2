/*
 * Builds a glTF description out of dictionaries and anonymous objects, serializes it with
 * System.Text.Json and writes it as a binary file with a single JSON chunk. The local Node helper
 * appends each node, links it to its parent and records its humanoid bone as it goes. Since each
 * parent is built before its children, the node indices used by the meshes, the humanoid bones and
 * the bone group are known as soon as those nodes are made.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// Writes a small humanoid .vrm (GLB with a JSON chunk): full skeleton with eyes and fingers, a face
/// mesh with three blend shapes, a body mesh with one, clips A (preset), Blink (preset), Smile, meta.
/// </summary>
public static class TestAvatar
{
    public static void WriteVrm(string path)
    {
        var nodes = new List<Dictionary<string, object>>();
        var bones = new List<object>();
        // Node returns the new node's position in nodes; parent -1 makes a root, a null bone adds
        // no humanoid entry and mesh -1 attaches no mesh.
        int Node(string name, float x, float y, float z, int parent, string bone = null, int mesh = -1)
        {
            var node = new Dictionary<string, object> { ["name"] = name, ["translation"] = new[] { x, y, z } };
            if (mesh >= 0) node["mesh"] = mesh;
            nodes.Add(node);
            int index = nodes.Count - 1;
            if (parent >= 0)
            {
                // The children list is created with a parent's first child, so leaf nodes carry no
                // children key.
                if (!nodes[parent].ContainsKey("children")) nodes[parent]["children"] = new List<int>();
                ((List<int>)nodes[parent]["children"]).Add(index);
            }
            if (bone != null) bones.Add(new { bone, node = index });
            return index;
        }

        int hips = Node("Hips", 0, 1, 0, -1, "hips");
        // The nested call adds Spine first and passes its index as Chest's parent.
        int chest = Node("Chest", 0, 0.15f, 0, Node("Spine", 0, 0.1f, 0, hips, "spine"), "chest");
        int head = Node("Head", 0, 0.1f, 0, Node("Neck", 0, 0.2f, 0, chest, "neck"), "head");
        Node("LeftEye", 0.03f, 0.08f, 0.05f, head, "leftEye");
        Node("RightEye", -0.03f, 0.08f, 0.05f, head, "rightEye");
        Node("Face", 0, 0, 0, head, null, 0);
        // The sign s mirrors the x offsets: each left arm segment reaches +0.25 and each right one
        // -0.25.
        foreach (var (side, s) in new[] { ("Left", 1f), ("Right", -1f) })
        {
            string b = side.ToLower();
            int shoulder = Node(side + "Shoulder", s * 0.05f, 0.15f, 0, chest, b + "Shoulder");
            int lower = Node(side + "LowerArm", s * 0.25f, 0, 0, Node(side + "UpperArm", s * 0.1f, 0, 0, shoulder, b + "UpperArm"), b + "LowerArm");
            int hand = Node(side + "Hand", s * 0.25f, 0, 0, lower, b + "Hand");
            foreach (string finger in new[] { "Thumb", "Index", "Middle", "Ring", "Little" })
            {
                int parent = hand;
                string[] segments = { "Proximal", "Intermediate", "Distal" };
                // Each finger is a chain of three nodes numbered 1 to 3, each the parent of the
                // next, mapped to the Proximal, Intermediate and Distal bones.
                for (int i = 0; i < 3; i++)
                    parent = Node(side + finger + (i + 1), s * 0.04f, 0, 0, parent, b + finger + segments[i]);
            }
            int upper = Node(side + "UpperLeg", s * 0.1f, -0.05f, 0, hips, b + "UpperLeg");
            int foot = Node(side + "Foot", 0, -0.45f, 0, Node(side + "LowerLeg", 0, -0.45f, 0, upper, b + "LowerLeg"), b + "Foot");
            Node(side + "Toes", 0, -0.05f, 0.1f, foot, b + "Toes");
        }
        // Body is a second root and carries mesh 1, the body mesh.
        Node("Body", 0, 0, 0, -1, null, 1);

        var gltf = new
        {
            asset = new { version = "2.0" },
            nodes,
            meshes = new object[]
            {
                new { name = "FaceMesh", primitives = new[] { new { extras = new { targetNames = new[] { "Fcl_MTH_A", "Fcl_EYE_Close", "Fcl_ALL_Joy" } } } } },
                new { name = "BodyMesh", extras = new { targetNames = new[] { "Breath" } } },
            },
            extensions = new
            {
                VRM = new
                {
                    humanoid = new { humanBones = bones },
                    blendShapeMaster = new
                    {
                        blendShapeGroups = new[]
                        {
                            new { name = "A", presetName = "a", binds = new[] { new { mesh = 0, index = 0, weight = 100 } } },
                            new { name = "Blink", presetName = "blink", binds = new[] { new { mesh = 0, index = 1, weight = 80 } } },
                            new { name = "Smile", presetName = "unknown", binds = new[] { new { mesh = 0, index = 2, weight = 50 }, new { mesh = 1, index = 0, weight = 100 } } },
                        },
                    },
                    meta = new
                    {
                        title = "Test Avatar", version = "1.0", author = "Tester", contactInformation = "tester@example.com",
                        reference = "none", allowedUserName = "Everyone", violentUssageName = "Disallow", sexualUssageName = "Allow",
                        commercialUssageName = "Allow", otherLicenseUrl = "https://example.com/licence", licenseName = "CC_BY",
                    },
                    secondaryAnimation = new { boneGroups = new[] { new { bones = new[] { head } } } },
                },
            },
        };
        byte[] json = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(gltf));
        // Rounds the JSON length up to a multiple of four: 1001 bytes gives 1004 & ~3 = 1004, and
        // 1000 gives 1003 & ~3 = 1000.
        int padded = (json.Length + 3) & ~3;
        using var writer = new BinaryWriter(File.Create(path));
        // The 12-byte file header (magic, version 2, total length) comes before the chunk's 8-byte
        // header of length and type, hence the total of 20 plus the padded JSON.
        writer.Write(0x46546C67u);
        writer.Write(2u);
        writer.Write((uint)(20 + padded));
        writer.Write((uint)padded);
        writer.Write(0x4E4F534Au);
        writer.Write(json);
        // Spaces fill the chunk out to the padded length given in both headers.
        for (int i = json.Length; i < padded; i++) writer.Write((byte)' ');
    }
}
