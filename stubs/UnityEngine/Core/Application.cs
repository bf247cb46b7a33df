// Stand-in for the engine's UnityEngine.Application, RuntimePlatform, NetworkReachability and Debug.
// The stand-in plays the Windows player the scripts were written for; folders are next to the exe or per user.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        const string Company = "DefaultCompany";
        // the folder of the exe (the engine stand-in's assembly sits beside it; where it was loaded from, not a shadow copy)
        internal static string ExeDir => Path.GetDirectoryName(new Uri(typeof(Application).Assembly.CodeBase).LocalPath);

        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string companyName => Company;
        public static string productName => "Game";
        public static string identifier => "com." + companyName + "." + productName;
        public static string version => (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version.ToString();
        public static string dataPath => ExeDir + "/Game_Data";
        public static string streamingAssetsPath => ExeDir + "/Assets/StreamingAssets";
        public static string persistentDataPath
        {
            get
            {
                // <base>/<company>/<product>, as the engine lays it out; GAME_DATA_DIR replaces the per-user base, so
                // that what the scripts keep beside this folder (FilePath.DataPath) stays inside GAME_DATA_DIR too
                var env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                var dir = Path.Combine(!string.IsNullOrEmpty(env) ? Path.GetFullPath(env)
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config/unity3d"), companyName, productName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string temporaryCachePath
        {
            get
            {
                // the user's temporary folder; under GAME_DATA_DIR when it is set, as the user's data is
                var env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                var dir = Path.Combine(!string.IsNullOrEmpty(env) ? Path.Combine(Path.GetFullPath(env), "Temp") : Path.GetTempPath(), companyName, productName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static NetworkReachability internetReachability =>
            NetworkInterface.GetIsNetworkAvailable() && NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        // As the Windows player does: the shell opens it (a file:/// URL of a folder opens the folder in Explorer).
        public static void OpenURL(string url) => ShellExecuteA(IntPtr.Zero, "open", url, null, null, 1);
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        static extern IntPtr ShellExecuteA(IntPtr hwnd, string verb, string file, string parameters, string dir, int show);

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        // Asks the wantsToQuit handlers; if none refuses, sends OnApplicationQuit, raises quitting and ends the
        // loop (EngineLoop.HasQuit). The scene is torn down (OnDisable/OnDestroy) at the end of the frame.
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (EngineLoop.HasQuit) return;
            if (wantsToQuit != null)
                foreach (Func<bool> h in wantsToQuit.GetInvocationList())
                    if (!h()) return;
            foreach (var mb in World.live.ToList())
                if (!mb.IsDead && mb.gameObject.activeInHierarchy) Lifecycle.Send(mb, "OnApplicationQuit");
            quitting?.Invoke();
            EngineLoop.HasQuit = true;
            if (!EngineLoop.s_InStep) World.TearDown();
        }

        internal static void ResetState() { wantsToQuit = null; quitting = null; targetFrameRate = -1; }
    }

    // Log output goes to stderr so the player's stdout stays for its console replies.
    public static class Debug
    {
        static readonly object s_Lock = new object();
        static void Write(string kind, object message)
        {
            lock (s_Lock) Console.Error.WriteLine(kind + (message ?? "Null"));
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", ""); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message); }
    }
}
