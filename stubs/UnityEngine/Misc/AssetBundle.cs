// Stand-in for the engine's AssetBundle: a bundle file is JSON listing its assets (name, type; see
// notes/VIEWS.md), each loaded as a blank placeholder of its type, cached per bundle and name. Also the
// blank placeholders that Resources and views use for art that does not exist here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class Placeholders
    {
        /// <summary>Resolves a type name ("UnityEngine.Texture2D", "Texture2D", "AnimationClip") across loaded assemblies.</summary>
        internal static Type FindType(string name)
        {
            var t = Type.GetType(name) ?? typeof(Object).Assembly.GetType(name) ?? typeof(Object).Assembly.GetType("UnityEngine." + name);
            if (t != null) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if ((t = a.GetType(name)) != null) return t;
            return null;
        }

        /// <summary>A blank object of the type, named: an 8x8 transparent texture, a sprite over one,
        /// a material with a blank shader, an empty prefab GameObject... Null for components and non-assets.</summary>
        internal static Object Create(Type t, string name)
        {
            Object o;
            if (t == null || typeof(Component).IsAssignableFrom(t) || !typeof(Object).IsAssignableFrom(t) || t.IsAbstract && t != typeof(Texture)) return null;
            if (t == typeof(Texture2D) || t == typeof(Texture)) o = new Texture2D(8, 8);
            else if (t == typeof(Sprite)) o = Sprite.Create(new Texture2D(8, 8) { name = name }, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
            else if (t == typeof(RenderTexture)) o = new RenderTexture(8, 8, 0);
            else if (t == typeof(Shader)) return Shader.Find(name);
            else if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (t == typeof(GameObject)) o = new GameObject(name, false, false);
            else o = (Object)Activator.CreateInstance(t, true);
            o.name = name;
            return o;
        }
    }

    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);
        readonly string path;
        readonly List<JObject> entries;
        readonly Dictionary<JObject, Object> cache = new Dictionary<JObject, Object>();

        AssetBundle(string path, List<JObject> entries) { this.path = path; this.entries = entries; name = Path.GetFileName(path); }

        /// <summary>Null when the file is missing or not a bundle, or when the same file is already loaded (engine rule, with an error).</summary>
        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            string full = Path.GetFullPath(path);
            if (loaded.TryGetValue(full, out var prev) && prev != null)
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            return Parse(File.ReadAllBytes(path), full);
        }

        public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0) => Parse(binary, null);

        static AssetBundle Parse(byte[] data, string full)
        {
            List<JObject> list;
            try
            {
                var root = JObject.Parse(System.Text.Encoding.UTF8.GetString(data ?? new byte[0]));
                list = (root["assets"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            }
            catch (JsonException)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + full + "'.");
                return null;
            }
            var b = new AssetBundle(full ?? "memory", list);
            if (full != null) loaded[full] = b;
            return b;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0, ulong offset = 0)
        {
            var b = LoadFromFile(path, crc, offset);
            return new AssetBundleCreateRequest(b);
        }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0) => new AssetBundleCreateRequest(LoadFromMemory(binary, crc));

        public static AssetBundle[] GetAllLoadedAssetBundles() => loaded.Values.Where(b => b != null).ToArray();

        static string N(JObject e) => (string)e["name"] ?? "";
        static Type T(JObject e) => Placeholders.FindType((string)e["type"] ?? "UnityEngine.Object");

        // The asset's name, or a path ending in it, with or without the extension, any case.
        static bool Matches(JObject e, string query)
        {
            if (query == null) return false;
            string n = N(e), q = query.Replace('\\', '/');
            string file = q.Substring(q.LastIndexOf('/') + 1);
            return string.Equals(n, q, StringComparison.OrdinalIgnoreCase) || string.Equals(n, file, StringComparison.OrdinalIgnoreCase)
                || string.Equals(n, Path.GetFileNameWithoutExtension(file), StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(n), Path.GetFileNameWithoutExtension(file), StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(Path.GetExtension(n));
        }

        Object Get(JObject e)
        {
            if (cache.TryGetValue(e, out var o) && o != null) return o;
            var type = T(e);
            if (type == typeof(GameObject) && e["tree"] is JObject tree)
                o = ViewLoader.BuildPrefab(tree, path);
            else
            {
                o = Placeholders.Create(type, N(e));
                if (o != null && e["data"] is JObject data)
                    JsonConvert.PopulateObject(data.ToString(), o);
            }
            return cache[e] = o;
        }

        void CheckLoaded() { if (!loaded.ContainsValue(this) && path != "memory") throw new InvalidOperationException("This AssetBundle has been unloaded."); }

        public bool Contains(string name) => entries.Any(e => Matches(e, name));
        public string[] GetAllAssetNames() => entries.Select(e => N(e).ToLowerInvariant()).ToArray();

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        /// <summary>The first listed asset matching the name whose type is the asked type (or derives from it); null when none.</summary>
        public Object LoadAsset(string name, Type type)
        {
            CheckLoaded();
            if (name == null) throw new ArgumentNullException(nameof(name));
            var e = entries.FirstOrDefault(x => Matches(x, name) && T(x) != null && type.IsAssignableFrom(T(x)));
            return e == null ? null : Get(e);
        }

        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
        public Object[] LoadAllAssets(Type type)
        {
            CheckLoaded();
            return entries.Where(x => T(x) != null && type.IsAssignableFrom(T(x))).Select(Get).Where(o => o != null).ToArray();
        }

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var a = LoadAsset(name, type); return new AssetBundleRequest(a == null ? new Object[0] : new[] { a }); }
        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest(LoadAllAssets());

        /// <summary>Unloads the bundle; with unloadAllLoadedObjects its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            foreach (var k in loaded.Where(p => p.Value == this).Select(p => p.Key).ToList()) loaded.Remove(k);
            if (unloadAllLoadedObjects)
                foreach (var o in cache.Values) if (o != null) DestroyImmediate(o, true);
            cache.Clear();
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in loaded.Values.ToList()) b?.Unload(unloadAllObjects); }
    }

    /// <summary>Completes on the next frame (the load itself is immediate here).</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] all;
        internal AssetBundleRequest(Object[] all) : base(() => true) { this.all = all; }
        public Object asset => all.FirstOrDefault();
        public Object[] allAssets => all;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle b) : base(() => true) { assetBundle = b; }
        public AssetBundle assetBundle { get; }
    }
}
