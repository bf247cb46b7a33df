// Stand-in for the engine's UnityEngine.SceneManagement: there are no scene files. Loading a scene (at the end
// of the frame, as the engine does) destroys the current scene's objects that are not DontDestroyOnLoad, then
// the player's sceneBuilder hook creates the new scene's root objects, then sceneLoaded is raised.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(int index, string name) { buildIndex = index; this.name = name; }
        public int buildIndex { get; }
        public string name { get; }
        public bool isLoaded => IsValid();
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() => World.roots.Where(t => !t.gameObject.m_DontDestroy).Select(t => t.gameObject).ToArray();
    }

    public static class SceneManager
    {
        // set by the player: the names of the scenes in build order, and the builder of a scene's root objects
        public static string[] sceneNames = new string[0];
        public static Action<int> sceneBuilder;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static Scene s_Active;
        static readonly List<KeyValuePair<int, AsyncOperation>> s_Pending = new List<KeyValuePair<int, AsyncOperation>>();

        public static int sceneCountInBuildSettings => sceneNames.Length;
        public static int sceneCount => s_Active.IsValid() ? 1 : 0;
        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int i = Array.FindIndex(sceneNames, n => n == sceneName || n.EndsWith("/" + sceneName));
            if (i < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return LoadSceneAsync(i);
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || (sceneNames.Length > 0 && sceneBuildIndex >= sceneNames.Length))
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation { progress = 0.9f };
            s_Pending.Add(new KeyValuePair<int, AsyncOperation>(sceneBuildIndex, op));
            return op;
        }

        // end of frame: loads in request order; one held back by allowSceneActivation = false holds the later ones
        internal static void ProcessLoads()
        {
            while (s_Pending.Count > 0 && s_Pending[0].Value.allowSceneActivation)
            {
                var p = s_Pending[0];
                s_Pending.RemoveAt(0);
                foreach (var r in World.roots.ToList()) if (!r.gameObject.m_DontDestroy) Object.DestroyImmediate(r.gameObject);
                s_Active = new Scene(p.Key, p.Key < sceneNames.Length ? sceneNames[p.Key] : "Scene" + p.Key);
                sceneBuilder?.Invoke(p.Key);
                p.Value.Complete();
                sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single);
            }
        }

        internal static void ResetState() { s_Pending.Clear(); s_Active = default; sceneLoaded = null; }
    }
}
