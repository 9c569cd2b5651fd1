/*
 * Wraps the IM, server-time, text-to-audio, read-status, recall, command-message, compile-option
 * and weekly-quest requests on the WebAPI.Instance singleton, and builds the common properties
 * attached to tracking events. Each wrapper awaits a call and then reads errorCode and errorMsg
 * from the singleton, not from the returned value, to decide whether to log or to return a
 * default. InitCommonTrackData fills the session, uuid, sequence and device fields that the
 * property builders read. It also keeps the uuid and a session counter in PlayerPrefs across
 * launches. FillCommonTrackProperties and BuildTrackU3DJsonCommon each raise their own counter
 * once per event. TrackSensorsEvent lays caller JSON over the common properties and passes the
 * result to SensorsDataAPI.Track.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FairyGUI;
using LitJson;
using System.Linq;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Newtonsoft.Json;
using VeryFS.Framework.App;
using Scripts.Application;
using Scripts.Application.Models;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {


        public int UnreadPrompTipCount
        {
            // When PromptDatas is null the null-conditional call yields null, and the ?? turns
            // that into 0.
            get { return PromptDatas?.GetNewPromptCount() ?? 0; }
        }

        public int UnreadMessageCount
        {
            get;
            set;
        }

        /// <summary>
        /// The result is passed through unchanged; a non-zero errorCode on the singleton after the
        /// await only causes a log line.
        /// </summary>
        public async FSTask<bool> GetHistoryIMMessage(int page, int pageSize, string msgId, long lastMaxId, int roleId)
        {
            var result = await WebAPI.Instance.GetIMHistoryMessage(page, pageSize, msgId, lastMaxId, roleId);

            if (WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("GetHistoryIMMessage page={0}, pageSize={1}, msgId={2}, errorCode={3}, errorMsg={4}", page, pageSize, msgId, WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
            }

            return result;
        }

        /// <summary>
        /// Branches on message.myRole. PARENT re-sends only TEXT content and then falls through to
        /// return false whatever the send did. ADMIN and the default branch return the API's bool.
        /// SYSTEM does nothing and returns false.
        /// </summary>
        public async FSTask<bool> RetrySendIMMessage(IMMessage message)
        {
            if (message.myRole == IMRole.PARENT)
            {
                if (message.contentType == "TEXT")
                {
                    var jsonMessage = new LitJson.JsonData();
                    // Each retry gets a new messageId taken from the current millisecond timestamp
                    // as a string, rather than reusing message.id.
                    jsonMessage["messageId"] = TimeUtil.GetTimestampMillisecond().ToString();
                    jsonMessage["contentType"] = "TEXT";

                    var textMsgJson = new LitJson.JsonData();
                    textMsgJson["text"] = message.textMsg;
                    jsonMessage["textMsg"] = textMsgJson;
                    // The sender is "<IMReveiverPrefix>:<UserId>". The body nests the text as
                    // textMsg.text beside messageId and contentType.
                    await WebAPI.Instance.SendSingleMessage($"{GlobalSettings.IMReveiverPrefix}:{this.UserId}", message.toUser, jsonMessage);
                }
            }
            else if (message.myRole == IMRole.ADMIN)
            {
                // UserId is cast to int here. This path passes message.id, while the default
                // branch sends to message.toGid.
                var result = await WebAPI.Instance.SendAdminMessageToTeacher((int)this.UserId, message.textMsg, message.id);

                if (WebAPI.Instance.errorCode != 0)
                {
                    Debug.LogErrorFormat("RetrySendIMMessage message={0},id={1}, errorCode={2}, errorMsg={3}", message.textMsg, message.id, WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
                }

                return result;
            }
            else if (message.myRole == IMRole.SYSTEM)
            {
            }
            else
            {
                // A null message.link falls back to the "send" route name.
                var result = await WebAPI.Instance.SendIMMessage(message.link ?? "send", message.toGid, message.textMsg);

                if (WebAPI.Instance.errorCode != 0)
                {
                    Debug.LogErrorFormat("RetrySendIMMessage message={0},id={1}, errorCode={2}, errorMsg={3}", message.textMsg, message.id, WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
                }

                return result;
            }

            // Reached by PARENT messages of any content type and by SYSTEM messages.
            return false;
        }

        public async FSTask<bool> InterruptAIMessage()
        {
            var result = await WebAPI.Instance.InterruptAIMessage();

            if (WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("InterruptAIMessage errorCode={0}, errorMsg={1}", WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
            }

            return result;
        }

        /// <summary>
        /// On failure this returns 0 instead of a timestamp, so callers should treat 0 as "unknown
        /// server time".
        /// </summary>
        public async FSTask<long> GetServerTimeStamp()
        {
            var result = await WebAPI.Instance.ServerSystemTime();

            if (WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("GetServerTimeStamp  errorCode={0}, errorMsg={1}", WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
                return 0;
            }

            return result;

        }

        public async FSTask<TextToAudioResponse> GetTextToAudioUrl(string msgId, string text)
        {
            var result = await WebAPI.Instance.TextToAudio(msgId, text);
            if (WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("TextToAudio errorCode={0}, errorMsg={1}", WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
                // On error this returns the type's default, which is null if TextToAudioResponse
                // is a class, so callers must check before using it.
                return default(TextToAudioResponse);
            }
            return result;
        }

        /// <summary>
        /// Nothing from the result is stored or returned. The awaitable only signals that the
        /// request finished, and errors are logged.
        /// </summary>
        public async FSTask GetUnreadMsgCount(string user, string targetUser)
        {
            var result = await WebAPI.Instance.GetUnreadMsgCount(user, targetUser);
            if (WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("GetUnreadMsgCount({0}, {1}) errorCode={2}, errorMsg={3}", user, targetUser, WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
                return;
            }
        }

        public async FSTask SetMsgReadStatus(string[] msgIds, string user, string targetUser, MsgReadStatus status)
        {
            LitJson.JsonData data = new LitJson.JsonData();
            data["msgIds"] = new LitJson.JsonData();
            data["msgIds"].SetJsonType(LitJson.JsonType.Array);
            // msgIds must not be null, because .Length is read before any request is made.
            int count = msgIds.Length;
            for (int i = 0; i < count; i++)
            {
                data["msgIds"].Add(msgIds[i]);
            }
            data["user"] = user;
            data["targetUser"] = targetUser;
            data["status"] = (int)status;

            // status goes to the API as the enum. The error log casts it to int, so it appears as
            // its numeric value.
            var result = await WebAPI.Instance.SetMsgReadStatus(msgIds, user, targetUser, status);
            if (WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("SetMsgReadStatus({0}, {1}, {2}, {3}) errorCode={4}, errorMsg={5}", msgIds, user, targetUser, (int)status, WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
                return;
            }
        }

        //发送撤回指令
        public async FSTask<bool> SendRecallMessage(long msgId)
        {
            var result = await WebAPI.Instance.SendRecallMessage(msgId);
            if (WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("SendRecallMessage({0}) errorCode={1}, errorMsg{2}", msgId, WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
            }
            return result;
        }

        //发送跳过闯关指令
        public async FSTask<bool> SendSkipChallengeCmdMessage(string classInfoStr, LearningInfo learningInfo, int errorCode, long replyMessageId)
        {
            // Both arguments are validated before the command body is built, so a null throws
            // ArgumentNullException synchronously inside the task.
            if (classInfoStr == null)
            {
                throw new ArgumentNullException(nameof(classInfoStr));
            }

            if (learningInfo == null)
            {
                throw new ArgumentNullException(nameof(learningInfo));
            }
            // The caller's errorCode travels inside cmdMsg, not as a transport status. messageId
            // is the current millisecond timestamp, while status and teachingAssistantId are fixed
            // at 0.
            var msgBody = new CmdMsgBody
            {
                messageId = TimeUtil.GetTimestampMillisecond(),
                cmdMsg = new CmdMsg
                {
                    type = "reply_skip_challenge_receive",
                    classInfo = classInfoStr,
                    learningInfo = learningInfo,
                    errorCode = errorCode
                },
                contentType = "CMD",
                wakeup = true,
                status = 0,
                replyMessageId = replyMessageId,
                teachingAssistantId = 0,
            };
            // Unlike the other wrappers, this one does no errorCode check or logging, so callers
            // get the raw bool.
            var result = await WebAPI.Instance.SendCmdMessage(msgBody);
            return result;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it and exceptions would otherwise be
        /// unobserved, which is why the whole body sits in a try/catch. A null _classInfo makes the
        /// teacherId access throw, and that exception is logged there.
        /// </summary>
        public async void SendConnectMicphoneCmdMsg(int _status)
        {
            try
            {
                var api = WebAPI.Instance;

                var classInfo = this._classInfo;

                var json = new LitJson.JsonData();
                // The id comes from TimeSource.UnixTimeMilliseconds, not TimeUtil, and it is
                // stored as a number rather than a string.
                json["messageId"] = VeryFS.Utilities.TimeSource.UnixTimeMilliseconds();
                json["contentType"] = "CMD";

                var sub = new LitJson.JsonData();
                sub["type"] = "view_communicate_lose";
                sub["status"] = _status;
                sub["errorCode"] = 0;

                json["cmdMsg"] = sub;

                // The single receiver is "teacher:<teacherId>". The command type is
                // view_communicate_lose, with the given status and errorCode 0.
                await api.SendCmdMessage($"{GlobalSettings.IMReveiverPrefix}:{this.UserId}", new[] { $"teacher:{classInfo.teacherId}" }, json);

                if (api.errorCode == 0)
                {
                }
                else
                {
                    Debug.LogErrorFormat("sendConnectMicphoneCmdMsg errorCode: {0}  {1}", api.errorCode, api.errorMsg);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("sendConnectMicphoneCmdMsg exception: {0}", e.ToString());
            }
        }

        // 等待加载结束之后再发送连麦ui 
        public async FSTask WaitLoadingEndToShowConnectMicphone(string _name)
        {
            // When the EnterLobbyCommand mediator is already registered, the wait is skipped and
            // the command is sent at once. Otherwise the method waits for the command's LoadingEnd
            // event.
            if (!VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.HasMediator(EnterLobbyCommand.NAME))
            {
                FSTaskCompletionSource _cs = new FSTaskCompletionSource();

                void FunEndCallback()
                {
                    // TrySetResult means a repeated LoadingEnd after completion does nothing.
                    _cs?.TrySetResult();
                }

                var commmand = VeryFacade.Instance.GetController<EnterLobbyCommand>();

                if (commmand != null)
                {
                    commmand?.AddUnityActionEvent(EnterLobbyCommand.LoadingEnd, FunEndCallback);
                }

                await _cs?.Task;

                // The listener is detached after the wait, so the handler does not stay registered
                // on the command.
                commmand?.RemoveUnityActionEvent(EnterLobbyCommand.LoadingEnd, FunEndCallback);

                _cs = null;

                // The extra 3000 ms pause applies only on the waiting path, after loading has
                // ended.
                await VeryFS.Utilities.Async.FSTask.Delay(3000);
            }

            // This is fire-and-forget with status 1. The awaited task may finish before the
            // message is actually sent.
            SendConnectMicphoneCmdMsg(1);


        }


        /// <summary>
        /// 点击选择角色时，获取配音和视频配置表
        /// </summary>
        public async FSTask GetPresetVoiceAndVideoConfig(int classId, int unitId)
        {
            // Only the outcome is logged. Nothing from the result is kept here.
            var result = await WebAPI.Instance.GetPresetVoiceAndVideoConfig(classId, unitId);
            if (WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("GetPresetVoiceAndVideoConfig Fail, classId: {0}, unitId: {1}, errorCode: {2}, errorMsg: {3}", classId, unitId, WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
                return;
            }
            Debug.LogFormat("GetPresetVoiceAndVideoConfig Success, classId: {0}, unitId: {1}", classId, unitId);
        }

        /// <summary>
        /// UserId, code, language and judge cluster are copied straight into the options.
        /// </summary>
        public OnlineCompileOption BuildOnlineCompileOption(string code, int lan, string judge, int lib, string libVersion)
        {
            OnlineCompileOption option = new OnlineCompileOption();
            option.userId = this.UserId;
            option.code = code;
            option.language = lan;
            option.judgeCluster = judge;

            // armExtra gets the "lib" and "bootVersion" entries only when language equals 15. For
            // every other language, lib and libVersion are ignored.
            if (option.language == 15)
            {
                option.armExtra.Add("lib", lib);
                option.armExtra.Add("bootVersion", libVersion);
            }
            return option;
        }

        /// <summary>
        /// The error code is looked up in LiteProtoErrDesc, with a generic unknown-error text as
        /// the fallback. If the popup is not open, it is opened with the arguments [style, desc,
        /// title, tip]. If it is already open, the same fields go out through
        /// EVT_ONLINE_COMPILE_STYLE so the open popup can update instead of a second one opening.
        /// </summary>
        public async void ShowOnlineCompileErrPop(int errCode, string tip = "")
        {
            string desc = "未知错误";
            if(LiteProtoErrDesc.ContainsKey((LiteProtoErr)errCode))
            {
                desc = LiteProtoErrDesc[(LiteProtoErr)errCode];
            }
            if (Facade.GetView("PopupHardwareCompileTip.Hardware") == null)
            {
                // A blank or whitespace-only tip selects style 3 and any other tip selects style
                // 4. For example, "  " gives 3 and "check wiring" gives 4.
                int style = string.IsNullOrWhiteSpace(tip) ? 3 : 4;
                int r = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware", new object[] { style, desc, "硬件运行报错", tip }, true);
            }
            else
            {
                var data = new LitJson.JsonData();
                data["style"] = string.IsNullOrWhiteSpace(tip) ? 3 : 4;
                data["desc"] = desc;
                data["title"] = "硬件运行报错";
                data["tip"] = tip;
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", data);
            }
        }

        /// <summary>
        /// ClearQuestData replaces this instance, so a reference taken earlier will point at a
        /// disposed manager after a refresh.
        /// </summary>
        public QuestManager QuestManager
        {
            get { return _questManager; }
        }

        /// <summary>
        /// The old manager is disposed before its replacement is created and initialised. This runs
        /// only after a successful weekly-quest fetch.
        /// </summary>
        void ClearQuestData()
        {
            _questManager?.Dispose();
            _questManager = new QuestManager();
            _questManager.Init();
        }

        public async FSTask RequestWeeklyStudyQuestList(HomepageRecommend recommendLevel)
        {
            // In the testing environment the request goes out only when CourseProxy exists and has
            // enableRefreshClassInfo set.
            if (WebAPI.IsTesting)
            {
                var courseProxy = Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                if (courseProxy == null || !courseProxy.enableRefreshClassInfo)
                    return;
            }

            await WebAPI.Instance.RequestWeeklyStudyQuestList(WebAPI.Instance.Token, recommendLevel);

            // On error the previous quest manager and its data are left as they were.
            if(WebAPI.Instance.errorCode != 0)
            {
                Debug.LogErrorFormat("RequestWeeklyStudyQuestList recommendLevel={0}  , errorCode={1}, errorMsg={2}", recommendLevel, WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
                return;
            }
            // Replacement happens only after success, and InitData then reads the list that the
            // singleton now holds.
            ClearQuestData();
            _questManager.InitData(WebAPI.Instance.QuestList);
            // recommendLevel?.courseId keeps this log from throwing when recommendLevel is null.
            Debug.LogFormat("RequestWeeklyStudyQuestList({0}) count={1}", recommendLevel?.courseId, WebAPI.Instance.QuestList.quests.Count);
        }

        /// <summary>The tracking session's id: the launcher's when it has one, else a new one.</summary>
        private string sessionId;

        /// <summary>The term (of the learner's class) that tracking events carry; 0 while unknown.</summary>
        public int TermId { get; set; }

        public string SessionId { get { return sessionId; } }
        public string deviceId { get; private set; }
        public string os { get; private set; }
        public string osVersion { get; private set; }
        public string platform { get; private set; }
        public long sensorStartTime { get; set; }
        public bool firstEnterCurScene { get; set; }

        /// <summary>
        /// Any reachability other than carrier data is reported as "Wifi", including NotReachable.
        /// </summary>
        string networkType
        {
            get
            {
                if (UnityEngine.Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                {
                    return "4G";
                }
                else
                {
                    return "Wifi";
                }
            }
        }
        /// <summary>
        /// A stored Track_UUID means a returning install, so the session counter becomes the stored
        /// value plus 1 (for example 4 becomes 5) and is saved back. With no uuid, or a missing
        /// counter key, the counter starts at 1. Both event counters reset to 0. The method ends by
        /// sending the device-info event through TrackU3D.
        /// </summary>
        private void InitCommonTrackData()
        {
            // 生成uuid
            uuid = null;
            if (PlayerPrefs.HasKey("Track_UUID"))
            {
                uuid = PlayerPrefs.GetString("Track_UUID");
            }
            // The launcher's session id is preferred. A new GUID is used when there is no
            // LauncherProxy or its SessionId is null.
            sessionId = (VeryFacade.Instance.RetrieveProxy(nameof(LauncherProxy)) as LauncherProxy)?.SessionId ?? Guid.NewGuid().ToString();
            // 生成session_seq
            if (string.IsNullOrEmpty(uuid))
            {
                // The "N" format yields 32 hex digits with no hyphens, and it is persisted so
                // later launches reuse it.
                uuid = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString("Track_UUID", uuid);
                sessionSeq = 1;
                PlayerPrefs.SetInt("Track_Session_Seq", (int)sessionSeq);
            }
            else
            {
                sessionSeq = 1;
                if (PlayerPrefs.HasKey("Track_Session_Seq"))
                {
                    var last = PlayerPrefs.GetInt("Track_Session_Seq", 1);
                    sessionSeq = last + 1;
                }
                PlayerPrefs.SetInt("Track_Session_Seq", (int)sessionSeq);
            }

            eventSeq = 0;
            u3dEventSeq = 0;

            clientVersion = AppDefines.AppVersion.ToString();
            deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
            deviceBrand = DeviceInfo.Brand;
            deviceModel = DeviceInfo.Model;
            os = DeviceInfo.OS;
            osVersion = DeviceInfo.OSVersion;
            // The platform is "pad" on any mobile platform and "pc" otherwise.
            platform = "pc";
            if (UnityEngine.Application.isMobilePlatform)
                platform = "pad";
            screenResolution = string.Format("{0}*{1}", Screen.width, Screen.height);
            var utcOffset = TimeZoneInfo.Local.BaseUtcOffset;
            // BaseUtcOffset ignores daylight saving. TimeSpan's "hhmm" format prints no sign, so
            // the sign is added by hand. For example, +8:00 gives "GMT+0800" and -5:30 gives
            // "GMT-0530".
            timezone = "GMT" + (utcOffset.TotalSeconds < 0 ? "-" : "+") + utcOffset.ToString("hhmm");
            // Location is fixed at "0"/"0" and the OS language at "zh"; none of these is read from
            // the device.
            latitude = "0";
            longitude = "0";
            osLanguage = "zh";
            WebAPI.Instance.TrackU3D(BuildTrackU3DDeviceInfo());
        }

        public void FillCommonTrackProperties(Dictionary<string, object> properties, bool learningEvent = false)
        {
            if (properties == null)
            {
                properties = new Dictionary<string, object>();
            }
            if (learningEvent)
            {
                // sdk_version is added only for learning events, which is the path
                // TrackSensorsEvent takes.
                properties["sdk_version"] = sdkVersion;
            }
            // In testing userId is sent as a string; in production it keeps its numeric type.
            properties["userId"] = WebAPI.IsTesting ? UserId.ToString() : UserId;
            properties["nickName"] = UserInfo != null ? UserInfo.nickname : "";
            // This key is written again further down with this proxy's sessionId, and the later
            // assignment wins.
            properties["session_id"] = VeryFS.Framework.App.BaseLauncher.sessionId;
            properties["uuid"] = uuid;
            properties["app_id"] = AppID;
            properties["product"] = TrackSettings.ProductName;
            properties["stack"] = "frontend";
            properties["env"] = WebAPI.IsTesting ? "testing" : "production";
            properties["session_id"] = sessionId;
            properties["session_seq"] = sessionSeq;
            properties["platform"] = platform;
            properties["timezone"] = timezone;
            properties["os_language"] = osLanguage;
            properties["client_version"] = clientVersion;
            properties["device_id"] = deviceId;
            properties["$device_id"] = deviceId;
            properties["device_brand"] = deviceBrand;
            properties["device_model"] = deviceModel;
            properties["os"] = os;
            properties["os_version"] = osVersion;
            properties["screen_resolution"] = screenResolution;
            properties["network_type"] = networkType;
            properties["latitude"] = latitude;
            properties["longitude"] = longitude;
            properties["device_cpu"] = UnityEngine.SystemInfo.processorType;
            properties["device_graphics"] = UnityEngine.SystemInfo.graphicsDeviceName;
            properties["device_mem"] = UnityEngine.SystemInfo.systemMemorySize;
            // The bridge value is divided by 1024 twice and formatted to one decimal. For example,
            // 2147483648 becomes "2048.0".
            properties["available_device_mem"] = ((float)PlatformBridge.GetBridge().GetAvaiableMemorySize() / 1024f / 1024f).ToString("F1");
            properties["$app_version"] = clientVersion;
            properties["$os"] = os;
            properties["$os_version"] = osVersion;
            properties["request_id"] = Guid.NewGuid().ToString();
            // Pre-increment means the first event after InitCommonTrackData carries 1. The counter
            // is independent of the U3D order_id counter.
            properties["event_seq"] = ++eventSeq;
            properties["event_time"] = TimeUtil.GetTimestampMillisecond();
            if (CurLiveClassInfo != null && !string.IsNullOrEmpty(CurLiveClassInfo.liveId))
                properties["liveid"] = CurLiveClassInfo.liveId;
            // This needs a registered CourseProxy, because the cast result is dereferenced without
            // a null check. The learning proxy runs last, so it can add or overwrite any key set
            // above.
            var proxy = Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            if (proxy.LearningProxy != null)
            {
                proxy.LearningProxy.FillCommonProperties(properties);
            }
        }

        public void SetStartEnterNodeTime()
        {
            _curNodeClickTimestamp = TimeUtil.GetTimestampMillisecond();
        }

        /// <summary>
        /// Returns the milliseconds since SetStartEnterNodeTime and clears the stamp. For example,
        /// a stamp at 10000 read at 12500 gives 2500, and a second call gives 0 until the next
        /// stamp.
        /// </summary>
        public long GetDurationTime()
        {
            if (_curNodeClickTimestamp > 0)
            {
                long delayedTime = TimeUtil.GetTimestampMillisecond() - _curNodeClickTimestamp;
                _curNodeClickTimestamp = 0;
                return delayedTime;
            }
            return 0;
        }

        public Dictionary<string, object> BuildCommonPerformanceTrackProperties(bool learningEvent = false)
        {
            // false is passed whatever the argument is, so these properties never include
            // sdk_version.
            var properties = BuildCommonTrackProperties(false);

            return properties;
        }

        public Dictionary<string, object> BuildCommonTrackProperties(bool learningEvent = false)
        {
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties, learningEvent);
            return properties;
        }

        private JsonData BuildTrackU3DJsonCommon()
        {
            JsonData properties = new JsonData();
            properties["session_id"] = sessionId;
            properties["device_id"] = deviceId;
            // A non-positive UserId is sent as 0.
            properties["user_id"] = UserId > 0 ? UserId : 0;
            // order_id comes from its own counter, which is reset in InitCommonTrackData and
            // raised once per U3D event.
            properties["order_id"] = ++u3dEventSeq;
            properties["event_time"] = TimeUtil.GetTimestampMillisecond();
            properties["product"] = TrackSettings.ProductName;
            properties["env"] = WebAPI.IsTesting ? "testing" : "production";
            properties["term_id"] = TermId;
            properties["installPackageTag"] = AppDefines.Channel;
            return properties;
        }

        public JsonData BuildTrackU3DDeviceCommon()
        {
            // Snapshot of the device fields. network_type and the SystemInfo values are read at
            // call time, and graphic joins name, vendor, version, memory in MB and max texture
            // size with " - ".
            JsonData device_info = new()
            {
                ["platform"] = platform,
                ["timezone"] = timezone,
                ["os_language"] = osLanguage,
                ["client_version"] = clientVersion,
                ["device_brand"] = deviceBrand,
                ["device_model"] = deviceModel,
                ["os"] = os,
                ["os_version"] = osVersion,
                ["screen_resolution"] = screenResolution,
                ["network_type"] = networkType,
                ["cpu"] = UnityEngine.SystemInfo.processorType,
                ["device_mem"] = UnityEngine.SystemInfo.systemMemorySize,
                ["graphic"] = "GPU: " + UnityEngine.SystemInfo.graphicsDeviceName + " - " + UnityEngine.SystemInfo.graphicsDeviceVendor + " - " + UnityEngine.SystemInfo.graphicsDeviceVersion + " - " + UnityEngine.SystemInfo.graphicsMemorySize + "MB - " + UnityEngine.SystemInfo.maxTextureSize,
                ["is_64bit_operating_system"] = Environment.Is64BitOperatingSystem,
                ["is_64bit_process"] = Environment.Is64BitProcess,
            };

            return device_info;
        }

        public JsonData GetTrackU3DDeviceInfo()
        {
            JsonData properties = new();

            // Holds the same fields as BuildTrackU3DDeviceCommon plus launch and runtime flags.
            // os_time uses DateTime.Now's default string, which depends on the current culture.
            properties["device_info"] = new JsonData()
            {
                ["platform"] = platform,
                ["timezone"] = timezone,
                ["os_language"] = osLanguage,
                ["client_version"] = clientVersion,
                ["device_brand"] = deviceBrand,
                ["device_model"] = deviceModel,
                ["os"] = os,
                ["os_version"] = osVersion,
                ["screen_resolution"] = screenResolution,
                ["network_type"] = networkType,
                ["cpu"] = UnityEngine.SystemInfo.processorType,
                ["device_mem"] = UnityEngine.SystemInfo.systemMemorySize,
                ["graphic"] = "GPU: " + UnityEngine.SystemInfo.graphicsDeviceName + " - " + UnityEngine.SystemInfo.graphicsDeviceVendor + " - " + UnityEngine.SystemInfo.graphicsDeviceVersion + " - " + UnityEngine.SystemInfo.graphicsMemorySize + "MB - " + UnityEngine.SystemInfo.maxTextureSize,
                ["is_64bit_operating_system"] = Environment.Is64BitOperatingSystem,
                ["is_64bit_process"] = Environment.Is64BitProcess,
                ["os_time"] = DateTime.Now.ToString(),
                ["isOldSdkUpload"] = AppDefines.isOldSDKUpload.ToString(),
                ["Channel"] = AppDefines.Channel.ToString(),
                ["ISEEBBK"] = AppModule.ISEEBBK.ToString(),
                ["Identification"] = AppDefines.Identification,
                ["useFallbackAssetHost"] = AssetDownloader.UseFallbackHostTimes,
                ["IsCompatibleStarup"] = DeviceInfo.IsCompatibleStarup,
                ["IsLauncherStarup"] = EnterLobbyCommand.IsLauncherStarup(),
                ["internal_code"] = VeryFS.Framework.Utility.UtilityHelper.HasKey(LOGINPHONE) ? PlayerPrefs.GetString(LOGINPHONE):string.Empty,
            };
            return properties;
        }

        public JsonData BuildTrackU3DDeviceInfo()
        {
            var properties = BuildTrackU3DJsonCommon();
            properties["event_type"] = "u3d_app_device_info";
            properties["event_info"] = GetTrackU3DDeviceInfo();
            properties["event_result"] = 0;
            // The event is wrapped in a one-element JSON array, the shape that TrackU3D is given
            // in InitCommonTrackData.
            JsonData eventList = new JsonData();
            eventList.SetJsonType(JsonType.Array);
            eventList.Add(properties);
            return eventList;
        }
        /// <summary>
        /// This overload sends event_info as a plain string, defaulting to empty. The next overload
        /// nests a JSON object instead.
        /// </summary>
        public JsonData BuildTrackU3DData(string eventType, string eventInfo = "", int res = 0)
        {
            var properties = BuildTrackU3DJsonCommon();
            properties["event_type"] = eventType;
            properties["event_info"] = eventInfo;
            properties["event_result"] = res;
            JsonData eventList = new JsonData();
            eventList.SetJsonType(JsonType.Array);
            eventList.Add(properties);
            return eventList;
        }
        public JsonData BuildTrackU3DData(string eventType, JsonData eventInfo, int res = 0)
        {
            var properties = BuildTrackU3DJsonCommon();
            properties["event_type"] = eventType;
            properties["event_info"] = eventInfo;
            properties["event_result"] = res;
            JsonData eventList = new JsonData();
            eventList.SetJsonType(JsonType.Array);
            eventList.Add(properties);
            return eventList;
        }

        /// <summary>
        /// The headers are built once on the first call and cached, so later changes to UserId or
        /// other fields are not reflected. Uri.EscapeDataString percent-encodes free-text values (a
        /// space becomes %20) and throws on null, so the device fields must already be filled.
        /// </summary>
        protected Dictionary<string, string> GetExtraHeaders()
        {
            if (_extraHeaders == null)
            {
                _extraHeaders = new Dictionary<string, string>();
                _extraHeaders["app_id"] = AppID;
                _extraHeaders["platform"] = platform;
                _extraHeaders["os"] = Uri.EscapeDataString(os);
                _extraHeaders["os_version"] = Uri.EscapeDataString(osVersion);
                _extraHeaders["client_version"] = clientVersion;
                _extraHeaders["device_id"] = Uri.EscapeDataString(deviceId);
                _extraHeaders["device_brand"] = Uri.EscapeDataString(deviceBrand);
                _extraHeaders["device_model"] = Uri.EscapeDataString(deviceModel);
                _extraHeaders["device_cpu"] = Uri.EscapeDataString(UnityEngine.SystemInfo.processorType);
                _extraHeaders["device_graphics"] = Uri.EscapeDataString(UnityEngine.SystemInfo.graphicsDeviceName);
                // is_disable_gpu is always the string "0".
                _extraHeaders["is_disable_gpu"] = 0.ToString();
                _extraHeaders["device_mem"] = UnityEngine.SystemInfo.systemMemorySize.ToString();
                _extraHeaders["os_language"] = osLanguage;
                _extraHeaders["user_id"] = UserId.ToString();
            }
            return _extraHeaders;
        }

        /// <summary>
        /// Scalar entries of jsonData are copied as CLR values, and null entries are skipped.
        /// Entries that match no branch, such as arrays and objects, are dropped. IsInt is tested
        /// before IsLong, so small integers arrive as int. The conversion loop runs outside the
        /// try, so its exceptions are not caught here.
        /// </summary>
        public void TrackSensorsEvent(string eventType, LitJson.JsonData jsonData = null)
        {
            Dictionary<string, object> suppercustomDictionary = new Dictionary<string, object>() { };
            if (jsonData != null)
            {
                foreach (var key in jsonData.Keys)
                {
                    var singleData = jsonData[key];
                    if (singleData == null)
                    {
                        continue;
                    }
                    else if (singleData.IsInt)
                    {
                        suppercustomDictionary[key] = (int)singleData;
                    }
                    else if (singleData.IsString)
                    {
                        suppercustomDictionary[key] = (string)singleData;
                    }
                    else if (singleData.IsBoolean)
                    {
                        suppercustomDictionary[key] = (bool)singleData;
                    }
                    else if (singleData.IsDouble)
                    {
                        suppercustomDictionary[key] = (double)singleData;
                    }
                    else if (singleData.IsLong)
                    {
                        suppercustomDictionary[key] = (long)singleData;
                    }

                }
            }
            try
            {
                // true selects learning-event properties, which adds sdk_version.
                var properties = BuildCommonTrackProperties(true);
                if (suppercustomDictionary.Count > 0)
                {
                    foreach (KeyValuePair<string, object> entry in suppercustomDictionary)
                    {
                        // Caller values overwrite common properties that have the same key.
                        properties[entry.Key] = entry.Value;
                    }
                }
                SensorsAnalytics.SensorsDataAPI.Track(eventType, properties);
            }
            catch (Exception e)
            {
                // Failures while building or sending are logged and swallowed, so the event is
                // simply lost.
                Debug.LogErrorFormat("TrackSensorsEvent eventType={0}, exception={1}", eventType, e.ToString());
            }
        }

    }
}
