// Stand-in for the engine's rendering classes: Shader, Material (property store), Graphics/GL (no
// drawing: they keep the render-target state), Camera (projection maths; Render only clears its
// target), Mesh, Renderer/MeshRenderer/SkinnedMeshRenderer (blend-shape weights stored), MeshFilter, Gizmos.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public int renderQueue { get; set; } = 2000;
        public bool isSupported => true;

        /// <summary>The shader of that name (one object per name; no shader code exists here).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any name gives a shader here, never null, unlike Unity, where an unknown name gives
            // null.
            if (!byName.TryGetValue(name, out var s) || s == null)
                byName[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                    ids[name] = id = ids.Count + 1;
                return id;
            }
        }
        internal static string IdToName(int id) { lock (ids) return ids.FirstOrDefault(p => p.Value == id).Key; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int queue = -1;

        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            queue = source.queue;
            foreach (var p in source.props) props[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
        }

        /// <summary>-1 means the shader's queue.</summary>
        public int renderQueue { get => queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; set => queue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); if (value != null) keywords.UnionWith(value); } }
        /// <summary>
        /// Always 1 in this stub, unlike Unity, which reports the shader's pass count.
        /// </summary>
        public int passCount => 1;

        T Get<T>(string n, T dflt) => props.TryGetValue(n, out var v) && v is T t ? t : dflt;
        static string N(int id) => Shader.IdToName(id) ?? ("#" + id);

        /// <summary>
        /// True only for properties set on this material. Unity checks the shader's properties
        /// instead.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n);
        public bool HasProperty(int id) => HasProperty(N(id));
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(N(id), v);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(N(id));
        public void SetInt(string n, int v) => props[n] = (float)v;
        public void SetInt(int id, int v) => SetInt(N(id), v);
        public int GetInt(string n) => (int)Get(n, 0f);
        public void SetColor(string n, Color v) => props[n] = v;
        public void SetColor(int id, Color v) => SetColor(N(id), v);
        public Color GetColor(string n) => Get(n, n == "_Color" ? Color.white : new Color(0, 0, 0, 0));
        public Color GetColor(int id) => GetColor(N(id));
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(N(id), v);
        public Vector4 GetVector(string n) => Get(n, Vector4.zero);
        public void SetTexture(string n, Texture v) => props[n] = v;
        public void SetTexture(int id, Texture v) => SetTexture(N(id), v);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Texture GetTexture(int id) => GetTexture(N(id));
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public void CopyPropertiesFromMaterial(Material m) { foreach (var p in m.props) props[p.Key] = p.Value; keywords.UnionWith(m.keywords); }
        /// <summary>Activates a pass for GL drawing: true when the pass exists.</summary>
        public bool SetPass(int pass) => pass >= 0 && pass < passCount;
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest through a shader. No pixels are kept in render targets, so
        /// this leaves dest as the active render target, as the engine does.</summary>
        public static void Blit(Texture source, RenderTexture dest) { if (dest != null) dest.Create(); RenderTexture.active = dest; }
        /// <summary>
        /// The material and pass are ignored, unlike Unity, which draws through the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => Blit(source, dest);
        public static void SetRenderTarget(RenderTexture rt) { if (rt != null) rt.Create(); RenderTexture.active = rt; }
    }

    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
        static int depth;
        static int mode = -1;

        public static void PushMatrix() => depth++;
        public static void PopMatrix() { if (depth == 0) Debug.LogError("Matrix stack underflow"); else depth--; }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        /// <summary>Clears the active render target; its contents become the colour (the screen keeps none).</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            if (clearColor && RenderTexture.active != null)
                RenderTexture.active.contents = backgroundColor;
        }
        public static void Begin(int mode)
        {
            if (GL.mode >= 0) Debug.LogError("GL.Begin called while already drawing");
            GL.mode = mode;
        }
        public static void End() => mode = -1;
        // Vertices are not rasterised here; the calls are accepted between Begin and End.
        public static void Vertex3(float x, float y, float z) { if (mode < 0) Debug.LogError("GL.Vertex3 outside GL.Begin/End"); }
        public static void Vertex(Vector3 v) => Vertex3(v.x, v.y, v.z);
        public static void TexCoord2(float x, float y) { if (mode < 0) Debug.LogError("GL.TexCoord2 outside GL.Begin/End"); }
        public static void Color(Color c) { if (mode < 0) Debug.LogError("GL.Color outside GL.Begin/End"); }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get => o; set => o = value; }
        public Vector3 direction { get => d; set => d = value.normalized; }
        public Vector3 GetPoint(float distance) => o + d * distance;
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;

        /// <summary>The first enabled camera tagged "MainCamera" in the scene, or null.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
        public static int allCamerasCount => allCameras.Length;

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect => pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f;

        /// <summary>Draws nothing (no renderer here): clears the target to the background colour when the
        /// clear flags say so, which is what a read of the target then gives.</summary>
        public void Render()
        {
            var rt = targetTexture;
            if (rt == null) return;
            rt.Create();
            if (clearFlags == CameraClearFlags.SolidColor) rt.contents = backgroundColor;
            else if (clearFlags == CameraClearFlags.Skybox) rt.contents = new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, 1f);
        }

        // Half extents of the view at distance 1 (perspective) or absolute (orthographic).
        Vector2 Half => orthographic ? new Vector2(orthographicSize * aspect, orthographicSize)
            : new Vector2(Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * aspect, Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad));

        /// <summary>x, y in pixels from the bottom-left of the camera's pixel rect; z: distance along the view.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var h = Half;
            float sx = orthographic ? l.x / h.x : l.x / (l.z * h.x), sy = orthographic ? l.y / h.y : l.y / (l.z * h.y);
            var r = pixelRect;
            return new Vector3(r.x + (sx * 0.5f + 0.5f) * r.width, r.y + (sy * 0.5f + 0.5f) * r.height, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var r = pixelRect;
            var h = Half;
            float nx = ((s.x - r.x) / r.width - 0.5f) * 2f, ny = ((s.y - r.y) / r.height - 0.5f) * 2f;
            var l = orthographic ? new Vector3(nx * h.x, ny * h.y, s.z) : new Vector3(nx * h.x * s.z, ny * h.y * s.z, s.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); var r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
        public Vector3 ViewportToWorldPoint(Vector3 v) { var r = pixelRect; return ScreenToWorldPoint(new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z)); }
        public Ray ScreenPointToRay(Vector3 s)
        {
            var near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            var far = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        // Gizmos are drawn only in the editor's scene view; a player draws none.
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public sealed class Mesh : Object
    {
        [JsonProperty("blendShapes")] List<string> shapes = new List<string>();
        Vector3[] verts = new Vector3[0];

        public Mesh() { }
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        [JsonIgnore] public int vertexCount => verts.Length;
        /// <summary>
        /// normals, uv, triangles and colors hand out the stored array itself, so writes into it
        /// change the mesh. Unity returns a copy on each get.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always 1 in this stub, unlike Unity, which reports the mesh's submesh count.
        /// </summary>
        [JsonIgnore] public int subMeshCount => 1;
        [JsonIgnore] public int blendShapeCount => shapes.Count;

        public string GetBlendShapeName(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= shapes.Count) throw new ArgumentOutOfRangeException(nameof(shapeIndex));
            return shapes[shapeIndex];
        }
        public int GetBlendShapeIndex(string blendShapeName) => shapes.IndexOf(blendShapeName);
        /// <summary>Adds a frame; only the shape's name is kept (there is no skinning here).</summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!shapes.Contains(shapeName)) shapes.Add(shapeName);
        }
        public void ClearBlendShapes() => shapes.Clear();
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        internal Mesh Copy() => new Mesh { name = name + " Instance", verts = (Vector3[])verts.Clone(), normals = (Vector3[])normals.Clone(), uv = (Vector2[])uv.Clone(), triangles = (int[])triangles.Clone(), colors = (Color[])colors.Clone(), bounds = bounds, shapes = new List<string>(shapes) };
        /// <summary>
        /// colors and bounds are kept, unlike Unity's Clear, which removes all vertex data.
        /// </summary>
        public void Clear() { verts = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; shapes.Clear(); }
    }

    public class MeshFilter : Component
    {
        Mesh own;
        public Mesh sharedMesh { get; set; }
        /// <summary>The filter's own copy of the shared mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (own == null && sharedMesh != null) { own = sharedMesh.Copy(); sharedMesh = own; }
                return sharedMesh;
            }
            set { own = value; sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] mats = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Depends only on enabled and active state here. Unity's isVisible is true only when some
        /// camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { mats = new[] { value }; instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; } }

        /// <summary>The renderer's own copies of its shared materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    mats = mats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return (Material[])mats.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }
        public Material material { get { var m = materials; return m.Length > 0 ? m[0] : null; } set => materials = new[] { value }; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] float[] weights = new float[0];

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        /// <summary>The weight (0..100 by convention) last set for the mesh's blend shape, 0 before.</summary>
        public float GetBlendShapeWeight(int index) => index >= 0 && index < weights.Length ? weights[index] : 0f;

        public void SetBlendShapeWeight(int index, float value)
        {
            int count = sharedMesh != null ? sharedMesh.blendShapeCount : 0;
            if (index < 0 || index >= count)
            {
                Debug.LogError("SetBlendShapeWeight: index " + index + " out of range (" + count + " blend shapes)");
                return;
            }
            if (weights.Length < count) Array.Resize(ref weights, count);
            weights[index] = value;
        }
    }
}
