/*
 * Talks to a remote reconstruction service over HTTP: it registers for an API key and secret,
 * uploads a local file as base64 inside a JSON body, queries processing progress and downloads
 * result files to disk. The static fields hold the key, secret, timestamp and sign that every
 * signed call sends, and getApiKey fills them, so it must run before a parameter dictionary is
 * built. Each call picks staging or production by checking for a marker file, which also adds a
 * cookie header. Asynchronous uploads report through OnDownLoadCompleted, and HttpDownload
 * instances report through their state and error fields, which callers poll.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;

public class HttpHelper
{
    /// <summary>
    /// Filled from the register response "key:secret". An empty apikey means registration has not
    /// succeeded yet, and getProgress uses that to decide whether to register first.
    /// </summary>
    static string apikey="";
    static string seckey = "";
    /// <summary>
    /// Milliseconds since the Unix epoch, taken at each getApiKey call and sent with every signed
    /// request. pre_timestamp receives a copy of it.
    /// </summary>
    static ulong timestamp = 0L;
    static ulong pre_timestamp = 0;
    static string sign = "";
    /// <summary>
    /// Called with the parsed SendPSD and "succeed" on success, or with null and an error message
    /// on failure. It can run on the thread that completes the response rather than Unity's main
    /// thread, so handlers that touch Unity objects have to pass work back to the main thread.
    /// </summary>
    public static Action<SendPSD, string> OnDownLoadCompleted = null;
    /// <summary>
    /// Body parameters are joined as key=value with '&amp;' and no escaping, then encoded as ASCII.
    /// For example, {caseId:"7", api_key:"k"} becomes "caseId=7&amp;api_key=k". The counter i only
    /// moves from 0 to 1, so it works as a first-item flag. Any exception, including a WebException
    /// for a non-success status, is logged and turns into null.
    /// </summary>
    public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters)
    {
        try
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            if (request != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Referer = "https://livetool.example";
                // The marker file is checked on every request, so staging mode can be switched on
                // or off while the program runs.
                if(IsPsdEnvStaging)
                {
                    request.Headers.Add("cookie", "<STAGING_COOKIE>");
                }

                // GetRequestStream opens the connection. The body has to be written and the stream
                // closed before GetResponse, which sends the request and waits for the reply.
                Stream reqStream = request.GetRequestStream();
                if (parameters != null && parameters.Count != 0)
                {
                    StringBuilder buffer = new StringBuilder();
                    int i = 0;
                    foreach (var key in parameters.Keys)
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
                    reqStream.Write(data, 0, data.Length);
                }
                reqStream.Close();
                // The response is returned still open. The caller must read and dispose it, for
                // example through GetResponseString.
                return request.GetResponse() as HttpWebResponse;
            }
            else
                return null;
        }
        catch (Exception e)
        {
            Debug.LogError("[HttpWebResponse.CreatePostHttpResponse] error:" + e.Message);
            return null;
        }        
    }
    /// <summary>
    /// Does the same as the overload above, but with a caller-chosen referer and extra headers. It
    /// has no try/catch, so connection failures and error statuses reach the caller as exceptions
    /// instead of null.
    /// </summary>
    public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters,
                                    string referer, IDictionary<string, string> headers = null)
    {
        HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
        if (request != null)
        {
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Referer = referer;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> item in headers)
                {
                    request.Headers.Add(item.Key, item.Value);
                }
            }
            Stream reqStream = request.GetRequestStream();
            if (parameters != null && parameters.Count != 0)
            {
                StringBuilder buffer = new StringBuilder();
                int i = 0;
                foreach (var key in parameters.Keys)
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
                reqStream.Write(data, 0, data.Length);
            }
            reqStream.Close();
            return request.GetResponse() as HttpWebResponse;
        }
        else
            return null;
    }

    /// <summary>
    /// Parameters go into the query string starting with '?', so url must not already contain a
    /// query. For example, url plus {api_key:"k", sign:"s"} gives url?api_key=k&amp;sign=s. The
    /// whole file is read into memory and sent as base64, which is about 4/3 of its size, inside
    /// the JSON field psdStr.
    /// </summary>
    public static HttpWebResponse CreatePostHttpResponseJson(string url, string filepath, IDictionary<string, string> parameters)
    {
        if (parameters != null && parameters.Count != 0)
        {
            StringBuilder buffer = new StringBuilder();
            int i = 0;
            foreach (var key in parameters.Keys)
            {
                if (i > 0)
                {
                    buffer.AppendFormat("&{0}={1}", key, parameters[key]);
                }
                else
                {
                    buffer.AppendFormat("?{0}={1}", key, parameters[key]);
                    i++;
                }
            }
            url += buffer.ToString();
        }
        try
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            if (request != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Referer = "https://livetool.example";
                if (IsPsdEnvStaging)
                {
                    request.Headers.Add("cookie", "<STAGING_COOKIE>");
                }
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    //json postdata
                    FileStream fs = File.OpenRead(filepath); //OpenRead
                    // The length is cast to int, so the file size has to fit in an int for the
                    // buffer allocation.
                    int filesize = (int)fs.Length;
                    byte[] content = new byte[filesize];
                    fs.Read(content, 0, filesize);
                    fs.Close();
                    string base64Str = System.Convert.ToBase64String(content);

                    // Base64 output holds no quotes or backslashes, so plain concatenation
                    // produces valid JSON without escaping.
                    string json = "{\"psdStr\":\"" + base64Str +"\"}";
                    streamWriter.Write(json);
                }
                return request.GetResponse() as HttpWebResponse;
            }
            else
                return null;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }

    }

    /// <summary>
    /// Builds the same request as CreatePostHttpResponseJson but does not wait for the reply.
    /// RespCallback later parses it and raises OnDownLoadCompleted. Failures before the request is
    /// sent, such as a missing file or a refused connection, raise the event at once with a network
    /// error prefix.
    /// </summary>
    public static void AsyncPostJson(string url, string filepath, IDictionary<string, string> parameters)
    {
        if (parameters != null && parameters.Count != 0)
        {
            StringBuilder buffer = new StringBuilder();
            int i = 0;
            foreach (var key in parameters.Keys)
            {
                if (i > 0)
                {
                    buffer.AppendFormat("&{0}={1}", key, parameters[key]);
                }
                else
                {
                    buffer.AppendFormat("?{0}={1}", key, parameters[key]);
                    i++;
                }
            }
            url += buffer.ToString();
        }
        // The logged URL includes the full query string with the parameters.
        Debug.Log("AsyncPostJson:Url:" + url);
        try
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            if (request != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Referer = "https://livetool.example";
                if (IsPsdEnvStaging)
                {
                    request.Headers.Add("cookie", "<STAGING_COOKIE>");
                }

                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    //json postdata
                    FileStream fs = File.OpenRead(filepath); //OpenRead
                    int filesize = (int)fs.Length;
                    byte[] content = new byte[filesize];
                    fs.Read(content, 0, filesize);
                    fs.Close();
                    string base64Str = System.Convert.ToBase64String(content);

                    string json = "{\"psdStr\":\"" + base64Str + "\"}";
                    streamWriter.Write(json);
                }

                // The request itself is passed as the state object so that RespCallback can call
                // EndGetResponse on it.
                request.BeginGetResponse(new AsyncCallback(RespCallback), request);
            }
        }
        catch (Exception e)
        {
            OnDownLoadCompleted?.Invoke(null, "网络错误：" + e.Message);
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// EndGetResponse throws for connection failures and non-success statuses. Those exceptions,
    /// and any thrown while parsing, go to OnDownLoadCompleted with a null result and the exception
    /// message.
    /// </summary>
    public static void RespCallback(IAsyncResult asynchronousResult)
    {
        try
        {
            HttpWebRequest request = asynchronousResult.AsyncState as HttpWebRequest;
            if (request != null)
            {
                HttpWebResponse response = request.EndGetResponse(asynchronousResult) as HttpWebResponse;
                if (response != null)
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader myStreamReader = new StreamReader(responseStream))
                        {
                            SendPSD result = SendPSD.fromJson(myStreamReader.ReadToEnd());
                            OnDownLoadCompleted?.Invoke(result, "succeed");
                        }
                    }
                }
            }
        }
        catch (Exception wex)
        {
            OnDownLoadCompleted?.Invoke(null, wex.Message);
            Debug.LogError("网络错误：" + wex.ToString());
        }
    }

    /// <summary>
    /// Runs the blocking AsyncPostResponse on a task so the awaiting caller does not block. The
    /// result is the response body; it is "" if the request failed after the body was sent, and
    /// null if it failed before that.
    /// </summary>
    public async static Task<string> GetAsyncResponse(string url, IDictionary<string, string> parameters,
                                    string referer, IDictionary<string, string> headers = null) {

        var task = Task.Factory.StartNew(() =>
        {
             return AsyncPostResponse(url, parameters, referer, headers);
        });
        await task;
        return task.Result;
    }
    
    /// <summary>
    /// Sends the same form POST as the header-taking overload, then spins until the response
    /// callback sets isfinish. The callback catches its own errors and leaves res at "", so the
    /// loop always ends once the callback has run.
    /// </summary>
    static string AsyncPostResponse(string url, IDictionary<string, string> parameters,
                                    string referer, IDictionary<string, string> headers = null)
    {
        try
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            if (request != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Referer = referer;
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> item in headers)
                    {
                        request.Headers.Add(item.Key, item.Value);
                    }
                }

                Stream reqStream = request.GetRequestStream();
                if (parameters != null && parameters.Count != 0)
                {
                    StringBuilder buffer = new StringBuilder();
                    int i = 0;
                    foreach (var key in parameters.Keys)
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
                    reqStream.Write(data, 0, data.Length);
                }
                reqStream.Close();

                string res = "";
                bool isfinish = false;
                // The lambda captures res and isfinish. Volatile.Write publishes the flag after
                // res is assigned, and the Volatile.Read in the loop then sees both the flag and
                // the final res value from the callback thread.
                request.BeginGetResponse(new AsyncCallback((IAsyncResult result) => {
                    try
                    {
                        WebResponse response = request.EndGetResponse(result) as HttpWebResponse;
                        if (response != null)
                        {
                            using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                    res = streamReader.ReadToEnd();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex.ToString());
                    }
                    System.Threading.Volatile.Write(ref isfinish, true);
                }),request);

                // This empty loop keeps a CPU core busy until the callback runs. GetAsyncResponse
                // moves it off the caller's thread.
                do {
                }while(!System.Threading.Volatile.Read(ref isfinish));
                 
                return res;
            }
            else
                return null;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
    }

    /// <summary>
    /// An empty postDataStr adds no '?'. For example, HttpGet(u, "a=1") requests u?a=1 and
    /// HttpGet(u, "") requests u. Returns the body decoded as UTF-8, or null after logging any
    /// failure.
    /// </summary>
    public static string HttpGet(string Url, string postDataStr)
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + (postDataStr == "" ? "" : "?") + postDataStr);
            request.Method = "GET";
            request.ContentType = "text/html;charset=UTF-8";            
            request.Referer = "https://livetool.example";
            if (IsPsdEnvStaging)
            {
                request.Headers.Add("cookie", "<STAGING_COOKIE>");
            }
            Stream responseStream = request.GetResponse().GetResponseStream();

            StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
            string retString = streamReader.ReadToEnd();

            streamReader.Close();
            responseStream.Close();
            return retString;

        }
        catch (Exception e)
        {
            Debug.LogError("[HttpGet] error: " + e.ToString());
            return null;
        }
    }

    /// <summary>
    /// Reads the whole body as UTF-8. The using block disposes the response stream once it has been
    /// read.
    /// </summary>
    public static string GetResponseString(HttpWebResponse webresponse)
    {
        using (Stream s = webresponse.GetResponseStream())
        {
            StreamReader reader = new StreamReader(s, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Computes an HMAC-SHA256 of message keyed by secret, with both ASCII-encoded, and returns it
    /// base64-encoded. A null secret is treated as empty.
    /// </summary>
    static string CreateToken(string message, string secret)
    {
        secret = secret ?? "";
        Encoding encoding = new ASCIIEncoding();
        byte[] keyByte = encoding.GetBytes(secret);
        byte[] messageBytes = encoding.GetBytes(message);
        using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(keyByte))
        {
            return Convert.ToBase64String(hmacsha256.ComputeHash(messageBytes));
        }
    }

    /// <summary>
    /// Evaluated on every access by checking the file system, so it also decides the base address
    /// in Ip and the cookie header on each request.
    /// </summary>
    public static bool IsPsdEnvStaging{
        get{
            return File.Exists(FilePath.DataPath + "/PsdStaging.txt");
        }
    }
    /// <summary>
    /// Base address for every API path in this class, chosen afresh on each read from the staging
    /// flag.
    /// </summary>
    public static string Ip{
        get{
            if(!IsPsdEnvStaging){
                return "https://ai-api.example";
            }
            else{
                return "https://staging-api.example";
            }
        }
    }

    /// <summary>
    /// Registers with a GET and expects the body "key:secret". For example, "abc:xyz" gives apikey
    /// "abc" and seckey "xyz". If HttpGet returns null or "", the earlier key and secret stay as
    /// they were, but the timestamp and sign are still reset.
    /// </summary>
    public static void getApiKey() {
        string url = Ip + "/belridex/api/register";
        // Milliseconds elapsed since 1970-01-01 UTC, truncated to a ulong. The value is taken
        // before the register request is sent.
        timestamp = (UInt64)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds;
        var retString = HttpGet(url,"");
        if (!string.IsNullOrEmpty(retString))
        {
            apikey = retString.Split(':')[0];
            seckey = retString.Split(':')[1];
        }
         pre_timestamp = timestamp;
         sign = "123";
    }

    /// <summary>
    /// Registers only when no key is held yet, then posts caseId with the credentials. If
    /// registration fails or the POST returns null, it returns a locally built GetProgress with
    /// code 1, succ 0 and an error message, so callers get a failure object instead of null in
    /// these two cases.
    /// </summary>
    public static GetProgress getProgress(string caseId)
    {
        if (string.IsNullOrEmpty(apikey))
        {
            getApiKey();
        }
        if (string.IsNullOrEmpty(apikey))
        {
            Debug.Log("出错了,可能是由于您的网络环境差、不稳定或安全软件禁止访问网络，您可在网络好时或关闭安全软件再重新访问网络。");
            GetProgress respmsg = new GetProgress();
            respmsg.code = 1;
            respmsg.data = new GetProgress_body();
            respmsg.data.succ = 0;
            respmsg.data.errorMsg = "出错了,可能是由于您的网络环境差、不稳定或安全软件禁止访问网络，您可在网络好时或关闭安全软件再重新访问网络。";
            return respmsg;
        }
        string url_progress = Ip + "/belridex/api/virtual/reconstruct/progress";
        IDictionary<string, string> param = new Dictionary<string, string>();
        param.Add("caseId", caseId);
        param.Add("api_key", apikey);
        param.Add("timestamp", timestamp.ToString());
        param.Add("sign", sign);
        // This overload catches its own errors and returns null, which is why null is the failure
        // test here.
        HttpWebResponse response=CreatePostHttpResponse(url_progress, param);
        if(response==null)
        {
            Debug.Log("出错了,可能是由于您的网络环境差、不稳定或安全软件禁止访问网络，您可在网络好时或关闭安全软件后重试。");
            GetProgress respmsg = new GetProgress();
            respmsg.code = 1;
            respmsg.data = new GetProgress_body();
            respmsg.data.succ = 0;
            respmsg.data.errorMsg = "出错了,可能是由于您的网络环境差、不稳定或安全软件禁止访问网络，您可在网络好时或关闭安全软件后重试。";
            return respmsg;
        }
        string respjson = GetResponseString(response);
        return GetProgress.fromJson(respjson);
    }
    /// <summary>
    /// Registers again before every upload, so the timestamp sent is fresh. Unlike getProgress, it
    /// returns null when the upload request fails.
    /// </summary>
    public static SendPSD sendPsd(string path)
    {
        getApiKey();

        string url_upload = Ip + "/belridex/api/virtual/reconstruct/upload/file";
        IDictionary<string, string> param = new Dictionary<string, string>();
        param.Add("api_key", apikey);
        param.Add("timestamp", timestamp.ToString());
        param.Add("sign", sign);

        HttpWebResponse response = CreatePostHttpResponseJson(url_upload, path, param);
        if (response == null)
        {
            Debug.Log("出错了,可能是由于您的网络环境差、不稳定或安全软件禁止访问网络，您可在网络好时或关闭安全软件后重试。");
            return null;
        }

        string respjson = GetResponseString(response);
        return SendPSD.fromJson(respjson);

    }
    // 异步上传文件
    public static void SendPsdToServer(string path)
    {
        // Builds the same parameters as sendPsd but returns at once. The parsed result, or an
        // error, arrives later through OnDownLoadCompleted.
        try
        {
            getApiKey();

            string url_upload = Ip + "/belridex/api/virtual/reconstruct/upload/file";
            IDictionary<string, string> param = new Dictionary<string, string>();
            param.Add("api_key", apikey);
            param.Add("timestamp", timestamp.ToString());
            param.Add("sign", sign);

            HttpHelper.AsyncPostJson(url_upload, path, param);
        }
        catch (Exception e)
        {
            OnDownLoadCompleted?.Invoke(null, "网络错误：" + e.Message);
            Debug.LogError(e.ToString());
        }

    }

    /// <summary>
    /// Carries the request, response, stream and read buffers from BeginGetResponse or BeginRead
    /// into their callbacks. DownloadAsyn sets only m_request, and the callbacks fill the rest.
    /// </summary>
    public class RequestState
    {
        const int m_buffetSize = 1024;
        public StringBuilder m_requestData;
        public byte[] m_bufferRead;
        public HttpWebRequest m_request;
        public HttpWebResponse m_response;
        public System.IO.Stream m_streamResponse;
        public RequestState()
        {
            m_bufferRead = new byte[m_buffetSize];  //预读1024
            m_requestData = new StringBuilder(""); //预读
            m_request = null;
            m_streamResponse = null;
        }
    }

    /// <summary>
    /// Downloads a server path, appended to Ip, to a local file. DownloadSync blocks and returns an
    /// error message or null. An instance started with DownloadAsyn runs in the background and
    /// exposes progress through state and error, which callers poll.
    /// </summary>
    public  class HttpDownload
    {
        /// <summary>
        /// Returns null on success, or the exception message on failure. The param dictionary is
        /// empty, so the loop appends nothing and the request URL is just Ip followed by url.
        /// </summary>
        static public string DownloadSync (string url, string file)
        {
            try
            {
                getApiKey();
                string url_download = HttpHelper.Ip + url;
                IDictionary<string, string> param = new Dictionary<string, string>();
                StringBuilder buffer = new StringBuilder();
                foreach (var key in param.Keys)
                {
                    buffer.AppendFormat("&{0}={1}", key, param[key]);
                }
                url = url_download + buffer.ToString();
                //通过HttpWebRequest获取远程连接
                HttpWebRequest remote_conn = (HttpWebRequest)WebRequest.Create(url); 
                remote_conn.Method = "GET";
                remote_conn.ContentType = "application/x-www-form-urlencoded";
                remote_conn.Referer = "https://livetool.example";
                if (IsPsdEnvStaging)
                {
                    remote_conn.Headers.Add("cookie", "<STAGING_COOKIE>");
                }
                //获取字节流读入WebResponse
                 using(Stream ss = ((HttpWebResponse)remote_conn.GetResponse()).GetResponseStream()){

                    //新建输出流将字节流写入
                    using (FileStream fs = new FileStream(file, FileMode.Create)){
                        try
                        {
                            int bytesRead=0;
                            // Read returns 0 only at the end of the stream, and each pass writes
                            // just the bytesRead it got. A new 1 MB buffer is allocated on every
                            // pass.
                            do
                            {
                                //1M为单位
                                byte[] data = new byte[1024 * 1024];
                                bytesRead = ss.Read(data, 0, data.Length);
                                if (bytesRead > 0)
                                    fs.Write(data, 0, bytesRead);
                            } while (bytesRead > 0);
                            Debug.Log("DownLoad completed.");
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("DownLoad error:" + e.ToString());
                            return e.Message;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                return e.Message;
            }
            return null;
        }

        //固定下载文件名
        string fileMame = null;
        public string error=null;
        /// <summary>
        /// Written from the response callback thread, while callers read it from their own thread,
        /// typically by polling each frame until it leaves 0.
        /// </summary>
        public int state = 0; //0:progressing 1:completed -1:fail
       /// <summary>
       /// Stores the target path in fileMame before the request starts, because the response
       /// callback reads it from that field.
       /// </summary>
       public void DownloadAsyn(string url, string file)
        {
            fileMame = file;
            DownloadAsyn(url);
        }

        /// <summary>
        /// A failure while building or starting the request sets state to -1 here. Otherwise state
        /// stays 0 until RespCallback sets it to 1 or -1.
        /// </summary>
        void DownloadAsyn(string url)
        {
            try
            {
                getApiKey();

                string url_download = Ip+url; 
                IDictionary<string, string> param = new Dictionary<string, string>();
                StringBuilder buffer = new StringBuilder();
                foreach (var key in param.Keys)
                {
                    buffer.AppendFormat("&{0}={1}", key, param[key]);
                }
                url = url_download + buffer.ToString();
                //通过HttpWebRequest获取远程连接
                HttpWebRequest remote_conn = (HttpWebRequest)WebRequest.Create(url);

                remote_conn.Method = "GET";
                remote_conn.ContentType = "application/x-www-form-urlencoded";
                remote_conn.Referer = "https://livetool.example";
                if (IsPsdEnvStaging)
                {
                    remote_conn.Headers.Add("cookie", "<STAGING_COOKIE>");
                }
                RequestState state = new RequestState();
                state.m_request = remote_conn;
                // The RequestState carries the request so the callback can call EndGetResponse on
                // it.
                remote_conn.BeginGetResponse(new AsyncCallback(RespCallback), state);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                this.state = -1;
                error = e.Message;
            }
        }

        //异步请求
        void RespCallback(IAsyncResult result)
        {
            try
            {
                // This local named state hides the int field of the same name, which is why the
                // assignments below write this.state.
                RequestState state = (RequestState)result.AsyncState;
                HttpWebRequest request = state.m_request;
                state.m_response = (HttpWebResponse)request.EndGetResponse(result); //请求服务器数据
                using (Stream ss = state.m_response.GetResponseStream())
                {
                    //新建输出流将字节流写入
                    using (FileStream fs = new FileStream(fileMame, FileMode.Create)){
                        try
                        {
                            int bytesRead;
                            do
                            {
                                //每次读取1M
                                byte[] data = new byte[1024 * 1024];
                                bytesRead = ss.Read(data, 0, data.Length);
                                if (bytesRead > 0)
                                    fs.Write(data, 0, bytesRead);
                            } while (bytesRead > 0);
                            Debug.Log("DownLoad completed.");
                            this.state =1;
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("DownLoad error:" + e.ToString());
                            error = e.Message;
                            this.state = -1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                error = e.Message;
                this.state = -1;
            }
        }

        /// <summary>
        /// Completes a BeginRead on m_streamResponse. While bytes arrive, it writes the buffer and
        /// starts the next 1024-byte read with itself as the callback. An EndRead result of 0 marks
        /// the end of the stream.
        /// </summary>
        void ReadCallBack(IAsyncResult result)
        {
            Debug.Log("ReadCallBack");
            try
            {
                var state = (RequestState)result.AsyncState;

                using (System.IO.Stream ss = state.m_streamResponse)
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(fileMame, System.IO.FileMode.Create))
                    {
                        int read_lenth = ss.EndRead(result);
                        Debug.Log("read size =" + read_lenth);
                        if (read_lenth > 0)
                        {
                            //每次读取1024
                            fs.Write(state.m_bufferRead, 0, 1024);
                            fs.Flush();
                            state.m_bufferRead = new byte[1024];
                            ss.BeginRead(state.m_bufferRead, 0, 1024, new AsyncCallback(ReadCallBack), state);
                        }
                        else
                        {
                            Debug.Log("DownLoad completed.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Its signature matches WaitOrTimerCallback, as used with
        /// ThreadPool.RegisterWaitForSingleObject. When the wait times out, it aborts the request
        /// passed as state, which makes a pending EndGetResponse throw a WebException.
        /// </summary>
        private  void TimeoutCallback(object state, bool timeout)
        {
            if (timeout)
            {
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }
    }

}


//测试Demo
public class testHttp : MonoBehaviour
{
    string caseid1 = null;
    string caseid2 = null;
    string caseid3 = null;
    // Use this for initialization
    void Start()
    {
        //推送psd
       SendPSD sendInfo= HttpHelper.sendPsd("new_01.psd");
       // Both calls in Start are synchronous and block the main thread until the server answers.
       // sendPsd returns null when the upload request fails, so these property reads depend on a
       // successful upload.
       Debug.Log(sendInfo.code);
       Debug.Log(sendInfo.msg);
       // 获取进度
       GetProgress progressInfo= HttpHelper.getProgress(sendInfo.data.caseId);
       Debug.Log(progressInfo.code);
       Debug.Log(progressInfo.msg);
        Debug.Log(progressInfo.data.bodyUrl);
        
    }
    // Update is called once per frame
    void Update()
    {
    }
}
