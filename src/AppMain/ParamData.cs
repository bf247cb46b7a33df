/*
 * Keeps named sets of model tuning parameters in ParamSet.json. On the first run, Json2Instance
 * copies the bundled file, then parses it into the static data field and falls back to an empty
 * set on a null result or any exception. Instance2Json writes data back. Json2Instance_default
 * parses a single ModelParam from a separate bundled template and returns null on failure.
 * ModelParam.Clone deep-copies a parameter set through a JSON round trip.
 */
using Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace AppMain
{
    public class ParamData
    {
        public static ModelParamSet data = null;//列表数据
        public static bool modelSetUpdated = false;
        private static bool isLoaded = false;
        public static int version;
        //内存中的内容保存为文本
        public static void Instance2Json()
        {

            try
            {
                string json = JsonUtility.ToJson(data, true);
                string file_path = FilePath.DataPath + "/ParamSet.json";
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
                string file_path = FilePath.DataPath + "/ParamSet.json";
                if (!File.Exists(file_path))
                {
                    // Copied without overwrite to the same path as file_path.
                    File.Copy(FilePath.AssetsPath + "defaultRes/ParamSet.json", FilePath.DataPath + "/ParamSet.json");
                }
                if (File.Exists(file_path))
                {
                    string content = File.ReadAllText(file_path);
                    data = JsonUtility.FromJson<ModelParamSet>(content);
                    // Set as soon as the file is read, before the null check, so it is true even
                    // when parsing yields null.
                    isLoaded = true;
                }
                if (data == null)
                {
                    data = new ModelParamSet();
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                data = new ModelParamSet();
            }
        }
        /// <summary>
        /// Returns a fresh object on each call, or null on any read or parse error, so callers must
        /// check the result.
        /// </summary>
        public static ModelParam Json2Instance_default()
        {
            try
            {
                string content = File.ReadAllText(FilePath.AssetsPath + "defaultRes/ParamSet_default.json");
                return JsonUtility.FromJson<ModelParam>(content);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                return null;
            }
        }
    }

    [Serializable]
    public class ModelParamSet
    {
        public int version;
        /// <summary>
        /// Starts empty, so the set made on the fallback path takes AddItem and FindItem.
        /// </summary>
        public List<ModelParam> models = new List<ModelParam>();
        public void AddItem(string name)
        {
            models.Add(new ModelParam(name));
        }
        /// <summary>
        /// An index outside the list throws.
        /// </summary>
        public void RemoveItem(int index)
        {
            models.Remove(models[index]);
        }
        /// <summary>
        /// Returns the first entry whose name matches exactly, or null if none does.
        /// </summary>
        public ModelParam FindItem(string paramname)
        {
            foreach (var item in models)
            {
                if (item.name == paramname)
                {
                    return item;
                }
            }
            return null;
        }
        //版本检测
        static private void CheckVersion()
        {
        }

    }

    [Serializable]
    public class ModelParam
    {
        public int version;
        public string name = "默认";
        /// <summary>
        /// Non-zero defaults for the head motion ranges; the hair and mouth values start at 0.
        /// </summary>
        public float rotateLR = 5;
        public float swingLR = 10;
        public float leanForward = 5;
        public float leanBack = 5;
        public float hair_1;
        public float hair_2;
        public float hair_3;
        public float mouth_1;
        public float jawopen;
        public float mouth_2;
        public int mouth_3;
        public float mouth_4;
        public ModelParam(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Serializing and parsing back copies every public field into a new object, so edits to
        /// the clone leave the original unchanged.
        /// </summary>
        public ModelParam Clone() {
            return JsonUtility.FromJson<ModelParam>(JsonUtility.ToJson(this, true));
        }

    }
}
