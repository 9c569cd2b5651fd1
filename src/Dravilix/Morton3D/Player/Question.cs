/*
 * Models one question of an examination, from its config through its answers to its reports.
 * FromConfig reads attributes through a shared AttributeFactory, then reads the stem, audio,
 * analysis, background music and resource zip. It then picks a template by questionType. BuildTree
 * puts a begin action and the template's action into a behavior tree. Answers arrive through
 * CommitAnswer, which stamps their timing, appends them, updates IsRight and sends tracking and
 * examination events. QuestionData and GetQuestionEndData turn the state and latest answer into
 * report JSON, and ParseDraftData restores an answer from a saved draft. ResetTime must run before
 * timing is read, since it starts the question and answer clocks.
 */
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using Scripts.Application;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;

using HotLogger = Scripts.Hotfix.HotLog;

namespace Dravilix.Morton3D.Player
{
    public partial class Question
    {
        /// <summary>
        /// Taken from the questionId attribute, which defaults to 0.
        /// </summary>
        public int id;
        /// <summary>The id of the course the question belongs to.</summary>
        public int courseId;
        /// <summary>The template code kept aside for homework, where the template shows empty.</summary>
        public string homeworkTemplateCode = string.Empty;

        /// <summary>The IDE whose judge checks this question's code.</summary>
        public QuestionIDEType OJType { get; private set; }

        /// <summary>Sets the IDE whose judge checks this question's code.</summary>
        public void SetOJType(QuestionIDEType type)
        {
            OJType = type;
        }
        /// <summary>
        /// GetQuestionBeginData and GetQuestionEndData read its key and writeCheckpointType, so it
        /// must be set before either is called.
        /// </summary>
        public Examination examination;
        public string name;
        public bool fullScreen;
        public bool isRecommend;
        public Attributes attributes;
        public string stem;
        public Vector2Int stemCoordinate;
        public IOnlineRes stemAudio;
        public IOnlineRes backgroundRes;
        int _isRight = 0;
        private int difficulty;
        public GamePlayTemplate template;
        public QuestionGameData gameData;
        public QuestionAnalyze analyze;
        /// <summary>
        /// Stored by BuildTree and invoked by CommitAnswer for completed answers.
        /// </summary>
        private Action<EventBuilder.EventType> _snapshotHandle;
        public int Difficulty
        {
            get { return this.difficulty; }
        }

        public int IsRight
        {
            get => _isRight;
            // Once the question is right, a skip cannot overwrite it: 1 followed by 2 keeps 1. Any
            // other value replaces it, including wrong after right. IsFirstRight is set when the
            // new value is 1 while exactly one answer is held. CommitAnswer appends before setting
            // IsRight, so that one answer is the first.
            set
            {
                if(!(_isRight == (int)BaseQuestionAnswer.RESULT_STATE.RIGHT && value == (int)BaseQuestionAnswer.RESULT_STATE.SKIP))
                {
                    _isRight = value;
                    if (_isRight == 1 && _answers.Count == 1)
                    {
                        IsFirstRight = true;
                    }
                }
            }
            
        }
        /// <summary>
        /// Set by the IsRight setter and by CommitAnswer for the first answer. ResetAnswer leaves
        /// it as it is.
        /// </summary>
        public bool IsFirstRight { get; private set; }
        /// <summary>
        /// Both counts are cleared by ResetTime(true) and sent with each answer through
        /// ToEventCommonJson.
        /// </summary>
        public int FeedbackClickCount = 0;
        public int AnalyzeClickCount = 0;
        public string QuestionType
        {
            get
            {
                // attributes is null until FromConfig runs, so this needs a config-built question.
                return this.attributes.GetStringValue("questionType");
            }
        }

        /// <summary>
        /// The question's type as tracking reports it: a custom question names its template
        /// ("CUSTOM:" and the template's name), any other its questionType.
        /// </summary>
        public string TrackQuestionType
        {
            get
            {
                string questionType = this.attributes.GetStringValue("questionType");
                return questionType == "CUSTOM" ? ("CUSTOM:" + this.template?.name) : questionType;
            }
        }

        public bool IsProgramming
        {
            get
            {
                string questionType = this.attributes.GetStringValue("questionType");
                return questionType == "CUSTOM" || questionType == "PYTHON" || questionType == "CPP";
            }
        }

        public QuestionResourceZip resourceZip;

        private List<IQuestionAnswer> _answers = new List<IQuestionAnswer>();

        public bool HasAnswer { get { return _answers.Count > 0; } }

        public List<IQuestionAnswer> Answers { get { return _answers; } }

        /// <summary>
        /// A positive IsRight (right or skip) counts the last answer as not an error. Three answers
        /// with IsRight 1 give 2; with IsRight 0 they give 3. The clamp turns the -1 from an empty
        /// list with a positive state into 0.
        /// </summary>
        public int ErrorCount
        {
            get
            {
                return Mathf.Max(0, IsRight > 0 ? _answers.Count - 1 : _answers.Count);
            }
        }

        /// <summary>
        /// Counts only answers whose own state is WRONG, so skipped answers are not counted.
        /// </summary>
        public int ErrorCount2
        {
            get
            {
                return _answers.Count(x => (x.IsRight == (int)BaseQuestionAnswer.RESULT_STATE.WRONG));
            }
        }

        public IQuestionAnswer LastAnswer
        {
            get
            {
                if (_answers.Count > 0)
                    return _answers[_answers.Count - 1];

                return null;
            }
        }

        public string RecommendId { get; set; }

        public int ValidCostTime { get; set; }


        public BehaviorInfo behaviorInfo;

        /// <summary>
        /// Built once, on the first FromConfig, and shared by every question afterwards.
        /// </summary>
        static AttributeFactory sFactory;

        public bool IsIDE
        {
            get
            {
                return (template is Scratch2DMortonQuestionTemplate) || (template is CodeQuestionTemplate);
            }
        }

        public Vector2Int RightDownPos = Vector2Int.zero;

        /// <summary>
        /// Makes the same template test as IsIDE.
        /// </summary>
        public bool IsIDE2
        {
            get { return template is Scratch2DMortonQuestionTemplate || template is CodeQuestionTemplate; }
        }
        /// <summary>
        /// False only for Scratch 2D templates.
        /// </summary>
        public bool CalculateRightWrongInfoOnExaminationEnd
        {
            get { return !(template is Scratch2DMortonQuestionTemplate); }
        }       

        /// <summary>The subject that the question belongs to (set for mistakes-book entries).</summary>
        public int subjectId;
        /// <summary>The unit (by UUID) that the question belongs to (set for mistakes-book entries).</summary>
        public string unitUUID;

        /// <summary>
        /// An empty question for subclasses that fill themselves from other data (a mistakes-book
        /// entry); attributes and template stay null until <see cref="FromConfig"/> reads a config.
        /// </summary>
        protected Question()
        {
        }

        public Question(IConfig config)
        {
            FromConfig(config);
        }

        /// <summary>
        /// Reads the question from its config (the constructor's work; a mistakes-book entry reads
        /// the config that it carries).
        /// </summary>
        protected void FromConfig(IConfig config)
        {
            if (sFactory == null)
            {
                sFactory = new AttributeFactory();
                sFactory.RegisterInt("questionId", 0);
                sFactory.RegisterString("questionType", "");
                sFactory.RegisterString("name", "");
                sFactory.RegisterStringArray("knowledge");
                sFactory.RegisterInt("difficulty", 1);
            }

            // Missing keys take the defaults registered above, for example difficulty 1 and
            // questionId 0.
            this.attributes = sFactory.Create(config);

            this.id = attributes.GetIntValue("questionId");
            this.name = attributes.GetStringValue("name");
            this.fullScreen = config.ReadBool("fullScreen", false);
            this.isRecommend = config.ReadBool("isRecommend", false);
            if (config.Has("stem") && !config.isNull("stem"))
            {
                var stemConfig = config.Read("stem");
                this.stem = stemConfig.ReadString("content", "");

                // audioUrl wins over webAudioUrl. For recommended questions, resources are filed
                // under a directory named after the question id; otherwise the directory name is
                // empty.
                if (stemConfig.Has("audioUrl") && !stemConfig.isNull("audioUrl"))
                {
                    this.stemAudio = OnlineRes.BuildOnlineRes(stemConfig.Read("audioUrl"), false);
                    this.stemAudio.questionDirName = this.isRecommend ? $"{this.id}" : "";
                }
                else if (stemConfig.Has("webAudioUrl") && !stemConfig.isNull("webAudioUrl"))
                {
                    this.stemAudio = new WebRes(stemConfig.ReadString("webAudioUrl"));
                }

                if (stemConfig.Has("contentCoordinate") && !stemConfig.isNull("contentCoordinate"))
                {
                    stemCoordinate = new Vector2Int(stemConfig.Read("contentCoordinate").ReadInt("x"), stemConfig.Read("contentCoordinate").ReadInt("y"));
                }
            }

            this.difficulty = attributes.GetIntValue("difficulty");
            if (config.Has("analyze") && !config.isNull("analyze"))
            {
                this.analyze = new QuestionAnalyze(config.Read("analyze"));
                this.analyze.SetQuestionResDirName(this.isRecommend ? $"{this.id}" : "");
            }
            if (config.Has("bgmUrl") && !config.isNull("bgmUrl"))
            {
                this.backgroundRes = OnlineRes.BuildOnlineRes(config.Read("bgmUrl"), false);
                this.backgroundRes.questionDirName = this.isRecommend ? $"{this.id}" : "";
            }
            // Checked after bgmUrl, so when both are present the web resource replaces the online
            // one.
            if (config.Has("webBgmUrl") && !config.isNull("webBgmUrl"))
            {
                this.backgroundRes = new WebRes(config.ReadString("webBgmUrl"));
            }

            if (config.Has("questionResourceZip") && !config.isNull("questionResourceZip"))
            {
                this.resourceZip = new QuestionResourceZip();
                this.resourceZip.FromJson(config.Read("questionResourceZip"));
            }

            // An unknown questionType leaves template null, and BuildTree then logs a warning
            // instead of adding an action.
            switch (attributes.GetStringValue("questionType"))
            {
                case "CHOICE":
                    this.template = new ChoiceQuestionTemplate(config);
                    break;
                case "SCALE":
                    this.template = new AssessQuestionTemplate(config);
                    break;
                case "CONNECT":
                    this.template = new WireQuestionTemplate(config);
                    break;
                case "DRAG":
                    this.template = new DragQuestionTemplate(config);
                    break;
                case "COMPLETION":
                    this.template = new CompletionQuestionTemplate(config);
                    break;
                case "RECORD":
                    this.template = new RecordQuestionTemplate(config);
                    break;
                case "CUSTOM":
                    this.template = CustomQuestionTemplate.CreateTemplate(config);
                    break;
                case "SURVEY":
                    this.template = new SurveyQuestionTemplate(config);
                    break;
                case "PYTHON":
                    this.template = PythonQuestionTemplate.CreateTemplate(config);
                    break;
                case "TYPING":
                    this.template = new TypingGameTemplate(config);
                    break;
                case "CPP":
                    {
                        // Takes the new C++ template only when questionItem.version equals
                        // CppNewConstDefine.Version. A missing questionItem or version falls back
                        // to the older template.
                        IConfig infoConfig = config.Read("questionItem");
                        string projectExtendJson = "";
                        if (infoConfig != null)
                        {
                            if (infoConfig.Has("version"))
                            {
                                projectExtendJson = infoConfig.ReadString("version");
                            }
                        }
                        if (!string.IsNullOrEmpty(projectExtendJson)  && projectExtendJson == CppNewConstDefine.Version)
                        {
                            this.template = Dravilix.Morton3D.Player.CppNew.CPPNewQuestionTemplate.CreateTemplate(config);
                        }
                        else
                        {
                            this.template = Dravilix.Morton3D.Player.CPP.CPPQuestionTemplate.CreateTemplate(config);
                        }    
                    }
                    break;
                case "DEBUG":
                    this.template = new DebugQuestionTemplate(config);
                    break;
                case "READCODE":
                    this.template = new ProgramReadingTemplate(config);
                    break;
                case "FINDERROR":
                    this.template = new FindErrorTemplate(config);
                    break;
                default:
                    break;
            }
            if (config.Has("rightDownCoordinate") && !config.isNull("rightDownCoordinate"))
            {
                RightDownPos = new Vector2Int(config.Read("rightDownCoordinate").ReadInt("x"), config.Read("rightDownCoordinate").ReadInt("y"));
            }
            IsSkip = false;
        }
        private long _ideActionContentVersion = 0;

        public long IdeActionContentVersion { get => _ideActionContentVersion; set => _ideActionContentVersion = value; }
        /// <summary>
        /// Adds the begin action first and then the template's action. The template checks run in
        /// order and the first match wins. QuestionTemplate's CreateActiono takes errorCount before
        /// player, unlike the others.
        /// </summary>
        public virtual void BuildTree(IPlayer player, BehaviorTreeBuilder builder, bool isHomework, int errorCount,
            Action<EventBuilder.EventType> snapshotHandle)
        {
            _snapshotHandle = snapshotHandle;
            IsSkip=false;
            builder.Do(new QuestionBeginAction(player, this));
            if (this.template is QuestionTemplate)
            {
                builder.Do(((QuestionTemplate)this.template).CreateActiono(this, errorCount, player));
            }
            else if (this.template is CustomQuestionTemplate)
            {
                builder.Do(((CustomQuestionTemplate)this.template).CreateAction(this, player, errorCount));
            }
            else if (this.template is CodeQuestionTemplate)
            {
                builder.Do(((CodeQuestionTemplate)this.template).CreateAction(this, player, errorCount));
            }
            else if (this.template is MiniGameTemplate)
            {
                builder.Do(((MiniGameTemplate)this.template).CreateAction(this, player, errorCount));
            }
            else
            {
                MortonLog.Warn("Question.BuildTree(): unknown type {0}", attributes.GetStringValue("questionType"));
            }
        }

        /// <summary>
        /// Does the same as the builder overload, adding the nodes as children of parentNode.
        /// </summary>
        public virtual void BuildTree(IPlayer player, ParentNode parentNode, int errorCount,
            Action<EventBuilder.EventType> snapshotHandle)
        {
            _snapshotHandle = snapshotHandle;
            IsSkip=false;
            parentNode.AddChild(new QuestionBeginAction(player, this));
            if (this.template is QuestionTemplate)
            {
                parentNode.AddChild(((QuestionTemplate)this.template).CreateActiono(this, errorCount, player));
            }
            else if (this.template is CustomQuestionTemplate)
            {
                parentNode.AddChild(((CustomQuestionTemplate)this.template).CreateAction(this, player, errorCount));
            }
            else if (this.template is CodeQuestionTemplate)
            {
                parentNode.AddChild(((CodeQuestionTemplate)this.template).CreateAction(this, player, errorCount));
            }
            else if (this.template is MiniGameTemplate)
            {
                parentNode.AddChild(((MiniGameTemplate)this.template).CreateAction(this, player, errorCount));
            }
            else
            {
                MortonLog.Warn("Question.BuildTree(): unknown type {0}", attributes.GetStringValue("questionType"));
            }
        }

        /// <summary>
        /// Homework in edit mode records nothing. Every other commit stamps timing (except draft
        /// restores), appends the answer and updates IsRight. Then only AutoSave, Answering,
        /// QuestionEnd and other typed events, never None or UpdateDraft, go on to snapshots and
        /// reports.
        /// </summary>
        public void CommitAnswer(IQuestionAnswer answer, EventBuilder.EventType type = EventBuilder.EventType.None)
        {
            if (this.template != null && this.template.editHomework)
            {
                return;
            }
            if (type != EventBuilder.EventType.UpdateDraft)
            {
                // The answer's span runs from the previous answer start to now. Afterwards both
                // answer clocks restart, so the next answer measures from this commit.
                SetValidCostTime();
                answer.BeginTime = _answerStartTimestamp;
                answer.CostSec = TimeUtil.GetActiveTimeCostMillisecond(_answerStartTimeActivty);
                answer.Timestamp = this._answerStartTimestamp = TimeUtil.GetTimestampMillisecond();
                _answerStartTimeActivty = TimeUtil.GetActiveTimeSecond();
            }
            _answers.Add(answer);
            
            this.IsRight = answer.IsRight;
            if (_answers.Count == 1)
            {
                // Overrides the setter's result for the first answer. Any positive state, skip
                // included, marks it first-right, and a wrong first answer clears the flag.
                this.IsFirstRight = answer.IsRight > 0;
            }
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (type != EventBuilder.EventType.None && type != EventBuilder.EventType.UpdateDraft)
            {
                if (answer.IsCompleted && type != EventBuilder.EventType.QuestionEnd)
                {
                    _snapshotHandle?.Invoke(type);
                }
                // Inside an examination, these events send the pre notification, report an
                // AutoSave event with the question-end data, then send the later notification, in
                // that order.
                if ((type == EventBuilder.EventType.AutoSave || type == EventBuilder.EventType.Answering || type == EventBuilder.EventType.QuestionEnd) && courseProxy.LearningProxy.ActionObject is Examination)
                {
                    NeedCommitIDEActionAnswer(answer, false);

                    UnityEngine.Debug.LogFormat("zhangsan--- send cal question end when question commit answer {0}", type.ToString());
                    courseProxy.LearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.AutoSave, EventBuilder.MortonObjectType.Question, id, EventBuilder.MortonObjectType.CalculusBoard, courseProxy.LearningProxy.ActionObject.SourceId, GetQuestionEndData()));
                    NeedCommitIDEActionAnswer(answer, true);
                }


            }
            // Every commit except a draft restore is tracked with the answer JSON and whether the
            // question now counts as right.
            if (type != EventBuilder.EventType.UpdateDraft)
            {
                string json = answer.ToEventAnswerJson().ToJson();
                courseProxy.LearningProxy.TrackMortonQuestionAnswerSubmitEvent(json, this.IsRight > 0);
            }
        }

        /// <summary>
        /// Picks the pre or later IDE report notification by isLater and always returns true.
        /// </summary>
        public bool NeedCommitIDEActionAnswer(IQuestionAnswer answer, bool isLater)
        {
            bool ret = true;

            string method = isLater ? "EVT_IDE_IDE_REPORT_LATER" : "EVT_IDE_IDE_REPORT_PRE";
            VeryFacade.Instance.SendNoLogNotificationImmediately(method);
            return ret;
        }
        public bool IsCppOrPythonAnswer(IQuestionAnswer answer)
        {
            return answer is Dravilix.Morton3D.Player.CppNew.CppNewQuestionAnswer || answer is Dravilix.Morton3D.Player.CPP.CppQuestionAnswer || answer is PythonSoftAnswer;
        }

        /// <summary>
        /// Clears the behavior info and answers, then restarts every clock and clears the click
        /// counts.
        /// </summary>
        public void ResetAll()
        {
            behaviorInfo = null;
            ResetAnswer();
            ResetTime(true);
        }

        /// <summary>
        /// Writes the field directly, bypassing the setter, so a right state can be cleared here.
        /// </summary>
        public void ResetAnswer()
        {
            _isRight = 0;
            _answers.Clear();
        }

        /// <summary>
        /// With updateStart, the question clocks restart and the click counts clear. The per-answer
        /// clocks always restart. SetValidCostTime then runs, so right after a full reset
        /// ValidCostTime is close to 0.
        /// </summary>
        public void ResetTime(bool updateStart = true)
        {
            if (updateStart)
            {
                this.StartTimeActivity = TimeUtil.GetActiveTimeSecond();
                this.StartTimestamp = TimeUtil.GetTimestampMillisecond();
                this.FeedbackClickCount = 0;
                this.AnalyzeClickCount = 0;
            }
            this._answerStartTimestamp = TimeUtil.GetTimestampMillisecond();
            this._answerStartTimeActivty = TimeUtil.GetActiveTimeSecond();
            SetValidCostTime();
        }
        /// <summary>
        /// ValidCostTime is active milliseconds since the question started, and EndTimestamp is
        /// now. CommitAnswer and ResetTime both refresh them.
        /// </summary>
        public void SetValidCostTime()
        {
            this.ValidCostTime = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity);
            this.EndTimestamp = TimeUtil.GetTimestampMillisecond();
        }

        /// <summary>
        /// Walks the answers from newest to oldest, skipping incomplete ones when mustComplete is
        /// set, and reports only the first one found, so answerList holds at most one entry. For
        /// example, with [A complete, B incomplete], true reports A and false reports B.
        /// </summary>
        public JsonData QuestionData(bool mustComplete = true)
        {
            var questionData = new JsonData()
            {
                ["id"] = this.id,
                ["isRight"] = this.IsRight,
                ["difficulty"] = attributes.GetIntValue("difficulty"),
                ["beginTime"] = this.StartTimestamp,
                ["costSec"] =this.ValidCostTime,
                ["timestamp"] = this.EndTimestamp,
                ["type"] = this.attributes.GetStringValue("questionType") == "CUSTOM" ? ("CUSTOM:" + this.template.name) : this.attributes.GetStringValue("questionType"),
            };
            if (this.behaviorInfo != null)
            {
                var behaviorInfoObj = this.behaviorInfo.ToJson();
                if (behaviorInfoObj.Keys.Count > 0)
                {
                    questionData["behaviorInfo"] = behaviorInfoObj;
                }
            }
            // title always holds one entry: the stem, or an empty string. A hardware Scratch
            // answer replaces that entry with its own title.
            questionData["title"] = new JsonData();
            questionData["title"].SetJsonType(JsonType.Array);
            if (!string.IsNullOrEmpty(stem))
            {
                questionData["title"].Add(stem);
            }
            else
            {
                questionData["title"].Add("");
            }
            
            // Defaults to 0. Custom and code templates set it from their own flag, and a debug
            // template fills its own fields instead.
            questionData["isHomework"] = 0;
            questionData["source"] =  this.isRecommend ? 1 : 0;
            if(this.template is CustomQuestionTemplate)
            {
                CustomQuestionTemplate t = (CustomQuestionTemplate)this.template;
                questionData["isHomework"] = t.IsHomework ? 1 : 0;
            }
            else if (this.template is CodeQuestionTemplate)
            {
                CodeQuestionTemplate t = (CodeQuestionTemplate)this.template;
                questionData["isHomework"] = t.IsHomework ? 1 : 0;
            }
            else if (this.template is DebugQuestionTemplate)
            {
                DebugQuestionTemplate t = (DebugQuestionTemplate)this.template;
                t.FillQuestion(questionData);
            }
            questionData["answerList"] = new JsonData();
            questionData["answerList"].SetJsonType(JsonType.Array);
            
            int i = _answers.Count - 1;
            for (; i >= 0; --i)
            {
                if (mustComplete && (!_answers[i].IsCompleted))
                    continue;

                var answer = _answers[i];
                JsonData answerData;

                if(IsCppOrPythonAnswer(answer))
                {
                    BaseQuestionAnswer cppOrPythonAnswer = answer as BaseQuestionAnswer;
                    // For C++ and Python answers, isRight reports SKIP when IsSkip is set.
                    // Homework answers also write their homework fields into questionData.
                    questionData["isRight"] = IsSkip? (int)BaseQuestionAnswer.RESULT_STATE.SKIP : this.IsRight;

                    if (cppOrPythonAnswer.IsHomework)
                    {
                        cppOrPythonAnswer.CommitHomework(questionData, cppOrPythonAnswer.ToHomework(), cppOrPythonAnswer.QuestionType,id);
                    }                    
                }
                else if (answer is AssessQuestionAnswer)
                {
                    var assessAnswer = answer as AssessQuestionAnswer;
                    questionData["state"] = assessAnswer.IsCompleted ? 1 : 0;
                }

                else if (answer is HeardwareScratchMortonAnswer)
                {
                    questionData["title"].Clear();
                    questionData["title"].Add((answer as HeardwareScratchMortonAnswer).Title);
                }
                answerData = answer.ToEventCommonJson(FeedbackClickCount, AnalyzeClickCount);
                if (IsCppOrPythonAnswer(answer))
                {
                    answerData["isRight"] = IsSkip ? (int)BaseQuestionAnswer.RESULT_STATE.SKIP : this.IsRight;
                }
                answerData["answer"] = new JsonData();
                answerData["answer"].SetJsonType(JsonType.Array);
                answerData["answer"].Add(answer.ToEventAnswerJson());
                // An errorInfo longer than 1200 characters is cut to its first 1200.
                if (answerData.ContainsKey("errorInfo"))
                {
                    var info = answerData["errorInfo"].ToString();
                    if (info.Length > 1200)
                        answerData["errorInfo"] = info.Substring(0, 1200);
                }
                questionData["answerList"].Add(answerData);

                break;
            }
            // stepList is always sent as an empty array.
            questionData["stepList"] = new JsonData();
            questionData["stepList"].SetJsonType(JsonType.Array);
            if(this.template is TypingGameTemplate)
            {
                TypingGameTemplate typingGame = (TypingGameTemplate)this.template;
                if (typingGame.IsNewTypingGame)
                {
                    questionData["gameType"] = "ELF";
                }
            }

            // The gold proxy adds its own fields to the finished object before it is returned.
            var goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
            goldProxy.FillGoldEventParams(this, questionData);

            return questionData;
        }

        /// <summary>
        /// costSec here is active time since the question started, read fresh instead of from
        /// ValidCostTime. The nested question data passes false, so the latest answer is reported
        /// whether or not it is complete.
        /// </summary>
        public JsonData GetQuestionEndData()
        {
            var endData = new JsonData()
            {
                ["costSec"] =  TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity),
                ["isRight"] = this.IsRight,
                ["difficulty"] = attributes.GetIntValue("difficulty"),
                ["businessKey"] = this.examination.key,
                ["businessType"] =this.examination.attributes.GetStringValue("writeCheckpointType"),
            };
            endData["question"] = this.QuestionData(false);
            return endData;
        }

        /// <summary>
        /// Holds only the business key and type of the examination.
        /// </summary>
        public JsonData GetQuestionBeginData()
        {
            var endData = new JsonData()
            {
                ["businessKey"] = this.examination.key,
                ["businessType"] = this.examination.attributes.GetStringValue("writeCheckpointType")
            };
            return endData;
        }

        //解析草稿数据
        public void ParseDraftData(JsonData questionData)
        {
            // Clears the answers, takes isRight from the draft and rebuilds only the last saved
            // answer through the template. Answers outside SCALE and CUSTOM are marked complete.
            // The answer is committed as UpdateDraft, so no timing, snapshot or report happens,
            // but CommitAnswer's IsRight replaces the draft value unless the draft was right and
            // the answer is a skip.
            try
            {
                ResetAnswer();
                IsRight = (int)questionData["isRight"];
                if (questionData["answerList"].Count > 0)
                {
                    JsonData jsData = questionData["answerList"][questionData["answerList"].Count - 1];
                    IQuestionAnswer answer = template.BuildAnswerFromJson(jsData);
                    if (answer != null)
                    {
                        if (this.QuestionType != "SCALE" && this.QuestionType != "CUSTOM")
                        {
                            answer.IsCompleted = true;
                        }
                        CommitAnswer(answer, EventBuilder.EventType.UpdateDraft);
                    }
                }
            }
            catch (Exception e)
            {
                HotLogger.Error("ParseDraftData Exception: " + e.Message);
                // Any exception, including a missing key, leaves no answers. The IsRight read from
                // the draft may remain.
                ResetAnswer();
            }
        }

        /// <summary>
        /// StartTimeActivity is the active-time clock in seconds. StartTimestamp and EndTimestamp
        /// are in milliseconds.
        /// </summary>
        public float StartTimeActivity { get; set; }
        public long StartTimestamp { get; set; }
        public long EndTimestamp { get; set; }

        /// <summary>
        /// These are the per-answer clocks, restarted by ResetTime and after each timed commit.
        /// </summary>
        private float _answerStartTimeActivty;
        private long _answerStartTimestamp;
        /// <summary>
        /// Cleared by FromConfig and BuildTree, and read by QuestionData for C++ and Python
        /// answers.
        /// </summary>
        public bool IsSkip { get; set; }

        /// <summary>Where this question stands in its paper, as the tracking reads it.</summary>
        public PaperPosition commonInfo = new PaperPosition();

        /// <summary>Where this question's source lies, as the error tracking reads it.</summary>
        public SourceInfo content = new SourceInfo();

        /// <summary>The question's place in its paper: the first-level index and its own index.</summary>
        public class PaperPosition
        {
            public int firstQuestionIndex;
            public int questionIndex;
        }

        /// <summary>The address of the question's source.</summary>
        public class SourceInfo
        {
            public string url;
        }
    }
}
