/*
 * Keeps the list of Live2D roles in Live2DRoleSet.json, with each role's files under
 * live2D/<modelAddress>. When the list file is missing, Json2Instance first copies the bundled
 * live2D folders and then the bundled list. It then parses the file into the static data field and
 * falls back to an empty set on a null result or any exception. Instance2Json saves the set and
 * Reset deletes the file and folders. Live2DRoleLoader builds a scene object from a model3.json
 * and keeps the parsed json so that release can clear its textures.
 */
using Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace AppMain
{
    public class Live2DRoleData
    {
        /// <summary>
        /// Shared static flags read and set by other code; nothing in this class changes them.
        /// </summary>
        public static bool ifDirty = false;  //'变脏'标志
        public static bool ifIsEditing = false;  //是否选中model
        /// <summary>
        /// Starts at -1, before any role is selected.
        /// </summary>
        public static int editingIndex = -1;    //选中的model index
        public static bool isLoaded = false;//是否加载
        public static Live2DRoleSet data = null;//列表数据
        public static int version;
        //内存中的内容保存为文本
        public static void Instance2Json()
        {

            try
            {
                string json = JsonUtility.ToJson(data, true);
                string file_path = FilePath.DataPath + "/Live2DRoleSet.json";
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
                string file_path = FilePath.DataPath + "/Live2DRoleSet.json";
                if (!File.Exists(file_path))
                {
                    string defaultConfigDir = FilePath.AssetsPath + "defaultRes/live2D";
                    string localConfigDir = FilePath.DataPath + "/live2D";
                    if (!Directory.Exists(localConfigDir))
                    {
                        Directory.CreateDirectory(localConfigDir);
                    }
                    // The list is copied after the model folders, so a failed folder copy is tried
                    // again at the next start.
                    LoadUtils.CopyFolder(defaultConfigDir, localConfigDir);
                    // The target is the same path as file_path, and it is copied without
                    // overwrite.
                    File.Copy(FilePath.AssetsPath + "defaultRes/Live2DRoleSet.json", FilePath.DataPath + "/Live2DRoleSet.json");
                }
                if (File.Exists(file_path))
                {
                    string content = File.ReadAllText(file_path);
                    data = JsonUtility.FromJson<Live2DRoleSet>(content);
                }
                // Every path through this method leaves data non-null.
                if (data == null)
                {
                    data = new Live2DRoleSet();
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                data = new Live2DRoleSet();
            }
        }

        /// <summary>
        /// Clears only the disk; call Json2Instance afterwards to reseed and reload the bundled
        /// roles.
        /// </summary>
        public static void Reset()//还原预置状态
        {
            string filepath = FilePath.DataPath + "/Live2DRoleSet.json";
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
            string dir = FilePath.DataPath + "/live2D";
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
        //版本检测
        static private void CheckVersion()
        {
        }
    }

    [Serializable]
    public class Live2DRoleSet
    {
        public int version;
        /// <summary>
        /// Starts empty, so the set made by the fallback in Json2Instance takes backItem and
        /// AddItem.
        /// </summary>
        public List<Live2DRole> roles = new List<Live2DRole>();
        /// <summary>
        /// Returns the last entry, or null when the list is empty. Because AddItem inserts at index
        /// 0, adding to a non-empty list never changes which role is returned here.
        /// </summary>
        public Live2DRole backItem
        {
            get
            {
                if (roles.Count == 0)
                {
                    return null;
                }
                int lastInd = roles.Count - 1;
                return roles[lastInd];
            }
        }
        /// <summary>
        /// Skips the add when any role already uses this modelAddress. Otherwise the new role gets
        /// a fresh GUID id and goes to the front. Example: with [A("x")], AddItem("B","x") changes
        /// nothing, and AddItem("C","y") gives [C, A].
        /// </summary>
        public void AddItem(string name, string modelAddress)//增加一个进列表
        {
            foreach (var item in roles)
            {
                if (item.modelAddress == modelAddress)
                {
                    return;
                }
            }
            roles.Insert(0, new Live2DRole(name, modelAddress) { id = Guid.NewGuid().ToString() });
        }
        /// <summary>
        /// This overload has no duplicate check and ignores a null role.
        /// </summary>
        public void AddItem(Live2DRole role)//增加一个进列表
        {
            if (role != null)
            {
                roles.Insert(0, role);
            }
        }
        /// <summary>
        /// An index outside the list throws.
        /// </summary>
        public void RemoveItem(int index)//减少一个进列表
        {
            roles.Remove(roles[index]);
        }

    }

    [Serializable]
    public class Live2DRole
    {
        public int version;
        public string id;
        public string name = "未命名";
        public string modelAddress = "";
        /// <summary>
        /// The per-role blendshape mapping, saved inside the role's JSON entry.
        /// </summary>
        public RuntimeConfig runtimeConfigInfo;
        /// <summary>
        /// This path and the ones below are built from modelAddress, so changing it moves every
        /// file this role points to.
        /// </summary>
        public string json
        {
            get { return FilePath.DataPath + "/live2D/" + modelAddress + "/main.model3.json"; }
        }
        public string motions
        {
            get { return FilePath.DataPath + "/live2D/" + modelAddress + "/motions"; }
        }
        public string icon
        {
            get { return FilePath.DataPath + "/live2D/" + modelAddress + "/icon.png"; }
        }
        public string dir
        {
            get { return FilePath.DataPath + "/live2D/" + modelAddress; }
        }
        /// <summary>
        /// Leaves id unset; the string overload of AddItem is what assigns a GUID.
        /// </summary>
        public Live2DRole(string name, string caseid)
        {
            this.name = name;
            this.modelAddress = caseid;
        }
    }

    public class Live2DRoleLoader
    {
        /// <summary>
        /// Holds only the most recently loaded model json, which is what release acts on.
        /// </summary>
        private static Live2D.Cubism.Framework.Json.CubismModel3Json res;
        /// <summary>
        /// Parses the model3.json at path, builds the model, attaches live2Ddrive and scales it by
        /// 7. It returns the model's transform.
        /// </summary>
        public static Transform loadModel(string path)
        {
            res = Live2D.Cubism.Framework.Json.CubismModel3Json.LoadAtPath(path);
            var ins = res.ToModel(true);
            GameObject go = ins.gameObject;
            go.AddComponent<live2Ddrive>();
            go.transform.localScale = Vector3.one * 7;
            return go.transform;
        }

        public static void release()
        {
            // Does nothing before the first load. res is not cleared afterwards, so a later
            // release calls clearTex on the same json again.
            if (res != null)
            {
                res.clearTex();
            }
        }

    }
}
