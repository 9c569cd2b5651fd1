/*
 * Builds analytics events for hardware AI features, hardware connection reports, challenge goal
 * popups, video player controls, eye-protection mode and share nodes, then sends them. Most
 * methods start from the common property dictionary returned by
 * AppProxyHandle.BuildCommonTrackProperties, add event-specific keys, and pass it to
 * SensorsDataAPI.Track under a fixed event name. The two hardware-report methods work differently:
 * they fill a JsonData snapshot kept in the shared _hardwareInfo field, which UploadHardwareInfo
 * can also replace, and send it through ReportLearningEvent tagged with the current
 * _actionObject's source and parent. TrackCommonError and TrackReportEvent also send
 * chapter-scoped JsonData through WebAPI.Instance.TrackU3D. Many course and video events return
 * early when IsDebug is set or no learning unit is loaded, and they turn exceptions into a log
 * line instead of passing them to the caller.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Application;
using ScratchIDE.Proxy;
using Dravilix.Morton3D.Player.Config;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// 墨教小课堂学习 上报数据接口
    /// </summary>
    public partial class MortonLearningProxy : ILearningProxy
    {
        #region 硬件相关
        
        /// <summary>
        /// 模块TTS播放  /  AI聊天结果
        /// </summary>
        /// <param name="isAiChat"></param>
        /// <param name="text"></param>
        /// <param name="voiceName"></param>
        /// <param name="useCache"></param>
        /// <param name="errorCode"></param>
        public void TrackHardwareAiTTSPlay(bool isAiChat, string text, string voiceName, bool useCache, int errorCode)
        {
            // The same event name covers both uses, and type tells them apart: "chat" when
            // isAiChat is true, otherwise "speak". cache_hit is sent as the string "yes" or "no"
            // rather than as a bool, and errorCode is passed through as a raw int.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            dic["type"] = isAiChat ? "chat" : "speak";
            dic["input_text"] = text;
            dic["voice_name"] = voiceName;
            dic["cache_hit"] = useCache ? "yes" : "no";
            dic["errorCode"] = errorCode;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_tts_play", dic);
        }

        /// <summary>
        /// 模块表情展示
        /// </summary>
        /// <param name="animName"></param>
        public void TrackHardwareShowAnim(string animName)
        {
            // Only the animation name is added to the common properties, under the key emoji_name.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            dic["emoji_name"] = animName;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_emoji_show", dic);
        }

        /// <summary>
        /// AI聊天触发
        /// </summary>
        public void TrackHardwareAiChatStart()
        {
            // The start event carries only the common properties. The matching outcome is sent
            // separately by TrackHardwareAiChatResult.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_chat_start", dic);
        }

        /// <summary>
        /// AI聊天结果
        /// </summary>
        /// <param name="errorCode"></param>
        public void TrackHardwareAiChatResult(int errorCode)
        {
            // errorCode is sent raw here, with no derived success or fail field, unlike the
            // recognition events below.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            dic["errorCode"] = errorCode;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_chat_result", dic);
        }

        /// <summary>
        /// AI语音识别 
        /// </summary>
        /// <param name="targetWords">目标词汇</param>
        /// <param name="userWord">用户实际词汇</param>
        /// <param name="costTime">耗时（ms）</param>
        /// <param name="match">是否识别成功</param>
        /// <param name="errorCode">errorCode</param>
        public void TrackHardwareAiVoiceRecognitionResult(List<string> targetWords, string userWord, int costTime, bool match, int errorCode)
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            // The target words are copied into a List<object>, so recognize_targets holds an
            // object list. A null targetWords throws in the foreach before Track is reached, and
            // an empty list is sent as an empty recognize_targets.
            var recognizeTargets = new List<object>();
            foreach (var word in targetWords)
            {
                recognizeTargets.Add(word);
            }

            dic["recognize_targets"] = recognizeTargets;
            dic["actual_recognized_content"] = userWord;
            dic["recognize_duration"] = costTime;
            // result comes only from match, not from errorCode. For example, match=false with
            // errorCode 0 still reports "fail", and match=true with a nonzero errorCode reports
            // "success".
            dic["result"] = match ? "success" : "fail";
            dic["errorCode"] = errorCode;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_voice_recognition_result", dic);
        }

        /// <summary>
        /// ai手势识别事件
        /// </summary>
        public void TrackHardwareAiGestureRecognitionResult(List<string> targetGestures, string userGesture, int costTime, bool match, int errorCode)
        {
            // This method builds the same payload shape and keys as the voice recognition event;
            // only the source list and the event name differ. A null targetGestures throws during
            // the copy.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            var recognizeTargets = new List<object>();
            foreach (var gesture in targetGestures)
            {
                recognizeTargets.Add(gesture);
            }

            dic["recognize_targets"] = recognizeTargets;
            dic["actual_recognized_content"] = userGesture;
            dic["recognize_duration"] = costTime;
            dic["result"] = match ? "success" : "fail";
            dic["errorCode"] = errorCode;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_gesture_recognition_result", dic);
        }

        /// <summary>
        /// ai面部动作识别
        /// </summary>
        public void TrackHardwareAiFacialRecognitionResult(List<string> targetFacials, string userFacial, int costTime, bool match, int errorCode)
        {
            // This method uses the same key layout as the voice and gesture events, so dashboards
            // can read all three recognition results the same way. Only the event name
            // distinguishes facial actions.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            var recognizeTargets = new List<object>();
            foreach (var expression in targetFacials)
            {
                recognizeTargets.Add(expression);
            }

            dic["recognize_targets"] = recognizeTargets;
            dic["actual_recognized_content"] = userFacial;
            dic["recognize_duration"] = costTime;
            dic["result"] = match ? "success" : "fail";
            dic["errorCode"] = errorCode;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_facial_action_recognition_result", dic);
        }

        /// <summary>
        /// ai人脸识别
        /// </summary>
        public void TrackHardwareAiFaceRecognitionResult(int costTime, bool match, int errorCode)
        {
            // Face recognition has no target list or recognized content. Only the duration, the
            // match-based result and the error code are added.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            dic["recognize_duration"] = costTime;
            dic["result"] = match ? "success" : "fail";
            dic["errorCode"] = errorCode;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_face_recognition_result", dic);
        }

        /// <summary>
        /// ai人脸录入
        /// </summary>
        public void TrackHardwareAiFaceRegistrationResult(int errorCode)
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            // Unlike the recognition results, success here comes from errorCode alone. 0 gives
            // "success", and any other value, such as -1 or 3, gives "fail".
            dic["result"] = errorCode == 0 ? "success" : "fail";
            dic["errorCode"] = errorCode;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_ai_face_registration_submit_result", dic);
        }

        /// <summary>
        /// aidog弹窗
        /// </summary>
        public void TrackHardwareAiDogQrcodeShow()
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            // stage_type is "share" while the course proxy reports being inside a share node,
            // otherwise "normal".
            dic["stage_type"] = _courseProxy.IsInShareNode() ? "share" : "normal";
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_aidog_qrcode_popup_show", dic);
        }

        /// <summary>
        /// 一句话编程检测类型
        /// </summary>
        public void TrackSensitiveWordError()
        {
            // The event carries no detail about the rejected text. Only the common properties are
            // sent.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_ide_sensitive_word_error", dic);
        }

        /// <summary>
        /// The camera event carries only the common properties; the mic event below has the same
        /// shape.
        /// </summary>
        public void TrackCameraUnavailable()
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_ide_camera_unavailable", dic);
        }

        public void TrackMicUnavailable()
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_ide_mic_unavailable", dic);
        }

        /// <summary>
        /// 硬件提示弹窗
        /// </summary>
        public void TrackHardwareNotice(string type, string boardName, string clickButton)
        {
            // The caller's type string is used as the event name itself, so one method serves
            // several popup events.
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            // The raw board name is mapped through HardwareManager.GetTestOkName before it is
            // recorded.
            dic["hardware_name"] = HardwareManager.Instance.GetTestOkName(boardName);
            // button_name is added only when a button was clicked. A plain popup show that passes
            // null or "" omits the key instead of sending an empty value.
            if (!string.IsNullOrEmpty(clickButton))
            {
                dic["button_name"] = clickButton;
            }

            SensorsAnalytics.SensorsDataAPI.Track(type, dic);
        }

        /// <summary>
        /// This method stamps eventData with the current time in milliseconds and stores that same
        /// object as _hardwareInfo. The caller's object is changed in place. ReportHardwareInfo
        /// builds a fresh snapshot only when _hardwareInfo is null, so the keys set here, including
        /// updateTime, carry into the next report from that method.
        /// </summary>
        private void UploadHardwareInfo(JsonData eventData)
        {
            eventData["updateTime"] = TimeUtil.GetTimestampMillisecond();
            _hardwareInfo = eventData;
        }

        /// <summary>
        /// 上报硬件信息（在硬件操作界面会上报, 退出当前界面后会上报）
        /// </summary>
        /// <param name ="action">ide上的硬件操作，connect/disconnect/download/download_restart/unknown, 三个按钮之一的操作分为四种：
        /// 1连接 connect
        /// 2断开 disconnect
        /// 3下载 原离线下载，download
        ///          下载成功，但是重启失败 download_restart
        ///          下载失败 unknown
        /// </param>
        /// <param name="mode">模式,游戏 /code</param>
        /// <param name="expectedBoardName">期待的主板</param>
        /// <param name="downloadTime">下载时间戳</param>
        /// <param name="expectedPeripherals">期望关联的外设</param>
        public void ReportHardwareInfo(string action, string mode, string expectedBoardName, long downloadTime = 0, List<string> expectedPeripherals = null)
        {
            // With no current action object there is no source or parent to tag the event with.
            // The whole report is dropped, and _hardwareInfo and lastIdeMode are left unchanged.
            if (_actionObject == null)
            {
                return;
            }

            // The base snapshot is created only when none is held. Later calls reuse the same
            // object and overwrite action, mode and the expected fields, while connectType,
            // electricity and peripherals keep the values they had when the snapshot was created
            // or stored.
            if (_hardwareInfo == null)
            {
                // connectType falls back to DefaultConnectType when the manager's ConnectType is
                // null or empty. boardName becomes "" when ShowName is null.
                _hardwareInfo = new JsonData()
                {
                  ["connectType"] = string.IsNullOrEmpty(HardwareManager.Instance.ConnectType) ? HardwareManager.Instance.DefaultConnectType : HardwareManager.Instance.ConnectType,
                  ["boardName"] = HardwareManager.Instance.ShowName ?? "",
                  ["electricity"] = HardwareManager.Instance.Electricity,
                };
                // SetJsonType(JsonType.Array) makes peripherals an empty array rather than a
                // JsonData with no type.
                _hardwareInfo["peripherals"] = new JsonData();
                _hardwareInfo["peripherals"].SetJsonType(JsonType.Array);
            }

            // This chain sets boardName. On "disconnect" it uses the last connected board's show
            // name. Otherwise it is blanked when the hardware status is not CONNECTED. When the
            // status is connected, the existing value is kept; for example, "download" while
            // CONNECTED keeps the boardName from the snapshot.
            if (action == "disconnect")
            {
                _hardwareInfo["boardName"] = HardwareManager.Instance.LastConnectBoardShowName ?? "";
            }
            else if (HardwareManager.Instance.HardwareStatus != HardwareStatusEnum.CONNECTED)
            {
                _hardwareInfo["boardName"] = "";
            }

            // A null or empty action is reported as "unknown", the same label the parameter docs
            // give for a failed download.
            _hardwareInfo["action"] = string.IsNullOrEmpty(action) ? "unknown" : action;
            // downloadTime is written on every call. Callers that omit it send 0 rather than
            // keeping a previous timestamp.
            _hardwareInfo["downloadTime"] = downloadTime;
            _hardwareInfo["mode"] = string.IsNullOrEmpty(mode) ? "unknown" : mode;
            // lastIdeMode keeps the raw mode, even when it is null or empty, while the report
            // itself gets "unknown" in that case.
            lastIdeMode = mode;
            _hardwareInfo["expectedBoardName"] = string.IsNullOrEmpty(expectedBoardName) ? "" : expectedBoardName;
            // expectedPeripherals is rebuilt on every call, so a list from an earlier report does
            // not leak into this one. A null or empty parameter yields [].
            var jsonArr = new JsonData();
            jsonArr.SetJsonType(JsonType.Array);
            if (expectedPeripherals != null && expectedPeripherals.Count > 0)
            {
                foreach (var p in expectedPeripherals)
                {
                    jsonArr.Add(p);
                }
            }

            _hardwareInfo["expectedPeripherals"] = jsonArr;
            Debug.LogFormat("jdoe--- report hardware info {0}", _hardwareInfo.ToJson());
            if (this._actionObject != null)
            {
                var temp = this._actionObject;
                // The HardwareInfo event is tagged with the action object's source type and id and
                // its parent type and id. It is passed with flush false and no override of the
                // common data.
                ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.HardwareInfo,
                        temp.SourceType,
                        temp.SourceId,
                        temp.ParentType,
                        temp.ParentId,
                        _hardwareInfo),
                    flush: false,
                    overrideCommonData: null);
            }
            else
            {
                ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.HardwareInfo,
                        EventBuilder.MortonObjectType.ChapterList,
                        -1,
                        EventBuilder.MortonObjectType.Unit,
                        -1,
                        _hardwareInfo),
                    flush: false,
                    overrideCommonData: null);
            }
        }

        /// <summary>
        /// 上报硬件信息（在硬件操作界面会上报, 退出当前界面后会上报）
        /// </summary>
        /// <param name ="action">ide上的硬件操作，connect/disconnect/download/download_restart/unknown, 三个按钮之一的操作分为四种：
        /// 1连接 connect
        /// 2断开 disconnect
        /// 3下载 原离线下载，download
        ///          下载成功，但是重启失败 download_restart
        ///          下载失败 unknown
        /// </param>
        /// <param name="mode">模式, 游戏 /code</param>
        /// <param name="hardwareOnlineInfo"></param>
        public void ReportHardwareInfoWifi(string action, string mode, IHardwareOnlineInfo hardwareOnlineInfo)
        {
            // The wifi variant needs both the action object and the online info. If either is
            // null, nothing is recorded or sent.
            if (_actionObject == null || hardwareOnlineInfo == null)
            {
                return;
            }

            // Unlike ReportHardwareInfo, this always replaces _hardwareInfo with a new snapshot,
            // discarding anything stored earlier, including data from UploadHardwareInfo.
            // connectType is fixed to "wifi", and the board and electricity come from the online
            // info rather than from HardwareManager.
            _hardwareInfo = new JsonData()
            {
                ["connectType"] = "wifi",
                ["boardName"] = HardwareManager.Instance.GetBoardShowName(hardwareOnlineInfo.DeviceName),
                ["electricity"] = hardwareOnlineInfo.ElectricityLevel,
            };
            _hardwareInfo["peripherals"] = new JsonData();
            _hardwareInfo["peripherals"].SetJsonType(JsonType.Array);
            _hardwareInfo["action"] = string.IsNullOrEmpty(action) ? "unknown" : action;
            // The download time is taken from the manager's last successful download timestamp
            // instead of a parameter.
            _hardwareInfo["downloadTime"] = HardwareManager.Instance.LastDownloadSuccessTimestamp;
            _hardwareInfo["mode"] = string.IsNullOrEmpty(mode) ? "unknown" : mode;
            lastIdeMode = mode;
            // The expected board is the same show name as boardName, derived from the device name.
            // expectedPeripherals is an empty array.
            _hardwareInfo["expectedBoardName"] = HardwareManager.Instance.GetBoardShowName(hardwareOnlineInfo.DeviceName);
            var jsonArr = new JsonData();
            jsonArr.SetJsonType(JsonType.Array);
            _hardwareInfo["expectedPeripherals"] = jsonArr;

            Debug.LogFormat("jdoe--- report hardware info {0}", _hardwareInfo.ToJson());
            if (this._actionObject != null)
            {
                var temp = this._actionObject;
                // Tagging and send options match the non-wifi report, so both variants produce the
                // same event type and layout.
                ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.HardwareInfo,
                        temp.SourceType,
                        temp.SourceId,
                        temp.ParentType,
                        temp.ParentId,
                        _hardwareInfo),
                    flush: false,
                    overrideCommonData: null);
            }
            else
            {
                ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.HardwareInfo,
                        EventBuilder.MortonObjectType.ChapterList,
                        -1,
                        EventBuilder.MortonObjectType.Unit,
                        -1,
                        _hardwareInfo),
                    flush: false,
                    overrideCommonData: null);
            }
        }
        #endregion



        public void TrackAnswerRecordPopupClickEvent(Dictionary<string, object> prop)
        {
            // The caller's dictionary is filled in place with the common properties and then
            // tracked. After the call, the caller's dictionary also holds those common keys.
            AppProxyHandle.FillCommonTrackProperties(prop);
            
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_answerRecord_popup_list_click", prop);
        }

        /// <summary>
        /// 上报信息
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorInfo"></param>
        public void TrackCommonError(int errorCode, string errorInfo)
        {
            // In debug mode the error is not reported at all.
            if (this.CourseProxy.IsDebug) return;
            try
            {
                // When no unit detail item is loaded, ?. yields a null chapter, and that null is
                // passed on to FillCommonLearningTrackJsonData.
                var detailInfo = this._appProxy.GetLearningUnitDetailItem();
                MortonUnitChapter chapter = detailInfo?.GetChapter(_chapterId);
                JsonData elementData = this.CourseProxy.FillCommonLearningTrackJsonData(chapter);
                // Element fields are added only while an action object is set. element_type is the
                // enum value's name as a string.
                if (_actionObject != null)
                {
                    elementData["element_id"] = _actionObject.SourceId;
                    elementData["element_type"] = _actionObject.SourceType.ToString();
                }

                elementData["errorCode"] = errorCode;
                elementData["errorInfo"] = errorInfo;
                // This error goes through WebAPI.TrackU3D under u3d_tech_key_error, not through
                // SensorsDataAPI.
                WebAPI.Instance.TrackU3D(this._appProxy.BuildTrackU3DData("u3d_tech_key_error",
                    elementData
                ));
            }
            catch (Exception e)
            {
                // Any exception while building or sending is logged together with the error code
                // and info, and is not rethrown.
                Debug.LogErrorFormat("jdoe--- track common error {1} {2} has e {0}", e.ToString(), errorCode, errorInfo);
            }
        }

        public void TrackReportEvent(string action, string customParams, int elementId, string elementType)
        {
            Dictionary<string, object> customPrams = new Dictionary<string, object>();
            // customParams is expected to be a JSON object string. Only top-level values LitJson
            // reads as int or string are kept. For example, {"a":1,"b":"x","c":true,"d":1.5} keeps
            // only a and b, and null values are skipped.
            if (!string.IsNullOrEmpty(customParams))
            {
                var v = JsonMapper.ToObject(customParams);
                if(v!=null)
                {
                    foreach(var k in v.Keys)
                    {
                        var vv = v[k];
                        if (vv == null)
                            continue;

                        if (vv.IsInt)
                        {
                            customPrams[k] = (int)vv;
                        }
                        else if (vv.IsString)
                        {
                            customPrams[k] = (string)vv;
                        }
                    }
                }
            }
            try
            {
                // Two payloads are built side by side: a dictionary for SensorsDataAPI and a
                // JsonData for TrackU3D.
                Dictionary<string, object> extendParams = this._appProxy.BuildCommonTrackProperties();

                var detailInfo = this._appProxy.GetLearningUnitDetailItem();
                // The TrackU3D event is sent only when a unit detail item exists. The
                // SensorsDataAPI event below is sent either way.
                if (detailInfo != null)
                {
                    MortonUnitChapter chapter = detailInfo.GetChapter(this.ChapterId);
                    this._courseProxy.FillCommonLearningTrackProperties(extendParams, chapter);
                    JsonData elementData = this._courseProxy.FillCommonLearningTrackJsonData(chapter);
                    if (customPrams.Count > 0)
                    {
                        foreach (var p in customPrams)
                        {
                            // In the JsonData, custom values are converted to strings, so an int 5
                            // becomes "5". The SensorsDataAPI dictionary keeps the original int.
                            elementData[p.Key] = p.Value.ToString();
                        }
                    }

                    // Element fields are added only for a positive id. An elementId of 0 or less
                    // omits both element_id and element_type.
                    if (elementId > 0)
                    {
                        extendParams["element_id"] = elementId;
                        extendParams["element_type"] = elementType;
                        elementData["element_id"] = elementId;
                        elementData["element_type"] = elementType;
                    }
                    
                    WebAPI.Instance.TrackU3D(this._appProxy.BuildTrackU3DData(action,
                        elementData
                    ));
                }
                // Custom keys are merged after the element fields here. A custom "element_id"
                // would therefore override the parameter in the SensorsDataAPI data, while in the
                // JsonData, filled earlier, the parameter wins when elementId is positive.
                if (customPrams.Count > 0)
                {
                    foreach (var p in customPrams)
                    {
                        extendParams[p.Key] = p.Value;
                    }
                }
                SensorsAnalytics.SensorsDataAPI.Track(action, extendParams);
            }
            catch (Exception e)
            {
                // Failures are logged with the action and the raw customParams string, and are not
                // rethrown.
                Debug.LogErrorFormat("TrackReportEvent action={0}, customParams={1}, exception={2} StackTrace={3}",action,customParams,e.ToString(),e.StackTrace);
            }
           
        }
        /// <summary>
        /// 挑战目标展示事件
        /// </summary>
        public void ChallengeGoalEnterReportEvent(int showType)
        {
            try
            {
                // Nothing is sent in debug mode or when no learning unit is loaded. The same guard
                // appears in most of the course and video events below.
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;
                
                var props = AppProxyHandle.BuildCommonTrackProperties();
                //情况1 图文
                //情况2 语音情况
                var contentType = showType switch
                {
                    3 => "image_text",
                    2 => "voice",
                    _ => "null"
                };
                // showType selects contentType: 3 maps to "image_text", 2 to "voice", and any
                // other value, such as 1, to the literal string "null".
                props["contentType"] = contentType;
                // page is taken from the course proxy's current track page name.
                props["page"] = this.CourseProxy.GetTrackPageName();
                SensorsAnalytics.SensorsDataAPI.Track("coding_morton_challengeGoal_item_show", props);
            }
            catch (Exception)
            {
                Debug.LogError("ChallengeGoalEnterReportEvent u3d_challengeGoal_item_show Failed");
            }
        }
        
        /// <summary>
        ///   挑战目标弹窗打开
        /// </summary>
        public void ChallengeGoalPopShowEvent(bool automatic)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                // questionId is 0 when there is no current question. method records whether the
                // popup opened automatically or by a user action.
                props["questionId"] = this.CourseProxy.CurQuestion == null ? 0 : this.CourseProxy.CurQuestion.id;
                props["method"] = automatic ? "automatic" : "manual";
                props["page"] = this.CourseProxy.GetTrackPageName();

                SensorsAnalytics.SensorsDataAPI.Track("coding_morton_challengeGoal_pop_show", props);
            }
            catch (Exception)
            {
                Debug.LogError("ChallengeGoalPopShowEvent coding_morton_challengeGoal_pop_show Failed");
            }
        }
        
        /// <summary>
        /// 挑战目标点击事件
        /// </summary>
        public void ChallengeGoalItemClickEvent(int showType)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;
                
                var props = AppProxyHandle.BuildCommonTrackProperties();
                //情况1 图文
                //情况2 语音情况

                var contentType = showType switch
                {
                    3 => "image_text",
                    2 => "voice",
                    _ => "null"
                };
                
                // contentType uses the same showType mapping as ChallengeGoalEnterReportEvent, so
                // the show and click events stay comparable; the two switches should change
                // together.
                props["contentType"] = contentType;
                props["page"] = this.CourseProxy.GetTrackPageName();
                SensorsAnalytics.SensorsDataAPI.Track("coding_morton_challengeGoal_item_click", props);
            }
            catch (Exception)
            {
                Debug.LogError("ChallengeGoalItemClickEvent coding_morton_challengeGoal_item_click Failed");
            }
        }
        
        /// <summary>
        /// 视频拖拽事件
        /// </summary>
        public void VideoProgressDragEvent(float fromTime, float toTime, float totalTime, string videoUrl)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;
                
                var props = AppProxyHandle.BuildCommonTrackProperties();
                // Float seconds are converted with Convert.ToInt32, which rounds to the nearest
                // integer with ties to even, so 12.5 becomes 12 and 13.5 becomes 14, before
                // ConvertTimeToString formats them. A NaN or out-of-range value throws, and the
                // catch below drops the event.
                props["stayTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(fromTime));
                props["liveTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(toTime));
                props["videoTotal"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(totalTime));
                props["videoUrl"] = videoUrl;
                // Element-level fields are added through FillMortonElementCommonProperties after
                // the time fields.
                FillMortonElementCommonProperties(props);
                SensorsAnalytics.SensorsDataAPI.Track("coding_morton_video_progress_drag", props);
            }
            catch (Exception)
            {
                Debug.LogError("VideoProgressDragEvent coding_morton_video_progress_drag Failed");
            }
        }
        /// <summary>
        ///  视频禁止快进事件
        /// </summary>
        public void VideoProgressForwardBannedEvent(float currentTime, float totalTime)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                // Here the element fields are added before the time fields. The forward-ban event
                // records only the current position and the total length, with no URL.
                FillMortonElementCommonProperties(props);
                props["stayTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(currentTime));
                props["videoTotal"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(totalTime));
                SensorsAnalytics.SensorsDataAPI.Track("coding_morton_video_progress_fastforward_ban", props);
            }
            catch (Exception)
            {
                Debug.LogError("VideoProgressForwardBannedEvent coding_morton_video_progress_fastforward_ban Failed");
            }
        }
        
        /// <summary>
        /// 视频倍速Click事件
        /// </summary>
        public void VideoProgressVideoSpeedClickEvent(float currentTime, float totalTime, string videoUrl)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                // The speed button click records the position, length and URL; the chosen speed is
                // reported separately by the select event.
                FillMortonElementCommonProperties(props);
                props["stayTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(currentTime));
                props["videoTotal"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(totalTime));
                props["videoUrl"] = videoUrl;
                SensorsAnalytics.SensorsDataAPI.Track("coding_morton_video_speed_button_click",props);
            }
            catch (Exception)
            {
                Debug.LogError("VideoProgressDragEvent coding_morton_video_speed_button_click Failed");
            }
        }
        
        /// <summary>
        /// 视频倍速Select事件
        /// </summary>
        public void VideoProgressVideoSpeedSelectEvent(float currentTime, float newSpeed, float totalTime, string videoUrl)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                FillMortonElementCommonProperties(props);
                props["stayTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(currentTime));
                // videoSpeed is sent as the raw float, for example 1.5, unlike the time fields,
                // which are formatted strings.
                props["videoSpeed"] = newSpeed;
                props["videoTotal"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(totalTime));
                props["videoUrl"] = videoUrl;
                SensorsAnalytics.SensorsDataAPI.Track("coding_morton_video_speed_select", props);
            }
            catch (Exception)
            {
                Debug.LogError("VideoProgressDragEvent coding_morton_video_speed_select Failed");
            }
        }
        
        /// <summary>
        /// 课程暂停事件
        /// </summary>
        public void TrackClassVideoPause(float currentTime, float newSpeed, float totalTime, string videoUrl, bool isAuto = false)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                props["stayTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(currentTime));
                // The pause event records the current speed together with the position, and method
                // distinguishes automatic pauses from manual ones. isAuto defaults to false, which
                // gives "manual".
                props["videoSpeed"] = newSpeed;
                props["videoTotal"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(totalTime));
                props["method"] = isAuto ? "automatic" : "manual";
                props["videoUrl"] = videoUrl;
                FillMortonElementCommonProperties(props);
                SensorsAnalytics.SensorsDataAPI.Track("learning_class_video_pause", props);
            }
            catch (Exception)
            {
                Debug.LogError(" learning_class_video_pause Failed");
            }
        }
        /// <summary>
        ///返回10s事件
        /// </summary>
        public void TrackClassVideoBack(float currentTime, float liveTime, float totalTime)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                // The back-10s event records stayTime and liveTime from the two position
                // arguments, but no element fields and no URL.
                props["stayTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(currentTime));
                props["liveTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(liveTime));
                props["videoTotal"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(totalTime));
                SensorsAnalytics.SensorsDataAPI.Track("learning_class_video_back_10s_click", props);
            }
            catch (Exception)
            {
                Debug.LogError(" learning_class_video_back_10s_click Failed");
            }
        }
        /// <summary>
        /// 清晰度点击事件
        /// </summary>
        public void TrackClassVideoDefinitionClick(float currentTime, float liveTime, float totalTime)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                // The definition click uses the same three formatted times as the back-10s event
                // and adds no element fields.
                props["stayTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(currentTime));
                props["liveTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(liveTime));
                props["videoTotal"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(totalTime));
                SensorsAnalytics.SensorsDataAPI.Track("learning_class_video_definition_click", props);
            }
            catch (Exception)
            {
                Debug.LogError(" learning_class_video_definition_click Failed");
            }
        }
        /// <summary>
        /// 视频选择清晰度
        /// </summary>
        public void TrackClassVideoDefinitionSelect(float currentTime, float totalTime, string definition)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                props["stayTime"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(currentTime));
                // The chosen definition is passed through unchanged as videoDefinition.
                props["videoDefinition"] = definition;
                props["videoTotal"] = UtilityHelper.ConvertTimeToString(Convert.ToInt32(totalTime));
                SensorsAnalytics.SensorsDataAPI.Track("learning_class_video_definition_select", props);
            }
            catch (Exception)
            {
                Debug.LogError(" learning_class_video_definition_select Failed");
            }
        }

        public void TrackProtectEyesStart()
        {
            try
            {
                // The eye-protection events check only IsDebug and not the learning unit, so they
                // are also sent outside a class.
                if (IsDebug) return;
                var props = AppProxyHandle.BuildCommonTrackProperties();
                // mode is "classroomInside" when ChapterId is greater than 0, otherwise "outside".
                // A ChapterId of 0 therefore counts as outside.
                props["mode"] = ChapterId > 0 ? "classroomInside" : "outside";
                SensorsAnalytics.SensorsDataAPI.Track("learning_protectEyes_start", props);
            }
            catch (Exception)
            {
                Debug.LogError(" learning_protectEyes_start Failed");
            }
        }
        
        public void TrackProtectEyesEnd(string method)
        {
            try
            {
                if (IsDebug) return;
                var props = AppProxyHandle.BuildCommonTrackProperties();
                props["mode"] = ChapterId > 0 ? "classroomInside" : "outside";
                // The end event adds the caller's method string unchanged, next to the same mode
                // rule as the start event.
                props["method"] = method;
                SensorsAnalytics.SensorsDataAPI.Track("learning_protectEyes_end", props);
            }
            catch (Exception)
            {
                Debug.LogError(" learning_protectEyes_end Failed");
            }
        }
        
        
        /// <summary>
        /// 课堂在线课堂空白提交
        /// </summary>
        public void TrackSubmitEmptyHomework(string fileType, string ideType)
        {
            try
            {
                if (IsDebug) return;
                var unitItemMoton = _appProxy.GetLearningUnit();
                if (unitItemMoton == null) return;

                var props = AppProxyHandle.BuildCommonTrackProperties();
                // fileType is reported under load_information, and ideType is passed through as
                // given.
                props["load_information"] = fileType;
                props["ideType"] = ideType;
                SensorsAnalytics.SensorsDataAPI.Track("learning_class_submit_empty_challenge", props);
            }
            catch (Exception)
            {
                Debug.LogError(" learning_class_submit_empty_challenge Failed");
            }
        }

        /// <summary>
        /// 上报错误日志
        /// </summary>
        public void ScratchErrorListEvent(string triggerType, bool isRight, bool isHomework, string currentCode)
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            // ideType is "homework" or "challenge" depending on isHomework, and isPass is sent as
            // a raw bool. errList is read from ScratchIDEProxy at the moment of the call.
            dic["ideType"] = isHomework ? "homework" : "challenge";
            dic["isPass"] = isRight;
            dic["triggerType"] = triggerType;
            dic["errList"] = ScratchIDEProxy.GetErrorList();
            // The full current code string is attached to the event as currentCode.
            dic["currentCode"] = currentCode;

            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_s3_stage_errListUpload", dic);
        }

        /// <summary>
        /// 上报九宫格信息
        /// </summary>
        public void ScratchRunningSnapshot(string triggerType, bool isHomework, string hardwareName, bool isConnected)
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            // triggerType is reported as buttonName. The hardware name is mapped through
            // GetTestOkName, and the connection flag becomes "connected" or "disconnected".
            dic["ideType"] = isHomework ? "homework" : "challenge";
            dic["buttonName"] = triggerType;
            dic["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardwareName);
            dic["hardware_connection_status"] = isConnected ? "connected" : "disconnected";

            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_s3_snapshot_submit", dic);
        }

        /// <summary>
        /// 分享节点结束
        /// </summary>
        public void TrackFinishShareNode()
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            // isShare is always true for this event, which marks it as the share-node variant of
            // the node finish event.
            dic["isShare"] = true;
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_node_finish", dic);
        }

        /// <summary>
        /// 分享节点展示
        /// </summary>
        public void TrackShareNodeShow(CourseNode node,CourseNode previous)
        {
            var dic = AppProxyHandle.BuildCommonTrackProperties();
            // node must be non-null, and there is no try block here, so an exception reaches the
            // caller. source_node_id is -1 when there is no previous node, and
            // currentRoundNodeBeginTime is always -1.
            dic["node_id"] = node.id;
            dic["source_node_id"] = previous!=null ? previous.id : -1;
            dic["currentRoundNodeBeginTime"] = -1;
            // node_type is the name of the scene's page type, or "" when the node has no scene.
            if (node.scene != null)
            {
                dic["node_type"] = node.scene?.pageType.ToString();
            }
            else
            {
                dic["node_type"] = "";
            }
            
            dic["isShare"] = true;
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_shareNode_show", dic);
        }
    }
}
