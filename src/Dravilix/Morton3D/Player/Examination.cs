/*
 * Builds one exam from config and runs it. The constructor sets attributes from registered
 * defaults and gets the question list by walking the checkpoint graph from Start. It then builds a
 * behavior tree that runs in order: a begin step, the begin action, type-specific question
 * actions, an end bookkeeping step, the end action and a completion event. The begin step resets
 * finish state and questions on every run. The end step freezes the cost time and writes
 * right/wrong statistics into the learning proxy. The JSON builders report timing taken from
 * StartTimeActivity and StartTimestamp, and _isFinish decides whether that time is frozen or still
 * live.
 */
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class Examination : IActionObject
    {
        public readonly string key;
        public readonly string name;
        /// <summary>
        /// Assigned in the constructor after the begin steps are queued. This is fine because those
        /// steps read it only when the tree runs. It selects the game-play subclass and the branch
        /// of question actions.
        /// </summary>
        public readonly string writeCheckpointType;

        public readonly Attributes attributes;

        /// <summary>
        /// Holds the Question nodes reachable from Start, in depth-first order; ids the player
        /// cannot resolve are dropped.
        /// </summary>
        public Question[] questions;

        public BehaviorTree tree;

        /// <summary>
        /// Shared by all instances and filled with defaults only on the first construction.
        /// </summary>
        private static AttributeFactory sFactory;

        public ExamGamePlay examGamePlay;
        /// <summary>
        /// Stays "common" unless LiveSetEndQuestion switches it to "endQuestion". The begin step
        /// does not reset it, so the switch lasts across later runs.
        /// </summary>
        private string _finishMode = "common";

        #region 答题按钮状态机
        private bool _isFinish;
        /// <summary>
        /// Unlike LiveSetEndQuestion, setting this does not freeze _costMilliseconds. A later true
        /// value makes the cost getters return whatever was stored last.
        /// </summary>
        public bool IsFinish
        {
            get
            {
                return _isFinish;
            }
            set
            {
                _isFinish = value;
            }
        }
        #endregion

        #region prop
        /// <summary>
        /// Percentage of right questions, computed in the end step and reset to 0 in the begin
        /// step.
        /// </summary>
        private int _rightRate = 0;
        public bool isScratchExam;
        public int examRightNum;
        public int examWrongNum;
        public int examScore;
        public bool isQuickQA;
        public bool isMultiQuestion;
        public string[] contentChangePos;

        /// <summary>
        /// Active time in milliseconds, frozen when the exam finishes and reset to 0 at begin.
        /// </summary>
        private int _costMilliseconds = 0;
        public int SourceId { get; set; }
        public int SourceIdRaw => SourceId;
        public int ParentId { get; set; }

        public string BusinessKey => key;
        public EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.CalculusBoard;
        public EventBuilder.MortonObjectType ParentType => EventBuilder.MortonObjectType.Scene;

        public float StartTimeActivity { get; set; }
        public long StartTimestamp { get; set; }

        /// <summary>
        /// Added to the current CostMilliseconds when the event and snapshot JSON is built.
        /// </summary>
        public long CostSecIncludePast = 0;

        /// <summary>
        /// 上次完成前的总用时
        /// </summary>
        public long CostSecLastFinish = 0;

        /// <summary>
        /// Once finished, rounds the frozen milliseconds up, so 1500 ms gives 2. Before that, it is
        /// a live measure from StartTimeActivity.
        /// </summary>
        public int CostSeconds
        {
            get
            {
                if (_isFinish)
                {
                    return Mathf.CeilToInt((float)_costMilliseconds / 1000);
                }
                else
                {
                    return TimeUtil.GetActiveTimeCostSecond(StartTimeActivity);
                }
            }
        }

        public int CostMilliseconds
        {
            get
            {
                if (_isFinish)
                {
                    return _costMilliseconds;
                }
                else
                {
                    return TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity);
                }
            }
        }

        /// <summary>
        /// Treats the sum of CostSecLastFinish and every question's ValidCostTime as milliseconds
        /// and rounds it up. For example, 2000 + 1200 + 300 = 3500 gives 4.
        /// </summary>
        public int CostSecondsCurrentRound
        {
            get
            {
                long current = CostSecLastFinish;
                foreach (var q in questions)
                {
                    current += q.ValidCostTime;
                }

                return Mathf.CeilToInt((float)current / 1000);
            }
        }
        #endregion

        /// <summary>
        /// Called by the begin step, so each run gets a fresh object. Only QUICK_ANSWER gets the
        /// subclass.
        /// </summary>
        public ExamGamePlay CreateExamGamePlay()
        {
            switch (writeCheckpointType)
            {
                case "QUICK_ANSWER":
                    return new QuickAnswerExamGamePlay();
            }

            return new ExamGamePlay();
        }

        #region json
        /// <summary>
        /// invalidSec is wall-clock time since StartTimestamp minus active cost, clamped at 0. For
        /// example, start 10000, now 25000 and cost 12000 give 3000. isRight and state both just
        /// mirror the finish flag.
        /// </summary>
        public JsonData GetEventData()
        {
            JsonData data = new JsonData()
            {
                ["costSec"] = CostMilliseconds,
                ["invalidSec"] = Math.Max(0L, TimeUtil.GetTimestampMillisecond() - StartTimestamp - CostMilliseconds),
                ["isRight"] = (_isFinish ? 1 : 0),
                ["state"] = (_isFinish ? 1 : 0),
                ["difficulty"] = attributes.GetIntValue("difficulty"),
                ["businessKey"] = key,
                ["businessType"] = attributes.GetStringValue("writeCheckpointType"),
                ["costSecIncludePast"] = CostSecIncludePast + CostMilliseconds,
                ["costSecLastFinish"] = CostSecLastFinish + CostMilliseconds
            };

            data["mode"] = this._finishMode;

            data["questionList"] = new JsonData();
            data["questionList"].SetJsonType(JsonType.Array);
            foreach (var q in questions)
            {
                JsonData qdata = q.QuestionData(true);
                data["questionList"].Add(qdata);

                // Any skipped question turns a "common" mode into "skip"; "endQuestion" is never
                // overridden.
                if (q.IsSkip && _finishMode == "common") data["mode"] = "skip";
            }

            FillGoldEventData(data);

            return data;
        }
        
        /// <summary>
        /// Changes and returns the object passed in. curQuestion must be non-null because its id is
        /// compared, and index is 1-based.
        /// </summary>
        public JsonData FillHeatbeatEventData(JsonData eventData, Question curQuestion)
        {
            JsonData data = eventData;
            data["questionList"] = new JsonData();
            data["questionList"].SetJsonType(JsonType.Array);
            for (int i = 0; i < questions.Length; i++)
            {
                JsonData cell = new JsonData();
                cell["index"] = i + 1;
                cell["id"] = questions[i].id;
                cell["type"] = questions[i].QuestionType;
                cell["isCurrent"] = curQuestion.id == questions[i].id;
                cell["parentId"] = SourceId;
                cell["name"] = questions[i].name;
                data["questionList"].Add(cell);
            }

            return data;
        }

        /// <summary>
        /// costSec and invalidSec always use live time here, even after finish. The costSec… fields
        /// use CostMilliseconds, which is frozen once finished. isRight is 1 only for state 1; the
        /// question callbacks pass 2 for AutoSave and 3 otherwise.
        /// </summary>
        public JsonData GetSnapshot(int state = 3)
        {
            JsonData data = new JsonData()
            {
                ["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity),
                ["invalidSec"] = Math.Max(0L, TimeUtil.GetTimestampMillisecond() - StartTimestamp - TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity)),
                ["isRight"] = (state == 1 ? 1 : 0),
                ["state"] = state,
                ["difficulty"] = attributes.GetIntValue("difficulty"),
                ["businessKey"] = key,
                ["businessType"] = attributes.GetStringValue("writeCheckpointType"),
                ["costSecIncludePast"] = CostSecIncludePast + CostMilliseconds,
                ["costSecLastFinish"] = CostSecLastFinish + CostMilliseconds
            };

            data["mode"] = this._finishMode;

            data["questionList"] = new JsonData();
            data["questionList"].SetJsonType(JsonType.Array);
            foreach (var q in questions)
            {
                JsonData qdata = q.QuestionData(true);
                data["questionList"].Add(qdata);

                if (q.IsSkip && _finishMode == "common") data["mode"] = "skip";
            }

            FillGoldEventData(data);

            return data;
        }

        /// <summary>
        /// Adds gold flags only outside share nodes, for gold-reward units, and when the exam is
        /// not excluded by GoldProxy. Any exception is logged and the JSON is returned with
        /// whatever was already written.
        /// </summary>
        private void FillGoldEventData(JsonData jsonData)
        {
            try
            {
                CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseProxy.IsInShareNode())
                {
                    return;
                }
                GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                LessonLevelUnitData unitData = appProxy.GetLearningUnit()?.lessonLevelUnitData;
                if (unitData != null && lessonProxy.IsGoldRewardUnit(unitData, false) && !goldProxy.IsNotSupportedExam(this))
                {
                    jsonData["handleTimelyBonusV2"] = true;
                    int currentNodeId = courseProxy.LearningProxy.CurrentNodeId;
                    bool isAfterClass = courseProxy.IsCurrentNodePassed();
                    bool isRecordGoldAlready = goldProxy.model.HasGoldRecord(currentNodeId, SourceId, BusinessKey);
                    // First reply means the current node is not passed yet and no gold record
                    // exists for it; the attend-class flag forces it to true either way.
                    bool isFirstReply = !(isAfterClass || isRecordGoldAlready);
                    isFirstReply = isFirstReply || goldProxy.model.IsAttendClassOpen;
                    jsonData["isFirstReply"] = isFirstReply;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Examination FillGoldEventData " + ex);
            }
            
        }
        #endregion

        public Examination(IPlayer player, IConfig config)
        {
            // Unset config fields fall back to these defaults; for example errorCount defaults to
            // 3.
            if (sFactory == null)
            {
                sFactory = new AttributeFactory();
                sFactory.RegisterString("key", "INVALID KEY", "checkpointKey");
                sFactory.RegisterString("name", "");
                sFactory.RegisterInt("difficulty", 1);
                sFactory.RegisterString("passType", "NO_RULE");
                sFactory.RegisterInt("limitTime", 30);
                sFactory.RegisterInt("targetRightNum", 6);
                sFactory.RegisterInt("reachRightNum", 2);
                sFactory.RegisterInt("upGradeStarBaseNum", 1);
                sFactory.RegisterInt("upGradeStarWrongNum", 1);
                sFactory.RegisterString("noPassType", "NO_RULE");
                sFactory.RegisterInt("noPassCondition", 2);
                sFactory.RegisterInt("errorCount", 3);
                sFactory.RegisterString("description", "");
                sFactory.RegisterString("writeCheckpointType", "NORMAL");
                sFactory.RegisterInt("penaltyTime", 0);
            }

            attributes = sFactory.Create(config);
            key = attributes.GetAttribute("key").value.ToString();
            name = attributes.GetAttribute("name").value.ToString();

            // The graph is read from the same config as the attributes; only reachable "Question"
            // nodes contribute ids.
            CheckpointNodes graph = new CheckpointNodes(config);
            List<int> questionIds = new List<int>();
            graph.Traverse((node, data) =>
            {
                var ids = data as List<int>;

                if (node.type == "Question")
                {
                    ids.Add(node.questionId);
                }
            }, questionIds);
            List<Question> qs = new List<Question>();
            foreach (var questionId in questionIds)
            {
                var q = player.GetQuestion(questionId);
                if (q != null)
                {
                    qs.Add(q);
                }
            }
            questions = qs.ToArray();

            BehaviorTreeBuilder explorer = new BehaviorTreeBuilder("Tree." + key);
            explorer.Sequence("Sequence");

            // Runs each time the tree starts: it clears finish state and timing, creates a new
            // game play, and resets every question, pointing it back at this exam.
            explorer.Do("Examination Begin", () =>
            {
                HotLog.LogTrack("Examination", "Enter CalculusKey " + key);

                VeryFacade.Instance.SendNotificationImmediately("EVENT_ENTER_CALCULUS", key);
                examGamePlay = CreateExamGamePlay();

                _isFinish = false;
                _rightRate = 0;
                _costMilliseconds = 0;

                foreach (var q in questions)
                {
                    q.ResetAll();
                    q.examination = this;
                }

                return BTNodeStatus.Success;
            });

            explorer.Do(new BeginAction(player, this));

            writeCheckpointType = attributes.GetStringValue("writeCheckpointType");

            bool needCalcReport = writeCheckpointType == "HOMEWORK";
            isScratchExam = writeCheckpointType == "CLASS_EXAM";
            isQuickQA = writeCheckpointType == "QUICK_ANSWER";
            isMultiQuestion = writeCheckpointType == "SUB_PROBLEMS_1_QUESTIONS";
            if (isMultiQuestion)
            {
                List<string> posList = new List<string>();
                string[] dataResult = config.ReadStringArray("contentChange");
                for (int i = 0; i < dataResult.Length; i++)
                {
                    posList.Add(dataResult[i]);
                }

                contentChangePos = posList.ToArray();
            }
            //推荐课的练习默认不会停止答题
            if (writeCheckpointType == "RECOMMENDATION" && config.isNull("errorCount"))
            {
                var attribute = attributes.GetAttribute("errorCount");
                attribute.value = new IntValue { value = 100 };
            }
            int maxErrorCount = attributes.GetIntValue("errorCount");
            // The checks run in order: CLASS_EXAM, QUICK_ANSWER, SUB_PROBLEMS_1_QUESTIONS, then
            // RECOMMENDATION. Only the fallback branch builds a subtree for each question.
            if (isScratchExam)
            {
                explorer.Do(new ScratchExamAction(this, player));
            }
            else if (isQuickQA)
            {
                explorer.Do(new QuickQAAction(this, player));
            }
            else if(isMultiQuestion)
            {
                explorer.Do(new OneQMultiAnsAction(this, player, maxErrorCount));
            }
            else if (writeCheckpointType == "RECOMMENDATION")
            {
                if (AppDefines.IsOfflineVersion)
                {
                    SequenceNode seq = new SequenceNode();
                    seq.AddChild(new OfflineClassRecommendExamAction(this, player));

                    explorer.Do(seq);
                }
                else
                {
                    SequenceNode seq = new SequenceNode();
                    seq.AddChild(new RecommendExamAction(this, player));

                    explorer.Do(seq);
                }
            }
            else
            {
                Question lastQuestion = null;
                foreach (var q in questions)
                {
                    // From the second question on, when transitions are supported, a fade-out is
                    // queued, then a Parallel is opened that holds a fade-in and this question's
                    // subtree.
                    if (lastQuestion != null && AVGStage.Instance.SupportTransition)
                    {
                        //在上一题中添加
                        explorer.Do(new FadeOutAction(null, 0.5f, 0));
                        //AddChild并进
                        explorer.Parallel("FadeInParallel");
                        //在此题中新增进行
                        explorer.Do(new FadeInAction(null, 0.5f, 0.1f));
                    }

                    // Each reported event carries a snapshot with state 2 for AutoSave and 3
                    // otherwise.
                    q.BuildTree(player, explorer, needCalcReport, maxErrorCount, (eventType) =>
                    {
                        Debug.LogFormat("robin--- send calculus board {0}", eventType.ToString());
                        player.GetLearningProxy().ReportLearningEvent(
                            EventBuilder.BuildEventJson(eventType, SourceType, SourceId, ParentType, ParentId,
                                GetSnapshot(eventType == EventBuilder.EventType.AutoSave ? 2 : 3)), false);
                    });

                    // Closes the Parallel opened above, so the next question goes back into the
                    // outer sequence.
                    if (lastQuestion != null && AVGStage.Instance.SupportTransition)
                    {
                        explorer.End();
                    }
                    lastQuestion = q;
                }
            }

            explorer.Do("Examination End", () =>
            {
                HotLog.LogTrack("Examination", "Exit CalculusKey " + key);
                VeryFacade.Instance.SendNotificationImmediately("EVENT_EXIT_CALCULUS", key);
                _isFinish = true;
                // Freezing here makes CostSeconds and CostMilliseconds stop changing from now on.
                _costMilliseconds = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity);
                MortonPlayer mortonPlayer = player as MortonPlayer;
                ILearningProxy learningProxy = player.GetLearningProxy();

                int _llength = questions.Length;

                MortonLog.Info("[MortonBranch]questions length=>" + _llength);
                // Statistics are written only when the first question asks for them. For example,
                // 3 right out of 4 gives _rightRate 75. Non-scratch exams take isRight and
                // wrongCount from the last question; scratch exams write 1 and 0.
                if (_llength > 0 && questions[0].CalculateRightWrongInfoOnExaminationEnd)
                {
                    float rightCount = 0;
                    for (int i = 0; i < questions.Length; i++)
                    {
                        if (questions[i].IsRight > 0)
                        {
                            rightCount += 1;
                        }
                    }

                    _rightRate = (int)(rightCount / _llength * 100);
                    Question lastQ = questions[questions.Length - 1];
                    int isRight = 1, wrongCount = 0;
                    if (!isScratchExam)
                    {
                        isRight = lastQ.IsRight;
                        wrongCount = lastQ.ErrorCount;
                    }

                    learningProxy.UnitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, this.SourceId, "isRight", true).value = isRight;
                    learningProxy.UnitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, this.SourceId, "wrongCount", true).value = wrongCount;

                    // calcRightCount counts questions right on the first try, and calcWrongCount
                    // sums every question's ErrorCount.
                    int calcRightCount = 0;
                    for (int i = 0; i < questions.Length; i++)
                    {
                        if (questions[i].IsFirstRight)
                        {
                            calcRightCount += 1;
                        }
                    }
                    learningProxy.UnitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, SourceId, "calcRightCount", true).value = calcRightCount;

                    int calcWrongCount = 0;
                    for (int i = 0; i < questions.Length; i++)
                    {
                        calcWrongCount += questions[i].ErrorCount;
                    }
                    learningProxy.UnitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, SourceId, "calcWrongCount", true).value = calcWrongCount;
                    MortonLog.Info($"[MortonBranch]isScratchExam={isScratchExam},isRight={isRight},wrongCount={wrongCount},calcRightCount={calcRightCount},calcWrongCount={calcWrongCount}");
                }
                // 因为服务端判定规则不一致，这里就特殊处理一下。
                if (_llength > 0 && questions[0].IsIDE)
                {
                    // Overwrites any isRight written in the statistics block above.
                    learningProxy.UnitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, this.SourceId, "isRight", true).value = 1;
                }

                // Requires the learning proxy to be a MortonLearningProxy, because the result of
                // the as cast is used without a null check.
                var mortonLearningProxy = learningProxy as MortonLearningProxy;
                mortonLearningProxy.lastExamination = this;

                
                return BTNodeStatus.Success;
            });

            // The end action receives true only for CLASS_EXAM exams.
            if (isScratchExam)
            {
                explorer.Do(new EndAction(player, this, true));
            }
            else
            {
                explorer.Do(new EndAction(player, this, false));
            }

            // Listeners subscribe by key, as "exam.onComplete_" plus the exam key.
            explorer.Do(new SendEventAction(player.EventDispatcher, "exam.onComplete_" + key, this));

            explorer.End();

            // The tree is built once and reused; per-run state is reset by the begin step.
            tree = explorer.Build();
        }

        /// <summary>
        /// Always switches the mode to "endQuestion", but freezes the cost time only when isFinish
        /// is true.
        /// </summary>
        public void LiveSetEndQuestion(bool isFinish)
        {
            _isFinish = isFinish;
            _finishMode = "endQuestion";
            if (_isFinish)
            {
                _costMilliseconds = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity);
            }
        }

        /// <summary>
        /// Returns a new array on each call; IDE questions are left out unless includeIDE is true.
        /// </summary>
        public Question[] GetQuestions(bool includeIDE = false)
        {
            List<Question> retQ = new List<Question>();
            for (int i = 0; i < questions.Length; i++)
            {
                if (includeIDE || questions[i].IsIDE == false)
                {
                    retQ.Add(questions[i]);
                }
            }
            return retQ.ToArray();
        }

        public int GetRightCount(bool includeIDE = false)
        {
            // This local array hides the field, so the count uses the filtered list.
            Question[] questions = GetQuestions(includeIDE);
            int rightCount = 0;
            for (int i = 0; i < questions.Length; ++i)
            {
                var question = questions[i];
                if (question.IsRight > 0)
                {
                    ++rightCount;
                }
            }
            return rightCount;
        }
    }
} //end namespace Dravilix.Morton3D.Player
