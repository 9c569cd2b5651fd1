/*
 * Loads one of two course scenes into a running Unity app from a JSON config, wires a hardware
 * runtime and module to it, and tears everything down again on close. OpenCourse checks the config
 * and picks a scene entry from CourseConfigs, then OpenCourseAsync clears the previous course,
 * mutes host audio listeners, loads the scene, polls for its HardwareSceneRoot and builds the
 * runtime, module and host bridge. All state lives in static fields shared by every entry point,
 * so only one course exists at a time. StartRun, StopRun, SendJsMsg and ReceiveButtonInput forward
 * to that runtime, and most of them drop input when no virtual run session is active. Close while
 * loading only records a request, which the loading flow checks after each await and then unwinds
 * itself.
 */
using System.Collections.Generic;
using FairyGUI;
using HardwarePlugin.Core;
using GalnoDor;
using LordaZo;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace HardwarePlugin.PriviLio.Common
{
    /// <summary>
    /// PriviLio 课程启动入口，通过 configJson 传入 moduleId/questionId，自动路由到对应子课程。
    /// </summary>
    public static class PriviLioCourseHost
    {
        private static string TAG => PriviLioLog.Tag;
        /// <summary>
        /// The timeout covers two separate waits, the runtime scene load and the HardwareSceneRoot
        /// poll, so a slow open can take up to about 16 seconds of real time before it fails.
        /// </summary>
        private const float SceneLoadTimeoutSeconds = 8f;
        public const string ConfigFieldModuleId = "moduleId";
        public const string ConfigFieldQuestionId = "questionId";
        public const string ConfigFieldSupportShake = "supportShake";

        /// <summary>
        /// Set only through SetHostBridge and never cleared by Close, so a custom bridge stays in
        /// use for every later OpenCourse until it is reset to null.
        /// </summary>
        private static IHardwareHostBridge _customHostBridge;

        /// <summary>
        /// Bridge actually used by the open course; ReleaseRuntime clears it, while the custom
        /// bridge above survives.
        /// </summary>
        private static IHardwareHostBridge _hostBridge;
        private static HardwarePluginRuntime _runtime;
        private static IHardwareModule _activeModule;
        private static SceneLoader _sceneLoader;
        /// <summary>
        /// default(Scene) means no course scene; IsValid() is false for it, which the unload and
        /// lookup helpers rely on.
        /// </summary>
        private static Scene _loadedScene;
        /// <summary>
        /// True only while OpenCourseAsync runs; it blocks a second OpenCourse and makes Close
        /// defer teardown to the loading flow.
        /// </summary>
        private static bool _opening;
        /// <summary>
        /// Set by Close during loading and polled by ShouldAbortOpening between awaits; reset at
        /// the start and on success of each open.
        /// </summary>
        private static bool _closeRequested;
        private static bool _virtualRunSessionActive;
        /// <summary>
        /// Counts sessions across opens; the active generation is 0 when no session exists, so the
        /// first open gets 1, a close resets to 0 and the next open gets 2.
        /// </summary>
        private static int _nextVirtualRunSessionGeneration;
        private static int _activeVirtualRunSessionGeneration;

        public static bool IsReady => _runtime != null && _runtime.IsReady;
        public static bool IsRunning => _runtime != null && _runtime.IsRunning;
        public static string ActiveModuleId => _runtime?.ActiveModuleId;
        public static bool IsVirtualRunSessionActive => _virtualRunSessionActive;
        public static int ActiveVirtualRunSessionGeneration => _activeVirtualRunSessionGeneration;

        public static string ActiveRunId
        {
            get
            {
                // This is empty when no course is open or the module is not a PriviLioModuleBase.
                if (_activeModule is PriviLioModuleBase moduleBase)
                    return moduleBase.CurrentRunId ?? string.Empty;

                return string.Empty;
            }
        }

        public static void SetHostBridge(IHardwareHostBridge customBridge)
        {
            _customHostBridge = customBridge;
            Debug.Log($"{TAG} SetHostBridge: {(customBridge != null ? customBridge.GetType().Name : "null (revert to default)")}");
        }

        /// <summary>
        /// Kept only until Close, which nulls both, so they must be set again before each
        /// OpenCourse that needs them.
        /// </summary>
        private static GComponent _buttonGuideLabelA;
        private static GComponent _buttonGuideLabelB;

        public static void SetButtonGuideViews(GComponent labelA, GComponent labelB)
        {
            _buttonGuideLabelA = labelA;
            _buttonGuideLabelB = labelB;
            Debug.Log($"{TAG} SetButtonGuideViews: labelA={(labelA != null ? labelA.name : "null")}, labelB={(labelB != null ? labelB.name : "null")}");
        }

        /// <summary>
        /// 进入课程全局入口。configJson 必须包含 moduleId + questionId。
        /// </summary>
        public static async FSTask<bool> OpenCourse(string configJson, EmbeddedBrowser hostBrowser = null)
        {
            // The guard order matters: a call made while another open is running is rejected
            // before the config is even parsed.
            if (!Application.isPlaying)
            {
                Debug.LogWarning($"{TAG} OpenCourse: 请先进入 Play 模式");
                return false;
            }

            if (_opening)
            {
                Debug.LogWarning($"{TAG} OpenCourse: 已有课程正在加载，忽略重复调用");
                return false;
            }

            if (string.IsNullOrWhiteSpace(configJson))
            {
                Debug.LogError($"{TAG} OpenCourse: configJson 为空，必须提供含 moduleId+questionId 的 JSON");
                return false;
            }

            JObject configObj;
            try
            {
                configObj = JObject.Parse(configJson);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"{TAG} OpenCourse: configJson 解析失败，error={ex.Message}");
                return false;
            }

            // moduleId must be a non-blank string, while questionId below only needs the property
            // to exist, so "questionId": null still passes.
            string moduleId = configObj.Value<string>(ConfigFieldModuleId);
            if (string.IsNullOrWhiteSpace(moduleId))
            {
                Debug.LogError($"{TAG} OpenCourse: configJson 缺少必需字段 \"{ConfigFieldModuleId}\"");
                return false;
            }

            if (configObj.Property(ConfigFieldQuestionId) == null)
            {
                Debug.LogError($"{TAG} OpenCourse: configJson 缺少必需字段 \"{ConfigFieldQuestionId}\"");
                return false;
            }

            // Only module ids with a CourseConfigs entry can open; CreateModule must accept the
            // same ids, otherwise the scene loads and is then torn down.
            if (!CourseConfigs.TryGetValue(moduleId, out CourseConfig config))
            {
                Debug.LogError($"{TAG} OpenCourse: 未支持的 moduleId={moduleId}（当前支持 privilio_python_l1/l2）");
                return false;
            }

            return await OpenCourseAsync(moduleId, config, configJson, hostBrowser);
        }

        public static void Close()
        {
            // While loading, teardown is left to OpenCourseAsync, which sees _closeRequested at
            // its next check and runs CleanupLoadedStateAsync; here only the session is
            // invalidated and any runtime is stopped.
            if (_opening)
            {
                _closeRequested = true;
                InvalidateVirtualRunSession();
                StopRuntimeForCloseRequest();
                Debug.LogWarning($"{TAG} Close: 课程正在加载中，已记录关闭请求");
                return;
            }

            // Full synchronous teardown: the runtime is released before the scene unload starts,
            // and the scene unload is not awaited.
            InvalidateVirtualRunSession();
            ReleaseRuntime();
            ReleaseSceneLoader();
            UnloadLoadedScene();
            _loadedScene = default;
            RestoreHostAudioListener();

            _closeRequested = false;
            _buttonGuideLabelA = null;
            _buttonGuideLabelB = null;
        }

        public static void StartRun(string runCode)
        {
            // Requires a session begun by a successful OpenCourse; after Close or during loading
            // the call is only logged.
            if (!_virtualRunSessionActive || _runtime == null)
            {
                Debug.LogWarning($"{TAG} StartRun: 虚拟运行 session 未就绪，请先 OpenCourse");
                return;
            }

            if (string.IsNullOrWhiteSpace(runCode))
            {
                Debug.LogWarning($"{TAG} StartRun: runCode 为空");
                return;
            }

            Debug.Log($"{TAG} StartRun: length={runCode.Length}");
            _runtime.StartRun(runCode);
        }

        public static void StopRun()
        {
            // Unlike StartRun this does not check the session, so it still reaches a runtime that
            // exists while loading.
            if (_runtime == null)
            {
                Debug.LogWarning($"{TAG} StopRun: runtime 未创建，请先 OpenCourse");
                return;
            }

            Debug.Log($"{TAG} StopRun");
            _runtime.StopRun();
        }

        public static void NotifyVirtualRunFinished()
        {
            // Returns silently when no session is active and otherwise only logs.
            if (!_virtualRunSessionActive || _runtime == null)
            {
                return;
            }

            Debug.Log($"{TAG} NotifyVirtualRunFinished");
        }

        public static void SendJsMsg(string msgJson)
        {
            if (!_virtualRunSessionActive || _runtime == null)
            {
                Debug.LogWarning($"{TAG} SendJsMsg: 虚拟运行 session 已失效，消息丢弃");
                return;
            }

            if (string.IsNullOrWhiteSpace(msgJson))
            {
                Debug.LogWarning($"{TAG} SendJsMsg: msgJson 为空");
                return;
            }

            // Messages are forwarded only between StartRun and the run ending, as reported by the
            // runtime's IsRunning.
            if (!_runtime.IsRunning)
            {
                Debug.LogWarning($"{TAG} SendJsMsg: 当前未 StartRun，消息会被忽略");
                return;
            }

            string messageRunId = TryReadRunId(msgJson);
            string activeRunId = ActiveRunId;
            // A message is dropped only when both ids are present and differ; a message with no
            // runId, unparsable JSON, or a module that is not a PriviLioModuleBase always passes
            // this check.
            if (!string.IsNullOrEmpty(messageRunId) && !string.IsNullOrEmpty(activeRunId) && !string.Equals(messageRunId, activeRunId))
            {
                Debug.LogWarning($"{TAG} SendJsMsg: runId 已过期，消息丢弃。message={messageRunId}, active={activeRunId}");
                return;
            }

            _runtime.ReceiveJsMsg(msgJson);
        }

        public static void ReceiveButtonInput(string key, bool pressed)
        {
            if (_runtime == null)
            {
                Debug.LogWarning($"{TAG} ReceiveButtonInput: runtime 未创建，请先 OpenCourse");
                return;
            }

            _runtime.ReceiveButtonInput(key, pressed);
        }

        private static async FSTask<bool> OpenCourseAsync(string moduleId, CourseConfig config, string configJson, EmbeddedBrowser hostBrowser)
        {
            // Invalidating first means SendJsMsg and StartRun reject input from the start of
            // loading, even if a previous course was open.
            _opening = true;
            _closeRequested = false;
            InvalidateVirtualRunSession();
            try
            {
                // Removes the previous course without restoring audio listeners, because the
                // restore and suppress pair below handles them.
                await CleanupLoadedStateAsync(false);

                if (ShouldAbortOpening())
                {
                    await CleanupLoadedStateAsync(true);
                    return false;
                }

                // Restoring before suppressing matters: Suppress clears its list and collects only
                // enabled listeners, so listeners muted by an earlier open would otherwise stay
                // disabled for good.
                RestoreHostAudioListener();
                // Runs before the course scene loads, so only host listeners are muted and the
                // course scene's own listener is untouched.
                SuppressHostAudioListener();

                bool loaded = await LoadSceneAsync(config);
                if (!loaded)
                {
                    await CleanupLoadedStateAsync(true);
                    return false;
                }

                if (ShouldAbortOpening())
                {
                    await CleanupLoadedStateAsync(true);
                    return false;
                }

                HardwareSceneRoot sceneRoot = null;
                float startTime = Time.realtimeSinceStartup;
                // Polls once per frame using unscaled real time, so a paused timeScale does not
                // stretch the 8 second limit.
                while (Time.realtimeSinceStartup - startTime < SceneLoadTimeoutSeconds)
                {
                    if (ShouldAbortOpening())
                    {
                        await CleanupLoadedStateAsync(true);
                        return false;
                    }

                    sceneRoot = FindSceneRootInLoadedScene();
                    if (sceneRoot != null)
                    {
                        break;
                    }

                    await new WaitForEndOfFrame().AsTask();
                }

                if (sceneRoot == null)
                {
                    Debug.LogError($"{TAG} OpenCourse: 等待 HardwareSceneRoot 超时，moduleId={moduleId}");
                    await CleanupLoadedStateAsync(true);
                    return false;
                }

                if (ShouldAbortOpening())
                {
                    await CleanupLoadedStateAsync(true);
                    return false;
                }

                // The scene is taken from the found root, overriding the handle LoadSceneAsync
                // stored; making it active and stripping the UI layer from its cameras only
                // happens when that handle is valid.
                Scene loadedScene = sceneRoot.gameObject.scene;
                if (loadedScene.IsValid())
                {
                    _loadedScene = loadedScene;
                    SceneManager.SetActiveScene(loadedScene);
                    ExcludeFairyGuiLayerFromCourseCameras(loadedScene);
                }

                _hostBridge = _customHostBridge ?? new HardwarePluginHostBridge(isMainHost: true, browser: hostBrowser);
                _runtime = new HardwarePluginRuntime();
                // A null module here means CourseConfigs lists an id that CreateModule does not
                // handle.
                _activeModule = CreateModule(moduleId, _hostBridge);
                if (_activeModule == null)
                {
                    Debug.LogError($"{TAG} OpenCourse: 创建 module 失败，moduleId={moduleId}");
                    await CleanupLoadedStateAsync(true);
                    return false;
                }

                // L1 需要在 module 创建后、RegisterModule 前注入按键引导 Label
                if (_activeModule is GalnoDorModule l1Module)
                {
                    l1Module.SetButtonGuideViews(_buttonGuideLabelA, _buttonGuideLabelB);
                }

                // Order: the module is registered, then the scene root is bound, then the raw
                // config JSON is passed on.
                _runtime.RegisterModule(_activeModule);
                _runtime.BindSceneHost(sceneRoot);
                _runtime.SetConfig(configJson);

                // Last abort check; a Close that lands after this point but before the method
                // returns is handled by the normal Close path.
                if (ShouldAbortOpening())
                {
                    await CleanupLoadedStateAsync(true);
                    return false;
                }

                // The session starts only after every step succeeded, so a failed or aborted open
                // leaves the session inactive with generation 0.
                BeginVirtualRunSession();
                _closeRequested = false;
                return true;
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"{TAG} OpenCourse: 异常，moduleId={moduleId}, error={ex}");
                // Exceptions use the synchronous teardown path, starting the scene unload without
                // waiting for it.
                ReleaseRuntime();
                ReleaseSceneLoader();
                UnloadLoadedScene();
                _loadedScene = default;
                RestoreHostAudioListener();
                return false;
            }
            finally
            {
                // Clearing the flag in finally lets a later Close take the full teardown path,
                // whatever way the open ended.
                _opening = false;
            }
        }

        private static void BeginVirtualRunSession()
        {
            _virtualRunSessionActive = true;
            // Pre-increment gives each successful open a new number above the previous one.
            _activeVirtualRunSessionGeneration = ++_nextVirtualRunSessionGeneration;
        }

        private static void InvalidateVirtualRunSession()
        {
            _virtualRunSessionActive = false;
            _activeVirtualRunSessionGeneration = 0;
        }

        private static bool ShouldAbortOpening()
        {
            return _closeRequested;
        }

        private static void StopRuntimeForCloseRequest()
        {
            if (_runtime == null)
            {
                return;
            }

            try
            {
                // The catch keeps Close from throwing while a load is in progress.
                _runtime.StopRun();
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"{TAG} Close: 停止加载中旧 runtime 失败: {ex.Message}");
            }
        }

        private static string TryReadRunId(string msgJson)
        {
            // Any blank or unparsable message, or one whose runId is missing, yields an empty id,
            // which SendJsMsg treats as matching.
            if (string.IsNullOrWhiteSpace(msgJson))
            {
                return string.Empty;
            }

            try
            {
                JObject rootObj = JObject.Parse(msgJson);
                return rootObj.Value<string>("runId") ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static IHardwareModule CreateModule(string moduleId, IHardwareHostBridge hostBridge)
        {
            // Maps the same module ids that key CourseConfigs to module instances; unknown ids
            // return null.
            switch (moduleId)
            {
                case GalnoDorModule.ModuleIdConst:
                    return new GalnoDorModule(hostBridge);
                case LordaZoModule.ModuleIdConst:
                    return new LordaZoModule(hostBridge);
                default:
                    return null;
            }
        }

        private static async FSTask<bool> LoadSceneAsync(CourseConfig config)
        {
            // In the editor the scene is loaded straight from its asset path; players go through
            // SceneLoader with the runtime URL instead.
            if (Application.isEditor)
            {
                // Reuses a scene already loaded at that path instead of loading a second copy.
                Scene scene = SceneManager.GetSceneByPath(config.EditorScenePath);
                if (!scene.IsValid())
                {
                    if (!TryLoadEditorScene(config.EditorScenePath, out scene))
                    {
                        Debug.LogError($"{TAG} LoadScene: Editor 场景加载失败，path={config.EditorScenePath}");
                        return false;
                    }
                }

                if (!scene.IsValid())
                {
                    Debug.LogError($"{TAG} LoadScene: Editor 场景无效，path={config.EditorScenePath}");
                    return false;
                }

                _loadedScene = scene;

                // 等待一帧让 HardwareSceneRoot.Awake 完成
                await new WaitForEndOfFrame().AsTask();
                return true;
            }

            bool loadFailed = false;
            Debug.Log($"{TAG} LoadScene: runtime start, url={config.RuntimeSceneUrl}");

            // The callback records failure in loadFailed; checking it right after StartLoad
            // catches a failure reported before StartLoad returned.
            _sceneLoader = SceneLoader.StartLoad(
                config.RuntimeSceneUrl,
                succ =>
                {
                    loadFailed = !succ;
                    if (!succ)
                    {
                        Debug.LogError($"{TAG} LoadScene: 运行时场景加载失败，url={config.RuntimeSceneUrl}");
                    }
                },
                null,
                LoadSceneMode.Additive,
                true);

            if (_sceneLoader == null || loadFailed)
            {
                Debug.LogError($"{TAG} LoadScene: loader 创建失败，url={config.RuntimeSceneUrl}");
                return false;
            }

            float startTime = Time.realtimeSinceStartup;
            // Also exits early if ReleaseSceneLoader nulls the loader during the wait, which the
            // null check below reports.
            while (_sceneLoader != null && !_sceneLoader.isCompleted && Time.realtimeSinceStartup - startTime < SceneLoadTimeoutSeconds)
            {
                await new WaitForEndOfFrame().AsTask();
            }

            if (_sceneLoader == null)
            {
                Debug.LogError($"{TAG} LoadScene: loader 被提前释放，url={config.RuntimeSceneUrl}");
                return false;
            }

            if (!_sceneLoader.isCompleted)
            {
                Debug.LogError($"{TAG} LoadScene: 等待运行时场景加载超时，url={config.RuntimeSceneUrl}");
                return false;
            }

            if (!_sceneLoader.isSuccess || loadFailed)
            {
                Debug.LogError($"{TAG} LoadScene: 运行时场景加载失败，url={config.RuntimeSceneUrl}, error={_sceneLoader.error}");
                return false;
            }

            // One extra frame before looking the scene up by name, so the loaded scene can be
            // found through SceneManager.
            await new WaitForEndOfFrame().AsTask();

            // The scene handle comes from the loader's sceneName; if two loaded scenes shared that
            // name, GetSceneByName would return one of them.
            _loadedScene = SceneManager.GetSceneByName(_sceneLoader.sceneName);
            if (!_loadedScene.IsValid() || !_loadedScene.isLoaded)
            {
                Debug.LogError($"{TAG} LoadScene: 运行时场景已加载但无法按 sceneName 取回 Scene 句柄，sceneName={_sceneLoader.sceneName}");
                return false;
            }

            Debug.Log($"{TAG} LoadScene: runtime loaded, sceneName={_sceneLoader.sceneName}");
            return !loadFailed;
        }

        private static bool TryLoadEditorScene(string scenePath, out Scene scene)
        {
            scene = default;

            // EditorSceneManager is found by its assembly-qualified name through reflection;
            // outside the editor GetType returns null and loading fails here.
            System.Type editorSceneManagerType = System.Type.GetType("UnityEditor.SceneManagement.EditorSceneManager, UnityEditor");
            if (editorSceneManagerType == null)
            {
                Debug.LogError($"{TAG} LoadScene: 找不到 EditorSceneManager 类型");
                return false;
            }

            // Additive mode keeps the host scene loaded next to the course scene.
            object[] args = { scenePath, new LoadSceneParameters(LoadSceneMode.Additive) };
            System.Reflection.MethodInfo loadSceneInPlayModeMethod = editorSceneManagerType.GetMethod(
                "LoadSceneInPlayMode",
                new[] { typeof(string), typeof(LoadSceneParameters) });
            if (loadSceneInPlayModeMethod == null)
            {
                Debug.LogError($"{TAG} LoadScene: 找不到 EditorSceneManager.LoadSceneInPlayMode");
                return false;
            }

            object result = loadSceneInPlayModeMethod.Invoke(null, args);
            // A non-Scene or null result counts as failure, leaving scene as default.
            if (!(result is Scene loadedScene))
            {
                return false;
            }

            scene = loadedScene;
            return scene.IsValid();
        }

        private static async FSTask CleanupLoadedStateAsync(bool restoreHostState)
        {
            ReleaseRuntime();
            ReleaseSceneLoader();

            // Unlike UnloadLoadedScene this waits frame by frame for the unload to finish, so the
            // next load starts only after the old scene is gone.
            if (_loadedScene.IsValid() && _loadedScene.isLoaded)
            {
                AsyncOperation asyncOperation = SceneManager.UnloadSceneAsync(_loadedScene);
                if (asyncOperation != null)
                {
                    while (!asyncOperation.isDone)
                    {
                        await new WaitForEndOfFrame().AsTask();
                    }
                }
            }

            _loadedScene = default;

            // Pass false only when the caller restores listeners itself, as OpenCourseAsync does
            // right after its first cleanup.
            if (restoreHostState)
            {
                RestoreHostAudioListener();
            }
        }

        /// <summary>
        /// Safe to call repeatedly: once _runtime is null it returns at once.
        /// </summary>
        private static void ReleaseRuntime()
        {
            if (_runtime == null)
            {
                return;
            }

            InvalidateVirtualRunSession();

            // StopRun failures are only logged so that UnregisterModule and the field resets below
            // still run.
            try
            {
                _runtime.StopRun();
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"{TAG} ReleaseRuntime: StopRun failed: {ex.Message}");
            }

            _runtime.UnregisterModule();
            _runtime = null;
            _activeModule = null;
            _hostBridge = null;
        }

        private static void ReleaseSceneLoader()
        {
            if (_sceneLoader != null)
            {
                _sceneLoader.Release();
                _sceneLoader = null;
            }
        }

        private static void UnloadLoadedScene()
        {
            // Starts the unload and does not wait; callers reset _loadedScene themselves right
            // after.
            if (_loadedScene.IsValid() && _loadedScene.isLoaded)
            {
                SceneManager.UnloadSceneAsync(_loadedScene);
            }
        }

        private static HardwareSceneRoot FindSceneRootInLoadedScene()
        {
            if (!_loadedScene.IsValid())
            {
                return null;
            }

            GameObject[] rootObjects = _loadedScene.GetRootGameObjects();
            for (int i = 0; i < rootObjects.Length; i++)
            {
                // Searches inactive objects too and returns the first root found in root-object
                // order.
                HardwareSceneRoot sceneRoot = rootObjects[i].GetComponentInChildren<HardwareSceneRoot>(true);
                if (sceneRoot != null)
                {
                    return sceneRoot;
                }
            }

            return null;
        }

        private static void ExcludeFairyGuiLayerFromCourseCameras(Scene scene)
        {
            // If no layer named "UI" exists the mask is 0 and cameras are left alone; with UI on
            // layer 5 the mask is 32, and a camera set to Everything keeps every bit except bit 5.
            int fairyUiMask = LayerMask.GetMask("UI");
            if (fairyUiMask == 0)
            {
                return;
            }

            GameObject[] rootObjects = scene.GetRootGameObjects();
            for (int i = 0; i < rootObjects.Length; i++)
            {
                Camera[] cameras = rootObjects[i].GetComponentsInChildren<Camera>(true);
                for (int cameraIndex = 0; cameraIndex < cameras.Length; cameraIndex++)
                {
                    Camera camera = cameras[cameraIndex];
                    // Cameras that already skip the UI layer are left unchanged.
                    if (camera == null || (camera.cullingMask & fairyUiMask) == 0)
                    {
                        continue;
                    }

                    camera.cullingMask &= ~fairyUiMask;
                }
            }
        }

        /// <summary>
        /// Host listeners disabled by SuppressHostAudioListener; RestoreHostAudioListener
        /// re-enables exactly these and empties the list.
        /// </summary>
        private static readonly List<AudioListener> SuppressedHostAudioListeners = new List<AudioListener>();

        private static void SuppressHostAudioListener()
        {
            SuppressedHostAudioListeners.Clear();
            // FindObjectsOfType skips inactive objects, so listeners on inactive objects are
            // neither recorded nor changed.
            AudioListener[] listeners = Object.FindObjectsOfType<AudioListener>();
            for (int i = 0; i < listeners.Length; i++)
            {
                AudioListener listener = listeners[i];
                if (listener == null || !listener.enabled)
                {
                    continue;
                }

                SuppressedHostAudioListeners.Add(listener);
                listener.enabled = false;
            }

            if (SuppressedHostAudioListeners.Count > 0)
            {
                Debug.Log($"{TAG} SuppressHostAudioListener: count={SuppressedHostAudioListeners.Count}");
            }
        }

        private static void RestoreHostAudioListener()
        {
            for (int i = 0; i < SuppressedHostAudioListeners.Count; i++)
            {
                AudioListener listener = SuppressedHostAudioListeners[i];
                // Listeners destroyed while muted compare equal to null in Unity and are skipped.
                if (listener != null)
                {
                    listener.enabled = true;
                }
            }

            // Clearing makes a second restore a no-op, which lets Close and cleanup both call it.
            SuppressedHostAudioListeners.Clear();
        }

        /// <summary>
        /// Scene locations for one course: an asset path used in the editor and a loader URL used
        /// in players.
        /// </summary>
        private sealed class CourseConfig
        {
            public string EditorScenePath;
            public string RuntimeSceneUrl;
        }

        /// <summary>
        /// Keyed by module id constants; each entry must have a matching case in CreateModule.
        /// </summary>
        private static readonly Dictionary<string, CourseConfig> CourseConfigs = new Dictionary<string, CourseConfig>
        {
            {
                GalnoDorModule.ModuleIdConst,
                new CourseConfig
                {
                    EditorScenePath = "Assets/BundleResources/scene/hardwareplugin/privilio_python_l1.unity",
                    RuntimeSceneUrl = "hardwareplugin/privilio_python_l1"
                }
            },
            {
                LordaZoModule.ModuleIdConst,
                new CourseConfig
                {
                    EditorScenePath = "Assets/BundleResources/scene/hardwareplugin/privilio_python_l2.unity",
                    RuntimeSceneUrl = "hardwareplugin/privilio_python_l2"
                }
            },
        };
    }
}
