/*
 * Sends analytics and learning events for lessons, quests, audio questions and branch decisions.
 * Most Track methods start from AppProxyHandle.BuildCommonTrackProperties, add event-specific keys
 * and pass the result to SensorsDataAPI.Track; many of them catch and log any error through
 * HotLog. Quest learning events are either sent straight to WebAPI or pushed into a per-user
 * cache. SendQuestLearningEventOnce later drains that cache in batches, using
 * _sendingQuestLearningEvent to keep sends from overlapping and _lastSendQuestLearningEventTime
 * for a 50-second override. ProcessOtherUnitInfo loads unit data and per-module event counts in
 * two batched requests.
 */
using System.Collections.Generic;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;
using System.Linq;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Player.Requirement;
using WebAPIError = Scripts.Hotfix.WebAPI.WebAPIError;
using WebAPIErrorData = Scripts.Hotfix.WebAPI.WebAPIErrorData;
using Scripts.Hotfix.ConceptVerse;
using SensorsAnalytics;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using Scripts.Application;
using Debug = UnityEngine.Debug;
using LitJson;
using System;
using Google.Protobuf.Collections;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy : ILearningProxy
    {
        #region 周目标埋点
        /// <summary>
        /// Calls BuildCommonTrackProperties with false, while the other tracking methods here use
        /// its default argument; what that flag changes is decided inside that method.
        /// </summary>
        public void TrackRunCodeTipShow()
        {
            var eventProperties = AppProxyHandle.BuildCommonTrackProperties(false);
            //友盟事件打点:停留在“代码运行”页面后出现“代码运行提示”页面事件，
            SensorsDataAPI.Track("coding_morton_runCodeTip_show", eventProperties);
        }

        /// <summary>
        /// Acts only when the current scene's sub-page type is the vote-choice page, and returns if
        /// the scene cannot be found. If the teacher ended the scene, the event type becomes End
        /// whatever endType was passed. The scene is looked up a second time to supply GetEventData
        /// for the payload.
        /// </summary>
        public void ReportEndChoiceQuestion(IActionObject _obj, EventBuilder.EventType endType)
        {
            if (CourseProxy.Player.Course.currentScene.subPageType == "选择投票")
            {
                var scene = CourseProxy.Player.Course.GetScene(CourseProxy.Player.CurrentSceneId);
                if (scene == null)
                {
                    return;
                }
                endType = scene.isOverFromTeacher ? EventBuilder.EventType.End : endType;
                ReportLearningEvent(EventBuilder.BuildEventJson(endType, EventBuilder.MortonObjectType.ChoiceQuestion,
                        _obj.SourceId,
                        EventBuilder.MortonObjectType.Scene, _obj.ParentId,
                        CourseProxy.Player.Course.GetScene(CourseProxy.Player.CurrentSceneId)?.GetEventData()), false);
            }
        }

        public void TrackIdeStageCommonNoParams(string eventName)
        {
            var eventProperties = AppProxyHandle.BuildCommonTrackProperties();
            SensorsDataAPI.Track(eventName, eventProperties);
        }

        /// <summary>
        /// Copying prop by indexer overwrites any common property with the same key, so caller
        /// values win. This method has no try/catch, so a null prop throws to the caller.
        /// </summary>
        public void TrackIdeStageCommonWithParams(string eventName, Dictionary<string, object> prop)
        {
            var eventProperties = AppProxyHandle.BuildCommonTrackProperties();
            foreach (var kv in prop)
            {
                eventProperties[kv.Key] = kv.Value;
            }

            SensorsDataAPI.Track(eventName, eventProperties);
        }
        #endregion

        /// <summary>
        /// Created lazily, and only once UserId is positive. Before that the getter returns null,
        /// so callers must allow for a null cache; SendQuestLearningEventOnce checks for it.
        /// Entries are kept per user id string under a fixed quest-event name.
        /// </summary>
        private LearningEventCacheUtil UserQuestLearningEventCacheUtil
        {
            get
            {
                if (_userQuestLearningEventCacheUtil == null)
                {
                    if (AppProxyHandle.UserId > 0)
                    {
                        _userQuestLearningEventCacheUtil = new LearningEventCacheUtil(AppProxyHandle.UserId.ToString(), "questLearningEvent");
                    }
                }

                return _userQuestLearningEventCacheUtil;
            }
        }

        /// <summary>
        /// Both unlocked states share one label, so reports cannot separate in-progress from
        /// incomplete. Any status not listed gets the unknown-status label.
        /// </summary>
        private string BuildQuestStatus(QuestStatus status)
        {
            return status switch
            {
                QuestStatus.Locked => "未解锁",
                QuestStatus.ExpiredIncomplete => "奖励过期未完成",
                QuestStatus.UnlockedInProgress or QuestStatus.UnlockedIncomplete => "已解锁未完成",
                QuestStatus.ExpiredCompleted => "奖励过期完成",
                QuestStatus.Completed => "奖励未过期完成",
                _ => "未知状态"
            };
        }

        /// <summary>
        /// Interpolation gives the enum member's name as written in code, or its number if the
        /// value has no named member, so renaming a member changes the reported text.
        /// </summary>
        private string BuildQuestType(QuestType type)
        {
            return $"{type}";
        }

        private string BuildContentType(QuestContentType type)
        {
            return $"{type}";
        }

        /// <summary>
        /// Does nothing unless the quest manager wants learning events. With flush or IsDebug, the
        /// event is enriched by AddCommon and sent straight to WebAPI. Otherwise it is serialized
        /// and pushed into the per-user cache, which SendQuestLearningEventOnce drains later.
        /// Heartbeat events pass false as AddCommon's third argument; every other type passes true.
        /// </summary>
        private void ReportQuestLearningEvent(JsonData eventData, bool flush = false, Action<JsonData> overrideCommonData = null)
        {
            if (!AppProxyHandle.QuestManager.NeedReportLearningEvent)
            {
                return;
            }
            var eventType = eventData.ReadString("eventType");
            if (flush || IsDebug)
            {
                WebAPI.Instance.MortonSendQuestLearningEvent(AddCommon(eventData, eventType, eventType != "heartBeat", overrideCommonData: overrideCommonData));
            }
            else
            {
                try
                {
                    // If caching throws, the event is dropped and a technical error event with
                    // code 1001 is tracked in its place, so the caller never sees the exception.
                    UserQuestLearningEventCacheUtil.PushNewData(AddCommon(eventData, eventType, eventType != "heartBeat", overrideCommonData: overrideCommonData).GetJsonString());
                }
                catch (Exception e)
                {
                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_tech_common_error", new JsonData { ["errorCode"] = 1001, ["errorInfo"] = "morton learning event cache is over 10k" }, 0));
                }
            }
        }

        /// <summary>
        /// Builds task_ids as bracketed, comma-separated text, not as a JSON array of numbers. A
        /// taskCount of zero reports nothing. Any exception is logged by HotLog and swallowed.
        /// </summary>
        public void TrackHomepageTaskModuleExpose(int taskCount, int[] ids, int recommendTaskId)
        {
            try
            {
                if (taskCount == 0)
                {
                    return;
                }
                string task_ids = "[";
                // The loop stops one short of the end so the last id can carry the closing bracket
                // instead of a trailing comma. For ids {4, 7, 9} the loop yields "[4,7," and the
                // next line makes "[4,7,9]". For {5} the loop is skipped and the result is "[5]".
                for (int i = 0; i < ids.Length - 1; i++)
                {
                    task_ids += (ids[i].ToString() + ",");
                }

                task_ids += (ids[ids.Length - 1].ToString() + "]");
                var eventProperties = AppProxyHandle.BuildCommonTrackProperties();


                eventProperties["task_ids"] = task_ids;
                eventProperties["task_count"] = taskCount;
                eventProperties["recommend_task_id"] = recommendTaskId;
                SensorsDataAPI.Track("homepage_task_module_expose", eventProperties);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}TrackHomepageTaskModuleExpose error={e}");
            }
        }

        /// <summary>
        /// Type and status pass through BuildQuestType and BuildQuestStatus, so they are reported
        /// with the same labels as the task start, exit and complete events.
        /// </summary>
        public void TrackTaskCardClick(int taskId, QuestType taskType, QuestStatus taskStatus, bool recommend, int cardPos)
        {
            try
            {
                var eventProperties = AppProxyHandle.BuildCommonTrackProperties();

                eventProperties["task_id"] = taskId;
                eventProperties["task_type"] = BuildQuestType(taskType);
                eventProperties["task_status"] = BuildQuestStatus(taskStatus);
                eventProperties["is_recommended"] = recommend;
                eventProperties["card_position"] = cardPos;
                SensorsDataAPI.Track("task_card_click", eventProperties);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}TrackTaskCardClick error={e}");
            }
        }

        /// <summary>
        /// Task start, exit and complete all use the keys task_id, task_type and task_content_type,
        /// so the three events can be matched on them.
        /// </summary>
        public void TrackTaskStart(int taskId, QuestType taskType, QuestContentType contentType, QuestStatus status)
        {
            try
            {
                var eventProperties = AppProxyHandle.BuildCommonTrackProperties();

                eventProperties["task_id"] = taskId;
                eventProperties["task_type"] = BuildQuestType(taskType);
                eventProperties["task_content_type"] = BuildContentType(contentType);
                eventProperties["task_status"] = BuildQuestStatus(status);
                SensorsDataAPI.Track("task_start", eventProperties);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}TrackTaskStart error={e}");
            }
        }

        /// <summary>
        /// The duration goes out as stay_duration, in whatever unit the caller supplies; it is not
        /// converted here.
        /// </summary>
        public void TrackTaskExit(int taskId, QuestType taskType, QuestContentType contentType, long duration, bool completed, float progress)
        {
            try
            {
                var eventProperties = AppProxyHandle.BuildCommonTrackProperties();

                eventProperties["task_id"] = taskId;
                eventProperties["task_type"] = BuildQuestType(taskType);
                eventProperties["task_content_type"] = BuildContentType(contentType);
                eventProperties["stay_duration"] = duration;
                eventProperties["is_completed"] = completed;
                SensorsDataAPI.Track("task_exit", eventProperties);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}TrackTaskExit error={e}");
            }
        }

        /// <summary>
        /// The same kind of value is named total_duration here but stay_duration in TrackTaskExit,
        /// so any query must use the key of the event it reads.
        /// </summary>
        public void TrackTaskComplete(int taskId, QuestType taskType, QuestContentType contentType, long duration, bool firstComplete, int coins)
        {
            try
            {
                var eventProperties = AppProxyHandle.BuildCommonTrackProperties();

                eventProperties["task_id"] = taskId;
                eventProperties["task_type"] = BuildQuestType(taskType);
                eventProperties["task_content_type"] = BuildContentType(contentType);
                eventProperties["total_duration"] = duration;
                eventProperties["is_first_complete"] = firstComplete;
                eventProperties["coin_earned"] = coins;
                SensorsDataAPI.Track("task_complete", eventProperties);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}TrackTaskComplete error={e}");
            }
        }

        /// <summary>
        /// The count and flag are sent as a raw int and bool, with no labels applied.
        /// </summary>
        public void TrackMakeupModuleExpose(int makeupTaskCount, bool hasNext)
        {
            try
            {
                var eventProperties = AppProxyHandle.BuildCommonTrackProperties();
                eventProperties["makeup_task_count"] = makeupTaskCount;
                eventProperties["has_next_course"] = hasNext;
                SensorsDataAPI.Track("makeup_module_expose", eventProperties);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}TrackMakeupModuleExpose error={e}");
            }
        }

        /// <summary>
        /// Uses the same bracket joining as TrackHomepageTaskModuleExpose, but on strings, which
        /// are not quoted: {"a", "b"} gives "[a,b]". There is no empty check, so an empty array
        /// makes the last-element read throw, and the catch logs it.
        /// </summary>
        public void TrackExtensionModuleExpose(string[] entries)
        {
            try
            {
                var eventProperties = AppProxyHandle.BuildCommonTrackProperties();
                string task_ids = "[";
                for (int i = 0; i < entries.Length - 1; i++)
                {
                    task_ids += (entries[i] + ",");
                }

                task_ids += (entries[entries.Length - 1] + "]");

                eventProperties["visible_entries"] = task_ids;
                SensorsDataAPI.Track("extension_module_expose", eventProperties);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}TrackExtensionModuleExpose error={e}");
            }
        }

        /// <summary>
        /// Maps the creation type to an entry name. Graphic creation, and any type not listed,
        /// keeps the free_create_graphic default. The string overload then does the tracking.
        /// </summary>
        public void TrackExtensionEntryClicked(HomepageCreationModel.Type type)
        {
            string entryType = "free_create_graphic";
            switch (type)
            {
                case HomepageCreationModel.Type.ScratchHardware:
                    entryType = "free_create_graphic_hw";
                    break;
                case HomepageCreationModel.Type.Python:
                    entryType = "free_create_python";
                    break;
                case HomepageCreationModel.Type.PythonHardware:
                    entryType = "free_create_python_hw";
                    break;
                case HomepageCreationModel.Type.Cpp:
                    entryType = "free_create_cpp";
                    break;
            }

            TrackExtensionEntryClicked(entryType);
        }
        public void TrackExtensionEntryClicked(string entryType)
        {
            try
            {
                var eventProperties = AppProxyHandle.BuildCommonTrackProperties();

                eventProperties["entry_type"] = entryType;
                SensorsDataAPI.Track("extension_entry_click", eventProperties);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}TrackExtensionEntryClicked error={e}");
            }
        }

        #region 事件上报

        /// <summary>
        /// Drains one batch from the quest cache and uploads it. Each cached string is parsed, its
        /// identifier fields are replaced with encrypted values taken from AppProxyHandle at send
        /// time, and its session is encrypted through SessionManager. Every normal exit clears
        /// _sendingQuestLearningEvent, the flag that SendQuestLearningEventOnce set before starting
        /// this call.
        /// </summary>
        private async FSTask SendQuestLearningEventOnceAsync()
        {
            var info = UserQuestLearningEventCacheUtil;
            // Asks the cache for a batch with count 2. The strings in needSendData stay in their
            // cached, unencrypted form, so failed items can be pushed back as they were and
            // encrypted afresh on the next attempt.
            var needSendData = info.ReadCachedDataWithCountAndClear(2);

            var dataList = new RepeatedField<WebAPIErrorData>();

            for (int i = 0; i < needSendData.Count; i++)
            {
                // uid, taskId, bnodeId, settingid and the budget and activity ids come from
                // AppProxyHandle now, not from the cached event, so a retried event carries
                // whatever ids are current when it is sent.
                var jsonData = JsonMapper.ToObject(needSendData[i]);
                //每个字段再走一次AES对称加密
                jsonData["uid"] = AES.uEcbNoPaddingEncryptData((int)AppProxyHandle.UserId, String.Empty);
                jsonData["taskId"] = AES.uEcbNoPaddingEncryptInt((int)AppProxyHandle.TaskId, String.Empty);
                jsonData["bnodeId"] = AES.uEcbNoPaddingEncryptData((int)AppProxyHandle.BlockId, String.Empty);
                jsonData["settingid"] = AES.uEcbNoPaddingEncryptInt((int)AppProxyHandle.SettingId, String.Empty);
                jsonData["eventData"]["budget_id"] = AES.uEcbNoPaddingEncryptInt((int)AppProxyHandle.BudgetId, String.Empty);
                jsonData["eventData"]["activity_id"] = AES.uEcbNoPaddingEncryptInt((int)AppProxyHandle.ActivityId, String.Empty);
                jsonData["session"] = SessionManager.Instance.Encrypt(jsonData["session"].ToString());
                string resultStr = jsonData.ToJson();
                dataList.Add(new WebAPIErrorData
                {
                    errorData = resultStr
                });
            }

            // An empty batch still clears the flag, so the next SendQuestLearningEventOnce call
            // can start a new batch.
            if (dataList.Count == 0)
            {
                _sendingQuestLearningEvent = false;
                return;
            }

            var retValue = await WebAPIWrapper.MortonSendQuestLearningEventListAsync(dataList);
            // Results are matched to requests by position, so a count mismatch means per-item
            // results cannot be used. In that case the response's own error data is pushed back to
            // the cache instead of the original strings.
            if (retValue.webAPIErrorData.Count != dataList.Count)
            {
                info.PushCacheData(retValue.webAPIErrorData);
                _sendingQuestLearningEvent = false;
                return;
            }

            // Items with code 200 are done. Any other code re-caches the original string for a
            // later send. If the item has an eventType, it also requests
            // RequestLivesSendScore(false) and tracks a learning-report error event.
            for (int i = 0; i < dataList.Count; i++)
            {
                var webErrorData = retValue.webAPIErrorData[i];
                if (webErrorData.webAPIError.ErrorCode != 200)
                {
                    JsonData jsonData = JsonMapper.ToObject(dataList[i].errorData);
                    string eventType = jsonData.ReadString("eventType", "");
                    if (!string.IsNullOrEmpty(eventType))
                    {
                        Dictionary<string, object> eventProperties = AppProxyHandle.BuildCommonTrackProperties();
                        eventProperties["taskId"] = AppProxyHandle.TaskId;
                        eventProperties["blockId"] = AppProxyHandle.BlockId;
                        eventProperties["settingId"] = AppProxyHandle.SettingId;
                        eventProperties["eventType"] = eventType;
                        foreach (KeyValuePair<string, object> pair in eventProperties)
                        {
                            Debug.Log("info : " + pair.Key + " = " + pair.Value);
                        }
                        _appProxy.RequestLivesSendScore(false);
                        SensorsDataAPI.Track("ev_sys_morton_learning_report_error", eventProperties);
                    }
                    UserQuestLearningEventCacheUtil.PushCacheData(new List<string> { needSendData[i] });
                }
            }
            _sendingQuestLearningEvent = false;
        }

        /// <summary>
        /// Entry point for draining the quest cache. It returns without sending when the user id is
        /// negative, when the cache is null or empty, or when a send is still flagged and 50
        /// seconds or less have passed.
        /// </summary>
        private void SendQuestLearningEventOnce()
        {
            //不登录不进行发送
            if (AppProxyHandle.UserId < 0)
            {
                return;
            }

            // Example: a send is still flagged and _lastSendQuestLearningEventTime is 100. At time
            // 130, t is 30 and the call returns. At 160, t is 60: the wait is added to
            // _hasQuestWaitTime, the timestamp moves to 160, and a new batch starts despite the
            // flag. This lets sending resume even if the flag stays set.
            float t = UnityEngine.Time.time - _lastSendQuestLearningEventTime;
            if (_sendingQuestLearningEvent)
            {
                if (t > 50)
                {
                    _hasQuestWaitTime += t;
                    Debug.LogWarningFormat("xiaoming--- send quest learning event has wait {0} !!!", _hasQuestWaitTime);
                    _lastSendQuestLearningEventTime = UnityEngine.Time.time;
                }
                else
                {
                    return;
                }
            }
            var info = UserQuestLearningEventCacheUtil;
            if (info == null || info.Empty)
            {
                return;
            }
            // The flag is set before the async send starts, and that send is not awaited, so the
            // flag alone keeps batches from overlapping.
            _sendingQuestLearningEvent = true;
            SendQuestLearningEventOnceAsync();
        }


        /// <summary>
        /// Sends one event directly, bypassing the cache and the NeedReportLearningEvent check.
        /// </summary>
        public async FSTask MortonSendQuestLearningEventAsync(JsonData data)
        {
            await WebAPIWrapper.MortonSendQuestLearningEventAsync(data.GetJsonString());
        }

        /// <summary>
        /// Inside a weekly quest, IDE action events go to the quest endpoint, and only when the
        /// quest manager wants learning events. Outside a weekly quest they always go to the
        /// general endpoint.
        /// </summary>
        public void MortonSendIdeActionLearningEvent(JsonData data)
        {
            if (_appProxy.QuestManager.IsInWeeklyQuest())
            {
                if (_appProxy.QuestManager.NeedReportLearningEvent)
                {
                    WebAPI.Instance.MortonSendQuestIdeActionLearningEvent(data);
                }
            }
            else
            {
                WebAPI.Instance.MortonSendIdeActionLearningEvent(data);
            }
        }

        /// <summary>
        /// Only a negative UserId stops the send. A zero id passes this check, although the quest
        /// cache property needs a positive id.
        /// </summary>
        public void SendLearningIDEActionEventOnce()
        {
            if (AppProxyHandle.UserId < 0) return;
            CodeCommonController.SendIdeActionLearningEventOnce();
        }

        #endregion 埋点
        /// <summary>
        /// 音频埋点
        /// </summary>
        private static string AudioQuestionDeviceStateToString(bool state)
        {
            // true becomes the normal label and false the no-device label.
            switch (state ? Status.Normal : Status.NoMic)
            {
                case Status.NoAuth: return "无权限";
                case Status.NoMic: return "无设备";
                default: return "正常";
            }
        }
        /// <summary>
        /// Values 1 and 2 have their own labels; every other value, including 0, gets the
        /// first-play label.
        /// </summary>
        private static string AudioQuestionAudioStateToString(int state)
        {
            switch (state)
            {
                case 1: return "非首次点击播放";
                case 2: return "非首次播放中点击暂停";
                default: return "首次播放中点击";
            }
        }
        /// <summary>
        /// The microphone, speaker and camera flags each get their own property, using the same
        /// bool-to-label mapping.
        /// </summary>
        public void TrackAudioQuestionPreparationShow(bool micState, bool ysqState, bool camState)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["mic_state_jc"] = AudioQuestionDeviceStateToString(micState);
            properties["ysq_state_jc"] = AudioQuestionDeviceStateToString(ysqState);
            properties["cam_state_jc"] = AudioQuestionDeviceStateToString(camState);
            SensorsDataAPI.Track("learning_class_audioQuestion_preparationShow", properties);
        }
        /// <summary>
        /// duration is sent as text through interpolation, formatted with the current culture. In
        /// the finish event, recording_duration is sent as a number instead.
        /// </summary>
        public void TrackAudioQuestionStartAnsweringClick(bool micState, bool ysqState, bool camState, float duration)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["mic_state_jc"] = AudioQuestionDeviceStateToString(micState);
            properties["ysq_state_jc"] = AudioQuestionDeviceStateToString(ysqState);
            properties["cam_state_jc"] = AudioQuestionDeviceStateToString(camState);
            properties["duration"] = $"{duration}";
            SensorsDataAPI.Track("learning_class_audioQuestion_startAnswering_click", properties);
        }
        public void TrackAudioQuestionAudioPlayClick(int audioState)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["audio_state_jc"] = AudioQuestionAudioStateToString(audioState);
            SensorsDataAPI.Track("learning_class_audioQuestion_audioPlay_click", properties);

        }
        public void TrackAudioQuestionAudioRecordStartClick(bool micState)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["mic_state_jc"] = AudioQuestionDeviceStateToString(micState);
            SensorsDataAPI.Track("learning_class_audioQuestion_audioRecord_start_click", properties);
        }
        /// <summary>
        /// isPassed is sent as 2 for passed and 1 for not passed, the same encoding used by the
        /// play-work and try-again events.
        /// </summary>
        public void TrackAudioQuestionAudioRecordFinishClick(bool micState, float duration, bool firstFinish, int showTipCount, bool isPassed)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["mic_state_jc"] = AudioQuestionDeviceStateToString(micState);
            properties["recording_duration"] = duration;
            properties["first_finish"] = firstFinish;
            properties["tips_show"] = showTipCount;
            if (isPassed)
                properties["isPassed"] = 2;
            else
                properties["isPassed"] = 1;

            SensorsDataAPI.Track("learning_class_audioQuestion_audioRecord_finish_click", properties);
        }
        /// <summary>
        /// true means recording was paused; false means it resumed.
        /// </summary>
        public void TrackAudioQuestionAudioRecordStateClick(bool pauseOrResume)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["audio_state"] = pauseOrResume ? "暂停录制" : "继续录制";
            SensorsDataAPI.Track("learning_class_audioQuestion_audioRecord_state_click", properties);
        }
        public void TrackAudioQuestionPlayWorkClick(bool firstTime, bool isPassed)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["first_finish"] = firstTime;
            if (isPassed)
                properties["isPassed"] = 2;
            else
                properties["isPassed"] = 1;
            SensorsDataAPI.Track("learning_class_audioQuestion_playWork_click", properties);
        }
        public void TrackAudioQuestionTryAgainClick(bool firstTime, bool isPassed)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["first_finish"] = firstTime;
            if (isPassed)
                properties["isPassed"] = 2;
            else
                properties["isPassed"] = 1;
            SensorsDataAPI.Track("learning_class_audioQuestion_tryAgain_click", properties);
        }

        public void TrackAudioQuestionTipShow(int tipType)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["tipType"] = tipType;
            SensorsDataAPI.Track("learning_class_audioQuestion_tipsShow", properties);
        }
        /// <summary>
        /// 0, 1 and 2 have their own labels. Any other exitType is reported as leaving manually
        /// through the next-level button.
        /// </summary>
        public void TrackAudioQuestionExit(int exitType)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["exit_type"] = exitType switch
            {
                0 => "未完成用户主动跳过该关卡",
                1 => "完成后自动离开",
                2 => "提交后主动退出",
                _ => "完成后手动离开（点击下一关）"
            };
            SensorsDataAPI.Track("learning_class_audioQuestion_exit", properties);
        }

        #region 全景埋点
        public void TrackCodingMortonReviewButtonShow()
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            SensorsDataAPI.Track("coding_morton_review_button_show", properties);
        }

        public void TrackCodingMortonReviewButtonClick(string buttonName)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["reviewbuttonName"] = buttonName;
            SensorsDataAPI.Track("coding_morton_review_button_click", properties);
        }

        public void TrackCodingMortonQuestionTipsShow()
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            SensorsDataAPI.Track("coding_morton_question_tips_show", properties);
        }

        public void TrackCodingMortonQuestionTipsCheck(string tipsId)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["tipsId"] = tipsId;
            SensorsDataAPI.Track("coding_morton_question_tips_check", properties);
        }

        public void TrackCodingMortonQuestionStemClick()
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            SensorsDataAPI.Track("coding_morton_question_stem_click", properties);
        }

        /// <summary>
        /// quiztype is set after FillMortonQuestionAnswerSubmitProperties runs, so it overrides
        /// that method if both write the same key.
        /// </summary>
        public void TrackCodingMortonQuestionAnswerSubmitPR(bool isCorrect, string content, string quizType)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            FillMortonQuestionAnswerSubmitProperties(properties, content, isCorrect);
            properties["quiztype"] = quizType;
            SensorsDataAPI.Track("coding_morton_question_answer_submit", properties);
        }

        public void TrackCodingMortonQuestionShowButtonClick(string buttonType)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["buttonType"] = buttonType;
            SensorsDataAPI.Track("coding_morton_question_show_button_click", properties);
        }

        public void TrackCodingMortonVoiceButtonShow()
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            SensorsDataAPI.Track("coding_morton_voice_button_show", properties);
        }

        public void TrackCodingMortonVoiceButtonClick(string buttonName)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["buttonName"] = buttonName;
            SensorsDataAPI.Track("coding_morton_voice_button_click", properties);
        }
        #endregion
        #region 特殊节点
        /// <summary>
        /// Reports a branch decision from one node to another. Every entry of vars becomes a
        /// name/value JSON string in conditionData_array. Keys that name a learning-duration
        /// percent are also looked up in UnitLearningInfo.serverVariables; when the value is a
        /// ServerLearningDurationPercent, they add percent and duration detail strings. All three
        /// lists are sent as string arrays.
        /// </summary>
        public void TrackJudgeBranchDataDetail(int from, int to
            , JsonData vars, string condition, bool success)
        {
            var properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["WayStart"] = from;
            properties["WayEnd"] = to;
            properties["conditionDetail"] = condition;
            properties["resultName"] = success ? "success" : "fail";
            List<string> percentDetailArray = new();
            List<string> durationDetailArray = new();
            List<string> conditionDataArray = new();
            foreach (var key in vars.Keys)
            {
                conditionDataArray.Add(new JsonData
                {
                    ["name"] = key,
                    ["value"] = (string)vars[key]
                }.ToJson());

                // This is a substring match, so any key containing either name qualifies. A key
                // without a matching server variable of that type adds nothing to the detail
                // arrays.
                if (key.Contains("effectiveLearningDurationPercentCalculBoard") ||
                    key.Contains("effectiveLearningDurationPercentUnit"))
                {
                    if (UnitLearningInfo.serverVariables.TryGetValue(key, out ServerVariable raw) &&
                        raw is ServerLearningDurationPercent data)
                    {
                        percentDetailArray.Add(new JsonData
                        {
                            ["name"] = key,
                            ["value"] = data.GetPercentDetails()
                        }.ToJson());

                        durationDetailArray.Add(new JsonData
                        {
                            ["name"] = key,
                            ["value"] = data.GetDurationDetails()
                        }.ToJson());
                    }
                }
            }
            properties["percentDetail_array"] = percentDetailArray.ToArray();
            properties["durationDetail_array"] = durationDetailArray.ToArray();
            properties["conditionData_array"] = conditionDataArray.ToArray();
            SensorsDataAPI.Track("u3d_judge_branchdata_detail", properties);
        }
        #endregion 特殊节点

        /// <summary>
        /// Loads extra data for a unit in two batched rounds. The first round fetches dependence,
        /// special-branch and variable info and applies it to proxy. The second fetches learning
        /// events for each dependent module, and the counts are stored through
        /// Units.SetRequestEventCount. A nonzero result on the first batch stops the whole method.
        /// </summary>
        public async FSTask ProcessOtherUnitInfo(CourseProxy proxy, int unitId)
        {
            var modules = Units.GetDependenceModuleIds(unitId);
            

            var batchDef = new BatchActionRequestDef();
            batchDef.Add(Units.GetUnitDependenceInfoAction());
            batchDef.Add(Units.GetUnitSpecialBranchInfoAction());
            batchDef.Add(Units.GetUnitVariablesAction());
            var response = await WebAPI.Instance.BatchRequestAsync(batchDef);
            if (response.Result != 0)
            {
                return;
            }

            // Responses are read by index, so 0, 1 and 2 must stay in the same order as the three
            // actions added above.
            Units.ApplyUnitDependenceInfo(proxy, unitId, response.Response.TryGet(0));
            Units.ApplyUnitSpecialBranchInfo(proxy, unitId, response.Response.TryGet(1));
            Units.ApplyUnitVariables(proxy, unitId, response.Response.TryGet(2));
            var handler = new Handler();
            var eventCountDictionary = new Dictionary<int, int>();
            BatchActionRequestDef def = new();
            // Each module gets either the old V2 action or the V3 action, and both handlers only
            // record an event count under the module id. The foreach variable is fresh on each
            // iteration, so each closure captures its own module.
            foreach (var module in modules)
            {
                //前40单元已做旧解密兼容 + older
                if (Units.UsingOldLgc(proxy, module))
                {
                    def.Add(Units.GetUnitEventV2Action(handler: (jsonData) =>
                    {
                        var eventCountList = jsonData.ReadMapper(typeof(ClassAnalyticsLearningEventCountList), "eventCountList");
                        var eventCount = eventCountList.Count;
                        eventCountDictionary[module] = eventCount;
                    }, moduleId: module));
                }
                else
                {
                    def.Add(Units.GetUnitEventAction(handler: (jsonData) =>
                    {
                        // V3 events arrive as AES-wrapped Base64 text holding a serialized
                        // RepeatedSubmitLearningEventV3, and the count is the length of its
                        // repeated field.
                        var eventsBase64 = AES.PZKEcbOldDecryptString(jsonData["learningEvents"].ToString());
                        var eventsBytes = Convert.FromBase64String(eventsBase64);
                        var protoObj = RepeatedSubmitLearningEventV3.Parser.ParseFrom(eventsBytes);
                        var eventCount = protoObj.RepeatedSubmitLearningEvent.Count;
                        eventCountDictionary[module] = eventCount;
                    }, moduleId: module));
                }
            }
            // This check comes after the first batch has run, so a unit with no dependent modules
            // still gets its dependence, branch and variable info applied.
            if(!modules.Any()) return;
            var successResponse = await WebAPI.Instance.BatchRequestAsync(def, (count, total) => { });
            foreach(var item in successResponse.Response)
            {
                // Only items with code 0, a module id that parses as an int, and an
                // old-learning-event request are counted. A count already recorded by a handler is
                // used; otherwise the item's data is parsed as V3 to count it.
                if(item.Code == 0)
                {
                    var module = Units.GetModuleIdFromUnitLearningEventRsp(item);
                    var requestOld = Units.RequestModuleUsedOldLearningEvent(item);
                    if(int.TryParse(module, out var moduleId) && requestOld){
                        if(!eventCountDictionary.ContainsKey(moduleId)){
                            Units.SetRequestEventCount(proxy, module, RepeatedSubmitLearningEventV3.Parser.ParseFrom(item.Data).RepeatedSubmitLearningEvent.Count);
                        }else{
                            Units.SetRequestEventCount(proxy, module, eventCountDictionary[moduleId]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds public fields and no logic. Callers read and write them directly, and until set
        /// they hold 0 and false.
        /// </summary>
        public class NodesLearnPercentData
        {
            public double lastNodePercent;
            public double currentNodePercent;
            public bool isEndNode;

            /// <summary>Nodes visited since the last effectiveness upload.</summary>
            public int visitedNodes;

            /// <summary>Time spent on nodes since the last effectiveness upload, in seconds.</summary>
            public int residenceTime;
        }
    }
}
