/*
 * Runs one PriviLio hardware module through its life. BindSceneHost builds a fresh board runtime
 * and protocol runtime for the scene host. SetConfig turns the JSON config into shake support, the
 * button-guide flag and an optional board name. StartRun and StopRun switch both runtimes and the
 * JS bridge. StartRun is asynchronous: it debounces, marks a pending request, resolves the code
 * and asks for microphone and camera permission before OnStartRunPermissionGranted starts the run.
 * A version counter shared by StartRun, StopRun and Dispose lets a later call make an in-flight
 * start abort at its next check.
 */
using System;
using System.Collections.Generic;
using VeryFS.Utilities.Async;
using HardwarePlugin.Boards.BoardProtocol;
using HardwarePlugin.Boards.PriviLio;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio.Common;
using Scripts.Hotfix;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace HardwarePlugin.PriviLio
{
    /// <summary>
    /// PriviLio 硬件模块基类。
    /// 具体开发板交互由 PriviLioBoardRuntime 负责，
    /// 具体开发板通讯协议由 BoardProtocolRuntime 负责。
    /// </summary>
    public abstract class PriviLioModuleBase : IHardwareModule, IHardwareSceneHostReceiver, IDisposable
    {
        /// <summary>
        /// Handed to every BoardProtocolRuntime created in BindSceneHost as the JS function it
        /// reports through.
        /// </summary>
        protected const string JsCallbackFunction = "window.priviLioUnityCallback";
        /// <summary>
        /// LogVerbose prints only when this is true.
        /// </summary>
        private const bool VerboseLog = false;

        protected readonly IHardwareHostBridge HostBridge;
        private readonly PriviLioRunJsBridge _runJsBridge;
        /// <summary>
        /// Raised by each accepted StartRun, each StopRun and each Dispose. An async start goes on
        /// only while the version it captured still equals this value, so any later call makes it
        /// abort at its next check.
        /// </summary>
        private int _startRunRequestVersion;
        /// <summary>
        /// Set by an accepted StartRun and cleared when the current request's check finishes, or by
        /// StopRun or Dispose. While it is set, further StartRun calls are rejected.
        /// </summary>
        private bool _isStartRunPending;

        /// <summary>
        /// 运行指令（StartRun / StopRun）防抖间隔：距上一次运行指令不足该秒数则忽略。
        /// </summary>
        private const float MinRunCommandIntervalSeconds = 1f;

        /// <summary>
        /// 上一次运行指令（StartRun / StopRun）的时间戳；用于运行指令防抖。
        /// 初始化为极小值以保证冷启动时第一个指令可以立即通过。
        /// </summary>
        private float _lastRunCommandTime = float.MinValue;

        /// <summary>
        /// Never null or blank: "{}" until SetConfig. ResolveBoardName reads it again at every run
        /// start, so the latest config decides the board name.
        /// </summary>
        protected string LastConfigJson { get; private set; } = "{}";
        /// <summary>
        /// True until a config explicitly turns the button guide off.
        /// </summary>
        protected bool ButtonGuideEnabled { get; private set; } = true;

        /// <summary>
        /// The JS bridge is created once here and outlives every board rebind, so run ids survive
        /// BindSceneHost.
        /// </summary>
        protected PriviLioModuleBase(IHardwareHostBridge hostBridge)
        {
            HostBridge = hostBridge;
            _runJsBridge = new PriviLioRunJsBridge(hostBridge);
        }

        public abstract string ModuleId { get; }

        /// <summary>
        /// Both report false while no board is bound.
        /// </summary>
        public bool IsReady => Board != null && Board.IsReady;
        public bool IsRunning => Board != null && Board.IsRunning;
        public string CurrentRunId => _runJsBridge.CurrentRunId;
        public bool IsStartRunPending => _isStartRunPending;

        protected static string TAG_PREFIX => PriviLioLog.Tag;

        protected abstract PriviLioBoardConfig CreateBoardConfig();
        protected abstract void OnBoardBound(PriviLioBoardRuntime board, BoardProtocolRuntime protocol);

        public event Action OnPluginReady;

        protected IHardwareSceneHost SceneHost { get; private set; }
        protected PriviLioBoardRuntime Board { get; private set; }
        protected BoardProtocolRuntime Protocol { get; private set; }

        /// <summary>
        /// A null host only tears down the current binding and does not raise OnPluginReady.
        /// </summary>
        public void BindSceneHost(IHardwareSceneHost sceneHost)
        {
            if (sceneHost == null)
            {
                DisposeBoardBinding();
                return;
            }

            // The previous board is disposed before the new one is built, so at most one board is
            // bound at a time.
            DisposeBoardBinding();
            SceneHost = sceneHost;
            Board = new PriviLioBoardRuntime(HostBridge, CreateBoardConfig());
            Board.Bind(sceneHost);
            // The lambda reads IsRunning live, so the protocol always sees the board's current
            // running state rather than a copy.
            Protocol = new BoardProtocolRuntime(HostBridge, JsCallbackFunction, () => IsRunning);
            // The subclass hook runs before OnPluginReady, so listeners see fully wired runtimes.
            OnBoardBound(Board, Protocol);

            OnPluginReady?.Invoke();
        }

        /// <summary>
        /// Blank input is stored as "{}". If this runs before binding, the shake setting reaches no
        /// board (Board is null), but ButtonGuideEnabled and LastConfigJson are still kept.
        /// </summary>
        public virtual void SetConfig(string configJson)
        {
            LastConfigJson = string.IsNullOrWhiteSpace(configJson) ? "{}" : configJson;
            ApplyBoardInputConfig(LastConfigJson);
            ApplyButtonGuideConfig(LastConfigJson);
        }

        private void ApplyBoardInputConfig(string configJson)
        {
            // Defaults to false, and bad JSON leaves it false. A string token goes through
            // bool.TryParse, which ignores case: "True" gives true, while "yes" fails and writes
            // false.
            bool supportShake = false;
            try
            {
                JObject root = JObject.Parse(configJson);
                JToken shakeToken = root["supportShake"];
                if (shakeToken != null)
                {
                    if (shakeToken.Type == JTokenType.Boolean)
                    {
                        supportShake = shakeToken.Value<bool>();
                    }
                    else
                    {
                        bool.TryParse(shakeToken.ToString(), out supportShake);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] supportShake 配置解析失败，按不支持处理: {e.Message}");
            }

            // Skipped when no board is bound.
            Board?.SetShakeSupported(supportShake);
        }

        /// <summary>
        /// 解析 config.components.buttonGuide 字段（按钮分布图开关）。
        /// JSON 缺失或类型不符时默认开启，保证向后兼容。
        /// </summary>
        private void ApplyButtonGuideConfig(string configJson)
        {
            // Stays true when the token is missing or the JSON cannot be parsed. A token that is
            // present but not boolean goes through bool.TryParse, which writes false when it
            // fails. For example, the number 1 or the string "on" turns the guide off.
            bool enabled = true;
            try
            {
                JObject root = JObject.Parse(configJson);
                // The null-conditional index gives null when "components" is absent, so the
                // default of true is kept.
                JToken guideToken = root["components"]?["buttonGuide"];
                if (guideToken != null)
                {
                    if (guideToken.Type == JTokenType.Boolean)
                    {
                        enabled = guideToken.Value<bool>();
                    }
                    else
                    {
                        bool.TryParse(guideToken.ToString(), out enabled);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] buttonGuide 配置解析失败，按开启处理: {e.Message}");
            }

            ButtonGuideEnabled = enabled;
        }

        /// <summary>
        /// The checks run in order: debounce, then already running, then pending. The debounce
        /// timestamp is shared with StopRun. With StopRun at 10.2s, a StartRun at 10.9s gives 0.7
        /// &lt; 1 and is dropped, while one at 11.3s passes. The float.MinValue start makes the
        /// difference huge, so the first call always passes.
        /// </summary>
        public virtual void StartRun(string code)
        {
            // 频率防抖：距上一次运行指令（JS kill/start）不足最小间隔时忽略。
            if (Time.realtimeSinceStartup - _lastRunCommandTime < MinRunCommandIntervalSeconds)
            {
                Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] StartRun ignored: 距上次运行指令不足 {MinRunCommandIntervalSeconds}s（JS kill/start 防抖），请稍后重试");
                return;
            }

            if (IsRunning)
            {
                Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] StartRun ignored: already running.");
                return;
            }

            if (_isStartRunPending)
            {
                Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] StartRun ignored: permission request already in progress.");
                return;
            }

            // 记录本次运行指令的时间戳，供后续 StopRun / StartRun 防抖
            _lastRunCommandTime = Time.realtimeSinceStartup;

            // Set before the async work begins, so a second StartRun in the same frame is already
            // rejected.
            _isStartRunPending = true;
            // Captured before the async call so each await can later tell whether this request was
            // superseded.
            int requestVersion = ++_startRunRequestVersion;
            Debug.Log($"{TAG_PREFIX}[{ModuleId}] StartRun user code >>>>>>{code ?? "<null>"}<<<<<<");
            // Not awaited: StartRun returns at once. The async method catches its own exceptions.
            StartRunWithPermissionCheckAsync(code, requestVersion);
        }

        /// <summary>
        /// Bumping the version makes any in-flight start abort at its next check, and stops its
        /// finally block from touching the pending flag. The kill is sent to JS and the debounce
        /// timestamp is updated even if nothing was running.
        /// </summary>
        public virtual void StopRun()
        {
            _startRunRequestVersion++;
            _isStartRunPending = false;
            // 记录本次运行指令的时间戳，供后续 StopRun / StartRun 防抖
            _lastRunCommandTime = Time.realtimeSinceStartup;
            Protocol?.StopRun();
            Board?.SetRunning(false);
            _runJsBridge.StopRun();
        }

        /// <summary>
        /// Messages arriving while no run is active are dropped with a warning.
        /// </summary>
        public virtual void ReceiveJsMsg(string msgJson)
        {
            if (!IsRunning)
            {
                Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] ReceiveJsMsg ignored because module is not running.");
                return;
            }

            if (Protocol == null)
            {
                return;
            }

            // A false result means the protocol could not parse the message. commandName is
            // whatever it managed to read.
            if (!Protocol.ReceiveJsMsg(msgJson, out string commandName, out _))
            {
                Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] msg parse fail: commandName={commandName}");
            }
        }

        public virtual void ReceiveButtonInput(string key, bool pressed)
        {
            Board?.ReceiveButtonInput(key, pressed);
        }

        /// <summary>
        /// "board" is null while unbound.
        /// </summary>
        public virtual Dictionary<string, object> GetRunInfo()
        {
            return new Dictionary<string, object>
            {
                { "moduleId", ModuleId },
                { "isReady", IsReady },
                { "isRunning", IsRunning },
                { "isStartRunPending", IsStartRunPending },
                { "runId", CurrentRunId },
                { "board", Board?.Snapshot() }
            };
        }

        /// <summary>
        /// Same teardown as StopRun but without touching the debounce timestamp. It then releases
        /// the board binding.
        /// </summary>
        public virtual void Dispose()
        {
            _startRunRequestVersion++;
            _isStartRunPending = false;
            Protocol?.StopRun();
            Board?.SetRunning(false);
            _runJsBridge.StopRun();
            DisposeBoardBinding();
        }

        /// <summary>
        /// The board is marked running before JS is started, so the protocol's IsRunning lambda
        /// already reads true when the run begins. The JS bridge creates the new run id.
        /// </summary>
        protected virtual void OnStartRunPermissionGranted(string code)
        {
            Protocol?.BeginRun();
            Board?.SetRunning(true);
            _runJsBridge.StartRun(ResolveBoardName(), code);
        }

        /// <summary>
        /// A "boardName" in the latest config wins. Otherwise the board config's name is used, and
        /// otherwise an empty string.
        /// </summary>
        private string ResolveBoardName()
        {
            string overrideBoardName = TryReadBoardNameOverride(LastConfigJson);
            if (!string.IsNullOrWhiteSpace(overrideBoardName))
            {
                return overrideBoardName;
            }

            string fallbackBoardName = Board?.Config?.Board;
            return string.IsNullOrWhiteSpace(fallbackBoardName) ? string.Empty : fallbackBoardName;
        }

        private string TryReadBoardNameOverride(string configJson)
        {
            if (string.IsNullOrWhiteSpace(configJson))
            {
                return null;
            }

            try
            {
                JObject root = JObject.Parse(configJson);
                // Yields null when the key is missing, which sends ResolveBoardName to its
                // fallback.
                return root.Value<string>("boardName");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] ResolveBoardName: 解析 boardName 失败, error={e.Message}");
                return null;
            }
        }

        /// <summary>
        /// 解析运行代码并校验其需要的硬件权限（麦克风 / 摄像头），全部通过后开始运行。
        /// </summary>
        private async FSTask StartRunWithPermissionCheckAsync(string code, int requestVersion)
        {
            try
            {
                // The code may be swapped for local test code here, so the permission scan and the
                // run both use the resolved text.
                string transpiledCode = await _runJsBridge.ResolveCodeAsync(code);
                // Checked after every await, because StopRun, Dispose or a newer StartRun may have
                // run meanwhile.
                if (!IsCurrentStartRunRequest(requestVersion))
                {
                    return;
                }

                // Returning here starts nothing. The finally block still clears the pending flag.
                if (string.IsNullOrWhiteSpace(transpiledCode))
                {
                    Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] StartRun: code is empty, aborting.");
                    return;
                }

                Debug.Log($"{TAG_PREFIX}[{ModuleId}] StartRun permission scan: mic={PriviLioPermissionPolicy.RequiresMicrophone(transpiledCode)}, camera={PriviLioPermissionPolicy.RequiresCamera(transpiledCode)}");

                // Microphone is requested before camera, one after the other. A denied microphone
                // returns before the camera is ever requested.
                if (PriviLioPermissionPolicy.RequiresMicrophone(transpiledCode))
                {
                    LogVerbose($"{TAG_PREFIX}[{ModuleId}] StartRun: code requires microphone permission, requesting...");
                    bool micGranted = await HostBridge.RequestPermissionAsync(PriviLioPermissionPolicy.MicrophonePermission);
                    if (!IsCurrentStartRunRequest(requestVersion))
                    {
                        LogVerbose($"{TAG_PREFIX}[{ModuleId}] StartRun: microphone permission request superseded, aborting.");
                        return;
                    }

                    if (!micGranted)
                    {
                        Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] StartRun: microphone permission denied, aborting.");
                        return;
                    }
                }

                if (PriviLioPermissionPolicy.RequiresCamera(transpiledCode))
                {
                    LogVerbose($"{TAG_PREFIX}[{ModuleId}] StartRun: code requires camera permission, requesting...");
                    bool camGranted = await HostBridge.RequestPermissionAsync(PriviLioPermissionPolicy.CameraPermission);
                    if (!IsCurrentStartRunRequest(requestVersion))
                    {
                        LogVerbose($"{TAG_PREFIX}[{ModuleId}] StartRun: camera permission request superseded, aborting.");
                        return;
                    }

                    if (!camGranted)
                    {
                        Debug.LogWarning($"{TAG_PREFIX}[{ModuleId}] StartRun: camera permission denied, aborting.");
                        return;
                    }
                }

                // A final version check right before starting. On the path where no permission was
                // needed, this is the only check after resolving the code.
                if (!IsCurrentStartRunRequest(requestVersion))
                {
                    return;
                }

                LogVerbose($"{TAG_PREFIX}[{ModuleId}] StartRun: all permissions granted, starting run.");
                OnStartRunPermissionGranted(transpiledCode);
            }
            catch (Exception e)
            {
                // Logged and swallowed, because the caller never awaits this task.
                Debug.LogError($"{TAG_PREFIX}[{ModuleId}] StartRun: unexpected error during permission check: {e}");
            }
            finally
            {
                // A superseded request leaves the flag alone. StopRun or Dispose has already
                // cleared it, or a newer StartRun now owns it.
                if (IsCurrentStartRunRequest(requestVersion))
                {
                    _isStartRunPending = false;
                }
            }
        }

        private bool IsCurrentStartRunRequest(int requestVersion)
        {
            return requestVersion == _startRunRequestVersion;
        }

        private static void LogVerbose(string message)
        {
            if (VerboseLog)
            {
                Debug.Log(message);
            }
        }

        /// <summary>
        /// The protocol is only dropped, not disposed. Only the board gets Dispose.
        /// </summary>
        private void DisposeBoardBinding()
        {
            Board?.Dispose();
            Board = null;
            Protocol = null;
            SceneHost = null;
        }
    }
}
