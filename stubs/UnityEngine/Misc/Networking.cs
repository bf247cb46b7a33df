// Stand-in for the engine's UnityEngine.Networking (UnityWebRequest, download/upload handlers) and
// WWWForm, over the framework's HttpClient: a request runs on a background task; the frame loop sees it
// finish through the AsyncOperation that SendWebRequest returns (coroutines poll isDone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string mime)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
        bool multipart;

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => fields.Add((fieldName, e.GetBytes(value ?? ""), null, "text/plain; charset=\"" + e.WebName + "\""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" }
        };

        /// <summary>The body: "a=b&amp;c=d" URL-encoded, or multipart/form-data once binary data is added.</summary>
        public byte[] data
        {
            get
            {
                if (!multipart)
                    return Encoding.ASCII.GetBytes(string.Join("&", fields.Select(f => Networking.UnityWebRequest.EscapeURL(f.name) + "=" + Networking.UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(f.data)))));
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    W("--" + boundary + "\r\nContent-Type: " + f.mime + "\r\nContent-disposition: form-data; name=\"" + f.name + "\"");
                    if (f.file != null) W("; filename=\"" + f.file + "\"");
                    W("\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest r) : base(() => r.isDone) { webRequest = r; }
        public UnityWebRequest webRequest { get; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> reqHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> respHeaders;
        CancellationTokenSource cts;
        volatile bool done;
        bool sent, disposed;
        string err;
        long code, received, expected = -1;
        Result res = Result.InProgress;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        /// <summary>
        /// redirectLimit, chunkedTransfer and useHttpContinue are stored but never read. Redirects
        /// follow the HttpClientHandler's own limit, unlike Unity, which applies redirectLimit.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool isDone => done;
        public bool isModifiable => !sent;
        public Result result => res;
        /// <summary>True for a failure to talk to the server (no connection, DNS, timeout, abort).</summary>
        public bool isNetworkError => res == Result.ConnectionError || res == Result.DataProcessingError;
        /// <summary>True when the server answered with a status of 400 or more.</summary>
        public bool isHttpError => res == Result.ProtocolError;
        public string error => err;
        public long responseCode => code;
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public ulong uploadedBytes => sent && uploadHandler?.data != null ? (ulong)uploadHandler.data.Length : 0;
        public float downloadProgress => done ? 1f : expected > 0 ? (float)Interlocked.Read(ref received) / expected : 0f;
        /// <summary>
        /// Only 0, 0.5 or 1 here. It holds 0.5 from the send until a status arrives, unlike Unity,
        /// which reports the share of the body sent.
        /// </summary>
        public float uploadProgress => !sent ? 0f : code != 0 || done ? 1f : 0.5f;

        void CheckModifiable() { if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its request parameters cannot be modified"); }

        public void SetRequestHeader(string name, string value)
        {
            CheckModifiable();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            reqHeaders[name] = value;
        }
        public string GetRequestHeader(string name) => reqHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => respHeaders != null && respHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => respHeaders == null ? null : new Dictionary<string, string>(respHeaders);

        /// <summary>Starts the request on a background task; the operation completes on the first frame after it ends.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            CheckModifiable();
            sent = true;
            cts = new CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            var op = new UnityWebRequestAsyncOperation(this);
            Task.Run(Run);
            return op;
        }

        async Task Run()
        {
            try
            {
                if (string.IsNullOrEmpty(url)) throw new UriFormatException("URL is empty");
                var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
                var body = uploadHandler?.data;
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    string ct = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
                foreach (var h in reqHeaders)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null && !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false))
                {
                    code = (long)resp.StatusCode;
                    var hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) hs[h.Key] = string.Join(", ", h.Value);
                    respHeaders = hs;
                    expected = resp.Content.Headers.ContentLength ?? -1;
                    var dh = downloadHandler;
                    if (dh != null && expected >= 0) dh.ReceiveContentLengthHeader((ulong)expected);
                    dh?.Begin();
                    if (method != kHttpVerbHEAD)
                        using (var s = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            var buf = new byte[65536];
                            int n;
                            while ((n = await s.ReadAsync(buf, 0, buf.Length, cts.Token).ConfigureAwait(false)) > 0)
                            {
                                Interlocked.Add(ref received, n);
                                if (dh != null && !dh.ReceiveData(buf, n)) throw new InvalidDataException("Download handler refused the data");
                            }
                        }
                    dh?.Finish(true);
                    if (code >= 400)
                    {
                        err = "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
                        res = Result.ProtocolError;
                    }
                    else res = Result.Success;
                }
            }
            catch (Exception e)
            {
                downloadHandler?.Finish(false);
                res = e is InvalidDataException || e is IOException && code != 0 ? Result.DataProcessingError : Result.ConnectionError;
                err = e is OperationCanceledException ? (aborted ? "Request aborted" : "Request timeout")
                    : e is UriFormatException || e is ArgumentException || e is InvalidOperationException ? "Cannot resolve destination host"
                    : Inner<WebException>(e)?.Status == WebExceptionStatus.NameResolutionFailure ? "Cannot resolve destination host"
                    : res == Result.DataProcessingError ? "Receiving data failed: " + e.Message
                    : "Cannot connect to destination host";
            }
            finally { done = true; }
        }

        static T Inner<T>(Exception e) where T : Exception { for (; e != null; e = e.InnerException) if (e is T t) return t; return null; }

        bool aborted;
        public void Abort() { if (sent && !done) { aborted = true; cts?.Cancel(); } }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        /// <summary>Percent-encodes as the engine does (space becomes '+').</summary>
        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace("+", " "));

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        /// <summary>postData is URL-encoded and sent as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(postData) ?? "")) { contentType = "application/x-www-form-urlencoded" });
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var f = new WWWForm();
            foreach (var p in formFields) f.AddField(p.Key, p.Value);
            return Post(uri, f);
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Always 1 in this stub, unlike Unity, which reports how much of the body has been sent.
        /// </summary>
        public float progress => 1f;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    /// <summary>Receives the body on the request's task (ReceiveData), then CompleteContent once it ends.</summary>
    public abstract class DownloadHandler : IDisposable
    {
        volatile bool complete;
        public bool isDone => complete;
        public byte[] data => GetData();
        public string text => GetText();

        internal virtual void Begin() { }
        internal void Finish(bool ok) { if (ok) CompleteContent(); else Abort(); complete = true; }
        internal virtual void Abort() { }

        protected virtual byte[] GetData() => null;
        protected virtual string GetText() { var d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
        protected internal virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected internal virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected virtual void CompleteContent() { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream ms = new MemoryStream();
        protected override byte[] GetData() { lock (ms) return ms.ToArray(); }
        protected internal override bool ReceiveData(byte[] d, int n) { lock (ms) ms.Write(d, 0, n); return true; }
        /// <summary>
        /// Here the text of any handler is given, or null when there is none. Unity's GetContent
        /// throws unless the request has a DownloadHandlerBuffer.
        /// </summary>
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    /// <summary>Keeps the body; the texture is decoded on first use (on the main thread). Null when the body is no image.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly bool readable;
        Texture2D tex;
        bool decoded;

        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { this.readable = readable; }

        protected override byte[] GetData() { lock (ms) return ms.ToArray(); }
        protected internal override bool ReceiveData(byte[] d, int n) { lock (ms) ms.Write(d, 0, n); return true; }

        public Texture2D texture
        {
            get
            {
                if (!isDone) return null;
                if (!decoded)
                {
                    decoded = true;
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(GetData(), !readable)) tex = t;
                    else Debug.LogError("DownloadHandlerTexture: the data is not an image");
                }
                return tex;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    /// <summary>Writes the body straight to a file (its folder is created); the file is removed on abort when asked.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream fs;
        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path) { this.path = path; }
        public DownloadHandlerFile(string path, bool append) { this.path = path; this.append = append; }
        readonly bool append;

        internal override void Begin()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            fs = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }
        protected internal override bool ReceiveData(byte[] d, int n) { fs.Write(d, 0, n); return true; }
        protected override void CompleteContent() { fs?.Dispose(); fs = null; }
        internal override void Abort()
        {
            fs?.Dispose();
            fs = null;
            if (removeFileOnAbort && File.Exists(path)) File.Delete(path);
        }
        protected override byte[] GetData() { throw new NotSupportedException("DownloadHandlerFile does not keep the data in memory"); }
        public override void Dispose() { fs?.Dispose(); fs = null; }
    }
}
