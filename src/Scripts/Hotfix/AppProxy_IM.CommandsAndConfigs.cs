/*
 * Sends command messages from the student to the class teacher over IM, and loads class
 * configuration from the server: project prompts, preset voices and videos, lock-screen state and
 * weekly quests. Each request goes through the shared WebAPI singleton. Its errorCode, errorMsg
 * and requestedData are read right after the awaited call, so results come from that instance's
 * state and not from a return value. Results are stored on this proxy or on CourseProxy, or
 * broadcast as notifications such as PROJECT_PROMPT_REQUESTED and CMD_LOCK_SCREEN.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Application.Models;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Builds a JSON body with contentType CMD and a cmdMsg object, and sends it from
        /// "prefix:UserId" to the teacher of the current class. It returns true only when WebAPI
        /// reports errorCode 0. A non-zero code, or any exception (including one from
        /// GetClassInfo), gives false.
        /// </summary>
        public async FSTask<bool> SendCmdMessage(CmdMsgBody message)
        {
            try
            {
                WebAPI request = WebAPI.Instance;
                // The class named by IMHelper.ClassId supplies teacherId, which makes up the only
                // receiver address.
                var classInfo = await GetClassInfo(IMHelper.Instance.ClassId);
                JsonData json = new JsonData();
                json["contentType"] = "CMD";
                json["cmdMsg"] = new JsonData();
                json["cmdMsg"]["type"] = message.type;
                if (!string.IsNullOrEmpty(message.url))
                {
                    json["cmdMsg"]["url"] = message.url;//respond command should bring url
                }
                // replyMessageId links this command to the message it answers.
                json["cmdMsg"]["replyMessageId"] = message.messageId;
                if (!string.IsNullOrEmpty(message.jsonUrl))
                {
                    json["cmdMsg"]["jsonUrl"] = message.jsonUrl;
                }
                // errorCode is always written, and values of zero or below become 0. For example,
                // -1 is sent as 0 and 5 is sent as 5.
                if (message.errorCode > 0)
                {
                    json["cmdMsg"]["errorCode"] = message.errorCode;
                }
                else
                {
                    json["cmdMsg"]["errorCode"] = 0;//respond command should bring correct errorCode
                }
                // The extra object and its type appear only when extraType has text; otherwise no
                // extra key is sent.
                if (!string.IsNullOrEmpty(message.extraType))
                {
                    if (!json["cmdMsg"].ContainsKey("extra"))
                    {
                        json["cmdMsg"]["extra"] = new JsonData();
                    }
                    json["cmdMsg"]["extra"]["type"] = message.extraType;
                }
                await request.SendCmdMessage($"{GlobalSettings.IMReveiverPrefix}:{UserId}",
                    new string[] { $"teacher:{classInfo.teacherId}" }, json);
                // Success is judged from the WebAPI instance state left by the awaited send.
                if (request.errorCode == 0)
                {
                    JsonData data = request.requestedData["data"];
                    var d = data["SendResult"];
                    return true;
                }
                else
                {
                    Debug.LogFormat("jdoe--- send message {0} has error {1}", message.ToString(),request.errorCode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Debug.LogFormat("AppProxyClassCenter SendCmdMessage  exception : {0}", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Follows the same path as SendCmdMessage, but WebAPI.SendSkipChallengeCmdMessage builds
        /// the payload. The class info string, learning info, reply id and error code are passed
        /// through unchanged. A non-zero server code returns false without a log line.
        /// </summary>
        public async FSTask<bool> SendSkipChallengeCmdMessage(string classInfoStr, LearningInfo learningInfo,
            long replyMessageId, int errorCode)
        {
            try
            {
                WebAPI request = WebAPI.Instance;
                var classInfo = await GetClassInfo(IMHelper.Instance.ClassId);

                await request.SendSkipChallengeCmdMessage($"{GlobalSettings.IMReveiverPrefix}:{UserId}",
                    new string[] { $"teacher:{classInfo.teacherId}" }, classInfoStr, learningInfo, replyMessageId,
                    errorCode);
                if (request.errorCode == 0)
                {
                    JsonData data = request.requestedData["data"];
                    var d = data["SendResult"];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Debug.LogFormat("AppProxyClassCenter SendCmdMessage  exception : {0}", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Loads the prompt list for one project question and always ends with a
        /// PROJECT_PROMPT_REQUESTED notification, except when the response is discarded at the
        /// projectId check. Disabled prompt ids are set up on PromptDatas before the request is
        /// sent.
        /// </summary>
        public async FSTask GetProjectPromptConfig(long userId, int classId, int unitId, int questionId)
        {
            try
            {
                await PromptDatas.InitDisabledPromptIds(userId, classId, unitId, questionId);
                WebAPI request = WebAPI.Instance;
                // RequestProjectPromptConfig takes questionId before unitId, unlike this method's
                // parameter order.
                await request.RequestProjectPromptConfig(userId, classId, questionId,unitId);
                // If PromptDatas now holds a different projectId than questionId, the response is
                // dropped with no notification. Listeners therefore only get prompts for the
                // project PromptDatas currently holds.
                if (PromptDatas != null && PromptDatas.projectId != questionId)
                    return;
                if (request.errorCode == 0)
                {
                    JsonData data = request.requestedData["data"];
                    var config = new List<Prompt>();
                    // A missing or non-array data value gives an empty list, which is still sent.
                    // Items for which Prompt.TryParse returns null are skipped.
                    if (data != null && data.IsArray)
                    {
                        foreach (JsonData item in data)
                        {
                            var prompt = Prompt.TryParse(item);
                            if(prompt != null)
                                config.Add(prompt);
                            prompt = null;
                        }
                    }
                    SendNotification("PROJECT_PROMPT_REQUESTED", config);
                    data = null;
                    config = null;
                }
                else
                {
                    // A server error becomes an exception so the catch below sends the
                    // notification with no body. Listeners must treat a missing list as a failed
                    // load.
                    throw new Exception(string.Format("errorCode {0}, errorMsg {1}", request.errorCode,
                        request.errorMsg));
                }
            }
            catch (Exception ex)
            {
                Debug.LogFormat("GetProjectPromptConfig exception {0}", ex.ToString());
                SendNotification("PROJECT_PROMPT_REQUESTED");
            }
        }

        /// <summary>
        /// Waits in 500 ms steps while PopupLoadingMediator exists, and then shows the named view
        /// only when a microphone channel name is set. The do-while always waits at least once. The
        /// loop has no limit, so the method returns only after the popup is gone.
        /// </summary>
        public async FSTask GetLockScreenPromptLeft(string _name)
        {
            do
            {
                await FSTask.Delay(500);
            } while (Facade.HasMediator("PopupLoadingMediator"));
            if (string.IsNullOrEmpty(this.ConnectMicphoneChannelName))
            {
                return;
            }
            else
            {
                // The view is shown when it does not exist yet or exists but has no parent. A view
                // that is already attached is left as it is.
                var view = VeryFacade.Instance.GetView(_name);
                if (view == null)
                {
                    await VeryFacade.Instance.ShowMediators(_name);
                }
                else if (view != null && view.Object.Component.parent == null)
                {
                    await VeryFacade.Instance.ShowMediators(_name);
                }
            }
      
        }

        /// <summary>
        /// Fetches preset audio and video for a unit. The video list is cleared before the request,
        /// so a failed load leaves it empty. The request itself sits outside the try, so an
        /// exception it throws reaches the caller.
        /// </summary>
        public async FSTask GetPresetVoicesConfig(int classId, int unitId)
        {
            WebAPI request = WebAPI.Instance;
            _presetVideoList.Clear();
            await request.RequestPresetVoiceAndVideo(classId, unitId, UserId);

            try
            {
                if (request.errorCode == 0)
                {
                    JsonData data = request.requestedData["data"];
                    if (data != null)
                    {
                        JsonData audio = data["audio"];
                        var list = new List<PresetVoiceItem>();
                        if (audio != null && audio.IsArray)
                        {
                            foreach (JsonData item in audio)
                            {
                                var _presetVoiceItem = new PresetVoiceItem(item);
                                list.Add(_presetVoiceItem);
                            }
                        }
                        // Replaces only this unit's entry. For unit 3 with two audio items,
                        // PresetVoicesData[3] holds two entries and other units keep theirs. When
                        // data exists but has no audio array, the entry becomes an empty list.
                        PresetVoicesData[unitId] = list;

                        JsonData video = data["video"];
                        if (video != null && video.IsArray)
                        {
                            foreach (JsonData item in video)
                            {
                                var m = new PresetVideoItem();
                                m.Parse(item);
                                _presetVideoList.Add(m);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception(string.Format("errorCode {0}, errorMsg {1}", request.errorCode,
                        request.errorMsg));
                }
            }
            catch (Exception ex)
            {
                Debug.LogFormat("GetPresetVoicesConfig exception {0}", ex.ToString());
            }
        }
        
        /// <summary>
        /// Merges server lock state into CourseProxy.lockScreenData. Each section is applied only
        /// when its classId and unitId match the ones already stored on that data, not the method
        /// arguments.
        /// </summary>
        public async FSTask GetLockScreenData(int classId, int unitId)
        {
            WebAPI request = WebAPI.Instance;
            await request.RequestLockScreenData(classId, unitId);

            try
            {
                if (request.errorCode == 0)
                {
                    var proxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                    var data = proxy.lockScreenData;
                    JsonData json = request.requestedData["data"];
                    if (json != null && json.ContainsKey("screenLock"))
                    {
                        JsonData screen = json["screenLock"];
                        if (screen != null)
                        {
                            var msgTime = screen.ReadLong("msgTime");
                            var lockFullScreen = screen.ReadBool("lock");
                            var classId2 = screen.ReadInt("classId");
                            var unitId2 = screen.ReadInt("unitId");
                            if (data.classId == classId2 && data.unitId == unitId2)
                            {
                                // Only a newer message replaces the screen lock. For example, with
                                // a stored msgTime of 100, an incoming 90 is ignored and 120 is
                                // applied.
                                if (msgTime > data.ScreenLockMsgTime)
                                {
                                    data.ScreenLockMsgTime = msgTime;
                                    data.LockFullScreen = lockFullScreen;
                                }
                            }
                        }
                    }
                    if (json != null && json.ContainsKey("nodesLock"))
                    {
                        JsonData nodes = json["nodesLock"];
                        if (nodes != null)
                        {
                            var msgTime = nodes.ReadLong("msgTime");
                            var classId2 = nodes.ReadInt("classId");
                            var unitId2 = nodes.ReadInt("unitId");
                            if (data.classId == classId2 && data.unitId == unitId2)
                            {
                                // The node-lock time only moves forward, but the chapter nodes
                                // below are added whatever the msgTime is.
                                if (msgTime > data.NodeLockMsgTime)
                                {
                                    data.NodeLockMsgTime = msgTime;
                                }
                                var chapterList = nodes["chapterList"];
                                foreach (JsonData item in chapterList)
                                {
                                    var chapterId = item.ReadInt("id");
                                    var nodeList = item["nodeList"];
                                    // Each nodeList element is a plain integer node id, recorded
                                    // under its chapter id through AddLockNode.
                                    foreach (JsonData nodeId in nodeList)
                                    {
                                        data.AddLockNode(chapterId, (int)nodeId);
                                    }
                                }
                            }
                        }
                    }
                    var player = proxy.Player;
                    var scene = player?.Course?.GetScene(proxy.LearningProxy.CurrentSceneId);
                    // The UI is notified only when the current scene exists and is initialized;
                    // otherwise the state is only stored.
                    if (scene != null && scene.initialized)
                        Facade.SendNotification("CMD_LOCK_SCREEN");
                }
                else
                {
                    throw new Exception(string.Format("errorCode {0}, errorMsg {1}", request.errorCode,
                        request.errorMsg));
                }
            }
            catch (Exception ex)
            {
                Debug.LogFormat("GetLockScreenData exception {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Loads the weekly quests for the recommended unit and hands them to QuestManager. It does
        /// nothing when the feature is off or recommendLevel is null. A non-zero server code
        /// changes nothing and is not logged.
        /// </summary>
        public async FSTask GetWeeklyStudyQuest(HomepageRecommend recommendLevel)
        {
            if (!_questManager.IsFeatureEnabled)
            {
                return;
            }

            try
            {
                if (recommendLevel != null)
                {
                    WebAPI request = WebAPI.Instance;
                    await request.RequestWeeklyQuests(UserId, recommendLevel.unitData.unitUser.templateId,
                        recommendLevel.unitData.unitUser.courseLevel, recommendLevel.unitData.unitUser.unitSequence, recommendLevel.unitData.unitUser.classId);
                    if (request.errorCode == 0)
                    {
                        JsonData data = request.requestedData["data"];
                        var taskList = new List<Quest>();
                        // An empty data array still calls the update with an empty array. Quests
                        // are built in response order, one per index.
                        if (data != null && data.Count > 0)
                        {
                            for (int i = 0; i < data.Count; i++)
                            {
                                var task = new Quest();
                                task.FromJson(data[i]);
                                taskList.Add(task);
                            }
                        }

                        QuestManager.UpdateWeeklyStudyQuestList(taskList.ToArray(), true);
                    }
                }
            }
            catch (Exception ex)
            {
                HotLog.Debug($"[QuestManager]RequestWeeklyStudyQuest, error={ex}");
            }
        }
    }
}
