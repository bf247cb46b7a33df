// Stand-in for TriLib 1.x (namespace TriLib): AssetLoader reads model files for real through the system's assimp
// library (Debian's libassimp.so.5, its C API) and builds one object per node (named as the node, with its local
// transform) and the meshes (positions, uv, triangles, blend shapes from the anim meshes) with their names and bone
// names. Materials, textures and animations are not built: the renderer is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace TriLib
{
    public class AssetLoaderOptions
    {
        public Vector3 RotationAngles;
        public float Scale = 1f;
        /// <summary>
        /// No code in this stub reads this field, and no animations are built, so setting it
        /// changes nothing. In TriLib it starts the loaded animation.
        /// </summary>
        public bool AutoPlayAnimations;
        public bool UseOriginalPositionRotationAndScale;

        public static AssetLoaderOptions CreateInstance()
        {
            return new AssetLoaderOptions();
        }
    }

    public class MeshData
    {
        public string Name;
        public string[] BoneNames;
        public Mesh Mesh;
    }

    public class AssetLoader : IDisposable
    {
        private const string Lib = "libassimp.so.5";
        [DllImport(Lib)] private static extern IntPtr aiImportFileFromMemoryWithProperties(byte[] buffer, uint length, uint flags, string hint, IntPtr props);
        [DllImport(Lib)] private static extern void aiReleaseImport(IntPtr scene);
        [DllImport(Lib)] private static extern IntPtr aiGetErrorString();
        [DllImport(Lib)] private static extern IntPtr aiCreatePropertyStore();
        [DllImport(Lib)] private static extern void aiReleasePropertyStore(IntPtr store);
        [DllImport(Lib)] private static extern void aiSetImportPropertyInteger(IntPtr store, string name, int value);

        // Field offsets of the assimp 5.2 structures on 64-bit (aiString is a uint length and 1024 chars).
        private const int NodeTransform = 1028, NodeNumChildren = 1104, NodeChildren = 1112, NodeNumMeshes = 1120, NodeMeshes = 1128;
        private const int MeshNumVertices = 4, MeshNumFaces = 8, MeshVertices = 16, MeshTexCoords = 112, MeshFaces = 208,
            MeshNumBones = 216, MeshBones = 224, MeshName = 236, MeshNumAnimMeshes = 1264, MeshAnimMeshes = 1272;
        private const int AnimMeshVertices = 1032, AnimMeshNumVertices = 1192;
        private const uint Triangulate = 0x8;

        private IntPtr scene;
        private string modelName;

        public MeshData[] MeshData { get; private set; }

        /// <summary>Reads a model from memory; the file name's extension tells assimp the format. Throws on failure.</summary>
        public GameObject LoadFromMemory(byte[] fileBytes, string filename, AssetLoaderOptions options = null, GameObject wrapperGameObject = null)
        {
            options = options ?? AssetLoaderOptions.CreateInstance();
            ReleaseScene();
            IntPtr props = aiCreatePropertyStore();
            // Keeps FBX pivots folded into their nodes, so no extra "$AssimpFbx$" helper nodes appear.
            aiSetImportPropertyInteger(props, "IMPORT_FBX_PRESERVE_PIVOTS", 0);
            scene = aiImportFileFromMemoryWithProperties(fileBytes, (uint)fileBytes.Length, Triangulate, Path.GetExtension(filename).TrimStart('.'), props);
            aiReleasePropertyStore(props);
            if (scene == IntPtr.Zero) throw new Exception("assimp: " + Marshal.PtrToStringAnsi(aiGetErrorString()));

            int meshCount = Marshal.ReadInt32(scene, 16);
            IntPtr meshes = Marshal.ReadIntPtr(scene, 24);
            MeshData = Enumerable.Range(0, meshCount).Select(i => BuildMesh(Marshal.ReadIntPtr(meshes, i * IntPtr.Size))).ToArray();

            modelName = Path.GetFileNameWithoutExtension(filename);
            GameObject wrapper = wrapperGameObject ?? new GameObject(modelName);
            BuildNode(Marshal.ReadIntPtr(scene, 8), wrapper.transform, options.UseOriginalPositionRotationAndScale);
            wrapper.transform.rotation = Quaternion.Euler(options.RotationAngles);
            wrapper.transform.localScale = Vector3.one * options.Scale;
            return wrapper;
        }

        private static string ReadString(IntPtr at)
        {
            int length = Marshal.ReadInt32(at);
            var bytes = new byte[length];
            Marshal.Copy(at + 4, bytes, 0, length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        private static Vector3[] ReadVectors(IntPtr at, int count)
        {
            var f = new float[count * 3];
            if (at != IntPtr.Zero) Marshal.Copy(at, f, 0, f.Length);
            return Enumerable.Range(0, count).Select(i => new Vector3(f[i * 3], f[i * 3 + 1], f[i * 3 + 2])).ToArray();
        }

        private static MeshData BuildMesh(IntPtr m)
        {
            int vertexCount = Marshal.ReadInt32(m, MeshNumVertices);
            Vector3[] vertices = ReadVectors(Marshal.ReadIntPtr(m, MeshVertices), vertexCount);
            var triangles = new List<int>();
            IntPtr faces = Marshal.ReadIntPtr(m, MeshFaces);
            for (int f = 0, n = Marshal.ReadInt32(m, MeshNumFaces); f < n; f++)
            {
                IntPtr face = faces + f * 16;
                int indexCount = Marshal.ReadInt32(face);
                IntPtr indices = Marshal.ReadIntPtr(face, 8);
                if (indexCount == 3) for (int k = 0; k < 3; k++) triangles.Add(Marshal.ReadInt32(indices, k * 4));
            }
            var mesh = new Mesh();
            mesh.name = ReadString(m + MeshName);
            mesh.vertices = vertices;
            mesh.uv = ReadVectors(Marshal.ReadIntPtr(m, MeshTexCoords), vertexCount).Select(v => new Vector2(v.x, v.y)).ToArray();
            mesh.triangles = triangles.ToArray();
            IntPtr animMeshes = Marshal.ReadIntPtr(m, MeshAnimMeshes);
            for (int a = 0, n = Marshal.ReadInt32(m, MeshNumAnimMeshes); a < n; a++)
            {
                IntPtr anim = Marshal.ReadIntPtr(animMeshes, a * IntPtr.Size);
                Vector3[] target = ReadVectors(Marshal.ReadIntPtr(anim, AnimMeshVertices), Marshal.ReadInt32(anim, AnimMeshNumVertices));
                Vector3[] deltas = vertices.Select((v, i) => i < target.Length ? target[i] - v : Vector3.zero).ToArray();
                string name = ReadString(anim);
                mesh.AddBlendShapeFrame(name.Length > 0 ? name : "blendShape" + a, 100f, deltas, null, null);
            }
            IntPtr bones = Marshal.ReadIntPtr(m, MeshBones);
            string[] boneNames = Enumerable.Range(0, Marshal.ReadInt32(m, MeshNumBones)).Select(b => ReadString(Marshal.ReadIntPtr(bones, b * IntPtr.Size))).ToArray();
            return new MeshData { Name = mesh.name, BoneNames = boneNames, Mesh = mesh };
        }

        private void BuildNode(IntPtr node, Transform parent, bool applyTransform)
        {
            string name = ReadString(node);
            // Reading from memory, assimp names some formats' root node after its placeholder file name.
            var go = new GameObject(name.StartsWith("$$$___magic___$$$") ? modelName : name);
            go.transform.SetParent(parent, false);
            if (applyTransform)
            {
                // aiMatrix4x4 is row-major: row r, column c at (r * 4 + c) floats.
                var m = new float[16];
                Marshal.Copy(node + NodeTransform, m, 0, 16);
                var c = new[] { new Vector3(m[0], m[4], m[8]), new Vector3(m[1], m[5], m[9]), new Vector3(m[2], m[6], m[10]) };
                var scale = new Vector3(c[0].magnitude, c[1].magnitude, c[2].magnitude);
                go.transform.localPosition = new Vector3(m[3], m[7], m[11]);
                go.transform.localRotation = UniGLTF.RotationMath.FromBasis(c[0] / scale.x, c[1] / scale.y, c[2] / scale.z);
                go.transform.localScale = scale;
            }
            int meshCount = Marshal.ReadInt32(node, NodeNumMeshes);
            IntPtr meshIndices = Marshal.ReadIntPtr(node, NodeMeshes);
            for (int i = 0; i < meshCount; i++)
            {
                MeshData data = MeshData[Marshal.ReadInt32(meshIndices, i * 4)];
                GameObject holder = go;
                if (meshCount > 1)
                {
                    holder = new GameObject(data.Name.Length > 0 ? data.Name : go.name + "_" + i);
                    holder.transform.SetParent(go.transform, false);
                }
                if (data.BoneNames.Length > 0 || data.Mesh.blendShapeCount > 0)
                {
                    // The skinned renderer gets neither bones nor bind poses here, although the
                    // bone names are read into MeshData. TriLib sets both for skinned meshes.
                    holder.AddComponent<SkinnedMeshRenderer>().sharedMesh = data.Mesh;
                }
                else
                {
                    holder.AddComponent<MeshFilter>().sharedMesh = data.Mesh;
                    holder.AddComponent<MeshRenderer>();
                }
            }
            IntPtr children = Marshal.ReadIntPtr(node, NodeChildren);
            for (int i = 0, n = Marshal.ReadInt32(node, NodeNumChildren); i < n; i++)
                BuildNode(Marshal.ReadIntPtr(children, i * IntPtr.Size), go.transform, true);
        }

        private void ReleaseScene()
        {
            if (scene != IntPtr.Zero) aiReleaseImport(scene);
            scene = IntPtr.Zero;
        }

        public void Dispose()
        {
            ReleaseScene();
        }
    }
}
