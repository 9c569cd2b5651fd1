/*
 * Derives learning-progress figures for the current unit, chapter, node and calculus board of a
 * course, and persists or reports them. The duration methods add active time, measured since
 * ChapterStartTime or SceneStartTime, to a baseline stored in InitUnitLearningInfo.
 * SaveUnitLearningInfo writes their results into UnitLearningInfo before handing it to
 * AppProxyHandle for saving. Right-rate and question-count methods walk the node path built by
 * VisitUnlockedPath, mixing live Examination data from CourseProxy.Player with per-node counts
 * stored in UnitLearningInfo. The remaining methods fetch or cache treasure-box, jump-to-node,
 * exam-distribution and server-calculation data through WebAPI and JavaScriptUtil, and send
 * tracking events through the SensorsAnalytics API.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Agora.Rtc;
using DG.Tweening.Core;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using static Dravilix.Morton3D.Player.EventBuilder;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Application;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

#pragma warning disable CS4014


namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy : ILearningProxy
    {
        /// <summary>
        /// Builds one performance tracking record from the collected frame-rate and memory samples,
        /// or returns null. A record is produced only when there are more than three fps samples
        /// (four or more) and a learning unit is active. chapterId and nodeId are used only when
        /// positive; otherwise the current chapter and node fill in. Every exit path ends in
        /// ClearPerformanceRecord, so each record covers only the samples gathered since the
        /// previous call.
        /// </summary>
        public Dictionary<string, object> GetPerformanceAnalysis(string nodeType, int chapterId = -1, int nodeId = -1)
        {
            if (_fpsCollect.Count > 3)
            {
                try
                {
                    // The common tracking properties come first, and the keys below are added on
                    // top of them, overwriting any with the same name.
                    Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties(true);
                    if (_appProxy.GetLearningUnit() != null)
                    {
                        properties["subject_id"] = _appProxy.GetLearningSubjectId();
                        properties["class_id"] = ClassId.ToString();
                        properties["unit_id"] = UnitId;
                        properties["chapter_id"] = chapterId > 0 ? chapterId : _chapterId;
                        properties["nodeId"] = nodeId > 0 ? nodeId : CurrentNodeId;
                        properties["node_type"] = nodeType;
                        properties["scene_id"] = CurrentSceneId.ToString();

                        properties["fps"] = FpsAverage;
                        properties["fps_stddev"] = FpsStddev;

                        // 中位数，偶数个就取中间靠后的值
                        properties["min_mem"] = _memCollect.Count > 0 ? _memCollect.First() : _lastMiddleMem;
                        properties["max_mem"] = _memCollect.Count > 0 ? _memCollect.Last() : _lastMiddleMem;
                        // With five samples the index is 5 / 2 = 2, the exact middle. With four
                        // samples it is also 2, the third value. When no samples exist, all three
                        // memory figures repeat the last reported median.
                        properties["mem"] = _memCollect.Count > 0 ? _memCollect[_memCollect.Count / 2] : _lastMiddleMem;

                        // Kept so that a later record taken with an empty memory collection can
                        // still report a memory value.
                        _lastMiddleMem = (int)properties["mem"];

                        properties["delay"] = GetDelay();
                        properties["cpu"] = SystemInfo.processorType;
                        properties["device_mem"] = SystemInfo.systemMemorySize;
                        properties["graphic"] = SystemInfo.graphicsDeviceName;
                        // 重要 统计中的use_tick字段为秒
                        properties["use_tick"] = TimeUtil.GetActiveTimeCostSecond(ChapterStartTime);
                        // detail_value carries the same fps average as the fps key.
                        properties["detail_value"] = FpsAverage;

                        ClearPerformanceRecord();
                        return properties;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while filling the record is logged, and the method then falls
                    // through to return null.
                    Debug.LogErrorFormat("tracer--- GetPerformanceAnalysis has e {0}", ex.ToString());
                    ClearPerformanceRecord();
                }
            }

            ClearPerformanceRecord();
            return null;
        }
        /// <summary>
        /// Returns the accumulated pre-course loading time in seconds. For a finished or rest-time
        /// chapter, the stored value is returned unchanged and the course proxy's Wather timer is
        /// not touched. Otherwise the whole seconds on that timer are added and the timer is reset,
        /// so each span is counted only once. Example: a stored value of 30 and a timer at 12.7 s
        /// give 30 + 12 = 42.
        /// </summary>
        public int CalculateUnitLoadTime(IntegerInfo integerValue)
        {
            CourseProxy coursProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (ChapterData != null)
            {
                // 如果chapter已经解锁，那么就不再累加耗时
                if (ChapterData.finished)
                {
                    MortonLog.Info("[MortonBranch]unit is finished, laoding time" + integerValue.value.ToString());
                    return integerValue.value;
                }
                // 如果 章节node是 护眼休息
                if (ChapterData.itemType == ChapterLearningType.REST_TIME)
                {
                    MortonLog.Info("[MortonBranch]eyecare chapter laoding time" + integerValue.value.ToString());
                    return integerValue.value;
                }
            }
            // The cast to int drops the fractional part of the elapsed seconds.
            int loadingTime = (int)coursProxy.Wather.Elapsed.TotalSeconds;
            Debug.Log($"coursProxy.Wather .time{coursProxy.Wather.Elapsed.Seconds}");
            Debug.Log($"CalculateUnitLoadTime() Wather.Reset()");
            coursProxy.Wather.Reset();
            var result = integerValue.value + loadingTime;
             MortonLog.Info($" GetOrCreateUnitLoadTime() loadingTime =  {loadingTime} \n integerValue.value= " + $"{integerValue.value} \n result = {result}");
            return result;
        }
        
        /// <summary>
        /// Returns the unit's total learning time in seconds. Finished and rest-time chapters
        /// return the value already held in UnitLearningInfo, adding nothing. Otherwise the
        /// baseline from InitUnitLearningInfo gets the active seconds since ChapterStartTime, minus
        /// the active seconds since SceneStartTime while in a share node, floored at zero. Example:
        /// baseline 600, 125.8 s elapsed and 20.3 s in a share node give 600 + (int)105.5 = 705.
        /// </summary>
        public int CalculateUnitLearningDuration()
        {
            IntegerInfo integerValue = InitUnitLearningInfo.GetOrCreateUnitDuration();
            if (ChapterData != null)
            {
                IntegerInfo now = UnitLearningInfo.GetOrCreateUnitDuration();
                // 如果chapter已经解锁，那么就不再累加耗时
                if (ChapterData.finished)
                {
                    MortonLog.Info("[MortonBranch]unit is finished, no accumulation, now=" + now.value.ToString());
                    return now.value;
                }
                // 如果 章节node是 护眼休息
                if (ChapterData.itemType == ChapterLearningType.REST_TIME)
                {
                    MortonLog.Info("[MortonBranch]eyecare chapter, no accumulation, now=" + now.value.ToString());
                    return now.value;
                }
            }

            MortonLog.Info("[MortonBranch]chapter start time=" + ChapterStartTime.ToString() + ", now=" + TimeUtil.GetActiveTimeSecond().ToString());
            float shareNodetimeToSubtract = CourseProxy.IsInShareNode() ? TimeUtil.GetActiveTimeCostMillisecond(SceneStartTime) / 1000.0f : 0;
            float elapsed = TimeUtil.GetActiveTimeCostMillisecond(ChapterStartTime) / 1000.0f;
            // Mathf.Max keeps the added time from going negative when the share-node span exceeds
            // the chapter span. The cast then truncates toward zero.
            int elapsedInt = (int)Mathf.Max(0, elapsed - shareNodetimeToSubtract);
            int result = integerValue.value + elapsedInt;
            MortonLog.Info("[MortonBranch]unit is not finished, elapsed =" + elapsed.ToString() + ", share node time=" + shareNodetimeToSubtract.ToString()
                                                                          + ", result=" + result.ToString() + ", init=" + integerValue.value.ToString());
            return result;
        }

        /// <summary>
        /// Returns the chapter's learning time in seconds, starting from the InitUnitLearningInfo
        /// baseline for ChapterId. That baseline is returned as is when the chapter is finished,
        /// when the scene after CurrentSceneId is already unlocked, or for a rest-time chapter.
        /// Otherwise the whole active seconds since ChapterStartTime are added, with no share-node
        /// deduction. Example: baseline 300 and 42.9 s elapsed give 342.
        /// </summary>
        public int CalculateChapterLearningDuration()
        {
            Course course = CourseProxy.Player.Course;
            // A null next scene only means that the unlock condition below does not apply.
            Scene nextScene = course.GetNextScene(CurrentSceneId);
            IntegerInfo integerValue = InitUnitLearningInfo.GetOrCreateChapterDuration(ChapterId);
            if (ChapterData != null)
            {
                // 如果chapter已经解锁，那么就不再累加耗时
                if (ChapterData.finished || (nextScene != null && nextScene.isUnlocked))
                {
                    MortonLog.Info("[MortonBranch]chapter is finished, no accumulation, now=" + integerValue.value.ToString());
                    return integerValue.value;
                }
                // 如果 章节node是 护眼休息
                if (ChapterData.itemType == ChapterLearningType.REST_TIME)
                {
                    MortonLog.Info("[MortonBranch]eyecare chapter, no accumulation, now=" + integerValue.value.ToString());
                    return integerValue.value;
                }
            }

            float elapsed = TimeUtil.GetActiveTimeCostMillisecond(ChapterStartTime) / 1000.0f;
            int elapsedInt = (int)Mathf.Max(0, elapsed);
            int result = integerValue.value + elapsedInt;
            MortonLog.Info("[MortonBranch]chapter is not finished, elapsed =" + elapsed.ToString() + ", no input=" + ", result=" + result.ToString() + ", init=" + integerValue.value.ToString());
            return result;
        }
        /// <summary>
        /// Returns the seconds spent on the current calculus board. A typing-game question reports
        /// ValidCostTime in milliseconds, rounded up to whole seconds, so 1500 ms gives 2. Any
        /// other board uses the CostSeconds of the examination found by CurrentCalculusKey, or 0 if
        /// there is none. With accumulation, the stored "ALlStayTime" value from
        /// InitUnitLearningInfo is added, and the new seconds count as 0 once the course is
        /// completed or the next scene is unlocked.
        /// </summary>
        public int CalculateCalculusBoardDuration(bool accumulation = true)
        {
            int elapsedSeconds = 0;
            if (CourseProxy.CurQuestion2?.template is TypingGameTemplate)
            {
                elapsedSeconds = Mathf.CeilToInt(CourseProxy.CurQuestion2.ValidCostTime / 1000f);
            }
            else
            {
                Examination examination = CourseProxy.Player.GetExamination(CurrentCalculusKey);
                if (examination != null)
                {
                    elapsedSeconds = examination.CostSeconds;
                }
            }

            if (accumulation)
            {
                Course course = CourseProxy.Player.Course;
                Scene nextScene = course.GetNextScene(CurrentSceneId);
                int elapsedSecondsNoAccu = elapsedSeconds;
                // && binds tighter than ||, so this reads as CourseCompleted || (nextScene != null
                // && nextScene.isUnlocked).
                if (CourseCompleted || nextScene != null && nextScene.isUnlocked)
                {
                    elapsedSeconds = 0;
                }
                // This key string must match the one SaveUnitLearningInfo uses on
                // UnitLearningInfo, casing included; otherwise the baseline and the saved value
                // would be stored under different entries.
                IntegerInfo previousElapsed = InitUnitLearningInfo.GetOrCreateSoValue(ChapterId, CurrentCalculusId, "ALlStayTime", false);
                int finalElapsed = previousElapsed.value + elapsedSeconds;
                MortonLog.Info("[MortonBranch]" + $"CalculusBoardId={CurrentCalculusId}, previous={previousElapsed.value}, elapsed={elapsedSecondsNoAccu}" + $", final elapsed={elapsedSeconds}, new value={finalElapsed}");
                return finalElapsed;
            }
            else
            {
                return elapsedSeconds;
            }
        }
        /// <summary>
        /// Updates and optionally persists UnitLearningInfo according to the bits of flag. Bit 1
        /// recomputes the unit, chapter and calculus-board durations. Bit 2 records load time and
        /// event variables and passes the info to AppProxyHandle for saving. The default of -1 has
        /// every bit set, so both run, and the durations are written before the save in the same
        /// call. Nothing happens without UnitLearningInfo or a player. With fromShareNode set,
        /// durations, load time and event variables are left alone, but bit 2 still saves.
        /// </summary>
        public void SaveUnitLearningInfo(int flag=-1, bool fromShareNode=false)
        {
            if(UnitLearningInfo != null && CourseProxy.Player != null)
            {
                MortonLog.Info("[MortonBranch]SaveUnitLearningInfo, is cache statistics=>" + flag.ToString() + " at " + UnityEngine.Time.realtimeSinceStartup.ToString());
                
                // For example, flag 1 only refreshes the durations in memory, flag 2 saves what is
                // already there, and flag 3 or -1 does both.
                if ((flag & 1) > 0)
                {
                    // 分享节点 不需要统计
                    if (fromShareNode == false)
                    {
                        if (UnitLearningInfo != null)
                        {
                            UnitLearningInfo.GetOrCreateUnitDuration().value = CalculateUnitLearningDuration();
                            UnitLearningInfo.GetOrCreateChapterDuration(ChapterId).value = CalculateChapterLearningDuration();
                            // A board duration is stored only while a calculus board is current,
                            // which is marked by a positive CurrentCalculusId.
                            if (CurrentCalculusId > 0)
                            {
                                IntegerInfo created = UnitLearningInfo.GetOrCreateSoValue(ChapterId, CurrentCalculusId, "ALlStayTime", false);
                                created.value = CalculateCalculusBoardDuration();
                            }
                        }
                    }
                }
                
                if ((flag & 2) > 0)
                {
                    // 是否处于预加载过程
                    // 点击大厅进入课，预加载的过程会调用到这里，不需要进度
                    if (!IsPreparingCourse)
                    {
                        // 课内总时长只统计自然课节点，分享节点内部学习时长不统计在总时长中
                        if (fromShareNode == false)
                        {
                            // 课前准备累计时长
                            IntegerInfo loadTimeInfo = UnitLearningInfo.GetOrCreateUnitLoadTime();
                            // The current load-time value is passed in and replaced by that value
                            // plus any newly elapsed loading seconds.
                            loadTimeInfo.value = CalculateUnitLoadTime(loadTimeInfo);
                            // Every course event variable is mirrored into the chapter process.
                            // Exportable ones are created or updated with their export value as
                            // text, and the rest are removed if present, so a variable that stops
                            // being exportable does not linger.
                            foreach (KeyValuePair<string, EventVar> pair in CourseProxy.Player.Course.VarMap)
                            {
                                EventVar ev = pair.Value;
                                if (ev.ShouldExport())
                                {
                                    ChapterLearningProcess.CreateOrUpdateEventVar(pair.Key, ev.typeName, $"{ev.GetExportValue()}");
                                }
                                else
                                {
                                    ChapterLearningProcess.RemoveEventVarIfExist(pair.Key, ev.typeName);
                                }
                            }
                        }

                        if (AppProxyHandle.isInLiveCourse)
                        {
                            // In a live course the current chapter process is appended to the
                            // unit's chapters, with the Exists check keeping the same process from
                            // being added twice.
                            if (!UnitLearningInfo.chapters.Exists(x => x == ChapterLearningProcess))
                            {
                                UnitLearningInfo.chapters.Add(ChapterLearningProcess);
                            }
                            
                        }
                        
                        // The save also runs when called from a share node, carrying whatever
                        // durations UnitLearningInfo already holds.
                        AppProxyHandle.SaveUnitLearningInfo(UnitLearningInfo);
                        
                    }
                }

                
            }
        }
        /// <summary>
        /// Returns learning time minus accumulated load time, in seconds; for example, 705 s of
        /// learning and 42 s of loading give 663. The load time is read from InitUnitLearningInfo,
        /// not from the value SaveUnitLearningInfo refreshes.
        /// </summary>
        public int CalculateUnitRealDuration()
        {
            int unitDuration = CalculateUnitLearningDuration();
            int unitLoadTime = InitUnitLearningInfo.GetOrCreateUnitLoadTime().value;
            int actualUnitDuration = unitDuration - unitLoadTime;
            return actualUnitDuration;
        }


        /// <summary>
        /// Appends to path the course nodes for the scenes in learningProcess.unLockScenes, in that
        /// list's order, followed by any End node after the last one. A null process leaves path
        /// untouched. With ignoreSkippedNodes, nodes for which ShouldBeSkipped returns true are
        /// left out. Scene ids with no matching node are logged and skipped.
        /// </summary>
        public void VisitUnlockedPath(ChapterLearningProcess learningProcess, List<CourseNode> path,
            bool ignoreSkippedNodes = false)
        {
            if (learningProcess == null) return;

            // When the app is launched to prepare a course, unLockScenes is rewritten: scene ids
            // without a node are dropped and the rest are ordered by their nodes' sequenceNo, so
            // the process object itself changes. List.Sort is not stable, so nodes that share a
            // sequenceNo may come out in any order.
            if (VeryFS.Framework.App.AppModule.LaunchArgument is PrepareCourseArgument)
            {
                List<CourseNode> tempList = new List<CourseNode>();
                foreach (var sceneId in learningProcess.unLockScenes)
                {
                    CourseNode node = _courseProxy.Player.Course.GetNodeBySceneId(sceneId);
                    if (node != null)
                    {
                        tempList.Add(node);
                    }
                }

                tempList.Sort((a, b) =>
                {
                    if (a.sequenceNo < b.sequenceNo)
                        return -1;
                    else if (a.sequenceNo > b.sequenceNo)
                        return 1;
                    return 0;
                });

                // A new list replaces the old one rather than clearing it, so any other holder of
                // the old list keeps the old contents.
                learningProcess.unLockScenes = new List<int>();
                foreach (var crtNode in tempList )
                {
                    learningProcess.unLockScenes.Add(crtNode.sceneId);
                }
            }

            for (int i = 0; i < learningProcess.unLockScenes.Count; ++i)
            {
                CourseNode node = _courseProxy.Player.Course.GetNodeBySceneId(learningProcess.unLockScenes[i]);
                if (node != null)
                {
                    if (ignoreSkippedNodes && node.ShouldBeSkipped(_courseProxy.Player.Course, false)) continue;
                    path.Add(node);
                }
                else
                {
                    
                    MortonLog.Info("[MortonBranch]VisitUnlockedPath can not find node with scene id={0}",learningProcess.unLockScenes[i]);
                    
                }
            }

            // 如果最后一张地图是分支开关，需要把END节点添加到路径点
            if (path.Count > 0 && path[path.Count - 1].children.Count > 0)
            {
                // If the last node has exactly one child and that child is an End node, it is
                // added. Otherwise End children are added only when the chapter is finished, and
                // then every one of them is, so a node with two End children contributes two.
                CourseNode lastNode = path[path.Count - 1];
                if (lastNode.children.Count == 1 && lastNode.children[0].nodeType == CourseNode.Type.End)
                {
                    path.Add(lastNode.children[0]);
                }
                else if (ChapterData != null && ChapterData.finished)
                {
                    for (int i = 0; i < lastNode.children.Count; ++i)
                    {
                        if (lastNode.children[i].nodeType == CourseNode.Type.End)
                        {
                            path.Add(lastNode.children[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the percentage of right answers in the current chapter process up to sourceNode;
        /// for example, 7 right out of 10 questions gives 70. With zero questions it returns 0
        /// instead of dividing.
        /// </summary>
        public float CalculatePreNodeRightRate(int sourceNode)
        {
            var rightInfo = CalculateExaminationRightInfo(ChapterLearningProcess, sourceNode);
            if (rightInfo.Item1 > 0)
            {
                return (float)rightInfo.Item2 / rightInfo.Item1 * 100.0f;
            }
            return 0.0f;
        }

        /// <summary>
        /// Sums questions and right answers across every chapter in UnitLearningInfo and returns
        /// the percentage, or 0 when there are no questions. The current chapter counts up to
        /// CurrentNodeId, and other chapters use their stored totals. Example: 12 right out of 16
        /// gives 75.
        /// </summary>
        public float CalculatePreUnitAndPreNodeRightRate()
        {
            int questions = 0;
            int right = 0;
            string debugString = "[MortonBranch]";
            for (int i = 0; i < UnitLearningInfo.chapters.Count; ++i)
            {
                ChapterLearningProcess proc = UnitLearningInfo.chapters[i];
                var rightInfo = CalculateExaminationRightInfo(proc, CurrentNodeId);
                questions += rightInfo.Item1;
                right += rightInfo.Item2;
                debugString += "chapter id=" + proc.chapterId.ToString() + ", total questions=" + rightInfo.Item1.ToString() + ", total right=" + rightInfo.Item2.ToString();
            }
            if (questions > 0)
            {
                HotLog.Debug(debugString);
                return (float)right / questions * 100.0f;
            }
            HotLog.Debug(debugString + " no questions");
            return 0.0f;
        }

        /// <summary>
        /// Returns (total questions, right answers) for one chapter process. For the process whose
        /// chapter matches the current ChapterLearningProcess, it walks the unlocked path: totals
        /// come from the live examinations on each scene's calculus boards, and right counts from
        /// the per-node figures in UnitLearningInfo. The walk stops after sourceNode is counted,
        /// but only when the process chapter also equals ChapterId. Other chapters read their
        /// stored chapter totals.
        /// </summary>
        private (int, int) CalculateExaminationRightInfo(ChapterLearningProcess process, int sourceNode)
        {
            int totalQuestions = 0;
            int rightQuestions = 0;
            if (process.chapterId == ChapterLearningProcess.chapterId)
            {
                List<CourseNode> nodeList = new List<CourseNode>();
                VisitUnlockedPath(process, nodeList);
                for (int i = 0; i < nodeList.Count; ++i)
                {
                    // A node with no scene adds neither questions nor right answers.
                    var scene = nodeList[i].scene;
                    if (scene == null)
                    {
                        continue;
                    }
                    SoCalculusBoard[] boards = scene.Find<SoCalculusBoard>();
                    int examinationQuestions = 0;
                    for (int j = 0; j < boards.Length; ++j)
                    {
                        Examination exam = CourseProxy.Player.GetExamination(boards[j].calculusKey);
                        if (exam != null)
                        {
                            // Questions are counted here with GetQuestions(false), whereas
                            // GetExaminationsQuestionsCount lets its caller choose includeIDE.
                            examinationQuestions += exam.GetQuestions(false).Length;
                        }
                    }
                    IntegerInfo nodeRightInfo = UnitLearningInfo.GetOrCreateNodeQuestionRightInfo(process.chapterId, nodeList[i].id);
                    totalQuestions += examinationQuestions;
                    rightQuestions += nodeRightInfo.value;
                    if (nodeList[i].id == sourceNode && process.chapterId == ChapterId)
                    {
                        break;
                    }
                }
            }
            else
            {
                totalQuestions = UnitLearningInfo.GetOrCreateChapterTotalQuestions(process.chapterId).value;
                rightQuestions = UnitLearningInfo.GetOrCreateChapterRightQuestions(process.chapterId).value;
            }
            return (totalQuestions, rightQuestions);
        }

        /// <summary>
        /// Collects the examinations of every calculus board in the node's scene, looked up by
        /// calculusKey. Boards without an examination are skipped, and a null node or scene yields
        /// an empty array.
        /// </summary>
        public Examination[] GetExaminations(CourseNode node)
        {
            List<Examination> examinations = new List<Examination>();
            if (node != null && node.scene != null)
            {
                SoCalculusBoard[] boards = node.scene.Find<SoCalculusBoard>();
                for (int j = 0; j < boards.Length; ++j)
                {
                    Examination exam = CourseProxy.Player.GetExamination(boards[j].calculusKey);
                    if (exam != null)
                    {
                        examinations.Add(exam);
                    }
                }
            }
            return examinations.ToArray();
        }

        /// <summary>
        /// Sums GetRightCount over the node's examinations, giving 0 when it has none.
        /// </summary>
        public int GetExaminationsRightCount(CourseNode node, bool includeIDE = false)
        {
            int examinationQuestionsRight = 0;
            var rawExaminations = GetExaminations(node);
            for (int j = 0; j < rawExaminations.Length; ++j)
            {
                examinationQuestionsRight += rawExaminations[j].GetRightCount(includeIDE);
            }

            return examinationQuestionsRight;
        }

        /// <summary>
        /// Sums the question counts of the node's examinations, passing includeIDE through, and
        /// gives 0 when it has none.
        /// </summary>
        public int GetExaminationsQuestionsCount(CourseNode node, bool includeIDE = false)
        {
            int examinationQuestionsRight = 0;
            var rawExaminations = GetExaminations(node);
            for (int j = 0; j < rawExaminations.Length; ++j)
            {
                examinationQuestionsRight += rawExaminations[j].GetQuestions(includeIDE).Length;
            }

            return examinationQuestionsRight;
        }

        /// <summary>
        /// Counts right answers in the current chapter: the stored per-node right counts of every
        /// path node except target, plus the live right counts from target's examinations. target
        /// is counted even if it is not on the path, and a null target adds nothing.
        /// </summary>
        public int GetChapterQuestionsRightCount(CourseNode target, bool includeIDE = false)
        {
            List<CourseNode> nodeList = new List<CourseNode>();
            VisitUnlockedPath(nodeList);
            int rightQuestions = 0;
            for (int i = 0; i < nodeList.Count; ++i)
            {
                CourseNode node = nodeList[i];
                if (node == target) continue;
                rightQuestions += UnitLearningInfo.GetOrCreateNodeQuestionRightInfo(ChapterId, node.id).value;
            }
            rightQuestions += GetExaminationsRightCount(target, includeIDE);
            return rightQuestions;
        }

        /// <summary>
        /// Counts total questions in the current chapter, live from the examinations of every node.
        /// Because target is skipped in the loop and added afterwards, it is counted exactly once
        /// whether or not it is on the path.
        /// </summary>
        public int GetChapterQuestionsTotalCount(CourseNode target, bool includeIDE = false)
        {
            List<CourseNode> nodeList = new List<CourseNode>();
            VisitUnlockedPath(nodeList);
            int totalQuestions = 0;
            for (int i = 0; i < nodeList.Count; ++i)
            {
                CourseNode node = nodeList[i];
                if (node == target) continue;
                totalQuestions += GetExaminationsQuestionsCount(node, includeIDE);
            }
            totalQuestions += GetExaminationsQuestionsCount(target, includeIDE);
            return totalQuestions;
        }

        /// <summary>
        /// Returns true only when the action object is a calculus board and the current question's
        /// template qualifies. For a CustomQuestionTemplate, the result is "not in StoryMode" if it
        /// is a CreationMortonQuestionTemplate, and otherwise whether it is a
        /// Scratch2DMortonQuestionTemplate. A CodeQuestionTemplate qualifies, and so does a
        /// MiniGameTemplate that can show its history video.
        /// </summary>
        public bool IsActionObjectCustomScratchType()
        {
            if (_actionObject != null && _actionObject.SourceType == MortonObjectType.CalculusBoard)
            {
                Question question = CourseProxy.CurQuestion;
                if (question != null && question.template is CustomQuestionTemplate)
                {
                    var creationMortonQuestionTemplate = question.template as CreationMortonQuestionTemplate;
                    if (creationMortonQuestionTemplate != null)
                    {
                        return !creationMortonQuestionTemplate.StoryMode;
                    }
                    return question.template is Scratch2DMortonQuestionTemplate;
                }
                else if (question != null && question.template is CodeQuestionTemplate)
                {
                    return true;
                }
                else if (question != null && question.template is MiniGameTemplate &&
                         (question.template as MiniGameTemplate).CanShowHistoryVideo)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the treasure-box count and its update time, asking the server at most about once
        /// an hour per business key. On a successful request, the first data entry is parsed, and
        /// both its timestamp and a serialized TreasureBoxInfo are cached. Otherwise, or when the
        /// request fails, the cached TreasureBoxInfo is used, and a negative count is reported as
        /// (0, 0).
        /// </summary>
        public async FSTask<TreasureBoxData> GetTreasureBoxData(string keyName, string businessKey)
        {
            int lastUpdateTimestamp = UserCache.GetInt(CommonUtil.BuildCacheKey(businessKey, "__morton_treasure_box_last_update"), 0);
            Debug.Log("[treasure] lastUpdateTimestamp=" + lastUpdateTimestamp.ToString());
            // Example: with a cached timestamp of 1000 and a current time of 4700, 4700 > 4600, so
            // the server is asked again; at 4500 the cache is used. A cached 0 always triggers a
            // request.
            if (TimeUtil.GetTimestampSecond() > (lastUpdateTimestamp + 3600) || lastUpdateTimestamp == 0)
            {
                // 超过1小时 再次请求
                await WebAPI.Instance.RequestGetLearningData2(_appProxy.UserId, UnitId, keyName);
                if (WebAPI.Instance.errorCode == 0)
                {
                    var json = WebAPI.Instance.requestedData;
                    // Only the first entry of the returned data array is read.
                    string value = json["data"][0]["dataValue"].ToString();
                    string updateTime = json["data"][0]["updateTime"].ToString();
                    Debug.Log("[treasure] value=" + value);
                    Debug.Log("[treasure] updateTime=" + updateTime);
                    int dataValue = int.Parse(value);
                    int updateTimestamp = (int)WebAPI.DateTimeToTimestamp(updateTime);
                    if (UserCache != null)
                    {
                        // The server's update time, not the local clock, becomes the cache
                        // timestamp, so the hour is measured from when the server last changed the
                        // value.
                        UserCache.SetInt(CommonUtil.BuildCacheKey(businessKey, "__morton_treasure_box_last_update"), updateTimestamp);
                        TreasureBoxInfo info = new TreasureBoxInfo();
                        info.left = dataValue;
                        info.lastUpdateTimestamp = updateTimestamp;
                        UserCache.SetString(BuildUserCacheKey(keyName), info.ToString());
                        Debug.LogFormat("[SetTreasureBoxData] key={0}, lastgot={1} ,updatetimestamp={2}, last updatetimestamp={3}", keyName, dataValue, lastUpdateTimestamp, updateTimestamp);
                        return new TreasureBoxData(info.left, info.lastUpdateTimestamp);
                    }
                }
                else
                {
                    Debug.Log("[treasure] network failed, so request from server failed");
                }
            }

            if (UserCache != null)
            {
                // A missing entry falls back to the default string, which is then parsed like a
                // cached one.
                string value = UserCache.GetString(BuildUserCacheKey(keyName), "0,0");
                if (!string.IsNullOrEmpty(value))
                {
                    TreasureBoxInfo info = new TreasureBoxInfo();
                    info.FillFromString(value);
                    if (info.left >= 0)
                    {
                        return new TreasureBoxData(info.left, info.lastUpdateTimestamp);
                    }
                    else
                    {
                        return new TreasureBoxData(0, 0);
                    }
                }
            }

            return new TreasureBoxData(0, 0, true); // 认为网络连接失败
        }

        /// <summary>
        /// Sets CourseCompleted to true when the learning process has completed any of the course's
        /// final nodes. Failing that, it takes the flag cached under "CourseCompleted". This method
        /// never turns a true flag back to false, and in debug mode it changes nothing.
        /// </summary>
        public void UpdateCourseComplete(ChapterLearningProcess learningProcess)
        {
            if (CourseProxy.IsDebug) return;
            if (learningProcess != null && CourseProxy.Player != null && CourseProxy.Player.Course != null)
            {
                foreach (CourseNode node in CourseProxy.Player.Course.finalNodes)
                {
                    if (learningProcess.IsCourseNodeCompleted(node.id))
                    {
                        CourseCompleted = true;
                        break;
                    }
                }
            }
            if (!CourseCompleted)
            {
                CourseCompleted = UserCache.GetInt(BuildUserCacheKey("CourseCompleted"), 0) > 0;
            }
        }

        /// <summary>
        /// Recomputes the current node's progress percentage in nodesLearnPercent, keeping the
        /// previous figure in lastNodePercent. For a share node whose target node is missing or
        /// still locked, it returns early and leaves both figures as they were. An exception is
        /// logged, and both figures stay unchanged if it is thrown before the update.
        /// </summary>
        public void UpdateLearningPercent(Course course, int curNodeId)
        {
            try
            {
                CourseNode curNode = course.GetNodeById(curNodeId);
                if (curNode.isShareNode)
                {
                    CourseNode shareNode = course.GetNodeById(curNode.shareNodeId);
                    if (shareNode == null)
                    {
                        return ;
                    }
                    if (shareNode.IsNodeUnlocked(course) == false)
                    {
                        return ;
                    }
                }
                
                List<CourseNode> unlockedPath = new List<CourseNode>();
                List<CourseNode> largestLockedPath = new List<CourseNode>();
                // The unlocked path leaves out nodes marked to be skipped, and a trailing End node
                // is dropped so that it does not count as a step.
                VisitUnlockedPath(unlockedPath, true);
                if (unlockedPath.Count > 0 && unlockedPath[unlockedPath.Count - 1].nodeType == CourseNode.Type.End)
                {
                    unlockedPath.RemoveAt(unlockedPath.Count - 1);
                }
                VisitLockedLongestPath(largestLockedPath);

                // 未解锁的路径中，不算分享节点 和 外部分享节点已解锁
                if(largestLockedPath.Count > 0)
                {
                    // The locked remainder is ignored when it consists only of share nodes whose
                    // target nodes are still locked. A single ordinary node, or a single share
                    // node with an unlocked target, keeps the whole remainder.
                    bool hasNoShareNode = false;
                    foreach (var node in largestLockedPath)
                    {
                        if (!node.isShareNode)
                        {
                            hasNoShareNode = true;
                            break;
                        }

                        CourseNode c = course.GetNodeById(node.shareNodeId);

                        if (c.IsNodeUnlocked(course))
                        {
                            hasNoShareNode = true;
                            break;
                        }
                    }

                    if (!hasNoShareNode)
                    {
                        largestLockedPath.Clear();
                    }
                }

                // numberUnlockedNodes is the 1-based position of the current node on the unlocked
                // path, or 0 if the node is not there. Example: the third of 5 unlocked nodes,
                // with 5 locked ones, gives 3 * 100 / 10 = 30 percent. isEndNode becomes true only
                // once the position reaches the combined count.
                int numberUnlockedNodes = 0;
                for (int i = 0; i < unlockedPath.Count; ++i)
                {
                    if (unlockedPath[i].id == curNodeId)
                    {
                        numberUnlockedNodes = i + 1;
                        break;
                    }
                }

                nodesLearnPercent.lastNodePercent = nodesLearnPercent.currentNodePercent;
                nodesLearnPercent.currentNodePercent = numberUnlockedNodes * 100.0d / (unlockedPath.Count + largestLockedPath.Count);
                nodesLearnPercent.isEndNode = numberUnlockedNodes >= unlockedPath.Count + largestLockedPath.Count;
                Debug.Log(TAG + "currentNodePercent " +  nodesLearnPercent.currentNodePercent);
            }
            catch (Exception e)
            {
                Debug.Log(TAG + "UpdateLearningPercent exception:" + e);
            }
        }

        /// <summary>
        /// Returns true when the lock-screen data marks the current node, for the learning unit's
        /// class and unit, as locked, and false when there is no learning unit. The chapter is
        /// taken from the course proxy's CurChapterId.
        /// </summary>
        public bool IsCurNodeLockedScreen()
        {
            UnitItemMoton learningUnit = _appProxy.GetLearningUnit();
            bool result = false;
            if (learningUnit != null)
            {
                int curChapterId = _courseProxy.CurChapterId;
                int unitId = learningUnit.unitId;
                int classId = learningUnit.classId;
                int curNodeId = CurrentNodeId;
                result = _courseProxy.lockScreenData.IsNodeLocked(classId, unitId, curChapterId, curNodeId);
            }
            return result;
        }

        /// <summary>
        /// Writes the identifiers of the current user, unit, chapter, node, scene and question into
        /// learningInfo, clamping each negative id to 0. questionId comes from the current question
        /// if there is one, and otherwise from the exam question id when exam questions are set.
        /// With neither, the key is not written.
        /// </summary>
        public void FillSendMsgLearningInfo(LitJson.JsonData learningInfo)
        {
            UnitItemMoton learningUnit = _appProxy.GetLearningUnit();
            learningInfo["userId"] = _appProxy.UserId;
            learningInfo["classId"] = Math.Max(learningUnit.classId, 0);
            learningInfo["subjectId"] = Math.Max(learningUnit.subjectId, 0);
            learningInfo["templateId"] = Math.Max(learningUnit.templateId, 0);
            learningInfo["levelId"] = Math.Max(learningUnit.levelId, 0);
            learningInfo["levelSequence"] = Math.Max(learningUnit.courseLevel, 0);

            learningInfo["unitId"] = Math.Max(learningUnit.unitId, 0);
            learningInfo["chapterId"] = Math.Max(ChapterId, 0);
            learningInfo["arrangementId"] = Math.Max(CourseId, 0);
            learningInfo["nodeId"] = Math.Max(CurrentNodeId, 0);
            learningInfo["sceneId"] = Math.Max(CurrentSceneId, 0);
            learningInfo["unitVersion"] = Math.Max(learningUnit.unitVersion, 0);
            if (_courseProxy.CurQuestion != null)
                learningInfo["questionId"] = Math.Max(_courseProxy.CurQuestion.id, 0);
            else if (_courseProxy.CurExamQuestions != null)
                learningInfo["questionId"] = Math.Max(_courseProxy.CurExamQuestionId, 0);
        }

        /// <summary>
        /// Asks the server which node to jump to and, on error code 0, passes the parsed data to
        /// offlineClassData when it exists. Because the method is async void, callers cannot await
        /// it or learn when it finishes, and exceptions are logged here instead of reaching them.
        /// </summary>
        public async void RequestJumpToNodeData(int classId, int unitId,int chapterId,long teacherId)
        {
            try
            {
                var webAPI = WebAPI.Instance;
                await webAPI.RequestJumpToNodeData(classId, unitId, chapterId, teacherId);
                if (webAPI.errorCode == 0)
                {
                    JsonData data = webAPI.requestedData["data"];
                    JumpToNodeData jumpTo =new JumpToNodeData();
                    jumpTo.FromJson(data);
                    offlineClassData?.SetJumpToNode(jumpTo);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("RequestJumpToNodeData exception:" + ex);
            }
        }

        /// <summary>
        /// Fetches how the questions of one exam node are distributed and appends an
        /// OneExamDistribute record to examDistributeData. The request repeats until it returns
        /// error code 0 and parses; each failure or parse exception first shows an abort message
        /// box and waits for it before retrying. A missing distributeType reads as "manual", and
        /// any value other than "manual" or "auto" maps to None.
        /// </summary>
        public async void RequestExamDistributeData(long userId,int classId, int unitId,int chapterId,int nodeId, string calculusKey)
        {
            WebAPI webApi = WebAPI.Instance;
            while (true)
            {
                await webApi.RequestExamDistributeData(userId, classId, unitId, chapterId, nodeId);
                try
                {
                    if (webApi.errorCode == 0)
                    {
                        JsonData data = webApi.requestedData["data"];
                        string disTypeStr = data.ReadString("distributeType", "manual");

                        eQuestionDistributeType distributeType = disTypeStr switch
                        {
                            "manual" => eQuestionDistributeType.Manual,
                            "auto" => eQuestionDistributeType.Auto,
                            _ => eQuestionDistributeType.None
                        };

                        var oneDistribute = new OneExamDistribute(classId, unitId,chapterId, nodeId, calculusKey, distributeType);
                        // The record is added before its question ids are filled in, so the ids
                        // end up on the object already in the list.
                        examDistributeData.Add(oneDistribute);

                        if (data.ContainsKey("questionIdList") && data["questionIdList"] != null)
                        {
                            foreach (JsonData questionId in data["questionIdList"])
                            {
                                oneDistribute.questionIds.Add((int)questionId);
                            }
                        }
                        break;
                    }
                    else
                    {
                        await UIModule.MsgBox("错误", $"错误码-{webApi.errorCode},请重试", MsgBoxType.Abort);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogFormat("GetExamQuestionDistributeData exception {0}", e.ToString());
                    await UIModule.MsgBox("错误", "解析题目数据发生异常,请重试", MsgBoxType.Abort);
                }
            }
        }

        #region 服务端的 CALCUL 解析

        /// <summary>
        /// Sends the given variables for the course to JavaScriptUtil for server-side evaluation,
        /// then polls for the outcome. Nothing is sent for an empty list. A null first response, or
        /// a code other than Success, is logged and ends the call.
        /// </summary>
        public async FSTask RequestServerCalcul(Course course, List<string> variables)
        {
            if (variables.Count <= 0)
                return;
            RequestServerCalculData webRequestCalcuVariables = new RequestServerCalculData();
            webRequestCalcuVariables.course = course;
            webRequestCalcuVariables.variables = variables;

            // 发送到 React 端进行计算
            var calculRes = await JavaScriptUtil.CalculServerCalcu(webRequestCalcuVariables);
            if (calculRes == null)
            {
                Debug.LogError($"runserver fail, {course.packId}, {course.groupId}, {course.courseId}, {variables.ToString()}");
                return;
            }
            
            var errorCode = calculRes.ReadInt("code");
            
            // 失败
            if (errorCode!= (int)AppLoggableException.ErrorCode.Success)
            {
                var errorMessage = calculRes.ReadString("message");
                Debug.LogError($"runserver fail, {course.packId}, {course.groupId}, {course.courseId}, errorCode:{errorCode}, errorMessage:{errorMessage}");
                return;
            }
            
            var reqeustId = calculRes.ReadString("requestId");

            // 服务端公式计算
            // 阻塞进度： wait-dex3hh5wi5oh  
            // success-20250106-1
            // task_run_timeout
            Debug.Log($"runserver start {course.packId}, {course.groupId}, {course.courseId}, requestId:{reqeustId}");

            // While the status is "wait", it sleeps one second and queries again with the same
            // requestId. Any other status is logged through LogError and returns, and a null
            // response ends the loop without a log.
            while (calculRes != null)
            {
                var status = calculRes.ReadString("status");
                if (status != "wait")
                {
                    Debug.LogError($"runserver fail {course.packId}, {course.groupId}, {course.courseId}, requestId:{reqeustId}, status:{status}, message:{calculRes.ReadString("message")})");
                    return;
                }

                await FSTask.Delay(1000);
                
                Debug.Log($"runserver request {course.packId}, {course.groupId}, {course.courseId}, requestId:{reqeustId}");
                
                calculRes = await JavaScriptUtil.CalculServerCalcu(webRequestCalcuVariables, reqeustId);
                
                Debug.Log($"runserver response {course.packId}, {course.groupId}, {course.courseId}, res:{calculRes?.ToJson()}");
            }
        }

        #endregion
        
        
        #region AI 埋点汇总



        /// <summary>
        /// 发AI问题的时候，某些数据没有直接作为传参传入sa埋点，所以需要这个方法来获取
        /// </summary>
        /// <param name="key">sa埋点的key</param>
        /// <param name="data">要发送到服务器的数据</param>
        public void TrackPythonAIEvent(string key,JsonData data)
        {
            var baseProperties = AppProxyHandle.BuildCommonTrackProperties(true);
            // Every value in data is sent as text, strings as they are and anything else as its
            // JSON form, overwriting any common property with the same key.
            foreach (var sensorsKey in data.Keys)
            {
                JsonData sensorsData = data[sensorsKey.ToString()];
                string sensorsValue = sensorsData.IsString ? sensorsData.ToString() : sensorsData.ToJson();
                baseProperties[sensorsKey] = sensorsValue;
            }
            SensorsAnalytics.SensorsDataAPI.Track(key, baseProperties);
        }
        /// <summary>
        /// 点击正误（单独调用sa，因为“找不同”和“纠错”两个埋点的区别）
        /// </summary>
        /// <param name="duration">点击持续时间</param>
        /// <param name="isRight">是否是正确</param>
        /// <param name="hotZoneId">正确答案的热区的id</param>
        /// <param name="hotZoneIndex">点击的热区的index</param>
        public void TrackFindErrorEvent(int duration, bool isRight, string hotZoneId = "", int hotZoneIndex = -1)
        {
            var baseProperties = AppProxyHandle.BuildCommonTrackProperties(true);
            baseProperties["isCorrect"] = isRight;
            baseProperties["clickDuration"] = duration;
            // A blank or whitespace-only id is sent as the literal string "null" rather than left
            // empty.
            baseProperties["realerrorID"] = string.IsNullOrWhiteSpace(hotZoneId) ? "null" : hotZoneId;
            baseProperties["errorID"] = hotZoneIndex;
            SensorsAnalytics.SensorsDataAPI.Track("learning_codeFindfault_code_click", baseProperties);
        }
        #endregion
    }
}
