/*
 * Keeps a hot-key set in HotKeySet.json under FilePath.DataPath and holds the parsed set in the
 * shared static data field. On the first run, Json2Instance copies the bundled default file and
 * creates the HotKey icon folder. It then parses the file and falls back to an empty set whenever
 * parsing yields null or anything throws. Instance2Json writes data back and logs errors instead
 * of throwing. Reset deletes the file and the icon folder, so the next Json2Instance seeds again
 * from the defaults. Each ModelHotKey builds its icon path from its GUID id.
 */
using Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace AppMain
{
    public class HotKeyData
    {
        /// <summary>
        /// Null until Json2Instance runs; Instance2Json serializes whatever this field holds, so
        /// load before saving.
        /// </summary>
        public static ModelHotKeySet data = null;//列表数据
        public static bool modelSetUpdated = false;
        private static bool isLoaded = false;
        public static bool isSetting = false;
        public static int version;
        //内存中的内容保存为文本
        public static void Instance2Json()
        {

            try
            {
                string json = JsonUtility.ToJson(data, true);
                string file_path = FilePath.DataPath + "/HotKeySet.json";
                Debug.Log(file_path);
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
                string file_path = FilePath.DataPath + "/HotKeySet.json";
                if (!File.Exists(file_path))
                {
                    // Copy without overwrite, which cannot collide because the target was just
                    // found missing. The HotKey icon folder is created only on this first-run
                    // path.
                    File.Copy(FilePath.AssetsPath + "defaultRes/HotKeySet.json", file_path);
                    string dir = FilePath.DataPath + "/HotKey";
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }
                // Reads the file whether it was just seeded or already existed; a failed copy has
                // already thrown into the catch.
                if (File.Exists(file_path))
                {
                    string content = File.ReadAllText(file_path);
                    data = JsonUtility.FromJson<ModelHotKeySet>(content);
                }
                // After this check or the catch block, data is never null, so callers can use it
                // without testing.
                if (data == null)
                {
                    data = new ModelHotKeySet();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                data = new ModelHotKeySet();
            }
        }

        /// <summary>
        /// Touches only the disk; the in-memory data is unchanged until Json2Instance reloads the
        /// seeded defaults.
        /// </summary>
        public static void Reset()//还原预置状态
        {
            string filepath = FilePath.DataPath + "/HotKeySet.json";
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
            string dir = FilePath.DataPath + "/HotKey";
            if (Directory.Exists(dir))
            {
                // The recursive delete removes every stored hot-key icon along with the folder.
                Directory.Delete(dir, true);
            }
        }
        //版本检测
        static private void CheckVersion()
        {
        }
    }

    [Serializable]
    public class ModelHotKeySet
    {
        public int version;
        /// <summary>
        /// Starts empty, so a set built with new ModelHotKeySet() in the fallback paths takes
        /// AddItem and FindItem.
        /// </summary>
        public List<ModelHotKey> models = new List<ModelHotKey>();
        /// <summary>
        /// Stored as the enum member's name string so it survives JSON round trips as text.
        /// </summary>
        public string mainKey = MainKeyType.Alt.ToString();
        /// <summary>
        /// Default listened keys; a loaded file replaces this list with its own.
        /// </summary>
        public List<string> keysListener = new List<string>
        {
            "q","w","e","r","a","s","d","f"
        };
        public void AddItem(string name)
        {
            models.Add(new ModelHotKey(name));
        }
        public void AddItem(ModelHotKey model)
        {
            models.Add(model);
        }
        /// <summary>
        /// Removes only the list entry. The icon file stays on disk, so call ClearItemIcon with the
        /// same index before removing.
        /// </summary>
        public void RemoveItem(int index)
        {
            models.RemoveAt(index);
        }
        /// <summary>
        /// Skips a null entry. An index outside the list throws before the null check.
        /// </summary>
        public void ClearItemIcon(int index)
        {
            if (models[index] == null)
                return;
            if (File.Exists(models[index].icon))
            {
                File.Delete(models[index].icon);
            }
        }
        /// <summary>
        /// Linear search by id that returns the first match, or null when no entry has that id.
        /// </summary>
        public ModelHotKey FindItem(string hotKeyId)
        {
            foreach (var item in models)
            {
                if (item.id == hotKeyId)
                {
                    return item;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class ModelHotKey
    {
        public int version;
        public string id = "";
        public string name = "";
        public string keycode;
        public string type = HotKeyType.Action.ToString();
        public string mapId;
        public string icon
        {
            get { return FilePath.DataPath + "/HotKey/" + id + ".png"; }
        }
        /// <summary>
        /// Each new key gets a fresh GUID, so two keys with the same name still get different ids
        /// and different icon files.
        /// </summary>
        public ModelHotKey(string name)
        {
            id = Guid.NewGuid().ToString();
            this.name = name;
        }
    }
}
