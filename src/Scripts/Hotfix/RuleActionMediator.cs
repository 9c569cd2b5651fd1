/*
 * Routes rule-engine actions that arrive as "EVT_RULE_ACTION" notifications to a handler picked by
 * the action's type string. Depending on the type, a handler reports the trigger to WebAPI, sends
 * a guide notification, or fires EventManager variable events one frame later, but only if the
 * originating rule node is still current. The h5 types instead append user and course query
 * parameters to a url, then open a popup or send a PUT. Context comes from AppProxy, CourseProxy
 * and RuleProxy, fetched fresh on every call, so the mediator holds no state of its own. The async
 * void handlers catch and log their own exceptions, so failures never reach notification dispatch.
 */
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class RuleActionMediator : VeryMediator
    {
        public new const string Mname = "RuleActionMediator";
        public override string MediatorName => Mname;

        public override string[] ListNotificationInterests()
        {
            // HandleNotification checks this same name, so any name added here also needs its own
            // branch there or it will be ignored.
            return new string[] { "EVT_RULE_ACTION" };
        }

        public override void HandleNotification(INotification notification)
        {
            // The `as` cast yields null when the body is not a RuleActionBody; HandleRuleAction
            // then logs "null" and returns without acting.
            if (notification.Name == "EVT_RULE_ACTION")
                HandleRuleAction(notification.Body as RuleActionBody);
        }

        private void HandleRuleAction(RuleActionBody body)
        {
            HotLog.Info($"[RuleActionMediator] type={body?.type ?? "null"}");
            if (body == null || body.type == null) return;

            // Types are matched exactly and case-sensitively; anything unmatched falls to default
            // and is only logged.
            switch (body.type)
            {
                case "im.text":
                case "im.voice":
                case "im.media":
                case "radio.text":
                    TriggerIMAction(body);
                    break;

                case "free_link.queue":
                case "link.queue":
                    TriggerQueueAction(body);
                    break;

                case "guide":
                case "scratch.guide":
                    TriggerGuideAction(body);
                    break;

                case "broadcast.text":
                    TriggerLiveBroadcastAction(body);
                    break;

                // Each record.N case passes its own type string as the event variable name, so
                // "record.3" fires an event named "record.3".
                case "record.1":
                    TriggerRecordSetAction(body, "record.1");
                    break;

                case "record.2":
                    TriggerRecordSetAction(body, "record.2");
                    break;

                case "record.3":
                    TriggerRecordSetAction(body, "record.3");
                    break;

                case "record.4":
                    TriggerRecordSetAction(body, "record.4");
                    break;

                case "record.5":
                    TriggerRecordSetAction(body, "record.5");
                    break;

                case "h5.popup":
                {
                    // With null params the lookup is skipped and url stays empty; with a missing
                    // key TryGetValue sets url to null, which the next line turns into an empty
                    // string.
                    string url = string.Empty;
                    body.@params?.TryGetValue("url", out url);
                    // Variables are resolved against body.ctx before the common parameters are
                    // appended, so the appended values never pass through the resolver.
                    url = VariableResolver.ResolveUrl(url ?? string.Empty, body.ctx);
                    url = BuildH5ParamUrl(url, body);
                    OpenH5Popup(Facade, url);
                    break;
                }

                case "h5.param":
                {
                    string url = string.Empty;
                    body.@params?.TryGetValue("url", out url);
                    url = VariableResolver.ResolveUrl(url ?? string.Empty, body.ctx);
                    url = BuildH5ParamUrl(url, body);
                    HotLog.Info($"[RuleActionMediator] h5.param → PUT {MaskToken(url)}");
                    // The returned FSTask is discarded, so the handler returns before the PUT
                    // completes and the outcome appears only in the log.
                    _ = SendPutRequestAsync(url);
                    break;
                }

                default:
                    HotLog.Warn($"[RuleActionMediator] 未处理的动作类型: {body.type}");
                    break;
            }
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, nameof(OnCreate));
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.LogTrack(MediatorName, nameof(OnRegister));
        }

        public override void OnRemove()
        {
            base.OnRemove();
            HotLog.LogTrack(MediatorName, nameof(OnRemove));
        }

        /// <summary>
        /// If a popup is already visible, the method returns before subscribing onBrowserReady, so
        /// the callback is dropped. Otherwise the callback is attached to OnNextBrowserReady before
        /// the window is requested. Unlike OpenH5PopupAsync, this method does not append the common
        /// parameters, so HandleRuleAction appends them before calling it.
        /// </summary>
        public static void OpenH5Popup(VeryFacade facade, string url, Action<EmbeddedBrowser> onBrowserReady = null)
        {
            if (PopupWebViewBareMediator.IsVisible)
            {
                HotLog.Info($"[RuleActionMediator] PopupWebViewBare 已在显示，跳过 url={MaskToken(url)}");
                return;
            }
            HotLog.Info($"[RuleActionMediator] 弹出 PopupWebViewBare url={MaskToken(url)}");
            LitJson.JsonData data = new LitJson.JsonData();
            data["url"] = url;
            if (onBrowserReady != null)
            {
                PopupWebViewBareMediator.OnNextBrowserReady += onBrowserReady;
            }

            // The window request is not awaited, so this method returns immediately.
            facade.ShowWindowAsync("PopupWebViewBare.Common", new object[] { data },true);
        }

        /// <summary>
        /// 异步打开 H5 弹窗并等待其关闭后才返回。
        /// </summary>
        public static async FSTask OpenH5PopupAsync(VeryFacade facade, string url, Action<EmbeddedBrowser> onBrowserReady = null, RuleActionBody body = null, Func<FSTask> onBeforeClose = null)
        {
            // 已有弹窗时直接返回
            if (PopupWebViewBareMediator.IsVisible)
            {
                HotLog.Info($"[RuleActionMediator] PopupWebViewBare 已在显示，跳过 url={MaskToken(url)}");
                return;
            }

            // The async variant appends the common parameters itself, so callers pass the raw url;
            // when a body is given, its ctx.nodeId takes priority.
            url = BuildH5ParamUrl(url, facade, body);
            HotLog.Info($"[RuleActionMediator] 弹出 PopupWebViewBare (await) url={MaskToken(url)}");
            if (onBrowserReady != null)
            {
                PopupWebViewBareMediator.OnNextBrowserReady += onBrowserReady;
            }

            // PopupWebViewBareArgs carries onBeforeClose together with the url data, and the
            // method completes only when ShowWindowAsync does.
            await facade.ShowWindowAsync("PopupWebViewBare.Common", new object[] { new PopupWebViewBareArgs(new LitJson.JsonData { ["url"] = url }, onBeforeClose) }, true);
        }

        /// <summary>
        /// IM 策略：调用 WebAPI 上报触发，由服务端推送消息。
        /// </summary>
        private async void TriggerIMAction(RuleActionBody body)
        {
            try
            {
                // AppProxy comes from VeryFacade.Instance while CourseProxy comes from this
                // mediator's Facade; a missing proxy turns each value into 0 instead of aborting
                // the report.
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

                int unitId = courseProxy?.LearningProxy?.UnitId ?? 0;
                int classId = courseProxy?.LearningProxy?.ClassId ?? 0;
                long uid = appProxy?.UserId ?? 0;
                int tid = appProxy?._classInfo?.teacherId ?? 0;
                int nodeId = body.ctx?.nodeId ?? 0;

                HotLog.Info($"[RuleActionMediator] TriggerIMAction type={body.type} uid={uid} tid={tid} classId={classId} unitId={unitId} nodeId={nodeId} ruleId={body.ruleId}");

                // The action type is sent unchanged (for example "im.voice") along with the raw
                // params.
                await WebAPI.Instance.TriggerStrategy(uid, tid, classId, unitId, body.type, body.@params, nodeId, body.ruleId);
            }
            catch (Exception ex)
            {
                HotLog.Error($"[RuleActionMediator] TriggerIMAction 异常 type={body?.type}: {ex}");
            }
        }

        /// <summary>
        /// 直播间广播：调用 WebAPI.TriggerLiveBroadcast 上报触发。
        /// </summary>
        private async void TriggerLiveBroadcastAction(RuleActionBody body)
        {
            try
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

                long uid = appProxy?.UserId ?? 0;
                int nodeId = body.ctx?.nodeId ?? 0;
                int unitId = courseProxy?.LearningProxy?.UnitId ?? 0;
                string liveId = appProxy?.LiveRoomId;
                // questionStage is 0 when there is no current quiz node.
                int questionStage = appProxy?.currentQuizNode?.questionStage ?? 0;
                HotLog.Info($"[RuleActionMediator] TriggerLiveBroadcastAction uuid={body.ruleId} uid={uid} nodeId={nodeId} unitId={unitId} liveId={liveId}");

                await WebAPI.Instance.TriggerLiveBroadcast(body.ruleId, uid, nodeId, unitId, liveId, questionStage);
            }
            catch (Exception ex)
            {
                HotLog.Error($"[RuleActionMediator] TriggerLiveBroadcastAction 异常 ruleId={body?.ruleId}: {ex}");
            }
        }

        /// <summary>
        /// 策略记录（record.N）：延迟一帧后以事件方式设置对应变量。
        /// 变量名由调用方固定（record.1 ~ record.5），值取 params.content，否则为空字符串。
        /// </summary>
        private async void TriggerRecordSetAction(RuleActionBody body, string varName)
        {
            // A null params skips the lookup, and a missing "content" key leaves null; both end as
            // an empty string.
            var content = string.Empty;
            body.@params?.TryGetValue("content", out content);
            content = content ?? string.Empty;

            // The node id is captured before the await so that, after the frame, it can be
            // compared with RuleProxy's current node.
            var originNodeId = body.ctx?.nodeId ?? 0;
            HotLog.Info($"[RuleActionMediator] TriggerRecordSetAction {varName}={content} originNodeId={originNodeId} ruleId={body.ruleId}");

            // 延迟一帧，节点已切换或场景已退出时放弃
            try
            {
                await FSTask.NextFrame();
                var ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as RuleProxy;
                // The action is dropped when RuleProxy or its Service is missing, the node is not
                // activated, or the current node differs. For example, origin 12 with current 13
                // after the frame means no event is fired.
                if (ruleProxy == null || !ruleProxy.IsNodeActivated || ruleProxy.Service == null || ruleProxy.Service.CurrentNodeId != originNodeId)
                {
                    HotLog.Info($"[RuleActionMediator] TriggerRecordSetAction 放弃：节点已切换或场景已退出 originNodeId={originNodeId} current={ruleProxy?.Service?.CurrentNodeId.ToString() ?? "null"}");
                    return;
                }

                EventManager.FireEvent(varName, content);
            }
            catch (Exception ex)
            {
                HotLog.Error($"[RuleActionMediator] TriggerRecordSetAction 异常 {varName}={content}: {ex}");
            }
        }

        /// <summary>
        /// Reads the sub-action before the params are copied and renamed, reports a metric with the
        /// renamed copy, then schedules queue status events for "enter" or "exit".
        /// </summary>
        private void TriggerQueueAction(RuleActionBody body)
        {
            var action = string.Empty;
            body.@params?.TryGetValue("action", out action);
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            int unitId = courseProxy?.LearningProxy?.UnitId ?? 0;
            int classId = courseProxy?.LearningProxy?.ClassId ?? 0;
            long uid = appProxy?.UserId ?? 0;
            int tid = appProxy?._classInfo?.teacherId ?? 0;
            int nodeId = body.ctx?.nodeId ?? 0;
            // 统计口径：action 取上级 type（free_link.queue → free_link，其余 → service_link）；params 中的 action 改名为 type
            var actionForMetric = body.type == "free_link.queue" ? "free_link" : "service_link";
            // Copying into a new dictionary lets the rename below leave body.@params untouched.
            var queueParams = new Dictionary<string, string>(body.@params ?? new Dictionary<string, string>());
            if (queueParams.TryGetValue("action", out var explicitAction))
            {
                queueParams.Remove("action");
                queueParams["type"] = explicitAction;
            }

            // This text is built only for the log line; pairs appear in dictionary enumeration
            // order.
            var queueParamsText = new StringBuilder();
            foreach (var kv in queueParams)
            {
                if (queueParamsText.Length > 0) queueParamsText.Append(',');
                queueParamsText.Append(kv.Key).Append('=').Append(kv.Value);
            }
            HotLog.Info($"[RuleActionMediator] TriggerStrategy uid={uid} tid={tid} classId={classId} unitId={unitId} action={actionForMetric} nodeId={nodeId} ruleId={body.ruleId} params={queueParamsText}");
            // Not awaited; the metric is sent in the background and any failure is logged inside
            // SendTriggerStrategyAsync.
            SendTriggerStrategyAsync(uid, tid, classId, unitId, actionForMetric, queueParams, nodeId, body.ruleId);
            // "enter" sets link.queueStatus to "in"; "exit" sets it to "out" and also sets
            // link.sceneStatus to "exited". A missing or other action only logs.
            if (action == "enter")
            {
                HotLog.Info($"[RuleActionMediator] 连麦进入队列 action={body.type}");
                FireQueueStatusDeferred(nodeId, "link.queueStatus", "in", null, null);
            }
            else if (action == "exit")
            {
                HotLog.Info($"[RuleActionMediator] 连麦退出队列 action={body.type}");
                FireQueueStatusDeferred(nodeId, "link.queueStatus", "out", "link.sceneStatus", "exited");
            }
            else
            {
                HotLog.Info($"[RuleActionMediator] 连麦队列子动作 action={action} type={body.type}");
            }
        }

        /// <summary>
        /// 延迟一帧再触发连麦队列状态。
        /// 触发前校验：仅在仍处于原节点时发送状态；节点已切换则放弃。
        /// </summary>
        private async void FireQueueStatusDeferred(int originNodeId, string var1, string val1, string var2, string val2)
        {
            try
            {
                // The one-frame wait happens before the node check, so the check sees the node
                // state after any switch made in this frame.
                await FSTask.NextFrame();
                var ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as RuleProxy;
                if (ruleProxy == null || !ruleProxy.IsNodeActivated || ruleProxy.Service == null || ruleProxy.Service.CurrentNodeId != originNodeId)
                {
                    HotLog.Info($"[RuleActionMediator] FireQueueStatusDeferred 放弃：节点已切换或场景已退出 originNodeId={originNodeId} current={ruleProxy?.Service?.CurrentNodeId.ToString() ?? "null"}");
                    return;
                }
                EventManager.FireEvent(var1, val1);
                // When var2 is null, only the first event fires, as with "enter".
                if (var2 != null) EventManager.FireEvent(var2, val2);
            }
            catch (Exception ex)
            {
                HotLog.Error($"[RuleActionMediator] FireQueueStatusDeferred 异常 var1={var1} var2={var2}: {ex}");
            }
        }

        /// <summary>
        /// 后台发送策略统计，异常仅记录日志。
        /// </summary>
        private async void SendTriggerStrategyAsync(long uid, int tid, int classId, int unitId, string action, Dictionary<string, string> triggerParams, int nodeId, string ruleId)
        {
            try
            {
                // Because the method is async void, awaiting here is what lets the catch below
                // capture request failures.
                await WebAPI.Instance.TriggerStrategy(uid, tid, classId, unitId, action, triggerParams, nodeId, ruleId);
            }
            catch (Exception ex)
            {
                HotLog.Error($"[RuleActionMediator] SendTriggerStrategyAsync 异常 action={action} nodeId={nodeId} ruleId={ruleId}: {ex}");
            }
        }

        private void TriggerGuideAction(RuleActionBody body)
        {
            // Other types never reach this method, and a guideType other than "im" or "ide" only
            // produces the log line.
            switch (body.type)
            {
                case "guide":
                    string guideType = string.Empty;
                    body.@params?.TryGetValue("guideType", out guideType);
                    VeryFS.Framework.App.Log.Info("[guide] TriggerGuideAction guideType=" + guideType);
                    if (guideType == "im")
                    {
                        Facade.SendNotification("EVT_GENE_GUIDE_START", (int)GeneGuideType.IM);
                    }
                    else if (guideType == "ide")
                    {
                        var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                        // This only sets a flag on CourseProxy; no guide is started here.
                        courseProxy.willEnterIDEGuide = true;
                    }
                    break;
                case "scratch.guide":
                    VeryFS.Framework.App.Log.Info("[guide] TriggerGuideAction scratch im");
                    Facade.SendNotification("EVT_GENE_GUIDE_START", (int)GeneGuideType.LowAgeIM);
                    break;
            }
        }

        /// <summary>
        /// 为策略中 h5.popup / h5.param 的 url 附加用户、班级、单元、节点等通用参数。
        /// </summary>
        internal string BuildH5ParamUrl(string baseUrl, RuleActionBody body = null) => BuildH5ParamUrl(baseUrl, Facade, body);

        /// <summary>
        /// Null or empty urls are returned unchanged. Otherwise nine query parameters are appended;
        /// values default to an empty string, or 0 for the two flags, when proxies are missing.
        /// </summary>
        public static string BuildH5ParamUrl(string baseUrl, VeryFacade facade, RuleActionBody body = null)
        {
            if (string.IsNullOrEmpty(baseUrl)) return baseUrl;

            // 附加通用参数：userId, token, classId, unitId, subjectId, nodeId, realName, isPriority, isInCall
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = facade?.RetrieveProxy("CourseProxy") as CourseProxy;

            string userId = appProxy?.UserId.ToString() ?? "";
            string token = appProxy?.AccessToken ?? "";
            // 连麦优先级与通话状态
            int isPriority = appProxy?.GetLinkPriority() ?? 0;
            int isInCall = appProxy?.GetIsInCall() ?? 0;

            string classId = courseProxy?.LearningProxy?.ClassId.ToString() ?? "";
            string unitId = courseProxy?.LearningProxy?.UnitId.ToString() ?? "";
            // 当前学习科目
            string subjectId = appProxy?.GetLearningSubjectId().ToString() ?? "";
            // 优先使用策略触发时的 nodeId，否则取当前节点
            string nodeId = (body?.ctx != null && body.ctx.nodeId > 0)
                ? body.ctx.nodeId.ToString()
                : (courseProxy?.LearningProxy?.CurrentNodeId.ToString() ?? "");
            // The nickname is URL-escaped so spaces or symbols in it don't break the query string.
            string realName = UnityWebRequest.EscapeURL(appProxy?.UserInfo?.nickname ?? "");

            // For example, "page" becomes "page?userId=…" and "page?a=1" becomes
            // "page?a=1&userId=…".
            string conn = baseUrl.Contains("?") ? "&" : "?";
            return $"{baseUrl}{conn}userId={userId}&token={token}&classId={classId}&unitId={unitId}&subjectId={subjectId}&nodeId={nodeId}&realName={realName}&isPriority={isPriority}&isInCall={isInCall}";
        }

        /// <summary>
        /// 以 HTTP PUT 方式发送指定 url（用于 h5.param 动作），结果写入日志。
        /// </summary>
        internal static async FSTask SendPutRequestAsync(string url)
        {
            // Null or whitespace-only urls are ignored after trimming.
            url = url?.Trim();
            if (string.IsNullOrEmpty(url)) return;

            // The PUT carries no body, and its result is only logged.
            var result = await HttpRequest.Instance.SendRequest(url: url, body: (string)null, method: "PUT");
            HotLog.Info($"[RuleActionMediator] h5.param PUT url={MaskToken(url)} result={result}");
        }

        private static string MaskToken(string url)
        {
            // The $1 group keeps "?token=" or "&token=" and replaces the value up to the next "&";
            // for example "p?u=5&token=abc&x=1" becomes "p?u=5&token=***&x=1".
            return string.IsNullOrEmpty(url) ? url : Regex.Replace(url, "([?&]token=)[^&]*", "$1***");
        }
    }
}
