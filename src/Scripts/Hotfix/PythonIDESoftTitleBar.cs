/*
 * Adds a virtual-run button to the Python IDE title bar and opens a virtual hardware popup with
 * the learner's code and a per-question scene config. On create it finds the button, then fetches
 * a JSON scene config and flattens each question entry, merged with its referenced template, into
 * _virtualQuestionDic. The config comes from a remote file chosen by the testing flag, or from an
 * inline string when the local debug flag is set. Button visibility is recomputed on every load
 * exit and after every popup, and a show event is tracked each time the button goes from hidden to
 * visible. A click runs the pre-run rule check, builds the full code and opens the popup.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Scripts.Application;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class PythonIDESoftTitleBar : CodeCommonTitleBar
    {
        /// <summary>
        /// Null when the view lacks btn_virtual; every refresh then returns early and the feature
        /// stays off.
        /// </summary>
        private GButton _btnVirtual;

        private const string SCENE_CONFIG_URL_RELEASE = "https://config.example/configure/hardware/privilio_scene_config.json";
        private const string SCENE_CONFIG_URL_TESTING = "https://config-testing.example/configure/hardware/testing/privilio_scene_config.json";
        private const string ConfigFieldTemplates = "templates";
        private const string ConfigFieldRef = "ref";

        /// <summary>
        /// Question id to compact JSON scene config; filled by LoadVirtualConfig, read both for
        /// visibility and for the popup argument.
        /// </summary>
        private readonly Dictionary<int, string> _virtualQuestionDic = new Dictionary<int, string>();

        /// <summary>
        /// Visibility at the previous refresh, so the show event fires once per hidden-to-visible
        /// change rather than on every refresh.
        /// </summary>
        private bool _lastVirtualBtnVisible = false;

        private const string TrackEventShow = "coding_morton_ide_simulationRunButton_show";
        private const string TrackEventClick = "coding_morton_ide_simulationRunButton_click";

        public PythonIDESoftTitleBar(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            // Throws unless the mediator implements ICodeIdeMediator, since the view controller
            // and the view component used later come from it.
            _codeCommonMediator = mediator as ICodeIdeMediator;
            if (_codeCommonMediator == null)
            {
                throw new NullReferenceException("mediator转化为ICodeIdeMediator失败,传递的参数mediator需要实现IICodeIdeMediator这个接口");
            }
            _codeCommonViewController = _codeCommonMediator.ViewController;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // The button must exist before the config load, because each exit of LoadVirtualConfig
            // calls RefreshVirtualBtn, which does nothing without it; LoadVirtualConfig is async
            // void, so OnCreate returns before the fetch ends.
            SetupVirtualBtn();
            LoadVirtualConfig();
        }

        private void SetupVirtualBtn()
        {
            _btnVirtual = _titleBar.GetChild("btn_virtual")?.asButton;
            if (_btnVirtual == null)
            {
                Log.Warn("PythonIDESoftTitleBar: 顶栏缺少入口按钮 btn_virtual，虚拟运行入口不可用");
                return;
            }

            // Hidden at first; the refresh below keeps it hidden unless forced, since the question
            // map is still empty.
            _btnVirtual.visible = false;
            _btnVirtual.onClick.Set(OnClickVirtualRun);
            RefreshVirtualBtn();
        }

        private async void LoadVirtualConfig()
        {
            string resp;
            if (HardwareDebugFlags.UseLocalDebugConfig)
            {
                // Inline config in the same shape as the remote file: a templates object keyed by
                // name and a questions array whose items name a template through ref.
                resp ="{\"templates\":{\"t1\":{\"desc\":\"L1默认场景\",\"moduleId\":\"galnodor\",\"supportShake\":true,\"components\":{\"remote\":true,\"buttonGuide\":true}},\"t2\":{\"desc\":\"L2默认场景\",\"moduleId\":\"lordazo\",\"supportShake\":false,\"components\":{\"colorBlocks\":\"both\",\"remote\":true,\"buttonGuide\":true}}},\"questions\":[{\"questionId\":93865,\"ref\":\"t1\"},{\"questionId\":93940,\"ref\":\"t1\"},{\"questionId\":93961,\"ref\":\"t1\"},{\"questionId\":94078,\"ref\":\"t1\"},{\"questionId\":94081,\"ref\":\"t1\"},{\"questionId\":94083,\"ref\":\"t1\"},{\"questionId\":94084,\"ref\":\"t1\"},{\"questionId\":94086,\"ref\":\"t1\"},{\"questionId\":94092,\"ref\":\"t1\"},{\"questionId\":94097,\"ref\":\"t1\"},{\"questionId\":94098,\"ref\":\"t1\"},{\"questionId\":94423,\"ref\":\"t2\"},{\"questionId\":94426,\"ref\":\"t2\"},{\"questionId\":94427,\"ref\":\"t2\"},{\"questionId\":94428,\"ref\":\"t2\"}]}";
            }
            else
            {
                string url = WebAPI.IsTesting ? SCENE_CONFIG_URL_TESTING : SCENE_CONFIG_URL_RELEASE;

                try
                {
                    // A network failure leaves any previous map untouched and still refreshes the
                    // button.
                    resp = await HttpRequest.Instance.SendRequest(url, null, "GET");
                }
                catch (Exception e)
                {
                    Log.Warn($"[VirtualHardware] 场景配置拉取异常，虚拟运行将不带配置：{e.Message}");
                    RefreshVirtualBtn();
                    return;
                }
            }

            if (string.IsNullOrEmpty(resp))
            {
                Log.Warn($"[VirtualHardware] 场景配置为空（UseLocalDebugConfig={HardwareDebugFlags.UseLocalDebugConfig}）");
                RefreshVirtualBtn();
                return;
            }

            try
            {
                var root = JObject.Parse(resp);
                var templates = root[ConfigFieldTemplates] as JObject;
                                                                var questions = root["questions"] as JArray;
                // The map is cleared only when a questions array is present, so a config without
                // one keeps the earlier entries; a parse error partway through keeps the entries
                // added so far.
                if (questions != null)
                {
                    _virtualQuestionDic.Clear();
                    foreach (var questionToken in questions)
                    {
                        if (questionToken is not JObject question)
                        {
                            continue;
                        }

                        // A missing or null questionId reads as 0 and is skipped; 0 is also what
                        // GetCurQuestionId returns with no current question, so key 0 never
                        // matches.
                        int questionId = question.Value<int?>("questionId") ?? 0;
                        if (questionId == 0)
                        {
                            Log.Warn("[VirtualHardware] 配置项缺 questionId 或为 0，已跳过：" + question?.ToString());
                            continue;
                        }

                        string resolved = ResolveQuestionConfig(question, templates, questionId);
                        // Entries that fail to resolve are left out, and a repeated questionId
                        // keeps the later entry.
                        if (!string.IsNullOrEmpty(resolved))
                        {
                            _virtualQuestionDic[questionId] = resolved;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("[VirtualHardware] 场景配置解析失败：" + e.Message);
            }

            RefreshVirtualBtn();
        }

        private int GetCurQuestionId()
        {
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // Returns 0 when the proxy or the current question is missing.
            return courseProxy != null && courseProxy.CurQuestion != null ? courseProxy.CurQuestion.id : 0;
        }

        private string GetCurQuestionConfig()
        {
            int questionId = GetCurQuestionId();
            if (_virtualQuestionDic.TryGetValue(questionId, out string cfg))
            {
                return cfg;
            }

            // The button normally appears only with a map entry, so this fallback is reached when
            // ForceShowVirtualBtn shows it anyway or when the map or question changed after it was
            // shown.
            Log.Warn($"[VirtualHardware] 当前关卡无虚拟运行配置，questionId={questionId}，兜底返回 L2 默认场景配置");
            return BuildFallbackL2Config(questionId);
        }

        private string BuildFallbackL2Config(int questionId)
        {
            // Built by hand rather than from templates, so it does not change with the fetched
            // config; questionId is stored as a string, as in resolved entries.
            var cfg = new JObject
            {
                ["moduleId"] = "lordazo",
                ["questionId"] = questionId.ToString(),
                ["supportShake"] = true,
                ["components"] = new JObject
                {
                    ["colorBlocks"] = "both",
                    ["remote"] = true,
                    ["buttonGuide"] = true,
                },
            };
            return cfg.ToString(Newtonsoft.Json.Formatting.None);
        }

        private string ResolveQuestionConfig(JObject item, JObject templates, int questionId)
        {
            JObject merged;
            string refKey = item.Value<string>(ConfigFieldRef);
            if (!string.IsNullOrEmpty(refKey))
            {
                if (templates == null)
                {
                    Log.Warn($"[VirtualHardware] questionId={questionId} 声明了 ref=\"{refKey}\"，但配置缺少 templates 块，已跳过");
                    return string.Empty;
                }
                // A ref naming a missing or non-object template drops the question.
                if (!(templates[refKey] is JObject templateObj))
                {
                    Log.Warn($"[VirtualHardware] questionId={questionId} 的 ref=\"{refKey}\" 未在 templates 中命中，已跳过");
                    return string.Empty;
                }

                // Deep copies keep the shared template intact across questions. Item fields
                // override template fields and ref itself is copied in: template {moduleId:'m',
                // supportShake:true} with item {questionId:5, ref:'t1', supportShake:false} gives
                // {moduleId:'m', supportShake:false, questionId:'5', ref:'t1'}.
                merged = (JObject)templateObj.DeepClone();
                foreach (var prop in item.Properties())
                {
                    merged[prop.Name] = prop.Value?.DeepClone();
                }
            }
            else
            {
                merged = (JObject)item.DeepClone();
            }

            // Always overwritten with the string form of the id, even when the item held it as a
            // number.
            merged["questionId"] = questionId.ToString();
            return merged.ToString(Newtonsoft.Json.Formatting.None);
        }

        protected virtual bool ShouldShowVirtualBtn()
        {
            if (HardwareDebugFlags.ForceShowVirtualBtn)
            {
                Log.Info("[VirtualHardware] ShouldShowVirtualBtn: ForceShowVirtualBtn=true，跳过三条件直接显示");
                return true;
            }

            int questionId = GetCurQuestionId();
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            bool hasConfig = _virtualQuestionDic.ContainsKey(questionId);
            // systemMemorySize is in megabytes, so without the debug force flag, devices with 2000
            // MB or less never get the button.
            bool memoryOk = SystemInfo.systemMemorySize > 2000;
            bool appProxyReady = appProxy != null;
            // A missing AppProxy counts as not in the experiment.
            bool abHit = appProxyReady && appProxy.IsAbTestHit(AppProxy.EABTestBatchType.VirtualHardware);
            bool show = hasConfig && memoryOk && abHit;

            Log.Info($"[VirtualHardware] ShouldShowVirtualBtn: questionId={questionId}," +
                     $" hasConfig={hasConfig}, memoryOk={memoryOk}({SystemInfo.systemMemorySize}MB)," +
                     $" appProxyReady={appProxyReady}, abHit={abHit} => show={show}");

            return show;
        }

        public void RefreshVirtualBtn()
        {
            RefreshVirtualBtn(forceResetTracked: false);
        }

        public void RefreshVirtualBtn(bool forceResetTracked)
        {
            if (_btnVirtual == null) return;

            // Clearing the last state makes the next visible refresh send the show event again,
            // even if the button was already visible.
            if (forceResetTracked)
            {
                _lastVirtualBtnVisible = false;
            }

            bool visible = ShouldShowVirtualBtn();
            _btnVirtual.visible = visible;
            Log.Info($"[VirtualHardware] RefreshVirtualBtn: visible={visible}, lastVisible={_lastVirtualBtnVisible}, forceReset={forceResetTracked}");

            if (visible && !_lastVirtualBtnVisible)
            {
                TrackVirtualEvent(TrackEventShow);
            }

            _lastVirtualBtnVisible = visible;
        }

        private void TrackVirtualEvent(string eventName)
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // Starts from the shared track properties when AppProxy exists, otherwise from an
            // empty set, then adds fixed mode fields and live hardware state; a missing
            // HardwareManager yields 'disconnect' and empty strings.
            var trackProperties = appProxy != null ? appProxy.BuildCommonTrackProperties() : new Dictionary<string, object>();
            // 虚拟运行入口归新版 Python IDE（本类继承 CodeCommonTitleBar）
            trackProperties["project_version"] = "new";
            trackProperties["mode"] = "pythonDownload";
            trackProperties["hardware_name"] = "DRAVILIX_AI";
            trackProperties["hardware_connection_status"] = HardwareManager.Instance?.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.Connected
                ? "connect" : "disconnect";
            trackProperties["connect_type"] = HardwareManager.Instance?.ConnectType ?? "";
            trackProperties["hardware_version"] = HardwareManager.Instance?.GetCurrentBoardVersion() ?? "";
            Log.Info($"[VirtualHardware] TrackVirtualEvent: event={eventName}, appProxyReady={appProxy != null}");
            SensorsAnalytics.SensorsDataAPI.Track(eventName, trackProperties);
        }

        private async void OnClickVirtualRun()
        {
            if (_codeCommonViewController == null)
            {
                Log.Warn("PythonIDESoftTitleBar: _codeCommonViewController 为空，无法唤起虚拟运行页");
                return;
            }

            // The click is tracked before any check, so clicks stopped by a rule tip are still
            // counted.
            TrackVirtualEvent(TrackEventClick);

            string studentCode = await _codeCommonViewController.GetEditorString();
            studentCode = studentCode ?? string.Empty;

            string fullCode = studentCode;
            var pythonController = _codeCommonViewController as PythonMortonSoftViewController;
            if (pythonController != null)
            {
                // A rule tip stops the flow before any popup opens and is shown in a message box.
                string regError = pythonController.CheckRegBeforeVirtualRun(studentCode);
                if (!string.IsNullOrEmpty(regError))
                {
                    pythonController.ShowVirtualRunRegErrorBox(regError);
                    return;
                }
                // Only the Python controller builds the full code; with any other controller the
                // raw editor text is sent.
                fullCode = pythonController.BuildFullCodeForVirtual(studentCode);
            }
            else
            {
                Log.Warn("PythonIDESoftTitleBar: ViewController 非 PythonMortonSoftViewController，跳过拼接，直接使用编辑器原文");
            }

            string questionConfig = GetCurQuestionConfig();

            try
            {
                var pythonSoftController = _codeCommonViewController as PythonMortonSoftViewController;
                // The six arguments go by position: code, scene config, IDE browser, mediator
                // view, mission browser and the Python controller; the last four may be null.
                await Facade.ShowWindowAsync("PopupVirtualHardware.VirtualHardware",
                    args: new object[] { fullCode, questionConfig,
                                         _codeCommonViewController?.IdeBrowser,
                                         _codeCommonMediator?.ViewCom,
                                         pythonSoftController?.CodeCommonMission?.missionContentWebBrowser,
                                         pythonSoftController });
            }
            catch (Exception e)
            {
                Log.Warn($"[VirtualHardware] 虚拟运行页加载失败：{e.Message}");
            }

            // Runs after the popup call returns or fails, so visibility follows any change in
            // question or flags.
            RefreshVirtualBtn();
        }
    }
}
