/*
 * Reads the bundled version file at FilePath.AssetsPath plus "Version/version.json", a JSON object
 * whose ClientVersion and ResVersion entries become an AppVersion and a ResVersion. The callback
 * is invoked synchronously with both values, or with two nulls when the file does not exist; a
 * null callback is logged and nothing is read.
 */
using LitJson;
using System;
using System.IO;
using UnityEngine;



namespace ObsaTo
{
    public static class ResVersionFileReaderAndWriter
    {
        static string versionName = "Version/version.json";

        public static void ReadResVerisonAssetFile(Action<AppVersion, ResVersion> callBack)
        {
            if (callBack == null)
            { 
                Debug.LogError("ReadResVerisonAssetFile Error:callBack is null");
                return;
            }
            string filePath = FilePath.AssetsPath + versionName;
            if (File.Exists(filePath))
            {
                JsonData data = JsonMapper.ToObject(new JsonReader(File.ReadAllText(filePath)));
                // A ClientVersion that AppVersion cannot parse, or a ResVersion that is not an
                // integer, throws here and the callback is never invoked.
                AppVersion appVersion = new AppVersion(data["ClientVersion"].ToString());
                ResVersion resVersion = new ResVersion(int.Parse((data["ResVersion"].ToString())));
                Debug.Log("ReadResVerisonAssetFile:" + appVersion.AppVersionStr + ","
                    + resVersion.ResVersionStr);

                    if (callBack != null)
                {
                    callBack.Invoke(appVersion, resVersion);
                }
            }
            else
            {
                Debug.Log(string.Format("local res version file is not exist path:{0}",
                    filePath));
                if (callBack != null)
                {
                    // Two nulls signal a missing file; AppVersionManager then keeps its current
                    // values.
                    callBack.Invoke(null, null);
                }
            }
          
        }
    }
}
