/*
 * Switches the backdrop between 2D scene entries from SceneData, each drawn by BackgroundCanvas
 * from a back.png, and a 3D stage built from five Resources prefabs. The index one past the last
 * scene entry stands for the 3D stage, which is how is3dScene decides. Each ActiveScene call
 * reloads the scene data, makes sure a SolidColor entry exists at the front of the list, and
 * re-subscribes to role changes. A change to a Live2D or Custom role while the stage is showing
 * switches to scene 0. curScenes holds the stage instances, which are destroyed before a new scene
 * is shown.
 */
using Live2D.Cubism.Framework.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace AppMain
{
    public class ScenesManager : MonoBehaviour
    {
        /// <summary>
        /// Stage instances in a fixed order: MusicPlayer, Stage, Visualizer, Back Screen, and the
        /// camera rig at position 4.
        /// </summary>
        static List<GameObject> curScenes=new List<GameObject>();
        /// <summary>
        /// -1 means no scene has been shown yet; a value equal to the scene count means the 3D
        /// stage.
        /// </summary>
        public static int curIndex = -1;
        static string curName;
        private static void init()
        {
            SceneData.Json2Instance();
            CheckPrefabScene();
            // init runs on every ActiveScene call, so the handler is taken off before it is
            // subscribed again and fires once per role change.
            RoleManager.OnRoleTypeChanged -= OnRoleTypeChanged;
            RoleManager.OnRoleTypeChanged += OnRoleTypeChanged;
        }

        private static void OnRoleTypeChanged(RoleType roleType)
        {
            // Default, VRM and Null roles may stay on the 3D stage; any other role type forces
            // scene 0.
            if(is3dScene() && !(roleType == RoleType.Default || roleType == RoleType.VRM || roleType == RoleType.Null))
            {
                ActiveScene(0);
            }
        }

        /// <summary>
        /// changed is false only when the SolidColor entry had to be created, and only then is the
        /// list written back. The new entry goes to index 0, which shifts every other scene up by
        /// one and moves the 3D stage index up with the count.
        /// </summary>
        private static void CheckPrefabScene()
        {
            bool changed = true;
            if (SceneData.FindScene("SolidColor") == null)
            {
                string source = FilePath.AssetsPath + "defaultRes/scenes/SolidColor";
                string dest = FilePath.DataPath + "/scenes/SolidColor";
                if (!Directory.Exists(dest))
                {
                    Directory.CreateDirectory(dest);
                }
                LoadUtils.CopyFolder(source, dest);
                Scene scene = new Scene("SolidColor", "SolidColor") { type = SceneType.Prefab.ToString(), is3D = false, color = Color.green };
                SceneData.data.scenes.Insert(0, scene);
                changed = false;
            }
            if (!changed)
            {
                SceneData.Instance2Json();
            }
        }
        public static bool is3dScene()
        {
            // Example: with 4 scene entries, indexes 0 to 3 are 2D backgrounds and 4 is the 3D
            // stage.
            return curIndex == SceneData.data.scenes.Count;
        }
        public static void ActiveScene(int index)
        {
            // Repeating the current index returns before anything is reloaded. curIndex is set
            // before init, so the 3D test below uses the list as init leaves it, including a
            // freshly inserted SolidColor entry.
            if (index == curIndex)
                return;
            curIndex = index;
            init();
            if (is3dScene())
            {
                foreach (var g in curScenes)
                {
                    UnityEngine.Object.DestroyImmediate(g);
                }
                curScenes.Clear();
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/MusicPlayer")) as GameObject);
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/Stage")) as GameObject);
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/Visualizer")) as GameObject);
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/Back Screen")) as GameObject);
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/Back Screen Camera Rig")) as GameObject);
                // The rig's CameraSwitcher is told to follow the transform named J_Bip_C_Head.
                curScenes[4].GetComponentInChildren<CameraSwitcher>().targetName = "J_Bip_C_Head";

            }
            else if (index < SceneData.data.scenes.Count)
            {
                foreach (var g in curScenes)
                {
                    UnityEngine.Object.DestroyImmediate(g);
                }
                curScenes.Clear();
                var sd = SceneData.data.scenes[index];
                // The background comes from back.png in the scene's folder under the data path.
                // When it fails to load, the stage objects are already gone and the previous
                // background image stays.
                Texture2D t = LoadUtils.loadTexture(FilePath.DataPath + "/scenes/" + sd.modelAddress + "/back.png", true);
                if (t)
                {
                    BackgroundCanvas.setImage(t, sd.color);
                }

            }
        }

        /// <summary>
        /// Unlike the index overload, a repeated name is not skipped, so the current scene is
        /// rebuilt.
        /// </summary>
        public static void ActiveScene(string name)
        {
            curName = name;
            init();
            // A known name becomes the current index, so the 3D stage is left for it. An unknown
            // name keeps the index, and with it the 3D stage when that is showing.
            int found = SceneData.data.scenes.FindIndex(f => f.name == name);
            if (found != -1)
                curIndex = found;
            if (is3dScene())
            {
                foreach (var g in curScenes)
                {
                    UnityEngine.Object.DestroyImmediate(g);
                }
                curScenes.Clear();
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/MusicPlayer")) as GameObject);
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/Stage")) as GameObject);
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/Visualizer")) as GameObject);
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/Back Screen")) as GameObject);
                curScenes.Add(UnityEngine.Object.Instantiate(Resources.Load("newscene/Back Screen Camera Rig")) as GameObject);
                curScenes[4].GetComponentInChildren<CameraSwitcher>().targetName = "J_Bip_C_Head";

            }
            else
            {
                var sd = SceneData.FindScene(name);
                foreach (var g in curScenes)
                {
                    UnityEngine.Object.DestroyImmediate(g);
                }
                curScenes.Clear();
                // An unknown name while a 2D scene shows removes the stage objects and leaves the
                // background untouched.
                if (sd == null)
                    return;
                Texture2D t = LoadUtils.loadTexture(FilePath.DataPath + "/scenes/" + sd.modelAddress + "/back.png", true);
                if (t)
                {
                    BackgroundCanvas.setImage(t, sd.color);
                }
            }
        }



        /// <summary>
        /// Returns true regardless of the current scene.
        /// </summary>
        public static bool CurSenceIs2D()
        {
            return true;
        }
    }
}
