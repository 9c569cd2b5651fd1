/*
 * Builds and sends learning telemetry for the Morton course player, handles homework fetch and
 * submit, and tracks where the learner is in the course graph. The typing and guide trackers each
 * start from `AppProxyHandle.BuildCommonTrackProperties(true)`, add their own fields and pass the
 * dictionary to `SensorsDataAPI.Track`. `AddCommon` fills a caller's `JsonData` event with tenant,
 * unit, chapter, node and timing fields, then hands it to `SetLiveCourseEventData`, the optional
 * collector and the snapshot step, and finally turns the nested `eventData` into a JSON string.
 * `OnEnterScene` shifts the current node and scene into the "last" fields and recreates or clears
 * `_elpEventCollector`, and `AddCommon` reads those fields later. The path helpers walk the course
 * node tree, either through unlocked scenes or along the longest child chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Application;
using Scripts.Application.Models;
using Scripts.Application.Proxies.Product.Server;
using Scripts.Application.Proxies.Teach;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using static Dravilix.Morton3D.Player.EventBuilder;
using APP = VeryFS.Framework.App.App;
using Scripts.Hotfix.LiveCourseMorton;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy : ILearningProxy
    {
        /// <summary>
        /// Sends the typing-lesson entry event. `EnterTimes` goes out as text (3 becomes "3") while
        /// `FirstTime` stays a bool.
        /// </summary>
        public void TrackLearningClassTypingEnter(bool firstTime, int enterTimes)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["FirstTime"] = firstTime;
            data["EnterTimes"] = $"{enterTimes}";
            // "method" is "automatic" only when a player and course exist and the course was not
            // entered by a click. A missing player or course counts as "manual".
            if (CourseProxy.Player != null && CourseProxy.Player.Course != null)
            {
                if (CourseProxy.Player.Course.IsClickEnter)
                {
                    data["method"] = "manual";
                }
                else
                {
                    data["method"] = "automatic";
                }
            }
            else
            {
                data["method"] = "manual";
            }
            SensorsDataAPI.Track("learning_class_typing_enter", data);
        }

        /// <summary>
        /// `Duration` is sent as interpolated text and `Pass` as a bool.
        /// </summary>
        public void TrackLearningClassTypingExit(float duration, bool pass)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["Duration"] = $"{duration}";
            data["Pass"] = pass;
            SensorsDataAPI.Track("learning_class_typing_exit", data);
        }

        /// <summary>
        /// `PauseTimes` stays numeric while `Progress` is sent as interpolated text.
        /// </summary>
        public void TrackLearningClassTypingPauseShow(int pauseTimes, float progress)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["PauseTimes"] = pauseTimes;
            data["Progress"] = $"{progress}";
            SensorsDataAPI.Track("learning_class_typing_pause_show", data);
        }

        /// <summary>
        /// Only the pause length is added to the common properties, as text.
        /// </summary>
        public void TrackLearningClassTypingPauseContinueClick(float pauseDuration)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["PauseDuration"] = $"{pauseDuration}";
            SensorsDataAPI.Track("learning_class_typing_pause_continue_click", data);
        }

        /// <summary>
        /// Field types are mixed on purpose: `PassDuration` and `Accuracy` are sent as text,
        /// `Speed` as a float, and the counts, flags and `ScoreLevel` keep their own types.
        /// </summary>
        public void TrackLearningClassTypingPassAcct(float passDuration, int accurateCount, int sumCount, float accuracy, float speed, bool firstPass, bool successPass, int scoreLevel)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["PassDuration"] = $"{passDuration}";
            data["AccurateCount"] = accurateCount;
            data["SumCount"] = sumCount;
            data["Accuracy"] = $"{accuracy}";
            data["Speed"] = speed;
            data["FirstPass"] = firstPass;
            data["SuccessPass"] = successPass;
            data["ScoreLevel"] = scoreLevel;
            SensorsDataAPI.Track("learning_class_typing_PassAcct", data);
        }

        /// <summary>
        /// Records which kind of pass preceded the next-node click.
        /// </summary>
        public void TrackLearningClassTypingNextNodeClick(bool successPass)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["SuccessPass"] = successPass;
            SensorsDataAPI.Track("learning_class_typing_nextnode_click", data);
        }

        /// <summary>
        /// Uses the same mix as the pass event: `RestartDuration` and `Accuracy` are text, the
        /// counts are ints and `Speed` is a float.
        /// </summary>
        public void TrackLearningClassTypingRestartShow(int restartTimes, float restartDuration, int accurateCount, float accuracy, int sumCount, float speed)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["RestartTimes"] = restartTimes;
            data["RestartDuration"] = $"{restartDuration}";
            data["AccurateCount"] = accurateCount;
            data["Accuracy"] = $"{accuracy}";
            data["SumCount"] = sumCount;
            data["Speed"] = speed;
            SensorsDataAPI.Track("learning_class_typing_restart_show", data);
        }

        /// <summary>
        /// Carries only the common properties, with no event-specific fields.
        /// </summary>
        public void TrackLearningClassTypingRestartClick()
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            SensorsDataAPI.Track("learning_class_typing_restart_click", data);
        }

        /// <summary>
        /// Sent once per key press, with the expected text, the typed text and whether they
        /// matched.
        /// </summary>
        public void TrackLearningClassTypingKeyDown(string target, string keyin, bool correct)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["Target"] = target;
            data["Keyin"] = keyin;
            data["Correct"] = correct;
            SensorsDataAPI.Track("learning_class_typing_KeyDown", data);
        }

        /// <summary>
        /// Unlike the other durations, `Startduration` is sent as the raw float, not as text.
        /// </summary>
        public void TrackLearningClassTypingStart(float duration)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            data["Startduration"] = duration;
            SensorsDataAPI.Track("learning_class_typing_start", data);
        }

        /// <summary>
        /// Each subject id is converted to a string, so [3, 8] becomes ["3", "8"]. An empty array
        /// sends an empty list. `subjects` must not be null, because `foreach` over null throws.
        /// </summary>
        public void TrackAppReplaceAppGuideShow(int[] subjects)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            List<object> subs = new List<object>();
            foreach (int sub in subjects)
            {
                subs.Add(sub.ToString());
            }
            data["subjectIds"] = subs;
            SensorsDataAPI.Track("coding_app_replaceAppGuide_show", data);
        }

        /// <summary>
        /// Same subject-list conversion as the show event, plus the name of the button that was
        /// clicked.
        /// </summary>
        public void TrackAppReplaceAppGuideClick(int[] subjects, string btnName)
        {
            Dictionary<string, object> data = AppProxyHandle.BuildCommonTrackProperties(true);
            List<object> subs = new List<object>();
            foreach (int sub in subjects)
            {
                subs.Add(sub.ToString());
            }
            data["subjectIds"] = subs;
            data["button_name"] = btnName;
            SensorsDataAPI.Track("coding_app_replaceAppGuide_click", data);
        }

        /// <summary>
        /// Hands the upload to the local `GeneFileProxy` module with all callbacks unchanged, and
        /// returns whatever URL that proxy yields.
        /// </summary>
        public async FSTask<string> UploadFile(string fileExt, byte[] fileData, Action<string> progressCallback = null, Action<string> failCallback = null, string fileName = "")
        {
            GeneFileProxy proxy = AppModule.GetLocalModule<GeneFileProxy>();
            string url = await proxy.UploadFile(fileExt, fileData, progressCallback, failCallback, fileName);
            return url;
        }

        /// <summary>
        /// Reads the cached file as text and re-encodes it as UTF-8. The bytes returned are
        /// therefore the UTF-8 form of the cached string, not the raw file.
        /// </summary>
        public async FSTask<byte[]> DownloadFile(string fileName)
        {
            string localData = await AppModule.Proxy.GetFileContentFromLocalCache(fileName);
            return System.Text.Encoding.UTF8.GetBytes(localData);
        }

        /// <summary>
        /// Mutates the passed `eventData` in place and returns that same object. Any exception is
        /// logged and swallowed, so on failure the caller receives a partly filled event rather
        /// than an error.
        /// </summary>
        public JsonData AddCommon(JsonData eventData, string eventType, bool needCount = false, bool commitToCollector = true, Action<JsonData> overrideCommonData = null)
        {
            try
            {
                // The tenant defaults to 1 unless the app was launched with a
                // `PrepareCourseArgument`. `SetLiveCourseEventData` may later replace it with the
                // live tenant.
                int tenantId = 1;
                if (AppModule.LaunchArgument is PrepareCourseArgument pa)
                {
                    tenantId = pa.data.tenantId;
                }
                eventData["tenantId"] = tenantId;
                eventData["subjectId"] = AppProxyHandle.GetLearningSubjectId();
                eventData["clientAppName"] = GlobalSettings.AppName;
                eventData["version"] = "202603";
                // A new GUID in "N" format (32 hex digits, no hyphens) is generated on every call,
                // so two calls for the same event get different ids.
                eventData["uniqId"] = Guid.NewGuid().ToString("N");
                eventData["userId"] = AppProxyHandle.UserId;
                UnitItemMoton unitInfo = AppProxyHandle.GetLearningUnit();
                // weeklyquest环节单独打点
                if (AppProxyHandle.QuestManager.IsInWeeklyQuest())
                {
                    // Inside a weekly quest the quest manager writes the course-position fields,
                    // and the unit fields below are skipped.
                    AppProxyHandle.QuestManager.FillQuest(eventData);
                }
                else
                {
                    if (unitInfo != null)
                    {
                        eventData["classId"] = unitInfo.classId;
                        eventData["templateId"] = unitInfo.templateId;
                        eventData["levelId"] = unitInfo.levelId;
                        eventData["levelSequence"] = unitInfo.courseLevel;
                        eventData["unitId"] = unitInfo.unitId;
                        eventData["unitSequence"] = unitInfo.sequence;
                    }
                    else
                    {
                        // Without a learning unit, only `classId` is written, as 0. The template,
                        // level and unit fields are left unset.
                        eventData["classId"] = 0;
                    }
                }

                eventData["chapterId"] = ChapterId;
                // A `clientTime` already supplied by the caller is kept. Only missing timestamps
                // are filled with the current milliseconds.
                if (!eventData.ContainsKey("clientTime"))
                {
                    eventData["clientTime"] = TimeUtil.GetTimestampMillisecond();
                }
                // The nested object is created only if absent. The writes that follow assume
                // `eventData["eventData"]` is an object, not a string.
                if (!eventData.ContainsKey("eventData"))
                {
                    eventData["eventData"] = new JsonData();
                }
                eventData["eventData"]["chapterId"] = ChapterId;
                eventData["eventData"]["chapterType"] = ChapterType;
                eventData["eventData"]["arrangementId"] = CourseId;
                eventData["eventData"]["deviceId"] = SystemInfo.deviceUniqueIdentifier;
                eventData["eventData"]["appId"] = _appId;
                eventData["eventData"]["nodeId"] = CurrentNodeId;
                eventData["eventData"]["sourceNodeId"] = _lastNodeId;
                eventData["eventData"]["currentRoundUnitBeginTime"] = AppProxyHandle.GetLearningUnitBeginTime();
                eventData["eventData"]["currentRoundChapterBeginTime"] = _courseBeginTimestamp;
                eventData["eventData"]["currentRoundSceneBeginTime"] = _currentSceneBeginTime;
                // When the current action object is a calculus board, its own start timestamp
                // wins. Otherwise the stored `currentRoundCalculBoardBeginTime` field is used.
                eventData["eventData"]["currentRoundCalculBoardBeginTime"] = _actionObject?.SourceType == MortonObjectType.CalculusBoard
                                                                                ? _actionObject.StartTimestamp
                                                                                : currentRoundCalculBoardBeginTime;
                // The counter value is written before it is incremented. If `UnitCounter` is 0,
                // this event carries 0 and the next counted event carries 1. Events with
                // `needCount` false do not advance it.
                if (needCount)
                {
                    eventData["eventData"]["unitCounter"] = UnitCounter;
                    UnitCounter++;
                }
                // Action events copy the board begin time chosen above into `questionBeginTime`,
                // so this step must stay after that assignment.
                if (eventType.Equals(EventType2String(EventBuilder.EventType.Action)))
                {
                    eventData["eventData"]["questionBeginTime"] = eventData["eventData"]["currentRoundCalculBoardBeginTime"];
                }
                eventData["eventData"]["clientName"] = GlobalSettings.AppName;
                if (unitInfo != null)
                {
                    eventData["eventData"]["courseCategoryId"] = unitInfo.categoryId;
                    eventData["eventData"]["extendedLessonId"] = unitInfo.extendedLessonId;
                    eventData["eventData"]["extendedLessonCategoryId"] = unitInfo.extendedLessonCategoryId;
                    eventData["eventData"]["unitContentType"] = unitInfo.unitContentType;
                    eventData["eventData"]["unitShowType"] = unitInfo.unitShowType;
                    // `unitVersion` is sent only when `detailInfo` exists and its `unitVersion` is
                    // above -1. A value of -1 or a missing `detailInfo` writes an explicit null,
                    // while 0 is sent as 0.
                    eventData["eventData"]["unitVersion"] = unitInfo.detailInfo is { unitVersion: > -1 } ? unitInfo.detailInfo.unitVersion : (JsonData)null;
                    eventData["eventData"]["unitContentSubjectIdTag"] = unitInfo.unitContentSubjectIdTag;
                }
                eventData["eventDataVersion"] = "2.0";
                // A caller-supplied `businessKey` is kept. Otherwise an empty string is written so
                // the field is always present.
                if (!eventData.ContainsKey("businessKey"))
                {
                    eventData["businessKey"] = "";
                }
                // The override runs after every common field is written, so it can replace any of
                // them. Live-course values applied next can still overwrite what it set.
                overrideCommonData?.Invoke(eventData);
                SetLiveCourseEventData(eventData);
                // The collector receives the event while `eventData` is still a nested object. It
                // is null after `OnEnterScene` unless the course has listeners for effective
                // learning duration.
                if (commitToCollector)
                    _elpEventCollector?.Collect(eventData);
                // Screen snapshots are attached only to end events whose source type is the
                // calculus board.
                if (eventData["sourceType"].ToString() == SourceType2String(MortonObjectType.CalculusBoard) && eventType.Equals(EventType2String(EventBuilder.EventType.End)))
                {
                    GetSnapShots(eventData["eventData"]);
                }
                // weeklyquest环节eventdata非字符串
                if (!AppProxyHandle.QuestManager.IsInWeeklyQuest())
                {
                    // Outside a weekly quest the nested object is replaced by its JSON string.
                    // This must stay last, because the collector, the snapshot step and the
                    // live-course step all index into the object form.
                    eventData["eventData"] = HttpRequest.GetJsonString(eventData["eventData"]);
                }
            }
            catch (Exception e)
            {
                // The error is only logged, so the partly built event is still returned below.
                Log.Error(e);
            }

            return eventData;
        }

        /// <summary>
        /// The `screenSnapshots` array is created before the null check. The field therefore
        /// exists, possibly empty, even when there is no course proxy.
        /// </summary>
        private void GetSnapShots(JsonData eventData)
        {
            eventData["screenSnapshots"] = new JsonData();
            eventData["screenSnapshots"].SetJsonType(JsonType.Array);
            if (_courseProxy == null)
            {
                return;
            }
            else
            {
                foreach (JsonData node in _courseProxy.geneScreenSnapshots)
                {
                    // Each snapshot node is logged with its url and then appended unchanged to the
                    // array.
                    Log.Info($"[GeneCapture]MortonLearningProxy GetSnapShots url={node["url"]?.ToString()}");
                    eventData["screenSnapshots"].Add(node);
                }
            }
        }

        /// <summary>
        /// Does nothing outside a live course or when the live room id is blank. Otherwise it
        /// overwrites identifiers that `AddCommon` already wrote with their live-course
        /// equivalents.
        /// </summary>
        public void SetLiveCourseEventData(JsonData eventData)
        {
            if (!AppProxyHandle.isInLiveCourse || string.IsNullOrWhiteSpace(AppProxyHandle.LiveRoomId))
                return;

            // CurLiveClassInfo is read only after the null check below.
            if (!string.IsNullOrEmpty(_appProxy.LiveGroupId))
                eventData["eventData"]["liveGroupId"] = _appProxy.LiveGroupId;
            if (_appProxy.CurLiveClassInfo != null)
            {
                // The live tenant replaces the launch-argument tenant chosen in `AddCommon`.
                eventData["tenantId"] = _appProxy.CurLiveClassInfo.liveTenantId;
                eventData["eventData"]["liveRoomId"] = _appProxy.CurLiveClassInfo.liveId;
                // A recorded class is reported as "replay" and anything else as "live".
                eventData["eventData"]["liveStatus"] = _appProxy.CurLiveClassInfo.IsRecord ? "replay" : "live";
                eventData["eventData"]["btype"] = (int)_appProxy.CurLiveClassInfo.btype;
                eventData["eventData"]["liveType"] = _appProxy.CurLiveClassInfo.liveType;
            }

            // The remaining fields are added only when the event's source type is one of the keys
            // in `uploadLiveMortonCourseQuizSourceTypes` and the event type is non-empty.
            string sourceType = eventData.ReadString("sourceType", null);
            string evtType = eventData.ReadString("eventType", null);
            if (string.IsNullOrEmpty(sourceType)
                || !uploadLiveMortonCourseQuizSourceTypes.ContainsKey(sourceType)
                || string.IsNullOrEmpty(evtType))
                return;

            CourseNode nextNode = CourseProxy?.Player?.nextNode;
            // Both a missing next node and a next node of type End map to -2, so later checks
            // treat "course ends here" and "no next node" alike.
            int nextNodeId = nextNode == null || nextNode.nodeType == CourseNode.Type.End ? -2 : nextNode.id;
            if (AppDefines.IsTesting || UnityEngine.Application.isEditor)
                Debug.Log(string.Format("[Live Course Learning Rep] report nodeId: {0}. sourceType: {1}, eventType: {2}. nextNodeId: {3}", CurrentNodeId, sourceType, evtType, nextNodeId));
            // Only the unit (`Item1`) of the live-course learning data is used here.
            UnitItemMoton unitInfo = _appProxy.GetLiveCourseLearningUnitData().Item1;
            MortonUnitChapter chapter = unitInfo?.detailInfo?.GetChapter(_appProxy.liveCourseChapterId);
            // These ids come from the app proxy's live-course fields regardless of whether a unit
            // or chapter is found below.
            eventData["subjectId"] = _appProxy.liveCourseSubjectId;
            eventData["classId"] = _appProxy.liveCourseClassId;
            eventData["templateId"] = _appProxy.liveCourseTemplateId;
            eventData["levelId"] = _appProxy.liveCourseLevelId;
            eventData["unitId"] = _appProxy.liveCourseUnitId;
            // Chapter fields are replaced only when the live chapter id resolves in the unit's
            // detail info. Otherwise the values from `AddCommon` remain.
            if (chapter != null)
            {
                eventData["chapterId"] = chapter.id;
                eventData["eventData"]["chapterId"] = chapter.id;
                eventData["eventData"]["chapterType"] = chapter?.itemType.ToString() ?? "None";
                eventData["eventData"]["arrangementId"] = chapter?.arrangementId ?? CourseId;
            }
            if (unitInfo != null)
            {
                eventData["levelSequence"] = unitInfo.courseLevel;
                eventData["unitSequence"] = unitInfo.sequence;
                eventData["eventData"]["courseCategoryId"] = unitInfo.categoryId;
                eventData["eventData"]["extendedLessonId"] = unitInfo.extendedLessonId;
                eventData["eventData"]["unitContentType"] = unitInfo.unitContentType;
                eventData["eventData"]["unitVersion"] = unitInfo.detailInfo is { unitVersion: > -1 } ? unitInfo.detailInfo.unitVersion : (JsonData)null;
                eventData["eventData"]["unitContentSubjectIdTag"] = unitInfo.unitContentSubjectIdTag;
            }

            // Quiz fields apply only with a real current node (not -1) and either an active quiz
            // or a cached last quiz.
            if (CurrentNodeId != -1 && (AppProxyHandle.isInQuizStatus || AppProxyHandle.cachedLastQuizNode != null))
            {
                // An active quiz takes precedence over the cached last one.
                QuizNodeInfo currentQuizNode = AppProxyHandle.isInQuizStatus ? AppProxyHandle.currentQuizNode : AppProxyHandle.cachedLastQuizNode;
                eventData["questionStage"] = currentQuizNode.questionStage;
                eventData["eventData"]["questionStage"] = currentQuizNode.questionStage;
                eventData["eventData"]["liveDataVersion"] = AppProxyHandle.liveCourseDataVersion;
                eventData["eventData"]["liveNodeType"] = currentQuizNode.isBranch ? "branch" : "singleNode";
                if (currentQuizNode.isBranch)
                {
                    // For branch quizzes, the current node id selects which branch entry is
                    // reported and whether it is finished.
                    string curBranchNodeKey = currentQuizNode.GetBranchNodeKey(CurrentNodeId);
                    LiveCourseBranchNode branchNode = AppProxyHandle.GetLiveCourseBranchNode(curBranchNodeKey);
                    bool isFinish = currentQuizNode.IsFinish(CurrentNodeId);
                    if (AppDefines.IsTesting || UnityEngine.Application.isEditor)
                        Debug.Log(string.Format("[Live Course] branchNodeKey: {0}, isFinish: {1}, CurrentNodeId: {2}", curBranchNodeKey, isFinish, CurrentNodeId));
                    if (branchNode != null)
                    {
                        eventData["eventData"]["nodeId"] = CurrentNodeId;
                        eventData["eventData"]["liveIsCompoundNode"] = branchNode.isCompositeNode;
                        eventData["eventData"]["liveBranchNodeKey"] = curBranchNodeKey;
                        eventData["eventData"]["liveBranchRootNode"] = new JsonData
                        {
                            ["chapterId"] = branchNode.chapterId,
                            ["parentSourceId"] = branchNode?.root?.node?.id ?? 0,
                            ["businessKey"] = branchNode?.root?.liveCourseNodeAnswer?.checkpointKey ?? ""
                        };
                        // Only scene end events get `liveBranchNextNode`: 0 when `nextNodeId` is
                        // -2 (no further node), 1 otherwise.
                        if (evtType == "end" && sourceType == sceneSourceType)
                        {
                            eventData["eventData"]["liveBranchNextNode"] = nextNodeId < 0 ? 0 : 1;
                        }
                    }
                    else
                    {
                        Debug.Log(string.Format("[Live Course] branchNode is null, branchNodeKey: {0}. CurrentNodeId: {1}", curBranchNodeKey, CurrentNodeId));
                    }
                }
                else
                {
                    // Single-node quizzes report the quiz's node id instead of the current player
                    // node.
                    eventData["eventData"]["nodeId"] = AppProxyHandle.currentQuizNodeId;
                }
            }
            if (AppDefines.IsTesting || UnityEngine.Application.isEditor)
                Debug.Log("[Live Course] Morton Learning Common Event: " + eventData.ToJson());
        }

        /// <summary>
        /// In debug mode the paper is read from the native cache. The format puts the root first
        /// and the id second, so homework 12 reads "&lt;root&gt;/homework/12/paper.json". Answers
        /// from that paper are not saved to the cache.
        /// </summary>
        public async FSTask<MortonHomework> RequestHomework(int homeworkId)
        {
            MortonHomework morHomework = null;
            if (IsDebug)
            {
                string url = string.Format("{1}/homework/{0}/paper.json", homeworkId, APP.NativeCacheRoot);
                string content = IO.ReadText(url);
                PaperHomework pHomework = IOJsonStringUtility.FromJson<PaperHomework>(content);
                pHomework.SaveAnswerToCache = false;
                morHomework = new MortonHomework();
                morHomework.paperData = pHomework;
                return morHomework;
            }

            // On PC the request is only forwarded to the app proxy, and `morHomework` stays null,
            // so null is returned.
            if (PlatformUtility.IsPCPlatform)
            {
                AppModule.Proxy.OnHomework(homeworkId, US.DATA_GROUP.HOMEWORK);
            }
            else
            {
                // Polls once per second, with no upper limit, until the SDK reports ready.
                while (!AppProxyHandle.GetSdkState().IsSdkStateReady())
                {
                    Log.Warning("[MortonHomework] wait Sdk state ready for FetchPaperRequest!");
                    await FSTask.Delay(1000);
                }
                // Without a current learning unit there is no subject, so null is returned.
                UnitItemMoton unit = AppProxyHandle.GetLearningUnit();
                if (unit == null)
                {
                    return null;
                }
                string url = await LessonProxy.GetPaperURL(new long[] { 1 }, homeworkId, unit.subjectId);
                Log.Info("[MortonHomework]Layout URL:" + url);
                int retryCount = 0;
                // The same URL is fetched up to 3 times in total. Each null result raises
                // `retryCount`, and the loop ends on success or when `retryCount` reaches 3. Only
                // a successful fetch notifies the app proxy with the paper's `lType`.
                do
                {
                    morHomework = await LessonProxy.GetPaperFromURL(url);
                    if (morHomework != null)
                    {
                        AppModule.Proxy.OnHomework(homeworkId, morHomework.lType.ToString());
                    }
                    else
                    {
                        retryCount++;
                    }
                }
                while (morHomework == null && retryCount < 3);
            }

            return morHomework;
        }

        /// <summary>
        /// Debug mode returns false without uploading. Otherwise it waits for the SDK, then uploads
        /// until a non-empty response arrives, and returns true only when that response parses.
        /// </summary>
        public async FSTask<bool> CommitHomework(int homeworkId, string answer, string questionType, JsonData customInfo, int questionId, int chaptedId)
        {
            if (IsDebug)
            {
                return false;
            }
            int retryCount = 0;
            while (!AppProxyHandle.GetSdkState().IsSdkStateReady())
            {
                Log.Warning("[MortonHomework] wait Sdk state ready for CommitHomework!");
                await FSTask.Delay(1000);
            }
            string response;
            while (true)
            {
                // The URL parameters are rebuilt on every attempt, so they reflect the current
                // node and scene at that moment.
                string url = GetPCUploadHomeworkUrlParam(homeworkId);
                response = await LessonProxy.UploadAnswer(new long[] { 1 }, url, answer, true);
                // The app proxy is notified after every upload attempt, including attempts that
                // got an empty response.
                AppModule.Proxy.CommitHomwork(homeworkId, questionId, chaptedId, CurrentNodeId);
                Log.Info($"[MortonHomework] {url} {retryCount} :{response}");
                if (!string.IsNullOrEmpty(response))
                {
                    break;
                }
                retryCount++;
                // Attempts continue without delay until `retryCount` exceeds 3. Four empty
                // responses in a row lead to false.
                if (retryCount > 3)
                {
                    return false;
                }
            }
            // A response that does not parse into a `CommonResponse` counts as failure. A parsed
            // one is passed to `QuestResultNotify` before returning true.
            CommonResponse commonResponse = IOJsonStringUtility.FromJson<CommonResponse>(response);
            if (commonResponse == null)
            {
                return false;
            }
            AppProxyHandle.QuestResultNotify(commonResponse);
            return true;
        }

        /// <summary>
        /// Returns an empty string in debug mode or when there is no learning unit. Otherwise it
        /// builds a query string from the user, the unit and the current node, scene and calculus
        /// key, with values inserted unescaped.
        /// </summary>
        public string GetPCUploadHomeworkUrlParam(int homeworkId)
        {
            if (IsDebug)
            {
                return "";
            }
            UnitItemMoton unit = AppProxyHandle.GetLearningUnit();
            if (unit == null)
            {
                return "";
            }
            return string.Format("userId={0}&subjectId={1}&classId={2}&templateId={3}&homeworkId={4}&unitId={5}&nodeId={6}&sceneId={7}&calculusKey={8}",
                AppProxyHandle.UserId,
                unit.subjectId,
                unit.classId,
                unit.templateId,
                homeworkId,
                unit.unitId,
                CurrentNodeId,
                CurrentSceneId,
                CurrentCalculusKey);
        }

        /// <summary>
        /// The outgoing node and scene are saved as "last" before being overwritten. Ids of 0 or
        /// below are stored as -1.
        /// </summary>
        public void OnEnterScene(int nodeId, int sceneId)
        {
            // 统计所用
            _lastNodeId = CurrentNodeId > 0 ? CurrentNodeId : -1;
            // The last node type is null when there is no current action object.
            _lastNodeType = ActionObject?.SourceType.ToString();
            _lastSceneId = CurrentSceneId > 0 ? CurrentSceneId : -1;
            CurrentNodeId = nodeId;
            CurrentSceneId = sceneId;
            CurrentCalculusKey = ""; // 换场景后，需要清除之前的记录
            CurrentCalculusId = 0;
            // Node begin time is taken after the node ids change, so it belongs to the new node.
            CurrentNodeBeginTime = TimeUtil.GetTimestampMillisecond();
            if (IsDebug)
            {
                ReferNodeUrl = "";
                NodePath = new List<string>();
            }
            else
            {
                ReferNodeUrl = string.Format("morton://{0}/{1}/{2}/{3}", LevelId, UnitId, ChapterId, CurrentNodeId);
                List<int> _visitList = new List<int>();
                VisitNodePath(CurrentNodeId, _visitList);
                NodePath = new List<string>();
                foreach (int item in _visitList)
                {
                    NodePath.Add(string.Format("morton://{0}/{1}/{2}/{3}", LevelId, UnitId, ChapterId, item));
                }
            }

            // The scene id is persisted per user only for real learning, not in debug mode or
            // while preparing a course.
            if (!IsDebug && !IsPreparingCourse)
            {
                string key = BuildUserCacheKey("CurrentScene");
                UserCache.SetInt(key, sceneId);
            }
            // Per-scene learning values are reset before the scene-change notification is sent.
            UnitLearningInfo.ResetLocalVars();
            SceneStartTime = TimeUtil.GetActiveTimeSecond();
            VeryFacade.Instance.SendNotification("EVENT_CHANGE_SCENE", CurrentSceneId);

            LessonProxy _proxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            // Resetting the last captured node lets a screen capture happen again for the new
            // scene.
            _proxy.model.lastCaptureScreenNodeId = 0;
            UpdateLearningPercent(_courseProxy.Player.Course, CurrentNodeId);
            // The collector is dropped on every scene change. It is recreated only if the current
            // course has a listener for either effective-learning-duration key, so `AddCommon`
            // collects nothing otherwise.
            _elpEventCollector = null;
            Course course = _courseProxy.Player.Course;
            if (course.ExistListenerCurrent("effectiveLearningDurationPercentCalculBoard", false) ||
                course.ExistListenerCurrent("effectiveLearningDurationPercentUnit", false))
            {
                _elpEventCollector = new EffectiveLearningPercentEventsCollector();
            }
        }

        /// <summary>
        /// Appends entries of the unlocked-scene list, in order, up to and including the target
        /// node's scene. With unlocked [4, 9, 11, 20] and a target in scene 11, it adds 4, 9 and
        /// 11. It does not clear `visitList` first.
        /// </summary>
        public void VisitNodePath(int targetNodeId, List<int> visitList)
        {
            CourseNode node = _courseProxy.Player.Course.GetNodeById(targetNodeId);
            if (node == null)
            {
                MortonLog.Info("[MortonBranch]Can not find node with id=" + targetNodeId);
                return;
            }
            // 当目标节点是一个计算板时，不会存在于已解锁的列表中，用场景ID判断
            List<int> unlockScenes = ChapterLearningProcess.unLockScenes;
            // A calculus board target is located by its scene id, since only scenes appear in the
            // unlocked list. If that scene is absent, nothing is added.
            if (unlockScenes.Contains(node.scene.id))
            {
                for (int i = 0; i < unlockScenes.Count; i++)
                {
                    visitList.Add(unlockScenes[i]);
                    if (unlockScenes[i] == node.scene.id)
                    {
                        break;
                    }
                }
            }
            else
            {
                MortonLog.Info("[MortonBranch]Can not determine unlocked scenes path");
            }
        }

        /// <summary>
        /// Depth-first search that adds the node itself, then the longest path found among its
        /// children. End children contribute an empty path. On ties the earlier child wins. For A
        /// with children B and C, where C has child D, the result is A, C, D.
        /// </summary>
        public void VisitLongestPath(CourseNode node, List<CourseNode> visitList)
        {
            visitList.Add(node);
            List<CourseNode> longestList = null;
            for (int i = 0; i < node.children.Count; i++)
            {
                List<CourseNode> tempList = new List<CourseNode>();
                if (node.children[i].nodeType != CourseNode.Type.End)
                {
                    VisitLongestPath(node.children[i], tempList);
                }
                if (longestList == null || tempList.Count > longestList.Count)
                {
                    longestList = tempList;
                }
            }
            if (longestList != null)
            {
                visitList.AddRange(longestList);
            }
        }

        /// <summary>
        /// The search starts from the last node on the unlocked path, or from the first child of
        /// the start node when nothing is unlocked. That start node is then removed, so only nodes
        /// after it remain. `visitList` is expected to be empty, because `RemoveAt(0)` drops
        /// whatever is first.
        /// </summary>
        public void VisitLockedLongestPath(List<CourseNode> visitList, bool excludeHideNode = false)
        {
            List<CourseNode> unlockedPathNodeList = new List<CourseNode>();
            VisitUnlockedPath(unlockedPathNodeList);
            // This default assumes the course start node has at least one child.
            CourseNode visitStartNode = _courseProxy.Player.Course.startNode.children[0];
            if (unlockedPathNodeList.Count > 0)
            {
                visitStartNode = unlockedPathNodeList[unlockedPathNodeList.Count - 1];
            }
            VisitLongestPath(visitStartNode, visitList);
            visitList.RemoveAt(0);
            if (excludeHideNode)
            {
                // The index advances only when nothing is removed, so consecutive hidden nodes are
                // all skipped.
                for (int i = 0; i < visitList.Count;)
                {
                    CourseNode node = visitList[i];
                    if (node.hideInSelectList)
                    {
                        visitList.RemoveAt(i);
                        continue;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Uses the chapter's current learning process as the source of unlocked nodes.
        /// </summary>
        public void VisitUnlockedPath(List<CourseNode> path, bool ignoreSkippedNodes = false)
        {
            VisitUnlockedPath(ChapterLearningProcess, path, ignoreSkippedNodes);
        }
    }
}
