/*
 * Runs one exam paper screen, both for answering and, when appProxy.isExamAnalyzeMode is set, for
 * reviewing answers. OnCreate binds the FairyGUI children and click handlers. OnRegister reads the
 * paper data, orders the questions by type and picks a starting question. Every question switch
 * goes through the CurQuestion setter: it closes timing on the outgoing question, sets the
 * prev/next button page and calls RefreshQuestion, which rebuilds questionContent. Navigation and
 * leave handlers call ConfrimAnswer first so the current answer is saved, and OnSubmit commits
 * through the AppProxy before showing result popups. ExamPaperQuestionItem wraps one numbered
 * question cell with a selected controller and a state controller.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Player;
using PureMVC.Interfaces;
using PureMVC.Patterns.Mediator;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("ExamPaper.Exam")]
    public class ExamPaperMediator : VeryMediator
    {
        #region 自动生成的代码

        /// <summary>
        /// Container named "question_panel". Most question controls, the two content views and the
        /// "answer_state" and "button_state" controllers are looked up under it rather than under
        /// the root view.
        /// </summary>
        private GComponent questionControllPanel;
        private GComponent questionContentView;
        /// <summary>
        /// Content container used only by programming questions. Questions with a QuestionTemplate
        /// render into questionContentView instead, which is hidden while a programming question is
        /// shown.
        /// </summary>
        private GComponent programScrachquestionContentView;
        private Controller answerStateController;
        /// <summary>
        /// Page index 1 is chosen on mobile platforms and 0 everywhere else; see OnCreate.
        /// </summary>
        private Controller mPlatformController;
        public Controller barStateController;
        public Controller mobileButtonStateController;

        //默认UI
        private GLoader questionBgLoader;
        private GTextField mTitle;
        private GLoader mClose;
        private GComponent mNavBarView;
        private GButton btnNext;
        private GButton btnLast;
        private GTextField scaleQuestionProgressTitle;
        private GTextField scaleQuestionProgress;
        private GProgressBar scaleQuestionBar;
        private GButton btnStartProgramming;
        private GButton btnModify;
        private GButton btnVideoAnswer;
        private GButton btnCorrectAnswer;
        private GButton btnArrow;
        private GButton btnMyCode;
        public GButton btnSubmit;
        public GButton btnSubmitAhead;
        public Controller isAssessState;
        public GButton btnRedo;

        #endregion

        public override string MediatorName => "ExamPaperMediator";

        /// <summary>
        /// Renderer for the question being shown. It is disposed and replaced on every refresh,
        /// disposed before entering the IDE, and null in between, so OnUpdate and the notification
        /// handlers check it before use.
        /// </summary>
        private ExamQuestionContent questionContent;

        private ExamPaperData mPaperData;

        //试卷所有题目数据
        private List<Question> sortedQuestions = new List<Question>();

        //当前题目
        private Question mCurQuestion;
        /// <summary>
        /// Position of mCurQuestion in sortedQuestions. The CurQuestion setter refreshes it, and
        /// the prev/next handlers step it before assigning.
        /// </summary>
        private int curQuestionIndex;

        private ExamAnswerNavBar mNavBar;
        public ExamAnswerNavBar NavBar => mNavBar;

        /// <summary>
        /// Taken from the facade in OnCreate. It supplies the exam question data, the mode flags
        /// and the event-reporting calls used throughout.
        /// </summary>
        private AppProxy appProxy;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            #region 自动生成的代码
            questionControllPanel = ViewComponent.GetChild("question_panel").asCom;
            btnNext = questionControllPanel.GetChild("btn_down").asButton;
            scaleQuestionProgressTitle = questionControllPanel.GetChild("progresstitle").asTextField;
            scaleQuestionProgress = questionControllPanel.GetChild("progress").asTextField;
            scaleQuestionBar = questionControllPanel.GetChild("progressBar").asProgress;
            btnLast = questionControllPanel.GetChild("btn_up").asButton;
            btnStartProgramming = questionControllPanel.GetChild("btn_startProgram").asButton;
            btnModify = questionControllPanel.GetChild("btn_modiflyOpus").asButton;
            btnVideoAnswer = questionControllPanel.GetChild("btn_videoAnswer").asButton;
            btnArrow = questionControllPanel.GetChild("btn_arrow").asButton;
            btnCorrectAnswer = questionControllPanel.GetChild("btn_CorrentAnswer").asButton;
            btnMyCode = questionControllPanel.GetChild("btn_MyCode").asButton;
            questionContentView = questionControllPanel.GetChild("content").asCom;
            programScrachquestionContentView = questionControllPanel.GetChild("program_content").asCom;
            answerStateController = questionControllPanel.GetController("answer_state");
            // Starts on the None answer state; RefreshQuestion resets it to None for each
            // question.
            answerStateController.SetSelectedPage(AnswerState.None.ToString());
            mPlatformController = ViewComponent.GetController("platform");
            btnSubmit = ViewComponent.GetChild("btn_submit").asButton;
            isAssessState = ViewComponent.GetController("is_assess");
            btnSubmitAhead = ViewComponent.GetChild("btn_submit_ahead").asButton;
            btnRedo = ViewComponent.GetChild("btn_redo").asButton;
            barStateController = ViewComponent.GetController("bar_state");
            mobileButtonStateController = ViewComponent.GetController("button_state");

            //默认UI
            questionBgLoader = questionContentView.GetChild("questionBgLoader").asLoader;
            mTitle = ViewComponent.GetChild("title").asTextField;
            mClose = ViewComponent.GetChild("close").asLoader;
            // Set replaces any earlier click handler, while the Add calls below append to the
            // existing ones.
            mClose.onClick.Set(OnBackClick);
            mNavBarView = ViewComponent.GetChild("nav_bar").asCom;
            answerStateController = questionControllPanel.GetController("answer_state");

            #endregion

            mPlatformController.SetSelectedIndex(UnityEngine.Application.isMobilePlatform ? 1 : 0);

            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // The nav bar receives this mediator, its view, a callback for jumping to a question
            // number and the submit callback. The submit, submit-ahead and redo buttons are routed
            // to the nav bar's own handlers.
            mNavBar = new ExamAnswerNavBar(this, mNavBarView, OnQuestionNumClick, OnSubmit);
            btnNext.onClick.Add(OnNextQuestionClick);
            btnLast.onClick.Add(OnLastQuestionClick);
            btnStartProgramming.onClick.Add(OnStartProgrammingClick);
            btnMyCode.onClick.Add(OnMyCodeClick);
            btnModify.onClick.Add(OnModifyClick);
            btnCorrectAnswer.onClick.Add(OnCorrectAnswerClick);
            btnVideoAnswer.onClick.Set(OnVideoAnswerClick);
            btnSubmit.onClick.Add(mNavBar.OnSubmitClick);
            btnSubmitAhead.onClick.Add(mNavBar.OnSubmitClick);
            btnRedo.onClick.Add(mNavBar.OnRedoClick);
            // The arrow asks the current content to scroll further down. OnUpdate hides the arrow
            // once the pane reaches the bottom.
            btnArrow.onClick.Set(() =>
            {
                questionContent.ScroolDown(20, true);
            });
        }

        public override void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            base.OnRegister(args);

            try
            {
                mNavBar.OnRegister();

                if (args != null)
                {
                    // The first argument is cast to ExamPaperData. The rest of registration relies
                    // on mPaperData being set.
                    mPaperData = (ExamPaperData)args[0];
                }

                // Compares the stored creation time of the last checked paper with this unit
                // user's createTime, and stores the newer value under NewPaperKey. Example: stored
                // 100 and createTime 200 saves "200"; on the next registration 200 < 200 is false
                // and nothing is written.
                var isReAnswer = appProxy.GetLastCheckPaperCreateTime() < mPaperData.unitUser.createTime;
                if (isReAnswer)
                {
                    appProxy.SaveLocalData(appProxy.NewPaperKey, mPaperData.unitUser.createTime.ToString());
                }

                mTitle.text = mPaperData.unitInfo.name;

                Log.Info("[ExamPaper]进入试卷 courseid=" + mPaperData.courseId);

                SortQuestionData();

                // With no supported questions, no question is selected and the nav bar is not
                // refreshed.
                if (sortedQuestions.Count > 0)
                {
                    // A positive navigateExamQuestionId jumps straight to that question. Otherwise
                    // a starting question is chosen below, defaulting to the first one.
                    if (appProxy.navigateExamQuestionId > 0)
                    {
                        Log.Info($"[ExamPaper] {MediatorName} NavToQuestion appProxy.navigateExamQuestionId={appProxy.navigateExamQuestionId}");
                        NavToQuestion();
                    }
                    else
                    {
                        var tempQuestion = sortedQuestions[0];

                        // In answering mode this resumes at the first unfinished question. A scale
                        // question counts as unfinished until its last answer is completed, and
                        // any other question counts as unfinished until it has an answer. If every
                        // question is done, the first question stays selected.
                        if (!appProxy.isExamAnalyzeMode)
                        {
                            foreach (var question in sortedQuestions)
                            {
                                if (IsScaleQuestion(question))
                                {
                                    if (question.HasAnswer && question.LastAnswer.IsCompleted)
                                    {
                                        continue;
                                    }
                                    tempQuestion = question;
                                    break;
                                }
                                else if (!question.HasAnswer)
                                {
                                    tempQuestion = question;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // In analysis mode scale questions are skipped. SortQuestionData
                            // already leaves them out in this mode, so this normally lands on the
                            // first entry.
                            foreach (var question in sortedQuestions)
                            {
                                if (IsScaleQuestion(question))
                                {
                                    continue;
                                }
                                else
                                {
                                    tempQuestion = question;
                                    break;
                                }
                            }
                        }

                        CurQuestion = tempQuestion;
                    }

                    mNavBar.Refresh(mPaperData, CurQuestion);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            // Detached again in OnRemove.
            AppModule.onUpdate += OnUpdate;
        }

        /// <summary>
        /// Forwards each frame to the content's own Update. Every 30th frame it also re-evaluates
        /// the arrow: the arrow is shown only while the scroll pane is not at the bottom and the
        /// question is not a scale question.
        /// </summary>
        private void OnUpdate()
        {
            //QuestionContent 内带了 Update 函数
            if (questionContent != null)
            {
                questionContent.Update();
                if (Time.frameCount % 30 == 0)
                {
                    btnArrow.visible = !questionContentView.scrollPane.isBottomMost && !IsScaleQuestion(mCurQuestion);
                }
            }
        }

        /// <summary>
        /// Only these names are delivered to HandleNotification.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            return new string[] { "APP_STATE_PAUSE", "EVT_VIDEO_PLAYED", "EVT_AUDIO_PLAYED", "APP_PAUSE", "APP_RESUME" };
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);

            switch (notification.Name)
            {
                case "EVT_PYTHON_IDE_LOAD_SUCCESS":
                    break;
                case "APP_STATE_PAUSE":
                    break;
                // App pause pauses both audio and video. The empty URL is passed to PauseVideo as
                // is.
                case "APP_PAUSE":
                    if (questionContent != null)
                    {
                        questionContent.PuaseAudio();
                        questionContent.PauseVideo("");
                    }
                    break;
                case "APP_RESUME":
                    if (questionContent != null)
                    {
                        questionContent.ResumeAudio();
                        questionContent.ResumeVideo();
                    }
                    break;
                // The notification body, when present, is taken as a URL string and handed to both
                // StopAudio and PauseVideo. A missing body becomes an empty string. The audio case
                // below does the same.
                case "EVT_VIDEO_PLAYED":
                    if (questionContent != null)
                    {
                        string url = notification.Body == null ? "" : (string)notification.Body;
                        questionContent.StopAudio(url);
                        questionContent.PauseVideo(url);
                    }
                    break;
                case "EVT_AUDIO_PLAYED":
                    if (questionContent != null)
                    {
                        string url = notification.Body == null ? "" : (string)notification.Body;
                        questionContent.StopAudio(url);
                        questionContent.PauseVideo(url);
                    }
                    break;
            }
        }

        /// <summary>
        /// Teardown unloads the current question's analysis sound, removes the nav bar, detaches
        /// the per-frame hook and disposes the content.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            base.OnRemove();

            UnLoadQuestionSound();

            mNavBar.OnRemove();
            AppModule.onUpdate -= OnUpdate;
            if (questionContent != null)
            {
                questionContent.Dispose();
                questionContent = null;
            }
        }

        #region 内部实现

        /// <summary>
        /// Groups questions by the "questionType" attribute. Types outside the listed cases are
        /// logged and dropped. Example: COMPLETION, CHOICE, PYTHON, SCALE becomes CHOICE, SCALE,
        /// COMPLETION, PYTHON, and in analysis mode becomes CHOICE, COMPLETION, PYTHON.
        /// </summary>
        private void SortQuestionData()
        {
            sortedQuestions.Clear();

            List<Question> choiceQuestions = new List<Question>();
            List<Question> scaleQuestions = new List<Question>();
            List<Question> completionQuestions = new List<Question>();
            List<Question> customQuestions = new List<Question>();

            foreach (var question in appProxy.ExamMortonData.Questions)
            {
                switch (question.attributes.GetStringValue("questionType"))
                {
                    case "CHOICE":
                        choiceQuestions.Add(question);
                        break;
                    case "SCALE":
                        scaleQuestions.Add(question);
                        break;
                    case "COMPLETION":
                        completionQuestions.Add(question);
                        break;
                    case "PYTHON":
                    case "CUSTOM":
                        customQuestions.Add(question);
                        break;
                    default:
                        Log.Error("unsupport question!");
                        break;
                }
            }

            if (choiceQuestions.Count > 0)
            {
                sortedQuestions.AddRange(choiceQuestions);
            }

            if (scaleQuestions.Count > 0 && !appProxy.isExamAnalyzeMode)
            {
                sortedQuestions.AddRange(scaleQuestions);
            }

            if (completionQuestions.Count > 0)
            {
                sortedQuestions.AddRange(completionQuestions);
            }

            if (customQuestions.Count > 0)
            {
                sortedQuestions.AddRange(customQuestions);
            }
        }

        /// <summary>
        /// Linear search by id. If the id is not in sortedQuestions, the error is logged and the
        /// first question is used instead. The only caller runs it when the list is non-empty.
        /// </summary>
        private void NavToQuestion()
        {
            var contain = false;
            foreach (var q in sortedQuestions)
            {
                if (q.id == appProxy.navigateExamQuestionId)
                {
                    contain = true;
                    CurQuestion = q;
                    break;
                }
            }
            if (!contain)
            {
                Log.Error("ExamPaperMediator can not found nav questionId=" + appProxy.navigateExamQuestionId);
                CurQuestion = sortedQuestions[0];
            }
        }

        /// <summary>
        /// Floating prompt anchored to the video answer button. It exists only while a programming
        /// question with an analysis video is shown in analysis mode.
        /// </summary>
        ExamPaperVideoFloatUI _videoFloatUI;
        /// <summary>
        /// Static, so once the prompt is clicked or closed it stays suppressed for later mediator
        /// instances. Leaving from analysis mode in BackConfirm resets it.
        /// </summary>
        private static bool _isCloseVideoFloat = false;

        /// <summary>
        /// Rebuilds the view for mCurQuestion. The old content is disposed, the scale progress
        /// widgets are shown only for scale questions, and a template or programming renderer is
        /// created depending on the question's template type.
        /// </summary>
        private void RefreshQuestion()
        {
            var showAnswer = appProxy.isExamAnalyzeMode;

            if (questionContent != null)
            {
                questionContent.Dispose();
                questionContent = null;
            }

            scaleQuestionProgressTitle.visible = IsScaleQuestion(mCurQuestion);
            scaleQuestionProgress.visible = IsScaleQuestion(mCurQuestion);
            scaleQuestionBar.visible = IsScaleQuestion(mCurQuestion);

            //内容题
            if (mCurQuestion.template is QuestionTemplate templ)
            {
                if (_videoFloatUI != null)
                {
                    _videoFloatUI.Dispose();
                    _videoFloatUI = null;
                }

                questionContentView.visible = true;
                answerStateController.SetSelectedPage(AnswerState.None.ToString());
                // Touch scrolling is switched off for SCALE questions.
                questionContentView.scrollPane.touchEffect = mCurQuestion.QuestionType != "SCALE";
                questionContent = templ.CreateExamQuestionContent(questionContentView, mCurQuestion, showAnswer ? EQuestionContentMode.ExamAnswer : EQuestionContentMode.ExamQuestion);
            }
            //编程题
            else
            {
                questionContentView.visible = false;
                // The video answer button appears only when the question has an analysis video and
                // the screen is in analysis mode. The same condition gates the floating prompt
                // below.
                btnVideoAnswer.visible = (mCurQuestion.analyze != null && mCurQuestion.analyze.video != null) && showAnswer;
                answerStateController.SetSelectedPage(AnswerState.None.ToString());

                if ((mCurQuestion.analyze != null && mCurQuestion.analyze.video != null) && showAnswer)
                {
                    if (_videoFloatUI == null)
                    {
                        // The prompt is created at most once while it is alive, and not at all
                        // after the user has dismissed it. Each of its callbacks reports a click
                        // label, disposes the prompt and sets the static flag.
                        if (!_isCloseVideoFloat)
                        {
                            _videoFloatUI = new ExamPaperVideoFloatUI(btnVideoAnswer);
                            _videoFloatUI.SetClickBgCallBack(() =>
                            {
                                appProxy.SendProgrammingQuestionAnalyzeVideoGuideClickEvent(mPaperData, "引导弹窗");

                                OnVideoFloatClick();
                                _videoFloatUI.Dispose();
                                _videoFloatUI = null;

                                _isCloseVideoFloat = true;
                            });

                            _videoFloatUI.SetClickCloseCallBack(() =>
                            {
                                appProxy.SendProgrammingQuestionAnalyzeVideoGuideClickEvent(mPaperData, "关闭按钮");

                                _videoFloatUI.Dispose();
                                _videoFloatUI = null;
                                _isCloseVideoFloat = true;
                            });

                            appProxy.SendProgrammingQuestionAnalyzeVideoGuideShowEvent(mPaperData);
                        }
                    }
                }
                else
                {
                    if (_videoFloatUI != null)
                    {
                        _videoFloatUI.Dispose();
                        _videoFloatUI = null;
                    }
                }

                // pauseAudioAutoPlay is passed to this one renderer and then cleared, so it
                // affects only the next programming question shown.
                questionContent = new ProgrammingExamQuestionContent(appProxy, appProxy.myWorksShowExamDataDict, mPaperData, programScrachquestionContentView, mCurQuestion, showAnswer ? EQuestionContentMode.ExamAnswer : EQuestionContentMode.ExamQuestion, appProxy.pauseAudioAutoPlay);
                appProxy.pauseAudioAutoPlay = false;
            }
            // In analysis mode, every display of a question increments its AnalyzeClickCount.
            if (showAnswer)
            {
                mCurQuestion.AnalyzeClickCount++;
            }

            // Each new question starts scrolled to the top. The background stays hidden unless the
            // question provides one.
            questionContentView.scrollPane.SetPercY(0, false);
            questionBgLoader.visible = false;

            if (questionContent != null)
            {
                // The callback is attached before Render, so any readiness report made during
                // rendering reaches OnAnswerReady.
                questionContent.OnAnswerReady = OnAnswerReady;
                btnArrow.visible = false;
                questionContent.Render();
                if (mCurQuestion.backgroundRes != null)
                {
                    questionBgLoader.visible = true;
                    questionBgLoader.url = mCurQuestion.backgroundRes.GetResourcePath();
                }
            }
        }

        /// <summary>
        /// Disposes the content first and then sends CMD_ENTER_EXAM_STAGE synchronously with the
        /// paper, the current question and the checkAnswer flag. Only the correct-answer button
        /// passes true.
        /// </summary>
        private void EnterIDE(bool checkAnswer)
        {
            if (questionContent != null)
            {
                questionContent.Dispose();
                questionContent = null;
            }
            Facade.SendNotificationImmediately("CMD_ENTER_EXAM_STAGE", new object[] { mPaperData, CurQuestion, checkAnswer });
        }

        /// <summary>
        /// timeElapsed is in seconds and is converted to milliseconds. Example: 12.5 s elapsed with
        /// CostSecLastFinish 2000 gives costMilliSec 10500 and costMilliSecCurrent 12500, and the
        /// last argument is CostSecIncludePast + 10500.
        /// </summary>
        private void SendLearningCalculusEndEvent(bool finish)
        {
            var costMilliSec = Mathf.RoundToInt(mNavBar.timeElapsed * 1000 - appProxy.CostSecLastFinish);
            var costMilliSecCurrent = Mathf.RoundToInt(mNavBar.timeElapsed * 1000);

            appProxy.SendLearningEventExamQuit(mPaperData, finish, costMilliSec, costMilliSecCurrent, appProxy.CostSecIncludePast + costMilliSec);
        }

        #endregion

        #region 辅助属性

        /// <summary>
        /// The setter runs in a fixed order. It closes the outgoing question's video record and
        /// cost time, switches the question, resets its timer, sets the prev/next button page and
        /// finally rebuilds the view.
        /// </summary>
        private Question CurQuestion
        {
            get
            {
                return mCurQuestion;
            }
            set
            {
                // In analysis mode, ends the playback record of the outgoing question's analysis
                // video before switching.
                if (mCurQuestion != null && mCurQuestion.analyze != null && mCurQuestion.analyze.video != null && appProxy.isExamAnalyzeMode)
                {
                    string url = mCurQuestion.analyze.video.videoRes.GetURL();
                    VideoPlayRecords.inst.EndRecord(url);
                }

                if (mCurQuestion != null)
                {
                    mCurQuestion.SetValidCostTime();
                }
                mCurQuestion = value;
                // The flag passed to ResetTime is true only when the new question has no end
                // timestamp yet.
                mCurQuestion.ResetTime(mCurQuestion.EndTimestamp == 0);
                var controller = questionControllPanel.GetController("button_state");

                // Pages: "_" for a single question, "_down" for the first, "up_" for the last and
                // "up_down" otherwise. Example: with 5 questions, index 4 selects "up_". A
                // question not found in the list (IndexOf gives -1) with more than one question
                // also selects "up_down".
                curQuestionIndex = sortedQuestions.IndexOf(mCurQuestion);
                if (sortedQuestions.Count <= 1)
                {
                    controller.SetSelectedPage("_");
                }
                else if (curQuestionIndex == 0)
                {
                    controller.SetSelectedPage("_down");
                }
                else if (curQuestionIndex == sortedQuestions.Count - 1)
                {
                    controller.SetSelectedPage("up_");
                }
                else
                {
                    controller.SetSelectedPage("up_down");
                }

                RefreshQuestion();
            }
        }

        /// <summary>
        /// Unloads the analysis audio of the current question, if it has any.
        /// </summary>
        private void UnLoadQuestionSound()
        {
            if (mCurQuestion != null && mCurQuestion.analyze != null && mCurQuestion.analyze.audioUrl != null)
            {
                AudioModule.UnloadSound(mCurQuestion.analyze.audioUrl.GetResourcePath());
            }
        }

        /// <summary>
        /// In answering mode it asks for confirmation, and only the OK result (1) saves the answer,
        /// reports the exit and returns to the paper list. In analysis mode it leaves without
        /// asking and re-enables the floating video prompt for the next visit.
        /// </summary>
        private async void BackConfirm()
        {
            if (!appProxy.isExamAnalyzeMode)
            {
                var ret = await UIModule.MsgBox("确认离开吗？", "离开后会保存当前答题进度", MsgBoxType.OKCancel, "default", null);
                if (ret == 1)
                {
                    ConfrimAnswer();
                    SendLearningCalculusEndEvent(false);
                    Facade.NavigateView("PaperList.Exam");
                    appProxy.SetLearningUnit(null);
                }
            }
            else
            {
                SendLearningCalculusEndEvent(false);
                _isCloseVideoFloat = false;
                Facade.NavigateView("PaperList.Exam");
                appProxy.SetLearningUnit(null);
            }
        }

        /// <summary>
        /// Based on the raw "questionType" attribute, matching the PYTHON/CUSTOM group in
        /// SortQuestionData.
        /// </summary>
        private bool IsProgrammingQuestion(Question question)
        {
            string questionTypeStr = question.attributes.GetStringValue("questionType");
            return questionTypeStr == "CUSTOM" || questionTypeStr == "PYTHON";
        }

        private bool IsScaleQuestion(Question question)
        {
            return question.QuestionType == "SCALE";
        }

        #endregion

        /// <summary>
        /// Counts finished questions over all exam questions, not just sortedQuestions. Scale
        /// questions count when their last answer is completed. The current non-scale question
        /// counts by the ready flag passed in, and any other question counts when it has an answer.
        /// Example: 10 questions, 3 others answered and the current one ready gives 4/10.
        /// </summary>
        private void OnAnswerReady(bool ready)
        {
            var finish = 0;
            var total = 0;
            foreach (var question in appProxy.ExamMortonData.Questions)
            {
                total++;
                if (IsScaleQuestion(question))
                {
                    if (question.HasAnswer && question.LastAnswer.IsCompleted)
                    {
                        finish++;
                    }
                }
                else
                {
                    if (question == CurQuestion)
                    {
                        if (ready)
                        {
                            finish++;
                        }
                    }
                    else if (question.HasAnswer)
                    {
                        finish++;
                    }
                }
            }
            mNavBar.RefreshAnswerCount(finish, total);

            // For a scale question, progress counts the option groups that hold at least one
            // selection. Example: 8 options with 3 non-empty groups shows "3/8" and sets the bar
            // to 37.5.
            if (IsScaleQuestion(mCurQuestion))
            {
                var options = (mCurQuestion.template as AssessQuestionTemplate).options;
                var total1 = options.Length;
                var finish1 = 0;
                var answer = mCurQuestion.LastAnswer as AssessQuestionAnswer;
                if (answer != null && answer.GetOptions() != null)
                {
                    foreach (var list in answer.GetOptions())
                    {
                        if (list.Count > 0)
                        {
                            finish1++;
                        }
                    }
                }
                scaleQuestionProgress.text = string.Format("[color=#ff5000]{0}[/color]/{1}", finish1, total1);
                scaleQuestionBar.value = finish1 / (float)total1 * 100f;
            }
        }

        /// <summary>
        /// Does nothing in analysis mode. Otherwise a ready answer is auto-saved. A non-programming
        /// question that is not ready but already has an answer has its question state reset
        /// instead.
        /// </summary>
        private void ConfrimAnswer()
        {
            if (!appProxy.isExamAnalyzeMode)
            {
                if (questionContent.IsAnswerReady)
                {
                    questionContent.OnAnswer(EventBuilder.EventType.AutoSave);
                }
                else
                {
                    if (CurQuestion.HasAnswer && !IsProgrammingQuestion(CurQuestion))
                    {
                        questionContent.GetQuestion().ResetAll();
                    }
                }
            }
        }

        /// <summary>
        /// For assessment papers, the popup result 0 goes back, and 1 goes back, switches to
        /// analysis mode and requests the exam download. Other papers show the finish popup and
        /// then the result popup, which receives a retry function and the elapsed milliseconds;
        /// there, 0 goes back and 2 switches to analysis mode.
        /// </summary>
        private async void ShowResultWindow()
        {
            if (mPaperData.IsAssessment())
            {
                var ret = await Facade.ShowWindowAsync("PopupExamPaperAssessFinish.Exam", new object[] { mPaperData }, true);
                if (ret == 0)
                {
                    Facade.NavigateBack();
                }
                else if (ret == 1)
                {
                    Facade.NavigateBack();

                    appProxy.isExamAnalyzeMode = true;
                    Facade.SendNotification("CMD_DOWNLOAD_EXAM_MORTON", new object[] { mPaperData });
                }
            }
            else
            {
                await Facade.ShowWindowAsync("PopupExamPaperFinish.Exam", new object[0], true);

                // The retry function reports the user's choice. On OK it shows the loading view,
                // waits 500 ms, leaves analysis mode, clears the navigation target and re-enters
                // the exam, returning true. On cancel it returns false.
                Func<Task<bool>> retryAnswerFunc = async () =>
                {
                    var ret = await UIModule.MsgBox("", "确认重新答题吗？", MsgBoxType.OKCancel, "default", null);

                    appProxy.SendQuestionBankUnitAnswerSheetReAnswerPopupClickEvent(mPaperData, ret == 1 ? "确定" : "取消");

                    if (ret == 1)
                    {
                        VeryFacade.Instance.NavigateView("Loading.Common");
                        VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 20);

                        await FSTask.Delay(500);
                        appProxy.isExamAnalyzeMode = false;
                        appProxy.navigateExamQuestionId = -1;
                        VeryFacade.Instance.SendNotification("CMD_ENTER_EXAM_MORTON", mPaperData);
                        return true;
                    }

                    return false;
                };

                var costMilliSecIncludePast = Mathf.RoundToInt(mNavBar.timeElapsed * 1000);

                var result = await Facade.ShowWindowAsync("PopupExamPaperResult.Exam", new object[] { mPaperData, retryAnswerFunc, costMilliSecIncludePast }, true);
                if (result == 0)
                {
                    Facade.NavigateBack();
                }
                else if (result == 2)
                {
                    appProxy.isExamAnalyzeMode = true;
                    SendNotification("CMD_DOWNLOAD_EXAM_MORTON", new object[] { mPaperData });
                }
            }
        }

        //防止道具在按钮操作的同一帧消失报错
        private async void ShowLoaing()
        {
            // The popup is opened without awaiting. The success notification is sent after the
            // fixed 500 ms delay.
            Facade.ShowWindowAsync("PopupLoadingCommon.Exam", null, false);
            await FSTask.Delay(500);
            SendNotification("CMD_LOADING_COMMON_SUCCESS");
        }

        #region 点击事件

        private void OnBackClick()
        {
            BackConfirm();
        }

        /// <summary>
        /// Saves the current answer and unloads its sound before stepping. The clamp keeps the
        /// index in range, so on the first question this reselects index 0. The nav bar is
        /// refreshed after the switch.
        /// </summary>
        private void OnLastQuestionClick()
        {
            ConfrimAnswer();
            UnLoadQuestionSound();

            curQuestionIndex = Mathf.Clamp(curQuestionIndex - 1, 0, sortedQuestions.Count - 1);
            CurQuestion = sortedQuestions[curQuestionIndex];

            mNavBar.Refresh(mPaperData, CurQuestion);

            ShowLoaing();
        }

        private void OnNextQuestionClick()
        {
            ConfrimAnswer();
            UnLoadQuestionSound();

            // Same as the previous handler, stepping forward. On the last question the clamp
            // reselects the last index.
            curQuestionIndex = Mathf.Clamp(curQuestionIndex + 1, 0, sortedQuestions.Count - 1);
            CurQuestion = sortedQuestions[curQuestionIndex];

            mNavBar.Refresh(mPaperData, CurQuestion);

            ShowLoaing();
        }

        private void OnStartProgrammingClick()
        {
            EnterIDE(false);

            // Starting and modifying report the same event key and differ only in the label.
            appProxy.SendIDEQuestionAnswerClickEvent("coding_questionBank_unit_programmingQuestion_startButton_click", mPaperData, CurQuestion.id, "开始编程");
        }

        private void OnModifyClick()
        {
            EnterIDE(false);

            appProxy.SendIDEQuestionAnswerClickEvent("coding_questionBank_unit_programmingQuestion_startButton_click", mPaperData, CurQuestion.id, "修改代码");
        }

        private void OnMyCodeClick()
        {
            // In analysis mode, the URL of the work shown in the programming content is stored
            // before entering the IDE. This assumes the current content is a
            // ProgrammingExamQuestionContent.
            if (appProxy.isExamAnalyzeMode)
            {
                appProxy.CurrentMyWorkUrl = (questionContent as ProgrammingExamQuestionContent).CurrentWorkShowData?.url;
            }

            EnterIDE(false);

            appProxy.SendIDEQuestionAnswerClickEvent("coding_questionBank_unit_programmingQuestion_myCodeButton_click", mPaperData, CurQuestion.id, "");
        }

        private void OnCorrectAnswerClick()
        {
            // true asks the IDE stage to check the answer, unlike the other IDE buttons.
            EnterIDE(true);

            appProxy.SendIDEQuestionAnswerClickEvent("coding_questionBank_unit_programmingQuestion_standardAnswerButton_click", mPaperData, CurQuestion.id, "");
        }

        /// <summary>
        /// Opens the analysis video popup through the button channel and clears the content's
        /// paused URL. Using the button also dismisses the floating prompt for good, as the
        /// prompt's own close does.
        /// </summary>
        private void OnVideoAnswerClick()
        {
            appProxy.SendProgrammingQuestionAnalyzeVideoButtonClickEvent(mPaperData);

            var videoUrl = mCurQuestion.analyze.video.videoRes.GetURL();
            VeryFacade.Instance.ShowWindowAsync("PopupExamPaperVideo.Exam", new object[] { videoUrl, PopupExamPaperVideoMediator.OpenChannel.Button, mPaperData }, true);

            questionContent.curPauseUrl = "";

            if (_videoFloatUI != null)
            {
                _videoFloatUI.Dispose();
                _videoFloatUI = null;
                _isCloseVideoFloat = true;
            }
        }

        /// <summary>
        /// Same popup as the video button, opened through the Tips channel from the floating
        /// prompt.
        /// </summary>
        private void OnVideoFloatClick()
        {
            var videoUrl = mCurQuestion.analyze.video.videoRes.GetURL();
            VeryFacade.Instance.ShowWindowAsync("PopupExamPaperVideo.Exam", new object[] { videoUrl, PopupExamPaperVideoMediator.OpenChannel.Tips, mPaperData }, true);

            questionContent.curPauseUrl = "";
        }

        /// <summary>
        /// A jump from the nav bar saves the answer and switches questions. Unlike the prev/next
        /// buttons, it does not unload the sound or refresh the nav bar here.
        /// </summary>
        private void OnQuestionNumClick(Question question)
        {
            ConfrimAnswer();
            CurQuestion = question;

            ShowLoaing();
        }

        /// <summary>
        /// Saves the current answer and then commits. On success it marks the paper as submitted,
        /// zeroes the answered count, flags the answer list as answered, reports a finished exit
        /// and shows the result windows. On failure it only shows a retry message.
        /// </summary>
        private async void OnSubmit()
        {
            ConfrimAnswer();
            bool success = await appProxy.CommitHomeworkInExam();
            if (success)
            {
                mPaperData.examPaperProgress.hasSubmitted = true;
                mPaperData.examPaperProgress.answeredCount = 0;
                mPaperData.examPaperAnswerList.hasAnswer = true;

                SendLearningCalculusEndEvent(true);

                ShowResultWindow();
            }
            else
            {
                var ret = await UIModule.MsgBox("提交失败", "交卷失败了，请重新尝试吧", MsgBoxType.OK, "default", null);
            }
        }

        #endregion
    }

    /// <summary>
    /// One numbered question cell. Clicks on its icon invoke the optional callback, and the two
    /// controllers show selection and answer state.
    /// </summary>
    public class ExamPaperQuestionItem
    {
        public GObject go;
        private Controller mStateController;
        private Controller mSelectedController;
        private GTextField mNum;
        private GLoader mIcon;
        private Action mClickCallback;

        public ExamPaperQuestionItem(GObject g, Action clickCallback = null)
        {
            go = g;
            mClickCallback = clickCallback;

            Init();
        }

        private void Init()
        {
            mNum = go.asCom.GetChild("title").asTextField;
            mStateController = go.asCom.GetController("button_state");
            mSelectedController = go.asCom.GetController("selected");

            mIcon = go.asCom.GetChild("icon").asLoader;
            // A new cell starts unselected.
            mSelectedController.SetSelectedIndex(0);

            // Only the icon child is clickable, and Set replaces any earlier handler.
            mIcon.onClick.Set(OnClickQuestionItem);
        }

        private void OnClickQuestionItem()
        {
            mClickCallback?.Invoke();
        }

        public void SetSelected(bool b)
        {
            mSelectedController.SetSelectedIndex(b ? 1 : 0);
        }

        public void SetState(ExamPaperQuestionState s)
        {
            // The enum's numeric value is used directly as the controller page index.
            mStateController.SetSelectedIndex((int)s);
        }

        public void SetNum(int i)
        {
            mNum.text = $"{i}";
        }
    }
}
