/*
 * Keeps the single in-memory CustomRoleSet in static fields and moves it to and from
 * CustomRoleSet.json in DataPath with JsonUtility. Json2Instance must run before data is read; on
 * first run it seeds the JSON and role folders from defaultRes, and it leaves data non-null on
 * every path. Instance2Json writes data back, and Reset deletes the files so the next
 * Json2Instance seeds again.
 */
using System;
using UnityEngine;
using System.IO;
using System.Text;
namespace AppMain
{
    public class CustomRoleData
    {
        public static CustomRoleSet data;
        public static bool ifDirty = false;
        public static string selId;
        public static string createId;
        public static bool isLoaded;
        public static CustomRole temp;
        public static string cacheModelAdress;
        public static int version;
        public static void Instance2Json()
        {
            // Exceptions are only logged, so the caller is not told that a save failed.
            try
            {
                string jsonStr = JsonUtility.ToJson(data, true);
                string path = FilePath.DataPath + "/CustomRoleSet.json";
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

                string path = FilePath.DataPath + "/CustomRoleSet.json";
                if (!File.Exists(path))
                {
                    string originalFiles = FilePath.AssetsPath + "defaultRes/CustomRole";
                    string destDir = FilePath.DataPath + "/CustomRole";
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }
                    // The JSON is copied before the folders, so if the folder copy throws, later
                    // runs find the JSON and skip seeding; on this run the catch leaves an empty
                    // set.
                    File.Copy(FilePath.AssetsPath + "defaultRes/CustomRoleSet.json", FilePath.DataPath + "/CustomRoleSet.json");
                    if (Directory.Exists(originalFiles))
                    {
                        LoadUtils.CopyFolder(originalFiles, destDir);
                    }

                }
                if (File.Exists(path))
                {
                    data = JsonUtility.FromJson<CustomRoleSet>(File.ReadAllText(path));
                }
                // When the JSON holds no content, an empty set is used.
                if (data == null)
                {
                    data = new CustomRoleSet();
                }
            }
            catch (Exception e)
            {
                data = new CustomRoleSet();
                Debug.LogError(e.ToString());
            }

        }

        /// <summary>
        /// Only the files are removed; data in memory is untouched until Json2Instance runs again
        /// and reseeds from defaultRes.
        /// </summary>
        public static void Reset()
        {
            string path = FilePath.DataPath + "/CustomRoleSet.json";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            string roleDir = FilePath.DataPath + "/CustomRole";
            if (Directory.Exists(roleDir))
            {
                Directory.Delete(roleDir, true);
            }
        }
        static void CheckVersion()
        {

        }
    }
}
