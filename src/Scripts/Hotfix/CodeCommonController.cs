/*
 * Records code-editor action snapshots from an embedded IDE page and uploads them as learning
 * events. Each instance polls the page on a timer or on notifications, splits the reply into
 * segments, wraps each segment into an event and adds its JSON to a static queue that all
 * instances share. The static half drains that queue: SendIdeActionLearningEventOnce takes up to
 * ten queued events while no batch is in flight and posts them with retries. A static refusal
 * flag, set by certain server errors, stops both polling and sending. OnRegister or an IDE-ready
 * notification after a test-mode switch clears it. Each OnRegister needs a matching OnRemove so
 * the update hook stays subscribed once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player;
using LitJson;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using WebAPIErrorData = Scripts.Hotfix.WebAPI.WebAPIErrorData;

namespace Scripts.Hotfix
{
    public class CodeCommonController
    {
        public const string TAG = "CodeActionSnapshot";
        // 状态枚举
        private enum State
        {
            Idle, // 空闲可上传
            Sending // 正在上传
        }

        // 配置参数
        private static int _sendTimeout = 20;
        /// <summary>
        /// Attempts per batch in OnSending, counting the first try; a batch that fails this many
        /// times is dropped.
        /// </summary>
        private static int maxRetryCount = 3;
        private static float retryDelaySec = 2;
        private static float timeoutSec = 10;
        /// <summary>
        /// Most queued events that OnIdle packs into one request.
        /// </summary>
        private static int batchSize = 10;

        // 队列和状态控制
        private static readonly Queue<string> _queue = new Queue<string>();
        private static int _retryCount = 0;
        private static float _retryTimer = 0;
        /// <summary>
        /// This gate allows only one batch in flight. Only OnSending sets it back to Idle, when it
        /// finishes or finds reporting refused.
        /// </summary>
        private static State _state = State.Idle;
        /// <summary>
        /// Last batch built by OnIdle, held as the JSON array text passed to OnSending.
        /// </summary>
        private static string _batchJson;
        /// <summary>
        /// When true, snapshots are not requested and a dequeued batch is discarded instead of
        /// sent.
        /// </summary>
        public static bool isRefuse = false;
        /// <summary>
        /// One dictionary reused by every TrackLearingEventError call; its three keys are
        /// overwritten each time.
        /// </summary>
        private static Dictionary<string, object> ErrorData = new Dictionary<string, object>();
        /// <summary>
        /// Counts failures with code -1 without a 404 message, 1001 or 1100, across batches; a
        /// success resets it.
        /// </summary>
        private static int uploadErrorCount = 0;
        /// <summary>
        /// Once uploadErrorCount reaches this, the queue is cleared and refusal is switched on.
        /// </summary>
        private static int maxUploadErrorCount = 999;
        /// <summary>
        /// Test-mode flag seen at the last check; a change in WebAPI.IsTesting clears refusal.
        /// </summary>
        public static bool lastApiIsTest = false;

        private const string BASE64_ARRAY_NULL_ST = "W10=";

        protected ICodeIdeViewController _ideViewController;
        /// <summary>
        /// Time.time of the last periodic poll, compared in IDEAction_OnUpdate.
        /// </summary>
        private float _lastIdeActionReportTime;
        private CodeCommonInfo _codeCommonInfo;
        /// <summary>
        /// Event body reused for every snapshot segment; its keys are overwritten per segment.
        /// </summary>
        private JsonData _actionJsonData;
        private AppProxy _appProxy;
        /// <summary>
        /// Seconds between periodic polls: 5, or 6.5 on low-memory devices.
        /// </summary>
        private float IDE_ACTION_REPORT_INTERNAL_TIME = 5f;
        private CourseProxy _courseProxy = null;
        /// <summary>
        /// Last raw snapshot reply; an identical reply is skipped so unchanged editor state is not
        /// queued again.
        /// </summary>
        private string _lastActionJsonData = "";
        /// <summary>
        /// Set by CMD_IDE_READY and cleared on removal; polls are skipped until it is true.
        /// </summary>
        private bool ideIsReady = false;
        private readonly string coding_morton_httpRequestError = "coding_morton_httpRequestError";

        public CodeCommonController(ICodeIdeViewController ideViewController, GComponent viewCom)
        {
            _ideViewController = ideViewController;
            ideViewController.codeCommonController = this;
        }

        /// <summary>
        /// Starts at most one batch and returns at once. A call made while a batch is in flight
        /// does nothing, and nothing here triggers the next batch, so callers must call again to
        /// drain the rest.
        /// </summary>
        public static void SendIdeActionLearningEventOnce()
        {
            switch (_state)
            {
                case State.Idle:
                    // 当空闲时立刻发送一批
                    OnIdle();
                    break;

                case State.Sending:
                    // 正在上传中，不允许二次发送
                    break;
            }
        }

        // 发送当前批次
        private static async void OnSending(string batchJson)
        {
            // This sets the state back to Idle and returns, so the dequeued batch is dropped and
            // later calls can send again once refusal is cleared.
            if (isRefuse)
            {
                _state = State.Idle;
                IL2Log.LogOnline("[Action Reporter] 请求被拒绝，不发起请求");
                return;
            }

            // OnSending is async void: OnIdle returns at the first await, while _state stays
            // Sending until the loop below ends.
            CourseProxy proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (proxy == null) return;

            // Each pass posts the same batch with _sendTimeout; error code 0 ends the loop, and
            // any other code falls through to the retry logic.
            for (int attempt = 1; attempt <= maxRetryCount; attempt++)
            {
                WebAPIErrorData api = await proxy.LearningProxy.MortonSendIdeActionLearningEventListAsync(batchJson, _sendTimeout);
                if (api.errorcode == 0)
                {
                    // ✅ 添加成功后跳出循环
                    retryDelaySec = 1;
                    uploadErrorCount = 0;
                    break;
                }
                else
                {
                    // True for codes -1, 1300, 1001 or 1100. For example, 1001 gives !(true &&
                    // true && false) = true, while 500 gives !(true && true && true) || false =
                    // false, so a 500 goes straight to a retry without being tracked or counted.
                    if (!(api.errorcode != -1 && api.errorcode != 1300 && api.errorcode != 1001)
                        || api.errorcode == 1100)
                    {
                        TrackLearingEventError(api.errorcode.ToString(), api.errorcode.ToString(), api.error);
                        if (api.errorcode == -1 || api.errorcode == 1300)
                        {
                            // A -1 whose message contains "404 Not Found", or any 1300, switches
                            // refusal on and ends the loop, so the batch is not retried.
                            if (api.errorcode == -1 && !string.IsNullOrEmpty(api.error) && api.error.Contains("404 Not Found"))
                            {
                                isRefuse = true;
                                break;
                            }
                            if (api.errorcode == 1300)
                            {
                                isRefuse = true;
                                break;
                            }
                        }
                        // The count rises and the loop still goes on to the attempt check, so this
                        // batch can be retried.
                        uploadErrorCount += 1;
                        IL2Log.LogOnline($"[Action Reporter] {api.errorcode} {api.error} 丢弃批次,放弃上传");
                    }
                }

                IL2Log.LogOnline($"[Action Reporter] ✗ 批次失败（{attempt}/{maxRetryCount}）");

                // After the third failed attempt (maxRetryCount 3) the batch is tracked as dropped
                // and no delay follows.
                if (attempt >= maxRetryCount)
                {
                    TrackLearingEventError(api.errorcode.ToString(), api.errorcode.ToString(), api.error + "已达最大重试次数，丢弃批次");
                    IL2Log.LogOnline($"[Action Reporter] ⚠ 已达最大重试次数，丢弃数据 {batchJson}");
                    break;
                }

                IL2Log.LogOnline($"[Action Reporter] {retryDelaySec}s 后重试…");
                // The delay grows by one second whenever the counted total is a multiple of three,
                // including zero. Counts 1 and 2 keep it and 3 adds one. Uncounted codes leave the
                // count at 0 and so add one on each retry. The value carries over into later
                // batches.
                if (uploadErrorCount % 3 == 0)
                    retryDelaySec += 1;

                // Reaching 999 counted errors clears every queued event and refuses further
                // uploads; the current wait and retry still run.
                if (uploadErrorCount >= maxUploadErrorCount)
                {
                    _queue.Clear();
                    isRefuse = true;
                }
                // Waits for the Seconds component of the TimeSpan, which is the whole-second part
                // of retryDelaySec.
                await FSTask.Delay(TimeSpan.FromSeconds(retryDelaySec).Seconds);
            }

            _state = State.Idle;
        }

        // 从队列取一批数据
        private static void OnIdle()
        {
            // With an empty queue nothing is sent and the state stays Idle.
            if (_queue.Count == 0)
                return;

            // 批量取数据
            List<string> batch = new List<string>();
            // Takes events in queue order, up to batchSize: with 23 queued, one call removes 10
            // and leaves 13 for later calls.
            while (batch.Count < batchSize && _queue.Count > 0)
            {
                batch.Add(_queue.Dequeue());
            }

            // Each queued string is one serialized event, so joining them with commas inside
            // brackets yields a JSON array such as [{...},{...}].
            _batchJson = "[" + string.Join(",", batch) + "]";
            // The state must switch before OnSending starts, because OnSending is what sets it
            // back to Idle.
            _state = State.Sending;
            OnSending(_batchJson);
        }

        /// <summary>
        /// Sends a coding_morton_httpRequestError tracking event carrying the three strings;
        /// nothing is sent when no CourseProxy is registered.
        /// </summary>
        public static void TrackLearingEventError(string httpStatus, string errorCode, string errorMsg)
        {
            ErrorData["httpStatus"] = httpStatus;
            ErrorData["errorCode"] = errorCode;
            ErrorData["errorMsg"] = errorMsg;
            var proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy");
            if (proxy != null)
            {
                var courseProxy = proxy as CourseProxy;
                if (courseProxy != null)
                {
                    courseProxy.LearningProxy.TrackIdeStageCommonWithParams("coding_morton_httpRequestError",
                        ErrorData);
                }
            }
        }

        public virtual void OnCreate()
        {
            IDEAction_OnCreate();
        }

        public virtual void OnRegister(object[] args)
        {
            // Whatever the test-mode check finds, refusal and the error count are cleared below,
            // so each registration starts with uploads allowed.
            if (lastApiIsTest != WebAPI.IsTesting)
            {
                isRefuse = false;
                lastApiIsTest = WebAPI.IsTesting;
            }
            uploadErrorCount = 0;
            isRefuse = false;
            // Paired with the removal in OnRemove; registering twice without removing would run
            // OnUpdate twice per frame.
            AppModule.onUpdate += OnUpdate;
            IDEAction_OnRegister(args);
        }

        public virtual void OnRemove()
        {
            AppModule.onUpdate -= OnUpdate;
            IDEAction_OnRemove();
        }

        protected virtual void OnUpdate()
        {
            IDEAction_OnUpdate();
        }

        public virtual void HandleNotification(INotification notification)
        {
            IDEAction__HandleNotification(notification);
        }

        public virtual void IDEAction_OnCreate()
        {
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _actionJsonData = new JsonData();
            if (DeviceInfo.LowMemoryDevice)
            {
                IDE_ACTION_REPORT_INTERNAL_TIME = 6.5f;
            }
        }

        public virtual void IDEAction_OnRegister(object[] args)
        {
            // args[0] must be a CodeCommonInfo, because the init snapshot reads its
            // ideActionContentVersion and every segment updates it.
            _codeCommonInfo = args[0] as CodeCommonInfo;
            // Recreated here because OnRemove sets it to null.
            if (_actionJsonData == null)
                _actionJsonData = new JsonData();
        }

        public virtual void IDEAction_OnRemove()
        {
            // Takes a last snapshot while ideIsReady is still true; clearing the flag first would
            // make this call return early.
            GetIdeActionSnapShotData(false);
            ideIsReady = false;
            _actionJsonData = null;
            // Reset so the first reply of the next session is not taken for a duplicate.
            _lastActionJsonData = "";
        }

        protected virtual void IDEAction_OnUpdate()
        {
            // With a 5 s interval and the last poll at 10.0, frames before 15.0 return here. The
            // timestamp is updated before the readiness checks, so skipped frames still use up an
            // interval.
            if (Time.time - _lastIdeActionReportTime < IDE_ACTION_REPORT_INTERNAL_TIME) return;
            _lastIdeActionReportTime = Time.time;
            if (_ideViewController == null || _ideViewController.IdeBrowser == null) return;
            if (!ideIsReady) return;
            GetIdeActionSnapShotData(false);
        }

        public virtual void IDEAction__HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "CMD_IDE_READY":
                {
                    // Restarting the timer puts the first periodic poll a full interval after the
                    // initial snapshot.
                    _lastIdeActionReportTime = Time.time;
                    ideIsReady = true;
                    if (lastApiIsTest != WebAPI.IsTesting)
                    {
                        isRefuse = false;
                        lastApiIsTest = WebAPI.IsTesting;
                    }
                    GetIdeActionSnapShotData(true);
                    break;
                }
                case "EVT_IDE_IDE_REPORT_PRE":
                {
                    GetIdeActionSnapShotData(false);
                    break;
                }
                case "EVT_IDE_IDE_REPORT_LATER":
                {
                    GetIdeActionSnapShotData(false);
                    break;
                }
            }
        }

        protected virtual void GetIdeActionSnapShotData(bool isInit = false)
        {
            if (isRefuse) return;
            if (_ideViewController == null || !ideIsReady) return;
            if (_ideViewController.IdeBrowser == null) return;

            // isInit picks the init function and passes the stored content version as its
            // argument; regular polls pass an empty string.
            string funcName = isInit ? "window.GetEditorSnapshotsInitJSON" : "window.GetEditorSnapshotsJSON";
            string value = isInit ? _codeCommonInfo.ideActionContentVersion.ToString() : "";
            CallJSCodeCallBack(_ideViewController.IdeBrowser, funcName, value, (string data) =>
            {
                if (string.IsNullOrEmpty(data)) return;
                try
                {
                    // A reply equal to BASE64_ARRAY_NULL_ST is ignored like an empty one.
                    if (string.Equals(data, BASE64_ARRAY_NULL_ST)) return;
                    // The stored copy is updated before the question checks below, so a reply that
                    // arrives with no current question is still remembered, and the same reply
                    // later is dropped.
                    if (string.Equals(_lastActionJsonData, data, StringComparison.Ordinal)) return;
                    _lastActionJsonData = data;
                    if (_courseProxy == null || _courseProxy.CurQuestion == null) return;
                    // OnRemove nulls this field, and a reply requested during removal can arrive
                    // afterwards.
                    if (_actionJsonData == null) _actionJsonData = new JsonData();

                    // Reply format is segments joined by "__", each "<length>_len_<Base64
                    // action>". For "12_len_X__5_len_Y", two actions are queued and contentVersion
                    // rises by 17.
                    string[] segments = data.Split("__", StringSplitOptions.None);
                    if (segments == null) return;
                    for (int i = 0; i < segments.Length; i++)
                    {
                        string[] parts = segments[i].Split("_len_", StringSplitOptions.None);
                        // Segments without the _len_ marker are skipped, and their length is not
                        // added.
                        if (parts == null || parts.Length < 2) continue;

                        int length = 0;
                        // A non-numeric prefix leaves length at 0, so the version stays the same
                        // but the action is still queued.
                        int.TryParse(parts[0], out length);
                        _codeCommonInfo.ideActionContentVersion += length;
                        // The limit is 1048576 bytes of encoded text. One oversized segment ends
                        // the whole reply, so later segments are neither counted nor queued, while
                        // earlier ones already were.
                        bool isOverLimit = System.Text.Encoding.UTF8.GetByteCount(parts[1]) > 1048576;
                        if (isOverLimit)
                        {
                            IL2Log.LogOnline("快照Action:数据长度超出限制");
                            TrackLearingEventError("-1", "-1", "数据超出1024kb限制");
                            return;
                        }

                        string action = Base64Decoder.Decode(parts[1]);
                        _actionJsonData["action"] = action;
                        _actionJsonData["ide"] = _courseProxy.CurQuestion.QuestionType.ToString();
                        _actionJsonData["language"] = _courseProxy.CurQuestion.QuestionType.ToString();
                        _actionJsonData["baseVersion"] = _codeCommonInfo.ideActionBaseVersion.ToString();
                        _actionJsonData["contentVersion"] = _codeCommonInfo.ideActionContentVersion.ToString();
                        // Queued, not flushed; eventDataVersion is set through the override
                        // callback passed on to AddCommon.
                        ReportIDEActionLearningEvent(
                            EventBuilder.BuildIDEActionJson(EventBuilder.EventType.Action,
                                EventBuilder.MortonObjectType.Question, _courseProxy.CurQuestion.id,
                                EventBuilder.MortonObjectType.CalculusBoard,
                                _courseProxy.LearningProxy.ActionObject.SourceId, _actionJsonData,
                                _courseProxy.CurQuestion.QuestionData(false)),
                            false,
                            (JsonData eventData) => { eventData["eventDataVersion"] = "2020603"; });
                    }
                }
                catch (Exception e)
                {
                    // Any exception ends processing of the reply and is only logged; segments
                    // handled before it stay queued and their version increments stay applied.
                    IL2Log.LogOnlineTag(e.Message, TAG);
                }
            }, false);
        }

        /// <summary>
        /// Evaluates funcName("value") in the page and hands the string result to callback. value
        /// is written inside double quotes, and callers here pass only a number or an empty string.
        /// </summary>
        public void CallJSCodeCallBack(EmbeddedBrowser browser, string funcName, string value = "", Action<string> callback = null, bool enableLog = false)
        {
            if (browser != null)
            {
                browser.EvaluateJavaScript(funcName + "(\"" + value + "\")", (string data) =>
                {
                    callback?.Invoke(data);
                    if (enableLog)
                        IL2Log.Log(funcName + "-----IDE-----" + value, TAG);
                }, enableLog);
            }
            else
            {
                IL2Log.LogOnlineTag("Broswer is Null-CallJSCodeCallBack", TAG);
            }
        }

        public void ReportIDEActionLearningEvent(JsonData eventData, bool flush = false, Action<JsonData> overrideCommonData = null)
        {
            // Debug mode drops every event before it is built or queued.
            if (_courseProxy.LearningProxy.IsDebug) return;
            string eventType = eventData.ReadString("eventType", "");
            // In a share node, calculBoard events other than heartBeat are logged and dropped;
            // events from other sources are logged and continue.
            if (_courseProxy.IsInShareNode())
            {
                string sourceType = eventData.ReadString("sourceType", "");
                if (sourceType == "calculBoard" && eventType != "heartBeat")
                {
                    IL2Log.LogOnline("[ShareNode]learning event " + eventType + " for calculBoard is ignored in share node!");
                    IL2Log.LogOnline("[ShareNode]ignored event data: " + eventData.ToJson());
                    return;
                }
                IL2Log.LogOnline("[ShareNode]learning event data:" + eventData.ToJson());
            }

            // flush sends at once through MortonSendIdeActionLearningEvent; otherwise the
            // serialized event joins the static queue drained by SendIdeActionLearningEventOnce.
            // AddCommon's third argument is false only for heartBeat.
            if (flush || _courseProxy.LearningProxy.IsDebug)
            {
                _courseProxy.LearningProxy.MortonSendIdeActionLearningEvent(
                    _courseProxy.LearningProxy.AddCommon(eventData, eventType, eventType != "heartBeat", true, overrideCommonData));
            }
            else
            {
                try
                {
                    _queue.Enqueue(HttpRequest.GetJsonString(
                        _courseProxy.LearningProxy.AddCommon(eventData, eventType, eventType != "heartBeat", true, overrideCommonData)));
                }
                catch (Exception)
                {
                    // Any failure while building or enqueuing is reported as error 1001 to both
                    // the U3D tracker and TrackLearingEventError, and the event is lost.
                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_tech_common_error", new JsonData
                    {
                        ["errorCode"] = 1001,
                        ["errorInfo"] = "morton learning event cache is over 10k"
                    }, 0));
                    TrackLearingEventError("1001", "1001", "morton learning event cache is over 10k");
                }
            }
        }
    }
}
