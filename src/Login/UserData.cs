/*
 * Keeps the user record in the static field data and persists it as base64-encoded, pretty-printed
 * JSON in User.json under FilePath.DataPath. Json2Instance must run before data is read, as
 * LoginPanel does, and Instance2Json writes the current state back after a login.
 */
using Login;
using UnityEngine;
using System.IO;
using System.Text;
using System;

namespace Login
{
    public class UserData
    {
        public static UserSet data;

        public static void Instance2Json()
        {

            try
            {
                // Base64 of the UTF-8 JSON is what goes to disk, so the file cannot be read as
                // plain JSON.
                string dataStr = JsonUtility.ToJson(data, true);
                string dataStrBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataStr));
                // Creates the folder when missing; any write error is only logged.
                Directory.CreateDirectory(FilePath.DataPath);
                File.WriteAllText(FilePath.DataPath + "/User.json", dataStrBase64, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public static void Json2Instance()
        {
            try
            {
                string path = FilePath.DataPath + "/User.json";
                // A missing file yields an empty set whose user is null, which sends LoginPanel to
                // the code-login panel.
                if (!File.Exists(path))
                {
                    data = new UserSet();
                }

                if (File.Exists(path))
                {
                    string dataStrBase64 = File.ReadAllText(path);
                    byte[] outputb = Convert.FromBase64String(dataStrBase64);
                    string s = Encoding.UTF8.GetString(outputb);

                    data = JsonUtility.FromJson<UserSet>(s);
                }
            }
            catch (Exception e)
            {
                // Bad base64, a bad JSON string or an IO error all log and reset to an empty set.
                Debug.LogError(e);
                data = new UserSet();
            }
        }
    }

    [Serializable]
    public class UserSet
    {
        public User user;
    }

    [Serializable]
    public class User
    {
        public string account;
        public string id;
        public string name;
        public string token;
        public string avatar;
        public string loginTime;//上次登录时间
        public string loginType;//vercode扫码
        /// <summary>
        /// Starts true, so a new record turns on auto-login unless a panel sets it from its toggle.
        /// </summary>
        public bool auto = true;//自动登录
    }

}
