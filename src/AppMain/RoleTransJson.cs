/*
 * Stores each role's position, angles and size, keyed by id, in RoleTransSet.json. No bundled
 * default exists: a missing file yields an empty set in memory, and the file is created only when
 * Instance2Json runs. A null parse result or an exception also yields an empty set. FindRoleTrans
 * and RemoveItem look entries up by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace AppMain
{
    [Serializable]
    public class RoleTransSet
    {
        public List<RoleTrans> roleTranss = new List<RoleTrans>();
        public int version;
        public void AddItem(string id, Vector3 pos, Vector3 ang, float size)
        {
            // No duplicate check is made, so an id can appear twice; lookups by id find the first
            // entry.
            roleTranss.Add(new RoleTrans() { id = id, playerPos = pos, playerAng = ang, playerSize = size });
        }
        public void AddItem(RoleTrans RoleTrans)
        {
            roleTranss.Add(RoleTrans);
        }
        public void RemoveItem(int index)
        {
            roleTranss.Remove(roleTranss[index]);
        }
        public void RemoveItem(string id)
        {
            // FindIndex returns -1 when no entry has the id, and RemoveAt(-1) then throws
            // ArgumentOutOfRangeException.
            int ind = roleTranss.FindIndex(f => f.id == id);
            roleTranss.RemoveAt(ind);
        }
    }
    [Serializable]
    public class RoleTrans
    {
        public int version;
        public string id;
        public Vector3 playerPos = Vector3.zero;
        public Vector3 playerAng = Vector3.zero;
        /// <summary>
        /// Default scale for a role with no saved transform.
        /// </summary>
        public float playerSize = 4;
    }
    public class RoleTransJson
    {
        public static bool ifDirty = false;  //'变脏'标志
        public static bool ifIsEditing = false;  //是否选中model

        public static bool isLoaded = false;//是否加载
        public static RoleTransSet data = null;//列表数据
        public static int version;
        //内存中的内容保存为文本
        public static void Instance2Json()
        {
            try
            {
                string json = JsonUtility.ToJson(data, true);

                string file_path = FilePath.DataPath + "/RoleTransSet.json";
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
                string file_path = FilePath.DataPath + "/RoleTransSet.json";
                if (!File.Exists(file_path))
                {
                    // With no file, the check below is false and this empty set stays.
                    data = new RoleTransSet();
                }
                if (File.Exists(file_path))
                {
                    string content = File.ReadAllText(file_path);
                    data = JsonUtility.FromJson<RoleTransSet>(content);
                }
                if (data == null)
                {
                    data = new RoleTransSet();
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                data = new RoleTransSet();
            }
        }
        public static RoleTrans FindRoleTrans(string id)
        {
            // Needs Json2Instance to have run. Returns null when no entry has the id.
            return data.roleTranss.Find(f => f.id == id);
        }
        //版本检测
        static private void CheckVersion()
        {

        }
    }
}
