/*
 * Contracts for a hardware connection service and for embedded IDE runtimes.
 * IHardwareConnectionService is configured through Initialize with the board to match, and it
 * raises state changes through OnStateChanged. IRuntimeAdapter covers a runtime's life: it
 * initializes from a RuntimeContext, attaches to a FairyGUI GImage mount, shows or hides, detaches
 * and is disposed. IPythonRuntimeAdapter adds running and stopping code and evaluating JavaScript,
 * and it is given a JS bridge through SetBridge.
 */
using System;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Services.Hardware
{
    public interface IHardwareConnectionService
    {
        event Action<HardwareConnectState> OnStateChanged;
        /// <summary>
        /// Only matchBoard is required; the others default to a null minVersion, no extension,
        /// download mode on and auto-connect off.
        /// </summary>
        void Initialize(string matchBoard, string minVersion = null, bool hasExtension = false, bool downloadMode = true, bool autoConnect = false);
        void Start();
        void Stop();
        FSTask ConnectAsync(bool mobilePermissionCheck = true);
        FSTask<bool> ExitRealTime(bool waitThread = true, bool showPopup = false, bool waitIdle = true, Action callback = null);
        void Disconnect();
        HardwareConnectState CurrentState { get; }
        string[] GetConnectTipVideos();
        string GetBatteryVideo();
        string LastFoundBoard { get; }
        string MatchBoard { get; }
        string MinVersion { get; }
        bool IsAutoConnect { get; }
    }
}

namespace Scripts.Hotfix.Services.Runtime
{
    public enum HideStrategy
    {
        Offscreen,
        Alpha,
    }

    public interface IRuntimeAdapter : IDisposable
    {
        FSTask InitializeAsync(RuntimeContext context);
        FSTask<bool> AttachAsync(GImage mount);
        void Detach();
        void Show();
        void Hide();
        void OnAppPause(bool pause);
    }

    public enum IdeInitError
    {
        None,
        BrowserMissing,
        Timeout,
        ServerNotRunning,
        Canceled,
        /// <summary>The server runs but the IDE page did not load in time.</summary>
        PageNotLoaded,
    }

    public enum RuntimeKind
    {
        Python,
        Scratch,
        Cpp,
    }
}

namespace Scripts.Hotfix.Services.Runtime.Python
{
    public interface IPythonJsBridge
    {
        void Register(EmbeddedBrowser browser);
        void StopRun();
        event Action ExecuteFinished;
    }

    /// <summary>
    /// Lists IDisposable again, though IRuntimeAdapter already inherits it.
    /// </summary>
    public interface IPythonRuntimeAdapter : IRuntimeAdapter, IDisposable
    {
        FSTask EvaluateJsAsync(string jsCode, bool enableLog = true);
        /// <summary>
        /// With the defaults, the code goes to a function named RunCode with realTimeMode true.
        /// </summary>
        FSTask RunCodeAsync(string sourceCode, string funcName = "RunCode", bool realTimeMode = true);
        FSTask StopAsync(bool exitRealtime = true);
        void SetBridge(IPythonJsBridge bridge);
        void HandleJsPostUnity(string postParams);
        void HandleRefreshPort();
        bool IsRunning { get; }
    }
}
