/*
 * Keeps the in-memory ExpressionSet in static fields and saves or loads it as ExpressionSet.json
 * in DataPath with Newtonsoft.Json. Json2Instance seeds that file and the Expression folders from
 * defaultRes on first run, Instance2Json writes data back, and Reset removes both so the next load
 * seeds again.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using UnityEngine;
namespace AppMain
{
    public class ExpressionData
    {
        /// <summary>
        /// Starts as an empty set, so code that reads it before Json2Instance finds empty lists.
        /// </summary>
        public static ExpressionSet data = new ExpressionSet();
        public static int version;
        public static int editingIndex = -1;
        public static void Instance2Json()
        {
            // Errors are only logged; the caller is not told that the save failed.
            try
            {
                string jsonStr = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);
                string path = FilePath.DataPath + "/ExpressionSet.json";
                Debug.Log(path);
                File.WriteAllText(path, jsonStr, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }

        }

        public static void Json2Instance()
        {
            try
            {
                string path = FilePath.DataPath + "/ExpressionSet.json";
                if (!File.Exists(path))
                {
                    // On first run, copies the expression folders and then the bundled JSON, so a
                    // failed folder copy is tried again. A missing source throws and falls back to
                    // an empty set.
                    string originalFiles = FilePath.AssetsPath + "defaultRes/Expression";
                    string destDir = FilePath.DataPath + "/Expression";
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }
                    LoadUtils.CopyFolder(originalFiles, destDir);
                    File.Copy(FilePath.AssetsPath + "defaultRes/ExpressionSet.json", FilePath.DataPath + "/ExpressionSet.json");
                }
                if (File.Exists(path))
                {
                    data = JsonConvert.DeserializeObject<ExpressionSet>(File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                // A failed copy or parse leaves data as a new empty set, discarding what was
                // loaded before.
                Debug.LogError(e.ToString());
                data = new ExpressionSet();
            }
        }

        /// <summary>
        /// Only the files are removed; data in memory keeps its contents until Json2Instance runs
        /// again.
        /// </summary>
        public static void Reset()
        {
            string path = FilePath.DataPath + "/ExpressionSet.json";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            string dir = FilePath.DataPath + "/Expression";
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
        static void CheckVersion()
        {

        }
    }
}
