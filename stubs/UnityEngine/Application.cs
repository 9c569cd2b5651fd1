// Stand-in for Unity's UnityEngine.Application (the engine is not here): the app's folders are real
// folders on this machine under $HOTFIX_DATA (or ./data), the platform is a desktop player, and
// Quit asks the host's frame loop to stop.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Information about the running application and its folders.</summary>
    public static class Application
    {
        private static string dataRoot;
        private static bool focused = true;
        private static RuntimePlatform? platformValue;

        /// <summary>Raised when the application is about to quit.</summary>
        public static event Action quitting;

        /// <summary>Raised for every message written through Debug.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Raised for every message written through Debug (any thread).</summary>
        public static event LogCallback logMessageReceivedThreaded;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>
        /// The folder all app folders live under: $HOTFIX_DATA, or ./data beside the working directory.
        /// </summary>
        public static string DataRoot
        {
            get
            {
                if (dataRoot == null)
                {
                    string env = Environment.GetEnvironmentVariable("HOTFIX_DATA");
                    string root = string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : env;
                    dataRoot = Path.GetFullPath(root).Replace('\\', '/').TrimEnd('/');
                }
                return dataRoot;
            }
        }

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> folders =
            new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        /// <summary>A folder under the data root, made on first use.</summary>
        private static string Folder(string relative)
        {
            return folders.GetOrAdd(relative, r =>
            {
                string path = DataRoot + "/" + r;
                Directory.CreateDirectory(path);
                return path;
            });
        }

        /// <summary>Writable folder that survives restarts ($HOTFIX_DATA/persistent).</summary>
        public static string persistentDataPath
        {
            get { return Folder("persistent"); }
        }

        /// <summary>The app's own data folder ($HOTFIX_DATA/app).</summary>
        public static string dataPath
        {
            get { return Folder("app"); }
        }

        /// <summary>
        /// Files shipped with the app: res/StreamingAssets (res as for the UI layouts: $HOTFIX_RES,
        /// else found upwards from the working directory), else $HOTFIX_DATA/app/StreamingAssets.
        /// </summary>
        public static string streamingAssetsPath
        {
            get
            {
                string ui = FairyGUI.LayoutReader.Root;
                string shipped = ui == null ? null : Path.Combine(Path.GetDirectoryName(ui), "StreamingAssets");
                return shipped != null && Directory.Exists(shipped)
                    ? Path.GetFullPath(shipped).Replace('\\', '/')
                    : Folder("app/StreamingAssets");
            }
        }

        /// <summary>Cache folder ($HOTFIX_DATA/cache).</summary>
        public static string temporaryCachePath
        {
            get { return Folder("cache"); }
        }

        /// <summary>
        /// The player platform: WindowsPlayer (the desktop player the code knows best), or the
        /// RuntimePlatform named by $HOTFIX_PLATFORM.
        /// </summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (!platformValue.HasValue)
                {
                    string env = Environment.GetEnvironmentVariable("HOTFIX_PLATFORM");
                    RuntimePlatform p;
                    platformValue = !string.IsNullOrEmpty(env) && Enum.TryParse(env, true, out p) ? p : RuntimePlatform.WindowsPlayer;
                }
                return platformValue.Value;
            }
        }

        public static bool isMobilePlatform
        {
            get
            {
                RuntimePlatform p = platform;
                return p == RuntimePlatform.Android || p == RuntimePlatform.IPhonePlayer;
            }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isFocused
        {
            get { return focused; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static string productName
        {
            get { return Setting("HOTFIX_PRODUCT_NAME", "Hotfix"); }
        }

        public static string identifier
        {
            get { return Setting("HOTFIX_APP_ID", "com.example.hotfix"); }
        }

        public static string version
        {
            get { return Setting("HOTFIX_APP_VERSION", "1.0.0"); }
        }

        public static string unityVersion
        {
            get { return "2021.3.0f1"; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.ChineseSimplified; }
        }

        /// <summary>The machine is taken as reachable through its local network.</summary>
        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        private static string Setting(string name, string fallback)
        {
            string env = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(env) ? fallback : env;
        }

        /// <summary>No browser here: the URL is written to the console.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Raises `quitting` and asks the host's frame loop to stop.</summary>
        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            EngineLoop.Shutdown();
            EngineLoop.RequestQuit(exitCode);
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return true;
        }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            return AsyncOperation.Done();
        }

        internal static void RaiseQuitting()
        {
            Action handler = quitting;
            if (handler != null)
            {
                handler();
            }
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback threaded = logMessageReceivedThreaded;
            if (threaded != null)
            {
                threaded(condition, stackTrace, type);
            }
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }

    /// <summary>Permissions asked with Application.RequestUserAuthorization.</summary>
    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }

    /// <summary>Priority of background loading threads.</summary>
    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }
}
