/*
 * Keeps application settings in SettingSet.json behind static properties. The set loads lazily:
 * the first property access calls Json2Instance. Each setter writes only when the new value
 * differs from the stored one, and then saves the whole set at once. A missing or unreadable file
 * yields a Setting with the constructor defaults. Nothing is copied from bundled resources, and
 * the file first appears on the first changed value.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace AppMain
{
    public class SettingData
    {
        /// <summary>
        /// Never assigned in this class, so every new set gets version 0.
        /// </summary>
        private static int version;
        private static SettingSet data = null;
        /// <summary>
        /// Loads on first use. Instance2Json reads the field, not this property, so calling it
        /// before any property access saves without loading.
        /// </summary>
        private static SettingSet Data
        {
            get
            {
                if (data == null)
                {
                    Json2Instance();
                }
                return data;
            }
        }

        public static string ScreenShotPath
        {
            get { return Data.setting.screenShotPath; }
            set
            {
                // Skips the save when nothing changed; strings are compared by value, so assigning
                // the same path writes nothing.
                if (value != Data.setting.screenShotPath)
                {
                    Data.setting.screenShotPath = value;
                    Instance2Json();
                }
            }
        }
        public static string RecordPath
        {
            get { return Data.setting.recordPath; }
            set
            {
                if (value != Data.setting.recordPath)
                {
                    Data.setting.recordPath = value;
                    Instance2Json();
                }
            }
        }
        public static int AAIndex
        {
            get { return Data.setting.aaIndex; }
            set
            {
                if (value != Data.setting.aaIndex)
                {
                    Data.setting.aaIndex = value;
                    Instance2Json();
                }
            }
        }
        public static int FPSIndex
        {
            get { return Data.setting.fpsIndex; }
            set
            {
                if (value != Data.setting.fpsIndex)
                {
                    Data.setting.fpsIndex = value;
                    Instance2Json();
                }
            }
        }
        public static int CameraIndex
        {
            get { return Data.setting.cameraIndex; }
            set
            {
                if (value != Data.setting.cameraIndex)
                {
                    Data.setting.cameraIndex = value;
                    Instance2Json();
                }
            }
        }
        public static int CameraResolutionIndex
        {
            get { return Data.setting.cameraResolutionIndex; }
            set
            {
                if (value != Data.setting.cameraResolutionIndex)
                {
                    Data.setting.cameraResolutionIndex = value;
                    Instance2Json();
                }
            }
        }
        public static int ResolutoinIndex
        {
            get { return Data.setting.resolutionIndex; }
            set
            {
                if (value != Data.setting.resolutionIndex)
                {
                    Data.setting.resolutionIndex = value;
                    Instance2Json();
                }
            }
        }
        public static int EyeLevelIndex
        {
            get { return Data.setting.eyeLevelIndex; }
            set
            {
                if (value != Data.setting.eyeLevelIndex)
                {
                    Data.setting.eyeLevelIndex = value;
                    Instance2Json();
                }
            }
        }
        public static bool CropEnable
        {
            get { return Data.setting.cropEnable; }
            set
            {
                if (value != Data.setting.cropEnable)
                {
                    Data.setting.cropEnable = value;
                    Instance2Json();
                }
            }
        }
        public static bool AutoWinkEnable
        {
            get { return Data.setting.autoWinkEnable; }
            set
            {
                if (value != Data.setting.autoWinkEnable)
                {
                    Data.setting.autoWinkEnable = value;
                    Instance2Json();
                }
            }
        }
        public static bool CameraShowEnable
        {
            get { return Data.setting.cameraShowEnable; }
            set
            {
                if (value != Data.setting.cameraShowEnable)
                {
                    Data.setting.cameraShowEnable = value;
                    Instance2Json();
                }
            }
        }
        //内存中的内容保存为文本
        public static void Instance2Json()
        {

            try
            {
                string json = JsonUtility.ToJson(data, true);
                string file_path = FilePath.DataPath + "/SettingSet.json";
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
                string file_path = FilePath.DataPath + "/SettingSet.json";
                if (!File.Exists(file_path))
                {
                    // Kept only when no file exists; otherwise the parse below replaces it.
                    data = new SettingSet(version);
                }
                if (File.Exists(file_path))
                {
                    string content = File.ReadAllText(file_path);
                    data = JsonUtility.FromJson<SettingSet>(content);
                }
                if (data == null)
                {
                    data = new SettingSet(version);
                }
                // Runs only on the successful path; the catch block builds a new set without it.
                CheckVersion();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                data = new SettingSet(version);
            }
        }
        //版本检测
        static private void CheckVersion()
        {
        }
    }

    [Serializable]
    public class SettingSet
    {
        public int version;
        public Setting setting;
        /// <summary>
        /// Builds a fresh Setting with the constructor defaults alongside the given version.
        /// </summary>
        public SettingSet(int ver)
        {
            version = ver;
            setting = new Setting();
        }
    }
    [Serializable]
    public class Setting
    {
        public string screenShotPath;
        public string recordPath;
        public int aaIndex;
        public int fpsIndex;
        public int cameraIndex;
        public int cameraResolutionIndex;
        public int resolutionIndex;
        public int eyeLevelIndex;
        public bool cropEnable;
        public bool autoWinkEnable;
        public bool cameraShowEnable;
        public Setting()
        {
            // Defaults to the user's Pictures and Videos folders, with the platform's separator
            // at the end.
            screenShotPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + Path.DirectorySeparatorChar;
            recordPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + Path.DirectorySeparatorChar;
            // Default choice indexes, whose meaning depends on the lists that read them.
            aaIndex = 2;
            fpsIndex = 1;
            cameraIndex = 0;
            cameraResolutionIndex = 0;
            // resolutionIndex is 0 only on the Windows player; every other platform, the editor
            // included, gets 1.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                resolutionIndex = 0;
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                resolutionIndex = 1;
            }
            else
                resolutionIndex = 1;
            eyeLevelIndex = 1;
            cropEnable = false;
            autoWinkEnable = false;
            cameraShowEnable = true;
        }
    }
}
