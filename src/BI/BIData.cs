namespace BI
{
    using System;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// The analytics counter kept between runs in BIData.json under the save folder: each report
    /// carries biClientIncreaseId as its client_increment_id, and AutoIncrease moves it on.
    /// </summary>
    [Serializable]
    public class BIData
    {
        public static BIData data;

        public long biClientIncreaseId;

        public static void Json2Instance(string savePath)
        {
            try
            {
                string path = savePath + "/BIData.json";
                data = File.Exists(path) ? JsonUtility.FromJson<BIData>(File.ReadAllText(path)) : null;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                data = null;
            }
            if (data == null)
            {
                data = new BIData();
            }
        }

        public static void AutoIncrease(string savePath)
        {
            data.biClientIncreaseId++;
            try
            {
                File.WriteAllText(savePath + "/BIData.json", JsonUtility.ToJson(data));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
