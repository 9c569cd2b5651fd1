/*
 * Tracks a learning session and reports it: course path selection, entering and leaving questions,
 * exams and quick-answer levels, chapter start and end reporting, the current action object,
 * leave-learning events, periodic heartbeats, the queued learning-event upload, drafts and FPS and
 * memory sampling. The current action object (`_actionObject`, with `_lastActionObject` as a
 * one-step history) is the shared state most reports read: its type, ids and start stamps feed
 * end, leave and heartbeat events. Heartbeats call `RecordPerformance`, which fills the FPS and
 * memory samples that the performance reports read through `GetPerformanceAnalysis`. Learning
 * events go into a cache and are uploaded one batch at a time, guarded by `_sendingLearningEvent`
 * so that only one upload runs at once.
 */
using System;
using System.Collections.Generic;
using Enumerable = System.Linq.Enumerable;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;
using VeryFS.Framework.App;
using Scripts.Application;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;
using System.Threading.Tasks;
using System.Linq;
using MortonObjectType = Dravilix.Morton3D.Player.EventBuilder.MortonObjectType;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy : ILearningProxy
    {
        /// <summary>
        /// 获取最长有效节点深度
        /// </summary>
        public void VisitLongestPathExistNode(int nodeId, List<Dravilix.Morton3D.Player.Config.CourseNode> nodes)
        {
            // Each entry is one complete path, from the first child of the course start node down
            // to a node of type End. `VisitAvailablePath` fills this list.
            var resultList = new List<List<Dravilix.Morton3D.Player.Config.CourseNode>>();
            var visitList = new List<Dravilix.Morton3D.Player.Config.CourseNode>();
            // The walk starts at the first child only, so branches under any other child of the
            // start node are never considered. The method fails if the start node has no children.
            Dravilix.Morton3D.Player.Config.CourseNode startNode = CourseProxy.Player.Course.startNode.children[0];
            VisitAvailablePath(startNode, visitList, resultList);
            // Logs every path found as a list of node ids, so path selection can be checked in the
            // log.
            for (int i = 0; i < resultList.Count; i++)
            {
                var path = resultList[i];
                string format = "[";
                for (int j = 0; j < path.Count; j++)
                {
                    format += $"{path[j].id},";
                }
                format += "]";
                Debug.Log("[PrepareCourse]path=>" + format);
            }
            List<Dravilix.Morton3D.Player.Config.CourseNode> selectPath = null;
            // Picks the longest path that contains `nodeId`. The comparison is strict, so on a tie
            // the first path found wins. Example: for paths [1,2,5] and [1,3,4,5,6] with nodeId 5,
            // both contain 5 and the second is picked because it has 5 entries instead of 3.
            for (int i = 0; i < resultList.Count; i++)
            {
                var path = resultList[i];
                if (path.Count > 0 && path.Exists((_) => _.id == nodeId))
                {
                    if (selectPath is null || selectPath.Count < path.Count)
                    {
                        selectPath = path;
                    }
                }
            }
            if (selectPath is null)
            {
                throw new ApplicationException("[PrepareCourse]can not find target node=>" + nodeId);
            }
            // Appends to the caller's list without clearing it, so the caller should pass an empty
            // list.
            nodes.AddRange(selectPath);
            string format2 = "[";
            for (int j = 0; j < nodes.Count; j++)
            {
                var path = nodes[j];
                format2 += $"{path.id},";
            }
            format2 += "]";
            Debug.Log("[PrepareCourse]longest path=>" + format2);
        }

        /// <summary>
        /// 访问所有有效路径
        /// </summary>
        public void VisitAvailablePath(Dravilix.Morton3D.Player.Config.CourseNode node, List<Dravilix.Morton3D.Player.Config.CourseNode> visitList, List<List<Dravilix.Morton3D.Player.Config.CourseNode>> resultList)
        {
            // Depth-first walk that uses `visitList` as the current path stack. Each node is
            // pushed on entry and popped on exit, so after the call returns the list is back to
            // how it was before.
            visitList.Add(node);
            // The End node is removed before the copy, so a recorded path ends at the node just
            // before End. The walk still goes on into the End node's children.
            if (node.nodeType == Dravilix.Morton3D.Player.Config.CourseNode.Type.End)
            {
                visitList.Remove(node);
                // Stores a snapshot copy, because `visitList` keeps changing as the walk goes on.
                resultList.Add(new List<Dravilix.Morton3D.Player.Config.CourseNode>());
                resultList[resultList.Count - 1].AddRange(visitList);
            }

            for (int i = 0; i < node.children.Count; i++)
            {
                VisitAvailablePath(node.children[i], visitList, resultList);
            }
            // For an End node this second removal finds nothing, since the node was already
            // removed above.
            visitList.Remove(node);
        }

        public void OnEnterCalculus(string calculusKey, int calculusId, int calculusDifficulty)
        {
            CurrentCalculusKey = calculusKey;
            CurrentCalculusId = calculusId;
            CurrentCalculusDifficulty = calculusDifficulty;
            // Ids of 0 or below skip the copy. For a positive id, the stored "ALlStayTime" value
            // is copied from `UnitLearningInfo` into the matching entry of `InitUnitLearningInfo`,
            // creating either entry if it does not exist yet.
            if (CurrentCalculusId > 0)
            {
                var allStayTimeSaved = UnitLearningInfo.GetOrCreateSoValue(ChapterId, CurrentCalculusId, "ALlStayTime", false);
                InitUnitLearningInfo.GetOrCreateSoValue(ChapterId, CurrentCalculusId, "ALlStayTime", false).value = allStayTimeSaved.value;
            }
        }

        public void OnEnterQuestion(Question question, Action abortCallback, Action finishCallback = null)
        {
            // These start stamps are what the heartbeat later measures the question's active and
            // invalid time from.
            question.StartTimeActivity = TimeUtil.GetActiveTimeSecond();
            question.StartTimestamp = TimeUtil.GetTimestampMillisecond();
            // The wrapped callbacks are async lambdas passed as `Action`, so they run
            // fire-and-forget. Each waits for the transition texture of the current action object
            // to be prepared before it calls the caller's callback.
            Action exitCallback = async () =>
            {
                await AVGStage.Instance.PrepareTexture4TransitionAsync(_actionObject);
                abortCallback?.Invoke();
            };
            Action finishCallbackEx = async () =>
            {
                await AVGStage.Instance.PrepareTexture4TransitionAsync(_actionObject);
                finishCallback?.Invoke();
            };
            CourseProxy.OnEnterQuestion(question, exitCallback, finishCallbackEx);
        }

        public void OnLeaveQuestion()
        {
            CourseProxy.OnLeaveQuestion();
        }

        public void OnEnterScratchExam(Examination examination, Question[] questions, Action<ScratchExamStat> exitCallback)
        {
            CourseProxy.OnEnterScratchExam(examination, questions, exitCallback);
        }

        public void OnLeaveScratchExam()
        {
            // 上报性能数据
            var performance = GetPerformanceAnalysis(MortonObjectType.ScratchExam.ToString(), -1, -1);
            if (performance != null)
            {
                try
                {
                    AppProxyHandle.FillCommonTrackProperties(performance, true);
                    // The same property set is sent twice: first as is, then again under a second
                    // event name with `subject`, `node_type` and the app memory usage added as
                    // `detail_value`.
                    SensorsDataAPI.Track("app_learning_performance_analysis", performance);
                    performance["subject"] = (int)performance["subject_id"];
                    performance["node_type"] = (string)performance["node_type"];
                    performance["detail_value"] = (int)HTAPMUtil.GetAppMemoryUsage();
                    SensorsDataAPI.Track("app_learning_performance_analysis_mem", performance);
                }
                catch (Exception e)
                {
                    // A failed cast or a failed track call is only logged, so leaving the exam
                    // still goes ahead below.
                    MortonLog.Error("Parse performance data error:" + e);
                }
            }
            CourseProxy.OnLeaveScratchExam();
        }

        public void OnEnterQuickQA(Examination examination, Question[] questions, Action abortCallback, Action exitCallback)
        {
            CourseProxy.OnEnterQuickQA(examination, questions, abortCallback, exitCallback);
        }

        public void OnLeaveQuickQA()
        {
            CourseProxy.OnLeaveQuickQA();
        }

        public void OnEnterMultiQLevel(Examination examination, Question[] questions, Action abortCallback, Action exitCallback)
        {
            CourseProxy.OnEnterMultiQLevel(examination, questions, abortCallback, exitCallback);
        }

        public void OnLeaveMultiQLevel()
        {
            CourseProxy.OnLeaveMultiQLevel();
        }

        public void OnCompleteCourse()
        {
            // During a live course the method returns at once, so the scene cache,
            // `CourseCompleted` and the shutdown are all skipped.
            if (_appProxy.isInLiveCourse)
                return;
            if (!IsDebug && !IsPreparingCourse)
            {
                // Writes -1 into the per-user "CurrentScene" cache entry. This is skipped in debug
                // mode and while the course is being prepared.
                string key = BuildUserCacheKey("CurrentScene");
                UserCache.SetInt(key, -1);
            }
            CourseCompleted = true;
            CourseProxy.Shutdown(true);
        }

        public void SendChapterEnd(bool finish, bool shutDown = false)
        {
            // Nothing is reported in debug mode or when there is no current learning unit.
            if (IsDebug) return;
            var unit = AppProxyHandle.GetLearningUnit();

            if (unit == null)
                return;
            if (finish)
            {
                AppProxyHandle?.QuestManager.ReportCourseCompleted(0);
            }

            var eventData = new JsonData();
            eventData["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(ChapterStartTime);
            eventData["unitFinish"] = UnitFinish;
            eventData["unlockTime"] = unit.beginTime;
            // `finish` picks both the state field (1 or 0) and the event type below: ChapterEnd
            // when true, ChapterPause when false.
            eventData["state"] = finish ? 1 : 0;

            var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            var levelUnitData = unit.lessonLevelUnitData;
            // The completion, hide and bonus fields are added only for units the lesson proxy
            // marks as gold-reward units.
            if (levelUnitData != null && lessonProxy.IsGoldRewardUnit(levelUnitData, false))
            {
                // `isCompleted` is 1 only when the learned percentage marks the end node and the
                // chapter both finished and is shutting down.
                eventData["isCompleted"] = nodesLearnPercent.isEndNode && finish && shutDown ? 1 : 0;
                var chapter = unit.detailInfo?.GetChapter(_chapterId);
                if (chapter != null)
                    eventData["isHide"] = chapter.hide ? 1 : 0;
                var goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                var unitHasFinishInterface = unit.detailInfo.NeedShowUnitFinish(ChapterId);
                // The highlight counts as open when either no highlight gold has been recorded or
                // the highlight is open, and only when the unit has a finish interface for this
                // chapter.
                var highLightOpen = (!goldProxy.model.HighLightGoldRecorded || goldProxy.model.IsHighLightOpen) && unitHasFinishInterface;
                if (finish && shutDown && highLightOpen)
                {
                    bool starCanOpen = goldProxy.model.IsGoldOpen;
                    if (starCanOpen)
                    {
                        // The bonus block, with the highlight reward rules, is attached only when
                        // gold is open as well.
                        eventData["handleTimelyBonusV2"] = true;
                        var normalCourse = new JsonData();
                        normalCourse["handleBonus"] = true;
                        JsonData highLightRule = goldProxy.model.GetHighLightEventData();
                        normalCourse["rewardRules"] = highLightRule;
                        eventData["bonusInfo"] = normalCourse;
                    }
                }
            }

            ReportLearningEvent(EventBuilder.BuildEventJson(finish ? EventBuilder.EventType.ChapterEnd : EventBuilder.EventType.ChapterPause, EventBuilder.MortonObjectType.Chapter, ChapterId, EventBuilder.MortonObjectType.Unit, unit.unitId, eventData), false);
            // The learning info is saved after the event is queued, on both the finish path and
            // the pause path.
            SaveUnitLearningInfo();
        }

        public void ChapterStart()
        {
            // The chapter start time is reset outside live courses, and inside a live course only
            // when the live course reports chapter learning events. Otherwise the earlier start
            // time stays in place.
            if (!AppProxyHandle.isInLiveCourse || AppProxyHandle.isLiveCourseRepChapterLearningEvt)
            {
                ChapterStartTime = TimeUtil.GetActiveTimeSecond();
            }
            // Load time is the course proxy stopwatch's total seconds, truncated to an int. For
            // example, 4.8 s becomes 4.
            courseLoadTime = (int)CourseProxy.Wather.Elapsed.TotalSeconds;
            HotLog.Debug("[MortonBranch]Chapter start with load time=" + CourseProxy.Wather.Elapsed.Seconds + " at time=" + Time.realtimeSinceStartup);

            IntegerInfo info = InitUnitLearningInfo.GetOrCreateUnitDuration();
            // The load time is added to both the unit duration and this chapter's duration, so
            // time spent loading counts as study time.
            info.value += courseLoadTime;

            var chapterDuration = InitUnitLearningInfo.GetOrCreateChapterDuration(ChapterId);
            chapterDuration.value += courseLoadTime;
        }

        public void ChangeActionObject(IActionObject actionObject, bool resetLast = false)
        {
            var lastActionObject = _actionObject;
            // A performance report is forced only when a Scene, Video or Chapter object is
            // replaced by a different object, a learning unit exists and debug mode is off.
            bool forceReport = _actionObject != null && _actionObject != actionObject && _appProxy.GetLearningUnit() != null && !IsDebug && _actionObject.SourceType switch
            {
                MortonObjectType.Scene => true,
                MortonObjectType.Video => true,
                MortonObjectType.Chapter => true,
                _ => false,
            };
            if (forceReport)
            {
                // A Chapter passes its raw source id and 0 as the trailing arguments. Scenes and
                // videos pass -1 and -1.
                var performance = GetPerformanceAnalysis(_actionObject.SourceType.ToString(), _actionObject.SourceType == MortonObjectType.Chapter ? _actionObject.SourceIdRaw : -1, _actionObject.SourceType == MortonObjectType.Chapter ? 0 : -1);
                if (performance != null)
                {
                    AppProxyHandle.FillCommonTrackProperties(performance, true);
                    SensorsDataAPI.Track("app_learning_performance_analysis", performance);
                    performance["subject"] = (int)performance["subject_id"];
                    performance["node_type"] = (string)performance["node_type"];
                    performance["detail_value"] = (int)performance["mem"];
                    SensorsDataAPI.Track("app_learning_performance_analysis_mem", performance);
                }
            }
            // With `resetLast` and a null object, the previous object is restored and the history
            // is cleared. Only one step back is possible, and a second restore gives null.
            if (resetLast && actionObject == null)
            {
                Debug.LogFormat("devlog--- change action object back from {0} to {1}", _actionObject == null ? "null" : (object)_actionObject.SourceType, _lastActionObject == null ? "null" : (object)_lastActionObject.SourceType);
                _actionObject = _lastActionObject;
                _lastActionObject = null;
            }
            else
            {
                Debug.LogFormat("devlog--- change action object from {0} to {1}", _actionObject == null ? "null" : (object)_actionObject.SourceType, actionObject == null ? "null" : (object)actionObject.SourceType);
                // A normal change pushes the current object into the one-step history before
                // replacing it.
                _lastActionObject = _actionObject;
                _actionObject = actionObject;
            }

            // Start stamps are set only for a newly passed object. A restored object keeps the
            // stamps it had before, so its elapsed time keeps running from its first entry.
            if (_actionObject != null && actionObject != null)
            {
                _actionObject.StartTimeActivity = TimeUtil.GetActiveTimeSecond();
                _actionObject.StartTimestamp = TimeUtil.GetTimestampMillisecond();
            }
            var lastH5 = lastActionObject != null && lastActionObject.SourceType == MortonObjectType.H5;
            var currentH5 = _actionObject != null && _actionObject.SourceType == MortonObjectType.H5;
            // The notification fires only when the change crosses the H5 boundary, in either
            // direction. A switch between two H5 objects, or between two non-H5 objects, sends
            // nothing.
            if (lastH5 != currentH5)
            {
                VeryFacade.Instance.SendNotification("EVENT_ACTION_OBJECT_CHANGED", _actionObject);
            }
        }
        /// <summary>
        /// Read-only views of the current action object and the one-step history that
        /// `ChangeActionObject` keeps.
        /// </summary>
        public IActionObject ActionObject => _actionObject;
        public IActionObject LastActionObject => _lastActionObject;

        public bool SendActionObjectEndEvent(bool forceEnd = false)
        {
            if (_actionObject == null)
            {
                return false;
            }
            // `forceEnd` selects a ForceEnd event instead of a normal End.
            var eventType = forceEnd ? EventBuilder.EventType.ForceEnd : EventBuilder.EventType.End;
            var eventData = _actionObject.GetEventData();
            // Objects whose event data has businessType "CLASS_EXAM" get no choice-question or
            // learning end report here. The tracking call below still runs for them.
            if (!eventData.ContainsKey("businessType") || (string)eventData["businessType"] != "CLASS_EXAM")
            {
                if (_actionObject.SourceType == MortonObjectType.CalculusBoard)
                {
                    Debug.LogFormat("devlog--- send calculus board end {0} in SendActionObjectEndEvent", eventType.ToString());
                }
                ReportEndChoiceQuestion(_actionObject, eventType);
                ReportLearningEvent(EventBuilder.BuildEventJson(eventType, _actionObject.SourceType, _actionObject.SourceId, _actionObject.ParentType, _actionObject.ParentId, eventData), false);
            }
            // Scenes are tracked with id -1. The return value is true for every non-null object
            // except a Scene.
            TrackEvent(_actionObject.SourceType == MortonObjectType.Scene ? -1 : _actionObject.SourceId, _actionObject.SourceType.ToString(), false, true);
            return _actionObject.SourceType != MortonObjectType.Scene;
        }

        public void SendBeginLeaveLearning(string backgroundType)
        {
            // The leave status is 2 when the argument is "foreground" and 1 for any other value.
            // `SendLeaveLearning` resets it to 0, and heartbeats send it as "leaveLearning". The
            // status is set even when no action object exists.
            _leaveLearningStatus = backgroundType.Equals("foreground") ? 2 : 1;
            if (_actionObject != null)
            {
                var eventData = new JsonData();
                eventData["type"] = backgroundType;
                eventData["nodeId"] = CurrentNodeId;

                ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.BeginLeaveLearning, _actionObject.SourceType, _actionObject.SourceId, _actionObject.ParentType, _actionObject.ParentId, eventData), false);
            }
            else
            {
                Debug.LogWarning("devlog--- send begin leave learning bug object is null");
            }
        }

        public void SendLeaveLearning(string backgroundType, int costSec, long beginTime)
        {
            _leaveLearningStatus = 0;

            var eventData = new JsonData();
            eventData["type"] = backgroundType;
            eventData["costSec"] = costSec;
            eventData["nodeId"] = CurrentNodeId;
            eventData["beginTime"] = beginTime;

            // The event is attributed to the current action object. If there is none, the previous
            // object is used, and if both are null only a warning is logged.
            if (_actionObject != null)
            {
                ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.EndLeaveLearning, _actionObject.SourceType, _actionObject.SourceId, _actionObject.ParentType, _actionObject.ParentId, eventData), false);
            }
            else if (_lastActionObject != null)
            {
                ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.EndLeaveLearning, _lastActionObject.SourceType, _lastActionObject.SourceId, _lastActionObject.ParentType, _lastActionObject.ParentId, eventData), false);
            }
            else
            {
                Debug.LogWarning("devlog--- send leave learning bug object is null");
            }
        }

        private long GetDelay()
        {
            // Returns the integer mean of the queued delays, or 0 when the queue is empty.
            // `RecordDelay` keeps at most four values. Example: 100, 150, 200 and 251 sum to 701,
            // and 701 / 4 gives 175.
            if (_delayQueue.Count == 0)
            {
                return 0;
            }
            long sum = 0;
            foreach (var delay in _delayQueue)
            {
                int d = (int)delay;
                sum += d;
            }
            return sum / _delayQueue.Count;
        }

        /// <summary>
        /// `async void`: callers cannot await it, and it returns early while a weekly quest is in
        /// progress. `HeartBeatReportInterval` throttles it against `Time.time` in seconds.
        /// </summary>
        private async void SendHeartBeatOnceAsync()
        {
            if (AppProxyHandle.QuestManager.IsInWeeklyQuest())
                return;
            float currentHeartBeatInterval = Time.time - _lastSendHeartBeatTime;
            if ((_actionObject != null) && currentHeartBeatInterval > HeartBeatReportInterval)
            {
                // The send time is updated before the unit check. A missing unit, or a unit with
                // classId 0, still uses up one interval.
                _lastSendHeartBeatTime = Time.time;
                var unit = AppProxyHandle.GetLearningUnit();
                if (unit == null || unit.classId == 0)
                {
                    return;
                }
                try
                {
                    // Each heartbeat also takes an FPS and memory sample for the performance
                    // reports.
                    RecordPerformance();
                    var eventData = new JsonData();
                    eventData["chapterId"] = ChapterId;
                    // `costSec` is the object's active elapsed time minus the eye-protection
                    // lifetime, converted to milliseconds.
                    eventData["costSec"] = (int)(TimeUtil.GetActiveTimeCostMillisecond(_actionObject.StartTimeActivity) - EyeProtection.Instance.LifeTime * 1000);
                    // Invalid time is wall-clock elapsed minus active elapsed minus eye-protection
                    // time, clamped at 0. Example: 10,000 ms wall, 7,000 ms active and 1 s
                    // lifetime give 2,000.
                    eventData["invalidSec"] = Math.Max(0L, TimeUtil.GetTimestampMillisecond() - _actionObject.StartTimestamp - TimeUtil.GetActiveTimeCostMillisecond(_actionObject.StartTimeActivity) - (long)(EyeProtection.Instance.LifeTime * 1000));
                    eventData["arrangementId"] = CourseId;
                    eventData["currentRoundBeginTime"] = _actionObject.StartTimestamp;
                    eventData["currentRoundUnitBeginTime"] = _courseBeginTimestamp;
                    eventData["currentRoundUnitCostSec"] = TimeUtil.GetActiveTimeCostMillisecond(_courseBeginTimeActivity);
                    eventData["net_delay_ms"] = GetDelay();
                    eventData["leaveLearning"] = _leaveLearningStatus;

                    CourseProxy coursProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                    if (_actionObject is Examination exam && coursProxy.CurQuestion != null)
                    {
                        exam.FillHeatbeatEventData(eventData, coursProxy.CurQuestion);
                    }
                    eventData["intervalSec"] = (long)HeartBeatReportInterval;
                    eventData["businessKey"] = _actionObject.BusinessKey;

                    JsonData data;
                    // In a non-scratch exam with a current question, the heartbeat is about that
                    // question, with the exam as its parent. The exam-level times move to the
                    // CalculBoard fields, and `costSec` and `invalidSec` are measured from the
                    // question's own stamps.
                    if (_actionObject is Examination exam1 && !exam1.isScratchExam && _courseProxy.CurQuestion != null)
                    {
                        eventData["currentRoundCalculBoardCostSec"] = eventData["costSec"];
                        eventData["currentRoundCalculBoardInvalidCostSec"] = eventData["invalidSec"];
                        eventData["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(_courseProxy.CurQuestion.StartTimeActivity);
                        eventData["invalidSec"] = Math.Max(0, TimeUtil.GetTimestampMillisecond() - _courseProxy.CurQuestion.StartTimestamp - TimeUtil.GetActiveTimeCostMillisecond(_courseProxy.CurQuestion.StartTimeActivity));

                        data = EventBuilder.BuildEventJson(EventBuilder.EventType.HeartBeat,
                                                        EventBuilder.MortonObjectType.Question,
                                                        _courseProxy.CurQuestion.id,
                                                        _actionObject.SourceType, _actionObject.SourceId,
                                                        eventData);
                    }
                    else if (_actionObject is Examination exam2 && exam2.isScratchExam && _courseProxy.CurExamQuestions != null && _courseProxy.CurExamQuestionId != -1)
                    {
                        eventData["currentRoundCalculBoardCostSec"] = eventData["costSec"];
                        eventData["currentRoundCalculBoardInvalidCostSec"] = eventData["invalidSec"];
                        Question curQuestion = null;
                        foreach (Question q in _courseProxy.CurExamQuestions)
                        {
                            if (q.id == _courseProxy.CurExamQuestionId)
                            {
                                curQuestion = q;
                                break;
                            }
                        }
                        eventData["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(curQuestion.StartTimeActivity);
                        eventData["invalidSec"] = Math.Max(0, TimeUtil.GetTimestampMillisecond() - curQuestion.StartTimestamp - TimeUtil.GetActiveTimeCostMillisecond(curQuestion.StartTimeActivity));

                        data = EventBuilder.BuildEventJson(EventBuilder.EventType.HeartBeat,
                                                        EventBuilder.MortonObjectType.Question,
                                                        _courseProxy.CurExamQuestionId,
                                                        _actionObject.SourceType, _actionObject.SourceId,
                                                        eventData);
                    }
                    else
                    {
                        data = EventBuilder.BuildEventJson(EventBuilder.EventType.HeartBeat, _actionObject.SourceType, _actionObject.SourceId,
                                                        _actionObject.ParentType, _actionObject.ParentId, eventData);
                    }
                    // The server reply sets the next interval, so the heartbeat rate is controlled
                    // by the server.
                    var nextReportInterval = await WebAPI.Instance.MortonSendHeartBeatEventAsync(AddCommon(data,EventBuilder.EventType2String(EventBuilder.EventType.HeartBeat), false, true, null));
                    if (nextReportInterval != HeartBeatReportInterval)
                    {
                        HeartBeatReportInterval = nextReportInterval;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarningFormat("devlog--- in send heart beat has e {0}", e.ToString());
                }
            }
        }

        [Obsolete]
        private async FSTask SendHeartBeatLoop()
        {
            // Runs once per frame until cancelled. The throttle inside `SendHeartBeatOnceAsync`
            // decides whether anything is actually sent.
            while (true)
            {
                if (!ApplicationPaused)
                {
                    SendHeartBeatOnceAsync();
                }
                await Task.Yield();
            }
        }

        private void SendLearningEventOnce()
        {
            // A negative user id means no upload is attempted.
            if (AppProxyHandle.UserId < 0)
            {
                return;
            }
            float currentSendInterval = Time.time - _lastSendLearningEventTime;
            // While an upload is in flight, new calls return. Once more than 50 seconds have
            // passed since `_lastSendLearningEventTime`, the wait is added to `_hasWaitTime`, the
            // timestamp is reset, and a new upload may start even though the flag is still set.
            if (_sendingLearningEvent)
            {
                if (currentSendInterval > 50)
                {
                    _hasWaitTime += currentSendInterval;
                    Debug.LogWarningFormat("devlog--- send learning event has wait {0} !!!", _hasWaitTime);
                    _lastSendLearningEventTime = Time.time;
                }
                else
                {
                    return;
                }
            }
            if (UserLearningEventCacheUtil != null && !UserLearningEventCacheUtil.Empty)
            {
                // The flag is set before the upload is started without awaiting it, so calls
                // arriving before it finishes take the in-flight branch above.
                _sendingLearningEvent = true;
                SendLearningEventOnceAsync();
            }
        }

        private async FSTask SendLearningEventOnceAsync()
        {
            // Takes a batch from the head of the cache. Only the first event of the batch is
            // parsed and sent, but after any server response the whole batch count is removed.
            var eventList = UserLearningEventCacheUtil.GetFirstEvents();
            var firstEvent = eventList[0];
            try
            {
                var data = JsonMapper.ToObject(firstEvent);
                // The performance scope is named after the event type, so timings are grouped by
                // event type.
                HTAPMUtil.StartPerfScope("morton-" + data["eventType"]);
                var statusCode = (await WebAPI.Instance.MortonSendLearningEventAsync(data.ToJson())).ret;
                HTAPMUtil.EndPerfScope("morton-" + data["eventType"]);
                Debug.LogFormat("devlog--- send learning event {0}, result code {1}", firstEvent, statusCode);
                // One status code only produces an error log and another a warning. In every case
                // where the server responds, the batch is removed from the cache.
                if (statusCode == 10070201)
                {
                    Debug.LogErrorFormat("<><>devlog--- repeated event: {0}", data);
                }
                if (statusCode == 4100)
                {
                    UserLearningEventCacheUtil.RemoveFirstEvents(eventList.Count);
                    Debug.LogWarningFormat("devlog--- remove invalid learning events");
                }
                else
                {
                    UserLearningEventCacheUtil.RemoveFirstEvents(eventList.Count);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("devlog--- in send learning event {0} has exception {1}", firstEvent, e.ToString());
            }
            finally
            {
                // Clearing the flag and the wait time in `finally` lets the next upload start
                // whether this one succeeded or failed.
                _sendingLearningEvent = false;
                _hasWaitTime = 0f;
            }
        }

        public bool IsLearningEventFinish
        {
            get
            {
                // True only when no upload is in flight on either the learning or the quest queue
                // and both caches are empty.
                if (_sendingLearningEvent || _sendingQuestLearningEvent)
                    return false;
                return UserLearningEventCacheUtil.Empty && UserQuestLearningEventCacheUtil.Empty;
            }
        }

        /// <summary>
        /// 获取节点存档
        /// </summary>
        public async FSTask<JsonData> GetDraft(int sourceId, bool useCache = true)
        {
            // With `useCache`, a draft stored through `SaveDraft` is returned without a request. A
            // server result is returned but not stored in `draftDic`.
            if (useCache)
            {
                bool exist = draftDic.TryGetValue(sourceId, out var data);
                if (exist)
                {
                    return data;
                }
            }
            // Requests this one source id as the only item of an id array, together with the app
            // id and user id.
            var param = new JsonData();
            param["liveActionType"] = 1;
            param["liveActionIds"] = new JsonData();
            param["liveActionIds"].SetJsonType(JsonType.Array);
            param["liveActionIds"].Add(sourceId);
            param["appId"] = AppProxyHandle.currentUnitSubjectType;
            param["userId"] = AppProxyHandle.UserId;
            var result = await WebAPI.Instance.MortongetLiveActionInfoAsync(param);
            return result;
        }

        public void SaveDraft(int sourceId, JsonData draftData)
        {
            // The draft is stored as a one-element array holding an object whose "contentJson" is
            // the serialized draft. A cached `GetDraft` returns this wrapper, not the raw draft.
            var jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);

            var contentItem = new JsonData();
            contentItem.SetJsonType(JsonType.Object);

            jsonData.Add(contentItem);
            contentItem["contentJson"] = draftData.ToJson();
            draftDic[sourceId] = jsonData;
        }

        public bool ApplicationPaused
        {
            get => _applicationPaused;
            set
            {
                _applicationPaused = value;
                // Pausing resets the FPS baseline, so the first sample after resuming does not
                // count the frames or time spent paused.
                if (_applicationPaused)
                {
                    _lastFrameCount = -1;
                    _lastRecordTime = -1;
                }
            }
        }

        void RecordFps()
        {
            // The first call after a reset, or after the frame counter or clock goes backwards,
            // only sets the baseline.
            if (_lastFrameCount < 0 || _lastFrameCount > Time.frameCount || _lastRecordTime > Time.realtimeSinceStartupAsDouble)
            {
                _lastFrameCount = Time.frameCount;
                _lastRecordTime = Time.realtimeSinceStartupAsDouble;
                return;
            }
            // A sample is taken once more than 60 frames have passed, using frames divided by real
            // seconds and rounded up. Example: 90 frames in 1.4 s gives 64.28, which becomes 65.
            if (Time.frameCount - _lastFrameCount > 60)
            {
                int fps = (int)Math.Ceiling((Time.frameCount - _lastFrameCount) / (Time.realtimeSinceStartupAsDouble - _lastRecordTime));
                // Rates of 1 or below are logged and discarded, but the baseline still moves
                // forward.
                if (fps > 1)
                {
                    _fpsCollect.Add(fps);
                }
                else
                {
                    Debug.LogWarningFormat("devlog--- record fps {0} with {1} - {2} at {3} - {4}", fps, Time.frameCount, _lastFrameCount, Time.realtimeSinceStartupAsDouble, _lastRecordTime);
                }
                _lastFrameCount = Time.frameCount;
                _lastRecordTime = Time.realtimeSinceStartupAsDouble;
            }
        }

        int FpsAverage
        {
            get
            {
                // With no samples the average is 30. With exactly one sample that value is
                // returned. Otherwise the mean is rounded up.
                if (_fpsCollect.Count < 2)
                {
                    if (_fpsCollect.Count > 0)
                        return _fpsCollect[0];
                    else
                        return 30;
                }
                double total = 0;
                for (long i = 0; i < _fpsCollect.Count; i++)
                {
                    total += _fpsCollect[(int)i];
                }
                return (int)Math.Ceiling(total / _fpsCollect.Count);
            }
        }
        int FpsStddev
        {
            get
            {
                // Sample standard deviation (divided by n−1) around the rounded-up average, then
                // floored. Example: 60 and 50 give an average of 55 and squared deviations of 25 +
                // 25 = 50, so the result is sqrt(50 / 1) = 7.07, which becomes 7.
                if (_fpsCollect.Count < 2)
                {
                    return 0;
                }
                int a = FpsAverage;
                double total = 0;
                for (long i = 0; i < _fpsCollect.Count; i++)
                {
                    total += (_fpsCollect[(int)i] - a) * (_fpsCollect[(int)i] - a);
                }
                return (int)Math.Floor(Math.Sqrt(total / (_fpsCollect.Count - 1)));
            }
        }

        void RecordMem()
        {
            // Total allocated memory in megabytes, using a divisor of 1,000,000 bytes and
            // truncating.
            long total = UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong();
            int mem_mb = (int)(total / (1000000L));
            // The new value goes before the first larger one, so the list stays sorted in
            // ascending order. Equal values are placed after existing ones.
            for (int i = 0; i < _memCollect.Count; i++)
            {
                if (_memCollect[i] > mem_mb)
                {
                    _memCollect.Insert(i, mem_mb);
                    return;
                }
            }
            _memCollect.Add(mem_mb);
        }

        public void RecordDelay(long delay)
        {
            // Keeps only the latest four delays: once the queue holds more than three, the oldest
            // is dropped before adding the new one.
            if (_delayQueue.Count > 3)
            {
                _delayQueue.Dequeue();
            }
            _delayQueue.Enqueue(delay);
        }

        public void RecordPerformance()
        {
            // No samples are taken while the application is paused.
            if (ApplicationPaused)
                return;
            RecordFps();
            RecordMem();
        }

        public void ClearPerformanceRecord()
        {
            // Clears the FPS and memory samples and resets the FPS baseline. The delay queue is
            // not touched.
            _fpsCollect.Clear();
            _lastFrameCount = -1;
            _lastRecordTime = -1;
            _memCollect.Clear();
        }
    }
}
