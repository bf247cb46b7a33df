/*
 * Checks a server for an app upgrade and, when one is offered, launches an external updater.
 * SendMessage gathers device, version and user fields into a form and posts them through
 * SendPostHttpResponse to the test or online host. The host depends on whether Update.txt exists
 * under FilePath.DataPath. LitJson maps the JSON reply onto ForceUpdateInfo, and if canUpgrade is
 * set, StartProcess turns the chosen UpdateInfo into a quoted command line for update.exe before
 * the callback runs. An exception inside that try hands the callback an empty ForceUpdateInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;
using UnityEngine;

namespace ForceUpdate
{
    public class ForceUpdateConfig
    {
        public const string app_product_name = "FENTARO_APP.LIVE.PC";
        public const string app_language = "zh-CN";
        public const string request_test_url = "https://test.update.example";
        public const string request_online_url = "https://api.update.example";
        public const string request_contentType = "application/x-www-form-urlencoded";
        public const string request_method = "POST";
        public const string app_channel = "FentaRo";
    }

    public class UpdateInfo{
        public string version;
        public int versionCode;
        public string downloadUrl;
        public string title;
        public string message;
        public bool useMarket;
        public bool forceUpdate;
        public bool silentUpdate;
    }

    /// <summary>
    /// LitJson fills these public fields by name; a default instance, as passed on failure, has
    /// canUpgrade false and both entries null.
    /// </summary>
    public class ForceUpdateInfo
    {
        public int result;
        public UpdateInfo releaseInfo;
        public UpdateInfo betaInfo;
        public bool canUpgrade;

        public bool IsForceUpdate(){
           return (betaInfo!=null && betaInfo.forceUpdate) || (releaseInfo!=null && releaseInfo.forceUpdate);
        }

        public bool IsCanUpdate(){
            return canUpgrade;
        }

        public bool IsSilentUpdate(){
            return (betaInfo!=null && betaInfo.silentUpdate) || (releaseInfo!=null && releaseInfo.silentUpdate);
        }

        /// <summary>
        /// Prefers the beta entry and falls back to release, so it returns null only when both are
        /// absent.
        /// </summary>
        public UpdateInfo UpdateInfo(){
            return betaInfo == null ? releaseInfo : betaInfo;
        }
    }

    public class ForceUpdateManager{

        private bool IsTestMode(){
            return File.Exists(FilePath.DataPath + "/Update.txt");
        }

        private string GetRequestUrl(){
            return IsTestMode() ? ForceUpdateConfig.request_test_url : ForceUpdateConfig.request_online_url;
        }

        public string UserId
        {
            get
            {
                // Stays empty when no user data is loaded, and SendMessage then leaves authorId
                // out of the request.
                string userID = "";
                if (Login.UserData.data != null && Login.UserData.data.user != null)
                {
                    userID = Login.UserData.data.user.id;
                }

                return userID;
            }
        }

        public void SendMessage(Action<ForceUpdateInfo> callback){
            Dictionary<string, string> data = new Dictionary<string, string>();
            if(!UserId.Equals("")){
                data.Add("authorId",UserId);
            }
            data.Add("appver", AppManager.AppVersion.CurrentAppVersion.AppVersionStr);
            data.Add("kpn", ForceUpdateConfig.app_product_name);
            data.Add("kpf", "WINDOWS_PC");
            data.Add("c",ForceUpdateConfig.app_channel);
            data.Add("did",SystemInfo.deviceUniqueIdentifier);
            data.Add("language", ForceUpdateConfig.app_language);

            string url = GetRequestUrl() + "/rest/zt/appsupport/checkupgrade";
            // On a request error this holds the exception's message instead of a reply, and it is
            // handed to the JSON parser below like any other text.
            string response = SendPostHttpResponse(url, data);
            Debug.Log("ForceUpdateManager SendMessage response:" + response);

            try
            {
                ForceUpdateInfo updateInfo = LitJson.JsonMapper.ToObject<ForceUpdateInfo>(response);
                // The updater is launched before the callback, so the callback runs after
                // update.exe has been started or its launch error logged.
                if(updateInfo.IsCanUpdate()){
                    StartProcess(updateInfo);
                }
                
                callback.Invoke(updateInfo);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                callback.Invoke(new ForceUpdateInfo());
            }
        }


        private void StartProcess(ForceUpdateInfo forceUpdateInfo){
            UpdateInfo updateInfo = forceUpdateInfo.UpdateInfo();

            // Turns the data folder plus two parent steps into an absolute path with forward
            // slashes; update.exe is then looked for one level above it.
            string updateDir = new DirectoryInfo($"{Application.dataPath}..\\..\\").FullName.Replace("\\", "/");
            string updateFilePath = string.Format("{0}{1}", updateDir, "../update.exe");
            if(!Directory.Exists(FilePath.ForceUpdatePath)){
                Directory.CreateDirectory(FilePath.ForceUpdatePath);
            }

            Dictionary<string,string> args = new Dictionary<string, string>();
            args.Add("-d",updateInfo.downloadUrl);
            args.Add("-c",AppManager.AppVersion.CurrentAppVersion.AppVersionStr);
            args.Add("-n",updateInfo.version);
            args.Add("-r",updateInfo.message);
            args.Add("-a",FilePath.ForceUpdatePath);
            // The silent, force and -l switches carry no value; QuoteArgument returns the empty
            // string unchanged, so they appear bare, such as -s.
            if(updateInfo.silentUpdate){
                args.Add("-s", "");
            }

            if(updateInfo.forceUpdate){
                args.Add("-f", "");
            }
            args.Add("-l", "");
            
            StringBuilder builder = new StringBuilder();
            foreach(var key in args.Keys){
                // Each pair adds a space, the key, a space and the quoted value, so version abc
                // becomes -n "abc".
                builder.AppendFormat(" {0} {1}", key, QuoteArgument(args[key]));
            }

            Debug.Log("update exe:" + updateFilePath);
            Debug.Log("update params:"+ builder.ToString() + "\n");
            try
            {
                System.Diagnostics.Process.Start(updateFilePath, builder.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Quotes a value under the Windows command-line rules. Backslashes are doubled only before
        /// a quote or the closing quote, and each quote gets one more backslash. a"b becomes
        /// "a\"b", and C:\dir\ becomes "C:\dir\\" so the trailing backslash does not escape the
        /// closing quote. Null and empty values come back as they are, unquoted.
        /// </summary>
        private static string QuoteArgument(string value){
            if(string.IsNullOrEmpty(value)){
                return value;
            }
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach(char ch in value){
                if(ch == '\\'){
                    backslashes++;
                    continue;
                }
                quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(ch);
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Posts the parameters as an ASCII form body and returns the reply read with the system
        /// default encoding; any exception is caught and its message returned in place of the
        /// reply.
        /// </summary>
        public string SendPostHttpResponse(string url, Dictionary<string, string> parameters)
        {
            string responseStr = string.Empty;
            try{
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                if (request != null)
                {
                    request.Method = ForceUpdateConfig.request_method;
                    request.ContentType = ForceUpdateConfig.request_contentType;
                    Stream requestStream = request.GetRequestStream();

                    if (parameters != null && parameters.Count > 0)
                    {
                        StringBuilder buffer = new StringBuilder();
                        // i only counts up on the first key, marking that later pairs need a
                        // leading &, so {a:1, b:2} gives a=1&b=2.
                        int i = 0;
                        foreach (string key in parameters.Keys)
                        {
                            if (i > 0)
                            {
                                buffer.AppendFormat("&{0}={1}", key, parameters[key]);
                            }
                            else
                            {
                                buffer.AppendFormat("{0}={1}", key, parameters[key]);
                                i++;
                            }
                        }
                        byte[] data = Encoding.ASCII.GetBytes(buffer.ToString());

                        requestStream.Write(data, 0, data.Length);
                        Debug.Log("ForceUpdateManager SendMessage request url:" + url + ",params:" + buffer.ToString());
                    }
                    // The body stream is closed before GetResponse sends the request; with no
                    // parameters an empty body is posted.
                    requestStream.Close();
                
                    using (HttpWebResponse response =(HttpWebResponse)request.GetResponse())
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default))
                        {
                            responseStr = reader.ReadToEnd();
                        }
                    }
                }
            }catch(Exception e){
                return e.Message;
            }
            return responseStr;
        }
       
    }
}
