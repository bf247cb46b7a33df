// Stand-in for UniGLTF's importer (namespace UniGLTF, the 0.x API: new ImporterContext(), ParseGlb, Load, ShowMeshes,
// EnableUpdateWhenOffscreen, Root, DestroyRootAndResources). It reads a binary glTF (12-byte header, JSON chunk, BIN
// chunk) for real and builds the node hierarchy and the meshes (positions, uv, triangles, morph targets with their
// names), converted to the engine's axes the way the importer does (Z reversed, V flipped). Materials and textures
// are not built: the renderer is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UniGLTF
{
    public class ImporterContext
    {
        public JObject GLTF { get; private set; }
        public ArraySegment<byte> Bin { get; private set; }
        public GameObject Root { get; set; }
        public List<Transform> Nodes { get; } = new List<Transform>();
        public List<Mesh> Meshes { get; } = new List<Mesh>();
        /// <summary>Renderers per glTF mesh index.</summary>
        public Dictionary<int, List<Renderer>> MeshRenderers { get; } = new Dictionary<int, List<Renderer>>();

        public void ParseGlb(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 20 || BitConverter.ToUInt32(bytes, 0) != 0x46546C67)
                throw new FormatException("not a binary glTF");
            if (BitConverter.ToUInt32(bytes, 4) != 2)
                throw new FormatException("unknown glTF version " + BitConverter.ToUInt32(bytes, 4));
            int end = Math.Min(bytes.Length, (int)BitConverter.ToUInt32(bytes, 8));
            for (int pos = 12; pos + 8 <= end;)
            {
                int length = (int)BitConverter.ToUInt32(bytes, pos);
                uint type = BitConverter.ToUInt32(bytes, pos + 4);
                if (type == 0x4E4F534A) GLTF = JObject.Parse(Encoding.UTF8.GetString(bytes, pos + 8, length));
                else if (type == 0x004E4942) Bin = new ArraySegment<byte>(bytes, pos + 8, length);
                pos += 8 + length;
            }
            if (GLTF == null) throw new FormatException("glTF JSON chunk missing");
        }

        /// <summary>Builds Root with one object per node; mesh renderers start hidden until ShowMeshes.</summary>
        public virtual void Load()
        {
            JArray nodes = GLTF["nodes"] as JArray ?? new JArray();
            for (int i = 0; i < nodes.Count; i++)
            {
                JToken node = nodes[i];
                Transform t = new GameObject((string)node["name"] ?? "node" + i).transform;
                if (node["matrix"] is JArray m)
                {
                    float[] f = m.Values<float>().ToArray();
                    var c = new[] { new Vector3(f[0], f[1], f[2]), new Vector3(f[4], f[5], f[6]), new Vector3(f[8], f[9], f[10]) };
                    t.localPosition = new Vector3(f[12], f[13], -f[14]);
                    t.localScale = new Vector3(c[0].magnitude, c[1].magnitude, c[2].magnitude);
                    t.localRotation = ReverseZ(RotationMath.FromBasis(c[0] / c[0].magnitude, c[1] / c[1].magnitude, c[2] / c[2].magnitude));
                }
                else
                {
                    float[] p = node["translation"]?.Values<float>().ToArray() ?? new float[3];
                    float[] r = node["rotation"]?.Values<float>().ToArray() ?? new float[] { 0, 0, 0, 1 };
                    float[] s = node["scale"]?.Values<float>().ToArray() ?? new float[] { 1, 1, 1 };
                    t.localPosition = new Vector3(p[0], p[1], -p[2]);
                    t.localRotation = ReverseZ(new Quaternion(r[0], r[1], r[2], r[3]));
                    t.localScale = new Vector3(s[0], s[1], s[2]);
                }
                Nodes.Add(t);
            }
            Root = new GameObject("GLTF");
            var children = new HashSet<int>(nodes.SelectMany(n => n["children"]?.Values<int>() ?? new int[0]));
            for (int i = 0; i < nodes.Count; i++)
            {
                foreach (int child in nodes[i]["children"]?.Values<int>() ?? new int[0])
                    Nodes[child].SetParent(Nodes[i], false);
                if (!children.Contains(i)) Nodes[i].SetParent(Root.transform, false);
            }
            JArray meshes = GLTF["meshes"] as JArray ?? new JArray();
            for (int i = 0; i < meshes.Count; i++) Meshes.Add(BuildMesh(meshes[i], i));
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i]["mesh"] == null) continue;
                int meshIndex = (int)nodes[i]["mesh"];
                Mesh mesh = Meshes[meshIndex];
                Renderer renderer;
                if (nodes[i]["skin"] != null || mesh.blendShapeCount > 0)
                {
                    // No bones or bind poses are taken from the glTF skin here, so the skinned
                    // renderer has none. UniGLTF fills both from the skin.
                    var skinned = Nodes[i].gameObject.AddComponent<SkinnedMeshRenderer>();
                    skinned.sharedMesh = mesh;
                    renderer = skinned;
                }
                else
                {
                    Nodes[i].gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                    renderer = Nodes[i].gameObject.AddComponent<MeshRenderer>();
                }
                renderer.enabled = false;
                if (!MeshRenderers.TryGetValue(meshIndex, out var list)) MeshRenderers[meshIndex] = list = new List<Renderer>();
                list.Add(renderer);
            }
        }

        private Mesh BuildMesh(JToken gltfMesh, int index)
        {
            var positions = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            JArray primitives = gltfMesh["primitives"] as JArray ?? new JArray();
            JToken extras = gltfMesh["extras"] ?? primitives.FirstOrDefault()?["extras"];
            string[] targetNames = extras?["targetNames"]?.Values<string>().ToArray() ?? new string[0];
            int targetCount = primitives.Max(p => (p["targets"] as JArray)?.Count ?? 0);
            var deltas = Enumerable.Range(0, targetCount).Select(_ => new List<Vector3>()).ToArray();
            foreach (JToken primitive in primitives)
            {
                int offset = positions.Count;
                JToken attributes = primitive["attributes"];
                float[] p = Read((int)attributes["POSITION"]);
                int count = p.Length / 3;
                for (int v = 0; v < count; v++) positions.Add(new Vector3(p[v * 3], p[v * 3 + 1], -p[v * 3 + 2]));
                float[] uv = attributes["TEXCOORD_0"] != null ? Read((int)attributes["TEXCOORD_0"]) : new float[count * 2];
                for (int v = 0; v < count; v++) uvs.Add(new Vector2(uv[v * 2], 1 - uv[v * 2 + 1]));
                float[] indices = primitive["indices"] != null ? Read((int)primitive["indices"]) : Enumerable.Range(0, count).Select(x => (float)x).ToArray();
                for (int k = 0; k + 2 < indices.Length; k += 3)
                {
                    // Reversing Z mirrors the mesh, so each triangle's winding is reversed too.
                    triangles.Add(offset + (int)indices[k]);
                    triangles.Add(offset + (int)indices[k + 2]);
                    triangles.Add(offset + (int)indices[k + 1]);
                }
                JArray targets = primitive["targets"] as JArray;
                for (int j = 0; j < targetCount; j++)
                {
                    float[] d = targets != null && j < targets.Count && targets[j]["POSITION"] != null ? Read((int)targets[j]["POSITION"]) : new float[count * 3];
                    for (int v = 0; v < count; v++) deltas[j].Add(new Vector3(d[v * 3], d[v * 3 + 1], -d[v * 3 + 2]));
                }
            }
            var mesh = new Mesh();
            mesh.name = (string)gltfMesh["name"] ?? "mesh" + index;
            mesh.vertices = positions.ToArray();
            mesh.uv = uvs.ToArray();
            // Every primitive lands in one submesh here. UniGLTF gives each primitive its own
            // submesh, so each can carry its own material.
            mesh.triangles = triangles.ToArray();
            for (int j = 0; j < targetCount; j++)
                mesh.AddBlendShapeFrame(j < targetNames.Length ? targetNames[j] : j.ToString(), 100f, deltas[j].ToArray(), null, null);
            return mesh;
        }

        /// <summary>An accessor's values as floats (normalized integers scaled to 0..1 or -1..1), sparse values applied.</summary>
        protected float[] Read(int accessorIndex)
        {
            JToken accessor = GLTF["accessors"][accessorIndex];
            int count = (int)accessor["count"];
            string type = (string)accessor["type"];
            int comps = type == "SCALAR" ? 1 : type == "MAT4" ? 16 : type[3] - '0';
            var result = new float[count * comps];
            if (accessor["bufferView"] != null)
                ReadInto(result, (int)accessor["bufferView"], (int?)accessor["byteOffset"] ?? 0, (int)accessor["componentType"], comps, (bool?)accessor["normalized"] ?? false, false);
            JToken sparse = accessor["sparse"];
            if (sparse != null)
            {
                int n = (int)sparse["count"];
                var indices = new float[n];
                var values = new float[n * comps];
                ReadInto(indices, (int)sparse["indices"]["bufferView"], (int?)sparse["indices"]["byteOffset"] ?? 0, (int)sparse["indices"]["componentType"], 1, false, true);
                ReadInto(values, (int)sparse["values"]["bufferView"], (int?)sparse["values"]["byteOffset"] ?? 0, (int)accessor["componentType"], comps, (bool?)accessor["normalized"] ?? false, true);
                for (int i = 0; i < n; i++) Array.Copy(values, i * comps, result, (int)indices[i] * comps, comps);
            }
            return result;
        }

        private void ReadInto(float[] target, int viewIndex, int byteOffset, int componentType, int comps, bool normalized, bool tight)
        {
            JToken view = GLTF["bufferViews"][viewIndex];
            int size = componentType == 5126 || componentType == 5125 ? 4 : componentType == 5122 || componentType == 5123 ? 2 : 1;
            int stride = tight ? size * comps : (int?)view["byteStride"] ?? size * comps;
            int start = Bin.Offset + ((int?)view["byteOffset"] ?? 0) + byteOffset;
            byte[] b = Bin.Array;
            for (int e = 0; e < target.Length / comps; e++)
            {
                for (int c = 0; c < comps; c++)
                {
                    int at = start + e * stride + c * size;
                    float value;
                    switch (componentType)
                    {
                        case 5126: value = BitConverter.ToSingle(b, at); break;
                        case 5125: value = BitConverter.ToUInt32(b, at); break;
                        case 5123: value = BitConverter.ToUInt16(b, at); if (normalized) value /= 65535f; break;
                        case 5122: value = BitConverter.ToInt16(b, at); if (normalized) value = Math.Max(value / 32767f, -1); break;
                        case 5121: value = b[at]; if (normalized) value /= 255f; break;
                        default: value = (sbyte)b[at]; if (normalized) value = Math.Max(value / 127f, -1); break;
                    }
                    target[e * comps + c] = value;
                }
            }
        }

        private static Quaternion ReverseZ(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, q.z, q.w);
        }

        public void ShowMeshes()
        {
            foreach (Renderer renderer in MeshRenderers.Values.SelectMany(r => r)) renderer.enabled = true;
        }

        public void EnableUpdateWhenOffscreen()
        {
            foreach (Renderer renderer in MeshRenderers.Values.SelectMany(r => r))
            {
                if (renderer is SkinnedMeshRenderer skinned) skinned.updateWhenOffscreen = true;
            }
        }

        public void DestroyRootAndResources()
        {
            if (Root != null) UnityEngine.Object.Destroy(Root);
            foreach (Mesh mesh in Meshes) UnityEngine.Object.Destroy(mesh);
            Meshes.Clear();
        }
    }

    /// <summary>Shared by the importers: the rotation of a node transform's basis.</summary>
    internal static class RotationMath
    {
        /// <summary>Rotation of an orthonormal basis given as its three column vectors.</summary>
        public static Quaternion FromBasis(Vector3 c0, Vector3 c1, Vector3 c2)
        {
            float trace = c0.x + c1.y + c2.z;
            if (trace > 0)
            {
                float s = Mathf.Sqrt(trace + 1) * 2;
                return new Quaternion((c1.z - c2.y) / s, (c2.x - c0.z) / s, (c0.y - c1.x) / s, s / 4);
            }
            if (c0.x > c1.y && c0.x > c2.z)
            {
                float s = Mathf.Sqrt(1 + c0.x - c1.y - c2.z) * 2;
                return new Quaternion(s / 4, (c1.x + c0.y) / s, (c2.x + c0.z) / s, (c1.z - c2.y) / s);
            }
            if (c1.y > c2.z)
            {
                float s = Mathf.Sqrt(1 + c1.y - c0.x - c2.z) * 2;
                return new Quaternion((c1.x + c0.y) / s, s / 4, (c2.y + c1.z) / s, (c2.x - c0.z) / s);
            }
            float s2 = Mathf.Sqrt(1 + c2.z - c0.x - c1.y) * 2;
            return new Quaternion((c2.x + c0.z) / s2, (c2.y + c1.z) / s2, s2 / 4, (c0.y - c1.x) / s2);
        }
    }
}
