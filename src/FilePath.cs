/*
 * Resolves three folder paths on first use and caches each one in a static string, where an empty
 * value means it has not been computed yet. The data and force-update folders sit two levels above
 * Unity's persistent data path. The assets folder depends on the app's split flag. Backslashes are
 * turned into forward slashes.
 */
using UnityEngine;
using System;
using System.IO;

public class FilePath
{
    static string dataPath = "";
    static string assetsPath = "";
    static string forceUpdatePath = "";
    /// <summary>
    /// Takes AssetsPath's value once during static initialization, after the three fields above
    /// have been set, and is a separate field from then on.
    /// </summary>
    public static string bundlePath = AssetsPath;
    public static string DataPath
    {
        get
        {
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = new DirectoryInfo(string.Format("{0}..\\..\\", Application.persistentDataPath)).FullName.Replace("\\", "/") +
                           "ARLiveData";
            }
            return dataPath;
        }
    }

    public static string AssetsPath
    {
        get
        {
            if (string.IsNullOrEmpty(assetsPath))
            {
                // When split, assets live in an AssetsDir folder three levels above
                // Application.dataPath; otherwise the StreamingAssets folder is used. Both forms
                // end with a slash.
                if (AppMain.AppMain.GetInstance().IsSplit)
                {
                    assetsPath = new DirectoryInfo(string.Format("{0}..\\..\\..\\", Application.dataPath)).FullName.Replace("\\", "/") + "AssetsDir/";
                }
                else
                {
                    assetsPath = Application.streamingAssetsPath + "/";
                }

            }

            return assetsPath;
        }
    }
    
    public static string ForceUpdatePath
    {
        get
        {
            if (string.IsNullOrEmpty(forceUpdatePath))
            {
                forceUpdatePath = new DirectoryInfo(string.Format("{0}..\\..\\", Application.persistentDataPath)).FullName.Replace("\\", "/") + "ForceUpdate";
            }
            return forceUpdatePath;
        }
    }
}
