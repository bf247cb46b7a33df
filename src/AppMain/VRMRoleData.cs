/*
 * Keeps the list of VRM roles in VRMRoleSet.json, with each role's files under VRM/<modelAddress>.
 * When the list file is missing, Json2Instance copies the bundled VRM folders and then the bundled
 * list. It then parses the file into the static data field and falls back to an empty set on a
 * null result or any exception. Instance2Json saves the set and Reset deletes the file and
 * folders. VRMRoleSet inserts new roles at the front, and backItem returns the last one.
 */
using Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace AppMain
{
    public class VRMRoleData
    {
        /// <summary>
        /// Shared static flags read and set by other code; nothing in this class changes them.
        /// </summary>
        public static bool ifDirty = false;  //'变脏'标志
        public static bool ifIsEditing = false;  //是否选中model
        /// <summary>
        /// Starts at -1, before any role is selected.
        /// </summary>
        public static int editingIndex = -1;
        public static bool isLoaded = false;//是否加载
        public static VRMRoleSet data = null;//列表数据
        public static int version;
        //内存中的内容保存为文本
        public static void Instance2Json()
        {

            try
            {
                string json = JsonUtility.ToJson(data, true);
                string file_path = FilePath.DataPath + "/VRMRoleSet.json";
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
                string file_path = FilePath.DataPath + "/VRMRoleSet.json";
                if (!File.Exists(file_path))
                {
                    string defaultConfigDir = FilePath.AssetsPath + "defaultRes/VRM";
                    string localConfigDir = FilePath.DataPath + "/VRM";
                    if (!Directory.Exists(localConfigDir))
                    {
                        Directory.CreateDirectory(localConfigDir);
                    }
                    // This runs only when VRMRoleSet.json is missing. It is copied after the
                    // folders, so a failed folder copy is tried again at the next start.
                    LoadUtils.CopyFolder(defaultConfigDir, localConfigDir);
                    // Copied without overwrite to the same path as file_path.
                    File.Copy(FilePath.AssetsPath + "defaultRes/VRMRoleSet.json", FilePath.DataPath + "/VRMRoleSet.json");
                }
                if (File.Exists(file_path))
                {
                    string content = File.ReadAllText(file_path);
                    data = JsonUtility.FromJson<VRMRoleSet>(content);
                }
                // Every path through this method leaves data non-null.
                if (data == null)
                {
                    data = new VRMRoleSet();
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                data = new VRMRoleSet();
            }
        }

        /// <summary>
        /// Clears only the disk; call Json2Instance afterwards to reseed and reload the bundled
        /// roles.
        /// </summary>
        public static void Reset()//还原预置状态
        {
            string filepath = FilePath.DataPath + "/VRMRoleSet.json";
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
            string dir = FilePath.DataPath + "/VRM";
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
    public class VRMRoleSet
    {
        public int version;
        /// <summary>
        /// Starts empty, so the set made after a fallback takes backItem and AddItem.
        /// </summary>
        public List<VRMRole> roles = new List<VRMRole>();
        /// <summary>
        /// Returns the last entry, or null when the list is empty. Because AddItem inserts at index
        /// 0, adding to a non-empty list never changes which role is returned here.
        /// </summary>
        public VRMRole backItem
        {
            get {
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
        /// a fresh GUID id and goes to the front. Example: with [A("x")], AddItem("C","y") gives
        /// [C, A].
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
            roles.Insert(0, new VRMRole(name, modelAddress) { id = Guid.NewGuid().ToString() });
        }
        /// <summary>
        /// This overload inserts at the front without any duplicate check.
        /// </summary>
        public void AddItem(VRMRole role)//增加一个进列表
        {
            roles.Insert(0, role);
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
    public class VRMRole
    {
        public string id;
        public string name = "未命名";
        public string modelAddress = "";
        public RuntimeConfig runtimeConfigInfo;
        /// <summary>
        /// This path and the ones below are built from modelAddress.
        /// </summary>
        public string vrm
        {
            get { return FilePath.DataPath + "/VRM/" + modelAddress + "/model.vrm"; }
        }
        public string icon
        {
            get { return FilePath.DataPath + "/VRM/" + modelAddress + "/icon.png"; }
        }
        public string dir
        {
            get { return FilePath.DataPath + "/VRM/" + modelAddress; }
        }
        /// <summary>
        /// Leaves id unset; the string overload of AddItem is what assigns a GUID.
        /// </summary>
        public VRMRole(string name, string caseid)
        {
            this.name = name;
            modelAddress = caseid;
        }
    }


}
