/*
 * Tracks live-course quiz state for both the student and the class-supervisor views. It keeps
 * per-node answer records, enforces a per-node question stage that only moves forward, and applies
 * incoming heartbeat and broadcast quiz messages to that state. Each incoming message is checked
 * against the highest stage known for its node: stale messages are dropped, and a higher stage
 * resets the node's answer first. Start and stop transitions swap `currentQuizNode` and
 * `cachedLastQuizNode` and raise facade notifications. The same state is used to build the
 * outgoing `courseInfo` JSON, whose `questionStage` goes through `ResolveLiveCourseQuestionStage`.
 */
using FairyGUI;
using Scripts.Hotfix.LiveCourseMorton;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Common;
using System.Linq;
using System.Text;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using DG.Tweening;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        #region Morton Live Course

        /// <summary>
        /// Creates entries on demand: the chapter map and the node answer are built on first
        /// lookup. Every call therefore returns a non-null answer, even for ids that have never
        /// been seen.
        /// </summary>
        public LiveCourseNodeAnswer GetLiveCourseNodeAnswer(int chapterId, int nodeId)
        {
            if (!chapterQuizAnswersDic.ContainsKey(chapterId))
                chapterQuizAnswersDic[chapterId] = new Dictionary<int, LiveCourseNodeAnswer>();

            if (!chapterQuizAnswersDic[chapterId].ContainsKey(nodeId))
            {
                chapterQuizAnswersDic[chapterId][nodeId] = CreateLiveCourseNodeAnswer(nodeId);
            }

            return chapterQuizAnswersDic[chapterId][nodeId];
        }

        /// <summary>
        /// The stage argument does not select a different record. This overload returns the same
        /// per-node answer as the two-argument form.
        /// </summary>
        public LiveCourseNodeAnswer GetLiveCourseNodeAnswer(int chapterId, int nodeId, int questionStage)
        {
            return GetLiveCourseNodeAnswer(chapterId, nodeId);
        }

        public LiveCourseNode GetLiveCourseNode(int nodeId)
        {
            return liveCourseAllNodesDic.ContainsKey(nodeId) ? liveCourseAllNodesDic[nodeId] : null;
        }

        public LiveCourseBranchNode GetLiveCourseBranchNode(string nodeKey)
        {
            return liveCourseBranchNodes.ContainsKey(nodeKey) ? liveCourseBranchNodes[nodeKey] : null;
        }

        /// <summary>
        /// Clamps to a stored-stage range where 0 means "no stage". For example, -3 becomes 0 and 2
        /// stays 2.
        /// </summary>
        private int NormalizeLiveCourseQuestionStage(int questionStage)
        {
            return questionStage > 0 ? questionStage : 0;
        }

        /// <summary>
        /// Incoming messages without a stage are treated as stage 1. For example, both 0 and -1
        /// become 1.
        /// </summary>
        private int NormalizeIncomingLiveCourseQuestionStage(int questionStage)
        {
            return questionStage > 0 ? questionStage : 1;
        }

        /// <summary>
        /// Reads the stage kept on the node table entry, or 0 when the node is unknown.
        /// </summary>
        private int GetLiveCourseNodeStoredQuestionStage(int nodeId)
        {
            var node = GetLiveCourseNode(nodeId);
            return node != null ? node.questionStage : 0;
        }

        /// <summary>
        /// Maps a requested stage to one that is legal against the node's stored stage `curStage`.
        /// Example with curStage 2: a request of 3 passes only with allowNextStage; without it, a
        /// warning is logged and 2 is returned. A request of 1 passes only with allowPrevStage. A
        /// request of 0 yields 2. If nothing is stored, any request from 1 up to the maximum is
        /// accepted as is.
        /// </summary>
        public int ResolveLiveCourseQuestionStage(int nodeId, int questionStage = 0, bool allowNextStage = false, bool allowPrevStage = false)
        {
            questionStage = NormalizeLiveCourseQuestionStage(questionStage);
            var curStage = GetLiveCourseNodeStoredQuestionStage(nodeId);

            if (questionStage <= 0)
                return curStage > 0 ? curStage : 1;

            // An over-limit request falls back to the stored stage, or 0 when none is stored. It
            // never returns the request.
            if (questionStage > MaxLiveCourseQuestionStage)
            {
                Debug.LogError($"[Live Course] questionStage overflow. nodeId:{nodeId} request:{questionStage}");
                return curStage > 0 ? curStage : 0;
            }

            // Earlier stages are accepted only on explicit request. The default path rejects them
            // below.
            if (allowPrevStage && questionStage > 0 && questionStage <= curStage)
                return questionStage;

            if (curStage <= 0)
                return questionStage;

            if (allowNextStage && questionStage == curStage + 1)
                return questionStage;

            if (questionStage != curStage)
            {
                Debug.LogWarning($"[Live Course] questionStage invalid. nodeId:{nodeId} request:{questionStage} legal:{curStage}");
                return curStage;
            }

            return questionStage;
        }

        /// <summary>
        /// Returns the highest stage known for the node from three sources: the node table, the
        /// running quiz and the last stopped quiz. For example, stored 1 with currentQuizNode at
        /// stage 2 gives 2. Non-positive ids return 0.
        /// </summary>
        public int GetLiveCourseQuestionStage(int nodeId)
        {
            if (nodeId <= 0) return 0;

            var questionStage = GetLiveCourseNodeStoredQuestionStage(nodeId);
            if (currentQuizNode != null && currentQuizNode.nodeId == nodeId && currentQuizNode.questionStage > 0)
                questionStage = Math.Max(questionStage, currentQuizNode.questionStage);
            if (cachedLastQuizNode != null && cachedLastQuizNode.nodeId == nodeId && cachedLastQuizNode.questionStage > 0)
                questionStage = Math.Max(questionStage, cachedLastQuizNode.questionStage);

            return questionStage;
        }

        /// <summary>
        /// Prefers the stage carried in the message. It falls back to the local stage for the
        /// parent node only when the message stage is 0 or negative.
        /// </summary>
        public int GetLiveCourseQuestionStage(CourseInfo courseInfo)
        {
            if (courseInfo == null) return 0;

            var questionStage = NormalizeLiveCourseQuestionStage(courseInfo.questionStage);
            return questionStage > 0 ? questionStage : GetLiveCourseQuestionStage(courseInfo.parentSourceId);
        }

        /// <summary>
        /// Equality is checked after normalizing, so negative and zero stages match each other.
        /// Returns false whenever no quiz is running.
        /// </summary>
        public bool IsSameLiveCourseQuestion(int nodeId, int questionStage)
        {
            return currentQuizNode != null && currentQuizNode.nodeId == nodeId && NormalizeLiveCourseQuestionStage(currentQuizNode.questionStage) == NormalizeLiveCourseQuestionStage(questionStage);
        }

        private bool IsNewLiveCourseQuestionStage(int nodeId, int questionStage)
        {
            questionStage = NormalizeLiveCourseQuestionStage(questionStage);
            return questionStage > 0 && questionStage > GetLiveCourseNodeStoredQuestionStage(nodeId);
        }

        /// <summary>
        /// Admits an incoming quiz message into local state. On success, the node's stored stage
        /// has been raised if needed, and `courseInfo.questionStage` holds the normalized value, so
        /// callers can compare against it. Example: local stage 2 with incoming 0 normalizes to 1
        /// and is dropped as stale. Local 0 with incoming 0 becomes 1 with isNewQuestionStage true.
        /// Incoming 2 against local 2 is accepted, but isNewQuestionStage is false.
        /// </summary>
        private bool TryApplyLiveCourseQuestionStage(CourseInfo courseInfo, string source, JsonData rawData, out int questionStage, out bool isNewQuestionStage)
        {
            questionStage = 0;
            isNewQuestionStage = false;
            if (courseInfo == null) return false;

            questionStage = NormalizeIncomingLiveCourseQuestionStage(courseInfo.questionStage);
            if (questionStage > MaxLiveCourseQuestionStage)
            {
                Debug.LogError($"[Live Course] Drop quiz {source}. nodeId:{courseInfo.parentSourceId} incomingStage:{questionStage} maxStage:{MaxLiveCourseQuestionStage} data:{rawData?.ToJson() ?? ""}");
                return false;
            }

            // Compares against the running and last quiz as well as the table. A message for an
            // older stage is rejected even if the table was never updated.
            var localStage = GetLiveCourseQuestionStage(courseInfo.parentSourceId);

            if (localStage > 0 && questionStage < localStage)
            {
                Debug.LogError($"[Live Course] Drop stale quiz {source}. nodeId:{courseInfo.parentSourceId} incomingStage:{questionStage} localStage:{localStage} data:{rawData?.ToJson() ?? ""}");
                return false;
            }

            // Only a strictly higher stage counts as new. Callers reset the node's answer data
            // when it does.
            isNewQuestionStage = questionStage > localStage;
            UpdateLiveCourseQuestionStage(courseInfo.parentSourceId, questionStage);
            courseInfo.questionStage = questionStage;
            return true;
        }

        /// <summary>
        /// Accepts answer-related messages only for the exact current stage. A node with no known
        /// stage counts as stage 1, so a message with stage 0 or 1 passes for it. The normalized
        /// value is returned through the out parameter either way.
        /// </summary>
        public bool IsCurrentLiveCourseQuestionStage(int nodeId, int questionStage, string source, JsonData rawData, out int normalizedQuestionStage)
        {
            normalizedQuestionStage = NormalizeIncomingLiveCourseQuestionStage(questionStage);
            var currentStage = GetLiveCourseQuestionStage(nodeId);
            if (currentStage <= 0) currentStage = 1;

            if (normalizedQuestionStage != currentStage)
            {
                Debug.LogError($"[Live Course] Drop quiz answer {source}. nodeId:{nodeId} incomingStage:{normalizedQuestionStage} currentStage:{currentStage} data:{rawData?.ToJson() ?? ""}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// On success, writes the normalized stage back into the message object. A null courseInfo
        /// is rejected with stage 0.
        /// </summary>
        public bool IsCurrentLiveCourseQuestionStage(CourseInfo courseInfo, string source, JsonData rawData, out int questionStage)
        {
            questionStage = 0;
            if (courseInfo == null) return false;

            if (!IsCurrentLiveCourseQuestionStage(courseInfo.parentSourceId, courseInfo.questionStage, source, rawData, out questionStage))
                return false;

            courseInfo.questionStage = questionStage;
            return true;
        }

        /// <summary>
        /// Start-type statuses are the only ones allowed to carry the stage just after the stored
        /// one. See `GetSingleQuizJsonData`.
        /// </summary>
        private bool IsLiveCourseStartStatus(LiveDataInteractiveStatus status)
        {
            return status == LiveDataInteractiveStatus.Start ||
                   status == LiveDataInteractiveStatus.startBranch ||
                   status == LiveDataInteractiveStatus.quizStartScene;
        }

        /// <summary>
        /// Computes the stage that a new round of the node would use, without storing it. It
        /// returns 0 for an unknown node or when the next stage would exceed
        /// `MaxLiveCourseQuestionStage`; 0 acts as "no stage available".
        /// </summary>
        public int GetNextLiveCourseQuestionStage(int nodeId)
        {
            var node = GetLiveCourseNode(nodeId);
            if (node == null) return 0;

            var questionStage = GetLiveCourseQuestionStage(nodeId) + 1;
            if (questionStage <= 0) questionStage = 1;

            if (questionStage > MaxLiveCourseQuestionStage)
            {
                Debug.LogError($"[Live Course] questionStage overflow. nodeId:{nodeId} stage:{questionStage}");
                return 0;
            }

            return questionStage;
        }

        public int BeginNextLiveCourseQuestionStage(int nodeId)
        {
            return GetNextLiveCourseQuestionStage(nodeId);
        }

        /// <summary>
        /// The stored stage only ever rises. Returns true only when the value was actually raised,
        /// so equal or lower stages, unknown nodes and non-positive stages all return false.
        /// </summary>
        public bool UpdateLiveCourseQuestionStage(int nodeId, int questionStage)
        {
            questionStage = NormalizeLiveCourseQuestionStage(questionStage);
            var node = GetLiveCourseNode(nodeId);
            if (node == null || questionStage <= 0) return false;

            if (node.questionStage < questionStage)
            {
                node.questionStage = questionStage;
                return true;
            }

            return false;
        }

        private void ResetLiveCourseNodeAnswer(int chapterId, int nodeId)
        {
            // The id guard is needed because `GetLiveCourseNodeAnswer` would otherwise create
            // answer entries for invalid ids.
            if (chapterId <= 0 || nodeId <= 0) return;

            var nodeAnswer = GetLiveCourseNodeAnswer(chapterId, nodeId);
            nodeAnswer?.ResetAnswerData();
        }

        public bool IsCommitQuiz(int nodeId, long userId)
        {
            return IsCommitQuiz(nodeId, userId, currentQuizQuestionStage);
        }

        /// <summary>
        /// For a student in a recorded class this returns false before any lookup. Otherwise, node
        /// 0, a missing answer, a server-side commit flag of 1 or a local commit each count as
        /// committed.
        /// </summary>
        public bool IsCommitQuiz(int nodeId, long userId, int questionStage)
        {
            if (isStudent && CurLiveClassInfo != null && CurLiveClassInfo.IsRecord)
                return false;

            var answer = GetLiveCourseNodeAnswer(nodeId);

            return nodeId == 0 || answer == null || answer.isCommit == 1 || answer.isLocalCommit;
        }

        /// <summary>
        /// Every call persists the whole learning record. Persisting does nothing for students, so
        /// only the supervisor view keeps this position across sessions.
        /// </summary>
        private void SetCurLiveCourseNode(int chapterId, int nodeId, int sceneId, string checkpointKey = "", string checkpointType = "", int checkpointId = 0)
        {
            learningData.chapterId = chapterId;
            learningData.nodeId = nodeId;
            learningData.sceneId = sceneId;
            learningData.checkpointId = checkpointId;
            learningData.checkpointKey = checkpointKey;
            learningData.checkpointType = checkpointType;

            LiveCourseSaveLearningData();
        }

        private void SetLiveCourseLearningData(int subjectId, int templateId, int levelId, int unitId, UnitItemMoton mortonUnit)
        {
            _courseData.LearningSubjectId = subjectId;
            _courseData.LearningTemplateId = templateId;
            _courseData.LearningLevelId = levelId;
            _courseData.LearningUnitId = unitId;
            // Records the unit start as a millisecond timestamp. `ClearLiveCourseLearningData`
            // uses -1 for "not started".
            _courseData.LearningUnitBeginTime = TimeUtil.GetTimestampMillisecond();

            CourseProxy courseProxy = Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            // Resets the unit counter only when `CourseProxy` is registered with the facade;
            // otherwise the step is skipped.
            if (courseProxy != null)
            {
                courseProxy.LearningProxy.UnitCounter = 1;
            }

            var subject = _courseData.GetSubject(subjectId);
            subject.SelectedUnitId = unitId;
            // The unit is loaded into the learning flow only for non-regular class lives.
            if (!CurLiveClassInfo.isRegularClassLive)
            {
                SetLearningUnit(mortonUnit);
            }
        }

        /// <summary>
        /// The checkpoint tuple's first two items are the business key and type, matching how they
        /// are written into the courseInfo JSON below.
        /// </summary>
        private LiveCourseNodeAnswer CreateLiveCourseNodeAnswer(int nodeId)
        {
            var cpData = LiveCourseGetNodeCheckPointInfo(nodeId);
            return new LiveCourseNodeAnswer(nodeId, cpData.Item1, cpData.Item2);
        }

        private void LiveCourseSaveLearningData()
        {
            // Students never write this key. The saved JSON is the whole learningData record.
            if (isStudent) return;

            var data = learningData.ToJsonString();

            Debug.Log("[Live Course] [InitMortonLiveCourse] Save learningData: " + data);
            PlayerPrefs.SetString("LiveCourseLearningInfo", data);
        }

        /// <summary>
        /// Restores or starts the student's saved progress through a branch quiz. For any other
        /// state, it clears `branchAnswerProgress`.
        /// </summary>
        private void LiveCourseUpdateBranchQuizAnswerInfo()
        {
            if (!(isStudent && isInQuizStatus && learningData != null && currentQuizNode.isBranch))
            {
                branchAnswerProgress = null;
                return;
            }
            // 更新answerInfo
            var prevData = PlayerPrefs.GetString("LiveCourseBranchQuizAnswerInfo", "");
            Debug.Log("[Live Course] [branch quiz] prevData: " + prevData);
            var prevAnswerInfo = !string.IsNullOrWhiteSpace(prevData) ? new StudentBranchAnswerProgress(JsonMapper.ToObject(prevData)) : null;

            // Saved progress is reused only when it matches on live, unit, chapter, node and
            // stage, and on the same branch entry nodes. A new stage of the same node therefore
            // starts fresh progress.
            bool isSameQuiz = prevAnswerInfo?.IsSameQuiz(learningData.liveId, learningData.unitId, learningData.chapterId, currentQuizNode.nodeId, currentQuizNode.questionStage) ?? false;
            bool isSamanBranch = prevAnswerInfo?.IsSameBranch(currentQuizNode.entryNodes) ?? false;

            if (isSameQuiz && isSamanBranch)
            {
                branchAnswerProgress = prevAnswerInfo;
                // When saved progress is ahead of local progress, local progress is rebuilt from
                // it. The saved entry list's last id is treated as the node still in progress, and
                // every earlier id becomes completed. Example: saved entries [5, 8, 12] with one
                // completed locally gives completed [5, 8].
                if (branchAnswerProgress.entryNodeList.Count > currentQuizNode.completedNodes.Count + 1)
                {
                    currentQuizNode.completedNodes = new List<int>(branchAnswerProgress.entryNodeList);
                    currentQuizNode.completedNodes.RemoveAt(currentQuizNode.completedNodes.Count - 1);

                    string prevKey = null;
                    // Rebuilds path keys as dash-joined prefixes: 5→"5", 8→"5-8", 12→"5-8-12". Ids
                    // that already have a key keep it.
                    foreach (var id in branchAnswerProgress.entryNodeList)
                    {
                        prevKey = prevKey == null ? id.ToString() : $"{prevKey}-{id}";
                        if (!currentQuizNode.cachedNodeIdKeyDic.ContainsKey(id))
                            currentQuizNode.cachedNodeIdKeyDic[id] = prevKey;
                    }
                }
            }
            else
            {
                // Fresh progress copies the entry list, so later edits to
                // `currentQuizNode.entryNodes` do not leak into the saved record. It is written to
                // local storage immediately.
                branchAnswerProgress = new StudentBranchAnswerProgress(learningData.liveId, learningData.unitId, learningData.chapterId, currentQuizNode.nodeId, new List<int>(currentQuizNode.entryNodes ?? new List<int>()), currentQuizNode.questionStage);
                branchAnswerProgress?.WriteLocal();
            }

            Debug.Log("[Live Course] [branch quiz] data: " + (branchAnswerProgress?.ToJsonString() ?? "null"));
        }

        private void DisposeLiveCourseStaticdata()
        {
            if (defaultEdgeJsonData != null)
                defaultEdgeJsonData = null;

            // Only the node tables and the last quiz snapshot are cleared here. `currentQuizNode`
            // and the per-chapter answers are left as they are.
            liveCourseAllNodesDic.Clear();
            liveCourseKeyPathNodes.Clear();
            liveCourseAllQuizNodes.Clear();
            liveCourseAllKeyNodes.Clear();
            liveCourseBranchNodes.Clear();
            cachedLastQuizNode = null;
        }

        private void ClearLiveCourseLearningData()
        {
            // The subject must be looked up before `LearningSubjectId` is zeroed below, or its
            // selected unit could not be cleared.
            var subject = _courseData.GetSubject(_courseData.LearningSubjectId);
            if (subject != null) subject.SelectedUnitId = 0;

            _courseData.LearningSubjectId = 0;
            _courseData.LearningTemplateId = 0;
            _courseData.LearningLevelId = 0;
            _courseData.LearningUnitId = 0;
            _courseData.LearningUnitBeginTime = -1;
        }

        /// <summary>
        /// Replies to a screenshot request with a point-to-point message to the requesting teacher.
        /// The error code and message are filled in for failure replies.
        /// </summary>
        public void SendStudentIdeCapture(int nodeId, string teacherId, string url, int errorCode = 0, string errorMsg = "")
        {
            var json = GetSingleQuizJsonData(nodeId, LiveDataInteractiveStatus.ScreenshotResp);
            json["liveRoomId"] = learningData.liveId;
            json["captureUrl"] = url;
            json["math"] = 0;
            json["errCode"] = errorCode;
            json["errMsg"] = errorMsg;
            LivePlayerManager.Instance.SendLiveMsg(ConversationType.Np2p, MsgType.MT_INTERACTIVE_STATUS, json, "", false, teacherId, false, true);
        }

        private async FSTask<UnitItemMoton> LiveCourseReqRoomUnitData(int subjectId, int templateId, int levelId, int unitId)
        {
            // The request header differs for offline course levels.
            var dic = RobotClassProxy.GetCourseReqHeader(isOffline: _courseData.CurLevel == CourseLevel.Offline);
            var unitResp = new UnitResp(dic, subjectId, templateId, levelId, unitId);
            var unitItem = await unitResp.SendReqAsync();

            // Only Morton-type units are accepted. Any other response type, or null, yields null.
            if (unitItem is UnitItemMoton mortonUnit)
            {
                return mortonUnit;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the message envelope. Start-type statuses allow the stage just after the stored
        /// one, so that starting a new round can announce it.
        /// </summary>
        public JsonData GetSingleQuizJsonData(int nodeId, LiveDataInteractiveStatus status, int questionStage = 0)
        {
            var jsonData = new JsonData();

            jsonData["status"] = LiveDataInteractiveQuestions.GetStatus(status);
            jsonData["dataVersion"] = liveCourseDataVersion;
            jsonData["courseInfo"] = GetSingleQuizCourseInfo(nodeId, questionStage, IsLiveCourseStartStatus(status));

            return jsonData;
        }

        /// <summary>
        /// 获取互动答题json节点
        /// </summary>
        public JsonData GetSingleQuizCourseInfo(int? nodeId = null, int questionStage = 0, bool allowNextStage = false)
        {
            // Checkpoint data comes from the node table. Item3 is the checkpoint's source id, and
            // id 0 is looked up when no node is given, but that result is only used by the
            // explicit-node branch.
            var cpData = LiveCourseGetNodeCheckPointInfo(nodeId ?? 0);
            var sqsn = ResolveLiveCourseQuestionStage(nodeId ?? learningData.nodeId, questionStage, allowNextStage);
            // Without a node id, the message describes the current learning position saved in
            // learningData. With one, it describes that node's checkpoint within the current
            // class, unit and chapter.
            var jData = nodeId == null
                ? new JsonData()
                {
                    ["type"] = "singleNode",
                    ["classId"] = learningData.classId,
                    ["unitId"] = learningData.unitId,
                    ["chapterId"] = learningData.chapterId,
                    ["sourceId"] = learningData.checkpointId,
                    ["parentSourceId"] = learningData.nodeId,
                    ["questionStage"] = sqsn,
                    ["businessKey"] = learningData.checkpointKey,
                    ["businessType"] = learningData.checkpointType,
                }
                : new JsonData()
                {
                    ["type"] = "singleNode",
                    ["classId"] = learningData.classId,
                    ["unitId"] = learningData.unitId,
                    ["chapterId"] = learningData.chapterId,
                    ["sourceId"] = cpData.Item3,
                    ["parentSourceId"] = nodeId.Value,
                    ["questionStage"] = sqsn,
                    ["businessKey"] = cpData.Item1,
                    ["businessType"] = cpData.Item2,
                };
            return jData;
        }

        public JsonData GetBranchQuizCourseInfo(LiveCourseNode root, int questionStage = 0)
        {
            var rootValid = root != null && !root.isEmpty;
            // An empty or missing root falls back to the learningData position, as in the
            // single-node builder. The stage is resolved without next- or previous-stage
            // allowance, so only the stored stage, or any stage when none is stored, is accepted.
            var cpData = LiveCourseGetNodeCheckPointInfo(rootValid ? root.node.id : -2);
            var sqsn = ResolveLiveCourseQuestionStage(rootValid ? root.node.id : learningData.nodeId, questionStage);
            var jData = !rootValid
               ? new JsonData()
               {
                   ["type"] = "branchNode",
                   ["classId"] = learningData.classId,
                   ["unitId"] = learningData.unitId,
                   ["chapterId"] = learningData.chapterId,
                   ["sourceId"] = learningData.checkpointId,
                   ["parentSourceId"] = learningData.nodeId,
                   ["questionStage"] = sqsn,
                   ["businessKey"] = learningData.checkpointKey,
                   ["businessType"] = learningData.checkpointType,
               }
               : new JsonData()
               {
                   ["type"] = "branchNode",
                   ["classId"] = learningData.classId,
                   ["unitId"] = learningData.unitId,
                   ["chapterId"] = root.chapterId,
                   ["sourceId"] = cpData.Item3,
                   ["parentSourceId"] = root.node.id,
                   ["questionStage"] = sqsn,
                   ["businessKey"] = cpData.Item1,
                   ["businessType"] = cpData.Item2,
               };
            return jData;
        }

        /// <summary>
        /// 更新心跳小题信息
        /// </summary>
        /// <param name="quizData"></param>
        public void UpdateQuizInfoByHeartBeat(JsonData quizData)
        {
            // Each entry of the `list` array is handled on its own. A payload without an array
            // under `list` is ignored without logging.
            if (quizData != null)
            {
                if (quizData.ContainsKey("list") && quizData["list"].IsArray)
                {
                    foreach (JsonData quizInfo in quizData["list"])
                    {
                        LiveCourseDealQuizHeartBeat(quizInfo);
                    }

                    Debug.Log("[Live Course] HeartBeat quiz status: " + quizData?.ToJson());
                }
            }
        }

        /// <summary>
        /// 更新小题消息回包信息
        /// </summary>
        public void UpdateQuizInfoByResp(Common.Msg _msg, JsonData quizData)
        {
            // Dispatches on the `status` string. Start and stop statuses for quizzes, branches and
            // scenes share one handler; acknowledgement statuses are accepted and ignored.
            var status = quizData.ReadString("status", "");
            switch (status)
            {
                case "start":
                case "stop":
                case "startBranch":
                case "stopBranch":
                case "startScene":
                case "stopScene":
                    LiveCourseDealQuizStatus(quizData);
                    break;
                case "reload":
                    LiveCourseDealQuizReload(quizData);
                    break;
                case "screenshot":
                    var screenCaptureInfo = new ScreenCaptureInfo(quizData);
                    // Screenshot requests are handled only on the student side, and only for the
                    // same live room while inside a live course.
                    if (screenCaptureInfo != null && screenCaptureInfo.courseInfo != null)
                    {
                        if (!isStudent) return;

                        if (screenCaptureInfo.liveRoomId != learningData.liveId)
                        {
                            var errMsg = "LiveId Error! " + screenCaptureInfo.liveRoomId + " - " + learningData.liveId;
                            Debug.LogWarning("[Live Course] [Quiz screen shot] " + errMsg);
                        }
                        else
                        {
                            if (!isInLiveCourse) return;

                            // Outside a Morton course, the student must have an active sticker in
                            // the engagement data. If not, an error reply goes back to the teacher
                            // and the upload is skipped.
                            if (!isInMortonCourse)
                            {
                                var engagementData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.MT_ENGAGEMENT_STATUS, true);
                                if (string.IsNullOrEmpty(engagementData.StickerData.Id))
                                {
                                    var errMsg = $"Not in current answer node! {screenCaptureInfo.courseInfo.parentSourceId} - {currentQuizNodeId}";
                                    SendStudentIdeCapture(screenCaptureInfo.courseInfo.parentSourceId, _msg.From, "Error;2;学生没有进入答题界面");
                                    Debug.LogWarning("[Live Course] [Quiz screen shot] " + errMsg);
                                    break;
                                }
                            }
                            // Passes the node id and the requesting sender on, so the upload
                            // result can be sent back to that teacher.
                            Facade.SendNotification("CMD_LIVE_COURSE_UPLOAD_IDE_SCREENSHOT", new object[] { screenCaptureInfo.courseInfo.parentSourceId, _msg.From });
                        }
                    }
                    break;
                case "commit":
                case "screenshotResp":
                case "resultUpdate":
                case "worksShow":
                    break;
                default:
                    Debug.LogError("[Live Course] [LiveDataInteractiveQuestions] " + status + " not inplemented! json: " + quizData.ToJson());
                    break;
            }
        }

        /// <summary>
        /// Applies one heartbeat entry. After admission and a possible stage reset, it acts only
        /// when the reported status differs from the stored one. It then copies the heartbeat's
        /// timing, commit flag and node lists into the answer, and starts or stops the local quiz.
        /// </summary>
        private void LiveCourseDealQuizHeartBeat(JsonData quizInfo)
        {
            var hbInfo = new HeartBeatInfo(quizInfo);
            if (hbInfo != null && hbInfo.info != null)
            {
                // 判断是不是班级督学
                if (!isStudent && !LiveCourseHasNodeCheckPoint(hbInfo.info.chapterId, hbInfo.info.parentSourceId))
                {
                    // 还没有收到全量数据，缓存小题信息
                    LiveCourseCacheQuizMsg(LiveCourseCachedQuizMsgType.Heartbeat, hbInfo.info.chapterId, hbInfo.info.parentSourceId, quizInfo);
                    return;
                }

                // Stale or over-limit stages are dropped here. qsn is the normalized stage used
                // for the start and stop checks below.
                if (!TryApplyLiveCourseQuestionStage(hbInfo.info, "Heartbeat", quizInfo, out var qsn, out var isNewQuestionStage))
                    return;

                var newStatus = LiveCourseConvertString2QuizStatus(hbInfo.status);
                var nodeAnswer = GetLiveCourseNodeAnswer(hbInfo.info.chapterId, hbInfo.info.parentSourceId);
                // A higher stage means a new round of the same node, so the previous round's
                // answer data is discarded before the new status is applied.
                if (isNewQuestionStage) nodeAnswer.ResetAnswerData();

                if (newStatus != nodeAnswer.status)
                {
                    nodeAnswer.startTime = hbInfo.startTime;
                    nodeAnswer.endTime = hbInfo.endTime;
                    nodeAnswer.status = newStatus;
                    nodeAnswer.isCommit = hbInfo.isCommit;
                    nodeAnswer.branchIndex = hbInfo.info.branchIndex;
                    // Lists and maps are copied so the answer record does not share collections
                    // with the parsed heartbeat.
                    nodeAnswer.cachedNodesIdKeyDic = hbInfo.cachedNodesIdKeyDic != null ? new Dictionary<int, string>(hbInfo.cachedNodesIdKeyDic) : null;
                    nodeAnswer.completedNodes = hbInfo.completedNodes != null ? new List<int>(hbInfo.completedNodes) : null;
                    nodeAnswer.entryNodes = hbInfo.entryNodes != null ? new List<int>(hbInfo.entryNodes) : null;

                    // Once completed nodes cover all branch ids, the answer is forced to
                    // committed. For example, 3 completed against 3 branch ids with isCommit 0
                    // logs an error and sets isCommit to 1.
                    if (hbInfo.completedNodes != null && hbInfo.info.branchIds != null && !(hbInfo.completedNodes.Count < hbInfo.info.branchIds.Count))
                    {
                        if (nodeAnswer.isCommit == 0)
                        {
                            Debug.LogError("[Live Course] User quiz commit status error!  " + quizInfo.ToJson());
                            nodeAnswer.isCommit = 1;
                        }
                    }

                    // Starts the quiz locally only if it is not already the running question. A
                    // student who has already committed is not put back into the quiz.
                    if (!IsSameLiveCourseQuestion(nodeAnswer.nodeId, qsn) && newStatus == LiveCourseQuizStatus.InProgress)
                    {
                        if (nodeAnswer.isCommit == 0)
                        {
                            var nodeInfo = new QuizNodeInfo(hbInfo.info, nodeAnswer.entryNodes, nodeAnswer.completedNodes, nodeAnswer.cachedNodesIdKeyDic, hbInfo.dataVersion);
                            currentQuizNode = nodeInfo;

                            SetClassTeacherVideoProgress(true);
                            Facade.SendNotification("EVT_LIVE_COURSE_START_QUIZ", hbInfo.info);
                            Debug.Log(string.Format("[Live Course] Quiz status change by heartbeat. node:{0} questionStage:{1}. status changed -> {2}", hbInfo.info.parentSourceId, hbInfo.info.questionStage, newStatus));
                        }
                        else
                        {
                            Debug.Log("[Live Course] User already commit Quiz. " + quizInfo.ToJson());
                        }
                    }
                    else if (IsSameLiveCourseQuestion(nodeAnswer.nodeId, qsn) && newStatus != LiveCourseQuizStatus.InProgress)
                    {
                        // The stopped quiz is kept as `cachedLastQuizNode`, so
                        // `GetLiveCourseQuestionStage` still sees its stage and later stale
                        // messages for it are rejected.
                        cachedLastQuizNode = currentQuizNode;
                        currentQuizNode = null;

                        Facade.SendNotification("EVT_LIVE_COURSE_STOP_QUIZ", hbInfo.info);
                        Debug.Log(string.Format("[Live Course] Quiz status change by heartbeat. node:{0} questionStage:{1}. status changed -> {2}", hbInfo.info.parentSourceId, hbInfo.info.questionStage, newStatus));
                    }

                    // Sent on every status change, whether or not a start or stop was triggered.
                    Facade.SendNotification("EVT_LIVE_COURSE_QUIZ_STATUS_CHANGE", nodeAnswer);
                }
            }
        }

        /// <summary>
        /// Applies a start or stop broadcast. For the supervisor view, messages for nodes whose
        /// checkpoint data has not arrived are cached instead. Admission and stage reset work as in
        /// the heartbeat handler.
        /// </summary>
        private void LiveCourseDealQuizStatus(JsonData quizInfo)
        {
            var scInfo = new QuizStatusChangeInfo(quizInfo);
            if (scInfo != null && scInfo.courseInfo != null)
            {
                // 判断是不是班级督学
                if (!isStudent)
                {
                    var courseInfo = scInfo.courseInfo;
                    if (!LiveCourseHasNodeCheckPoint(courseInfo.chapterId, courseInfo.parentSourceId))
                    {
                        // 还没有收到全量数据，缓存小题信息
                        LiveCourseCacheQuizMsg(LiveCourseCachedQuizMsgType.Status, courseInfo.chapterId, courseInfo.parentSourceId, quizInfo);
                        return;
                    }
                }

                if (!TryApplyLiveCourseQuestionStage(scInfo.courseInfo, "Broadcast", quizInfo, out var qsn, out var isNewQuestionStage))
                    return;

                var newStatus = LiveCourseConvertString2QuizStatus(scInfo.status);
                var nodeAnswer = GetLiveCourseNodeAnswer(scInfo.courseInfo.chapterId, scInfo.courseInfo.parentSourceId);
                if (isNewQuestionStage) nodeAnswer.ResetAnswerData();

                Debug.Log($"[Live Course] Quiz status change. node:{scInfo.courseInfo.parentSourceId} questionStage:{scInfo.courseInfo.questionStage}. status changed {nodeAnswer.status} -> {newStatus}");

                // Unstart (what an unknown status reads as) and unchanged statuses are ignored, so a
                // repeated broadcast sends no second event.
                if (newStatus != LiveCourseQuizStatus.Unstart && newStatus != nodeAnswer.status)
                {
                    string eventName = null;
                    bool sendScEvent = true;

                    var isRecord = CurLiveClassInfo?.IsRecord ?? false;
                    if (newStatus == LiveCourseQuizStatus.InProgress)
                    {
                        // A completed question is not restarted by a start broadcast, except in a
                        // recorded class.
                        if (!isRecord && nodeAnswer.status == LiveCourseQuizStatus.Completed)
                        {
                            Debug.LogError($"[Live Course] [Quiz start] {nodeAnswer.nodeId} already stopped!");
                            return;
                        }

                        nodeAnswer.status = newStatus;
                        nodeAnswer.startTime = scInfo.startTime;
                        nodeAnswer.branchIndex = scInfo.courseInfo.branchIndex;
                        eventName = "EVT_LIVE_COURSE_START_QUIZ";
                        // The running quiz is rebuilt from the broadcast alone. Entry, completed
                        // and key data start empty here, unlike the heartbeat path, which copies
                        // them from the message.
                        currentQuizNode = new QuizNodeInfo(scInfo.courseInfo, null, null, null, scInfo.dataVersion);
                    }
                    else
                    {
                        nodeAnswer.status = newStatus;
                        nodeAnswer.endTime = scInfo.endTime;
                        nodeAnswer.branchIndex = scInfo.courseInfo.branchIndex;
                        eventName = "EVT_LIVE_COURSE_STOP_QUIZ";

                        // A stop for a question other than the running one still updates that
                        // node's answer, but sends no stop event and leaves the running quiz in
                        // place.
                        if (IsSameLiveCourseQuestion(scInfo.courseInfo.parentSourceId, scInfo.courseInfo.questionStage))
                        {
                            cachedLastQuizNode = currentQuizNode;
                            currentQuizNode = null;
                        }
                        else
                        {
                            sendScEvent = false;
                        }
                    }

                    if (sendScEvent) Facade.SendNotification(eventName, scInfo.courseInfo);
                }
            }
        }
        #endregion
    }

}
