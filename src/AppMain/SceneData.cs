/*
 * Keeps the list of background scenes and the last view state in SceneSet.json, with each scene's
 * assets under scenes/<modelAddress>. When the file is missing, Json2Instance copies the bundled
 * list and scene folders. It then parses the file, falls back to an empty set, and runs
 * CheckVersion to bring older files up to version 2. Instance2Json saves the set, and Reset
 * deletes the file and folders. SceneSet refuses to add a scene whose modelAddress is already
 * listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace AppMain
{
    public class SceneData
    {
        public static bool ifDirty = false;  //'变脏'标志
        public static bool ifIsEditing = false;  //是否选中model

        public static bool isLoaded = false;//是否加载
        public static SceneSet data = null;//列表数据
        public static int version = 2;
        //内存中的内容保存为文本
        public static void Instance2Json()
        {

            try
            {
                string json = JsonUtility.ToJson(data, true);
                string file_path = FilePath.DataPath + "/SceneSet.json";
                File.WriteAllText(file_path, json, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }

        //保证列表不丢失
        public static void Json2Instance()
        {
            try
            {
                string file_path = FilePath.DataPath + "/SceneSet.json";
                if (!File.Exists(file_path))
                {
                    string defaultConfigDir = FilePath.AssetsPath + "defaultRes/scenes";
                    string localConfigDir = FilePath.DataPath + "/scenes";
                    if (!Directory.Exists(localConfigDir))
                    {
                        Directory.CreateDirectory(localConfigDir);
                    }
                    // Copied without overwrite to the same path as file_path.
                    File.Copy(FilePath.AssetsPath + "defaultRes/SceneSet.json", FilePath.DataPath + "/SceneSet.json");
                    LoadUtils.CopyFolder(defaultConfigDir, localConfigDir);
                }
                if (File.Exists(file_path))
                {
                    string content = File.ReadAllText(file_path);
                    data = JsonUtility.FromJson<SceneSet>(content);
                }
                if (data == null)
                {
                    data = new SceneSet();
                }
                // Runs after every successful load, including a freshly seeded file, so migrations
                // also apply to the bundled list.
                CheckVersion();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                
            // The error path skips CheckVersion. The new SceneSet starts at version 2, with an
            // empty scenes list and a default cache.
            data = new SceneSet();
            }
        }

        /// <summary>
        /// Needs data to be loaded. Returns the first scene with that name, or null.
        /// </summary>
        public static Scene FindScene(string name)
        {
            return data.scenes.Find(f => f.name == name);
        }

        /// <summary>
        /// Touches only the disk; Json2Instance reseeds and reloads the defaults.
        /// </summary>
        public static void Reset()//还原预置状态
        {
            string filepath = FilePath.DataPath + "/SceneSet.json";
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
            string dir = FilePath.DataPath + "/scenes";
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
        //版本检测
        static private void CheckVersion()
        {
            // Version 0 to 1: adds two bundled backgrounds at list positions 5 and 6 (at the end of
            // a shorter list), copies their folders and saves the result.
            if(data.version == 0)
            {
                var firstScene = new Scene("Acfun04","Acfun04")
                {
                    type = SceneType.Prefab.ToString(),
                    color = Color.white,
                    is3D = false,
                };
                var secondScene = new Scene("Acfun05", "Acfun05")
                {
                    type = SceneType.Prefab.ToString(),
                    color = Color.white,
                    is3D = false,
                };
                // Clamping keeps the insert in range. With 3 scenes, at = 3 and the new scenes
                // land at 3 and 4. With 8 scenes they land at 5 and 6, and the old entries 5 to 7
                // move to 7 to 9.
                int at = Math.Min(5, data.scenes.Count);
                data.scenes.Insert(at,firstScene);
                data.scenes.Insert(at + 1, secondScene);
                {
                    string defaultConfigDir = FilePath.AssetsPath + "defaultRes/scenes/"+firstScene.modelAddress;
                    string localConfigDir = firstScene.dir;
                    if (!Directory.Exists(localConfigDir))
                    {
                        Directory.CreateDirectory(localConfigDir);
                    }
                    // Copies the bundled assets for the inserted scene into its local folder.
                    LoadUtils.CopyFolder(defaultConfigDir, localConfigDir);
                }
                {
                    string defaultConfigDir = FilePath.AssetsPath + "defaultRes/scenes/"+ secondScene.modelAddress;
                    string localConfigDir = secondScene.dir;
                    if (!Directory.Exists(localConfigDir))
                    {
                        Directory.CreateDirectory(localConfigDir);
                    }
                    LoadUtils.CopyFolder(defaultConfigDir, localConfigDir);
                }
                // Keeps the selection on the same scene after the two inserts. Example: sceneIndex
                // 5 becomes 7, while 4 or lower stays as it is.
                if(data.cache.sceneIndex > 4)
                {
                    data.cache.sceneIndex += 2;
                }
                data.version = 1;
                // Saves immediately, so this step does not repeat on the next load.
                Instance2Json();
            }
            if (data.version == 1)
            {
                var translation = data.scenes.Find(f=>f.name == "Translation");
                if (translation != null)
                {
                    // Overwrites the icon with the bundled copy, but only if an icon already
                    // exists locally.
                    if (File.Exists(translation.icon))
                    {
                        File.Copy(FilePath.AssetsPath + "defaultRes/scenes/Translation/icon.png",translation.icon, true);
                    }
                }
                // This step changes the version only in memory; it reaches the file when
                // Instance2Json next runs.
                data.version = 2;
            }
        }
    }

    [Serializable]
    public class SceneSet
    {
        public int version = 2;
        /// <summary>
        /// A set made without a file selects index 0, where ScenesManager puts SolidColor into an
        /// empty list.
        /// </summary>
        public SceneCache cache = new SceneCache { sceneIndex = 0 };
        public List<Scene> scenes = new List<Scene>();
        /// <summary>
        /// Does nothing if any scene already uses this id as its modelAddress. Otherwise the new
        /// scene is appended at the end.
        /// </summary>
        public void AddItem(string name, string id)//增加一个进列表
        {
            foreach (var item in scenes)
            {
                if (item.modelAddress == id)
                {
                    return;
                }
            }
            scenes.Add(new Scene(name, id));
        }
        public void AddItem(Scene scene)//增加一个进列表
        {
            foreach (var item in scenes)
            {
                if (item.modelAddress == scene.modelAddress)
                {
                    return;
                }
            }
            scenes.Add(scene);
        }
        /// <summary>
        /// An index outside the list throws.
        /// </summary>
        public void RemoveItem(int index)//减少一个进列表
        {
            scenes.Remove(scenes[index]);
        }
        /// <summary>
        /// A name that is not found gives index -1, and RemoveAt then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveItem(string name)//减少一个进列表
        {
            int ind = scenes.FindIndex(f => f.name == name);
            scenes.RemoveAt(ind);
        }
    }

    [Serializable]
    public class Scene
    {
        public int version;
        public string name = "未命名";
        public bool is3D;
        public string modelAddress = "";
        public string type = SceneType.Prefab.ToString();
        public Color color = Color.white;
        /// <summary>
        /// This path and the ones below are built from modelAddress.
        /// </summary>
        public string img
        {
            get { return FilePath.DataPath + "/scenes/" + modelAddress + "/back.png"; }
        }
        public string icon
        {
            get { return FilePath.DataPath + "/scenes/" + modelAddress + "/icon.png"; }
        }
        public string dir
        {
            get { return FilePath.DataPath + "/scenes/" + modelAddress; }
        }
        public Scene(string name, string caseid)
        {
            this.name = name;
            this.modelAddress = caseid;
        }
    }

    [Serializable]
    public class SceneCache
    {
        public int roleType = 0;
        public string roleIndex = "2";
        public bool camIsOrt = true;//视角是否正视
        /// <summary>
        /// Default camera position, used until a loaded file replaces it.
        /// </summary>
        public Vector3 camPos = new Vector3(0f, 0.91f, -14.27f);
        /// <summary>
        /// Starts as the identity, as in the bundled SceneSet.json.
        /// </summary>
        public Quaternion camRot = new Quaternion(0, 0, 0, 1);
        public float camSize = 4;
        /// <summary>
        /// SceneSet overrides this default with 0 when it creates its cache.
        /// </summary>
        public int sceneIndex = 2;//内置背景的index
        public int tabIndex = 0;
    }
}
