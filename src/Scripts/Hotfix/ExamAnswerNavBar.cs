/*
 * Drives the exam answer-sheet side bar. It groups the paper's questions into titled sections,
 * renders one numbered button per question with its answered or correct state, keeps an
 * elapsed-time label and the answer-count and accuracy button titles current, and slides the bar
 * in and out. The owning mediator creates it, calls OnRegister to hook the stage-touch and
 * per-frame update events, calls Refresh whenever the paper or the current question changes, and
 * calls OnRemove to unhook them. Several controllers and button titles are mirrored onto the
 * mediator's own copies so that both layouts show the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using FairyGUI;
using Dravilix.Morton3D.Player;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds no data of its own beyond what Refresh copies in. Every question list is rebuilt from
    /// appProxy.ExamMortonData on each Refresh.
    /// </summary>
    public class ExamAnswerNavBar
    {
        /// <summary>
        /// 经过的时间（单位是s）
        /// </summary>
        public float timeElapsed { get; private set; }
        private GComponent component;
        private Controller buttonStateController;
        private Controller isAssessState;
        private Controller mPlatformController;
        private Controller barStateController;
        private GTextField useTime;
        private GList listQuestionView;
        private GButton btnSubmit;
        private GButton btnSubmitAhead;
        private GButton btnAssessProgress;
        private GButton btnRedo;
        private GComponent btnBar;
        private GImage listShadow;
        private Action<Question> OnItemClickCallback;
        private Action OnSubmitClickCallback;
        private ExamPaperData paperData;
        private Question currentQuestion;
        private AppProxy appProxy;
        /// <summary>
        /// Sections shown in the outer list, one per non-empty question group. The outer list's
        /// item index maps directly into this list.
        /// </summary>
        private List<(string title, List<Question> questions)> listAllQuestion = new List<(string, List<Question>)>();
        /// <summary>
        /// Written by RefreshAnswerCount and read by ConfirmSubmit to choose which confirmation
        /// text to show.
        /// </summary>
        private int unAnsweredCount;
        /// <summary>
        /// Whole-number percentage from RefreshRightRate, reused by TrackRedoClick.
        /// </summary>
        private int rightRate;
        /// <summary>
        /// Captured by Hide before it slides the bar away, and used by Show and OnRemove to put the
        /// bar back.
        /// </summary>
        private Vector2 originalPos;
        private BarState mCurrentState;
        /// <summary>
        /// Flat question order matching the section order. ScrollToView uses it to turn a question
        /// into a scroll percentage.
        /// </summary>
        private List<Question> allQustionInOrder = new List<Question>();
        private BarState CurrentBarState
        {
            get { return mCurrentState; }
            // The mediator's bar controller only distinguishes closed (index 0) from everything
            // else (index 1), so Tweening shows as open there.
            set
            {
                mCurrentState = value;
                examPaperMediator.barStateController.SetSelectedIndex(mCurrentState == BarState.Closed ? 0 : 1);
            }
        }
        private ExamPaperMediator examPaperMediator;
        private bool isAutoHideCanceled = false;
        private bool isMobile;
        private bool isCounting;
        /// <summary>
        /// Non-null only when exactly one question is still incomplete (see GetLastOneUnAnswers).
        /// It marks which button gets the hand animation.
        /// </summary>
        private Question lastUnansweredQuestion;
        private GComponent handClickAnimCom;
        private StringBuilder timeTextSB;

        /// <summary>
        /// examPaperMediator must be assigned before the CurrentBarState setter runs at the end,
        /// because that setter writes to the mediator's controller.
        /// </summary>
        public ExamAnswerNavBar(ExamPaperMediator paperMediator,GComponent component, Action<Question> onNumClickCallback, Action onSubmit)
        {
            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            examPaperMediator = paperMediator;
            isMobile = UnityEngine.Application.isMobilePlatform;
            this.component = component;
            OnItemClickCallback = onNumClickCallback;
            OnSubmitClickCallback = onSubmit;
            buttonStateController = component.GetController("button_state");
            isAssessState = component.GetController("is_assess");
            useTime = component.GetChild("use_time").asTextField;
            listQuestionView = component.GetChild("list_question_num").asList;
            btnSubmit = component.GetChild("btn_submit").asButton;
            btnSubmitAhead = component.GetChild("btn_submit_ahead").asButton;
            btnAssessProgress = component.GetChild("btn_assess_progress").asButton;
            btnRedo = component.GetChild("btn_redo").asButton;
            btnBar = component.GetChild("btn_bar").asCom;
            mPlatformController = component.GetController("platform");
            barStateController = btnBar.GetController("state");
            listShadow = component.GetChild("bar_shadow").asImage;
            // Set replaces any earlier click handler on the bar toggle. Both submit buttons share
            // OnSubmitClick.
            btnBar.onClick.Set(OnBtnBarClick);
            btnSubmit.onClick.Add(OnSubmitClick);
            btnSubmitAhead.onClick.Add(OnSubmitClick);
            btnRedo.onClick.Add(OnRedoClick);
            timeTextSB = new StringBuilder();
            // The outer list renders sections on demand through OnRenderQuestions. Scrolling only
            // toggles the top shadow.
            listQuestionView.itemRenderer = OnRenderQuestions;
            listQuestionView.scrollPane.onScroll.Add(OnScroll);
            CurrentBarState = BarState.Opened;
            // Platform controller page 1 selects the mobile layout and page 0 the desktop one.
            mPlatformController.SetSelectedIndex(isMobile ? 1 : 0);
        }

        public void OnRegister()
        {
            // Any touch end anywhere on the stage reaches OnStageTouch, which cancels the pending
            // auto-hide.
            Stage.inst.onTouchEnd.Add(OnStageTouch);
            timeElapsed = appProxy.elapsedTime;
            AppModule.onUpdate += OnUpdate;
            isAutoHideCanceled = false;
            if (isMobile)
            {
                // On mobile the bar slides away after two seconds unless the user touches the
                // screen first.
                AutoHideBar();
            }
            // In analyze mode the clock stays frozen, so the label keeps showing the cost time
            // loaded from history.
            isCounting = !appProxy.isExamAnalyzeMode;
        }
        /// <summary>
        /// Rebuilds both question lists and all counters from scratch. It is also called from each
        /// question button's click handler.
        /// </summary>
        public void Refresh(ExamPaperData paperData, Question curQuestion)
        {
            this.paperData = paperData;
            currentQuestion = curQuestion;
            listAllQuestion.Clear();
            allQustionInOrder.Clear();
            
            List<Question> listChoice = new List<Question>();
            List<Question> listCompletion = new List<Question>();
            List<Question> listScale = new List<Question>();
            List<Question> listCustom = new List<Question>();
            // Questions are bucketed by their questionType attribute. CUSTOM and PYTHON share the
            // programming group, and unknown types are logged and left out of every section.
            foreach(var q in appProxy.ExamMortonData.Questions)
            {
                var questionType = q.attributes.GetStringValue("questionType");
                switch (questionType)
                {
                    case "CHOICE":
                        listChoice.Add(q);
                        break;
                    case "COMPLETION":
                        listCompletion.Add(q);
                        break;
                    case "SCALE":
                        listScale.Add(q);
                        break;
                    case "CUSTOM":
                    case "PYTHON":
                        listCustom.Add(q);
                        break;
                    default:
                        Log.Error("unsupport question!");
                        break;
                }
            }
            allQustionInOrder.AddRange(listChoice);
            // Scale questions are hidden from the sheet in analyze mode. They still count in the
            // answered totals computed further down.
            if (!appProxy.isExamAnalyzeMode)
            {
                allQustionInOrder.AddRange(listScale);
            }
            allQustionInOrder.AddRange(listCompletion);
            allQustionInOrder.AddRange(listCustom);
            if (listChoice.Count > 0)
            {
                // Section order is choice, scale, completion, then programming. allQustionInOrder
                // above is filled in the same order, so scroll positions line up with the layout.
                listAllQuestion.Add(("选择题", listChoice));
            }
            if (listScale.Count > 0 && !appProxy.isExamAnalyzeMode)
            {
                listAllQuestion.Add(("量表题", listScale));
            }
            if (listCompletion.Count >0)
            {
                listAllQuestion.Add(("填空题", listCompletion));
            }
            if (listCustom.Count > 0)
            {
                listAllQuestion.Add(("编程题", listCustom));
            }
            // Computed before the list is re-rendered so that OnRenderQuestions can place the hand
            // animation.
            lastUnansweredQuestion = GetLastOneUnAnswers();
            // The animation is dropped when no single question remains, when that question is
            // already the current one, or when the paper is not an assessment. curQuestion is
            // dereferenced here whenever an unanswered question remains.
            if (lastUnansweredQuestion == null || (lastUnansweredQuestion.id == curQuestion.id) || !paperData.IsAssessment())
            {
                if (handClickAnimCom != null)
                {
                    handClickAnimCom.Dispose();
                    handClickAnimCom = null;
                }
            }
            // Auto-scroll on click is turned off because ScrollToView sets the scroll position
            // itself.
            listQuestionView.scrollItemToViewOnClick = false;
            // Resetting to zero before setting the real count makes every section render again,
            // even when the count is unchanged.
            listQuestionView.numItems = 0;
            listQuestionView.numItems = listAllQuestion.Count;
            ScrollToView(curQuestion);
            int answeredCount = 0;
            int answerTotalCount = 0;
            // Totals run over every question in the exam data, including those skipped above. For
            // example, 10 questions with 7 complete gives 7/10.
            foreach(var q in appProxy.ExamMortonData.Questions)
            {
                answerTotalCount++;
                if (IsQuestionComplete(q))
                {
                    answeredCount++;
                }
            }
            RefreshAnswerCount(answeredCount, answerTotalCount);
            RefreshRightRate();
            GetAnalyzeCostTime();
        }

        private void OnUpdate()
        {
            if (isCounting)
            {
                // Time.deltaTime is in seconds, which matches the unit of timeElapsed.
                timeElapsed += Time.deltaTime;
            }
            UpdateElapsedTime();
        }

        /// <summary>
        /// The StringBuilder is cleared and refilled every frame rather than built from a new
        /// string each time.
        /// </summary>
        private void UpdateElapsedTime()
        {
            timeTextSB.Clear();
            timeTextSB.Append("答题用时：");
            // Seconds are converted to rounded milliseconds for FormatTimeStr. For example, 75.4 s
            // becomes 75400.
            timeTextSB.Append(FormatTimeStr(Mathf.RoundToInt(timeElapsed * 1000)));
            useTime.text = timeTextSB.ToString();
        }

        /// <summary>
        /// async void, so the result lands in timeElapsed whenever the request finishes, after
        /// Refresh has already returned.
        /// </summary>
        private async void GetAnalyzeCostTime()
        {
            if (appProxy.isExamAnalyzeMode)
            {
                if (appProxy.historyAnswerDic.ContainsKey(paperData.unitInfo.unitId))
                {
                    // Only the first history record for this unit is queried.
                    var answerInfo = await appProxy.GetExamPaperAnswerInfo(appProxy.historyAnswerDic[paperData.unitInfo.unitId].list[0].id);
                    if (answerInfo != null)
                    {
                        // Divided by 1000 to convert the stored value into the seconds unit of
                        // timeElapsed.
                        timeElapsed = answerInfo.costTime / 1000;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the only incomplete question, or null when none or more than one is incomplete.
        /// The early return fires as soon as a second incomplete question appears.
        /// </summary>
        private Question GetLastOneUnAnswers()
        {
            Question lastQuestion = null;
            foreach (var question in listAllQuestion)
            {
                foreach(var q in question.questions)
                {
                    if (!IsQuestionComplete(q))
                    {
                        if (lastQuestion != null)
                        {
                            lastQuestion = null;
                            return null;
                        }
                        else
                        {
                            lastQuestion = q;
                        }
                    }
                }
            }
            return lastQuestion;
        }

        /// <summary>
        /// Renders one section: its title plus an inner list of numbered buttons, resized to fit so
        /// that sections stack without inner scrolling.
        /// </summary>
        private void OnRenderQuestions(int index, GObject obj)
        {
            GTextField title = obj.asCom.GetChild("title").asTextField;
            GList list = obj.asCom.GetChild("list").asList;
            Controller controller = obj.asCom.GetController("mode");
            // Mode page 1 is the analysis look and page 0 the answering look.
            controller.SetSelectedIndex(appProxy.isExamAnalyzeMode ? 1 : 0);
            title.text = listAllQuestion[index].title;
            List<Question> questions = listAllQuestion[index].questions;
            list.itemRenderer = (questionIndex, questionItem) =>
            {
                var question = questions[questionIndex];
                questionItem.data = question;
                // The label is the 1-based position in the full exam question list, not the
                // position within the section. The third overall question shows 3 even if it opens
                // a section.
                questionItem.asCom.GetChild("num").text = (appProxy.ExamMortonData.Questions.IndexOf(question)+1).ToString();
                questionItem.asCom.onClick.Set(() =>
                {
                    OnItemClickCallback?.Invoke(question);

                    // Clicking notifies the owner first, then rebuilds the sheet with the clicked
                    // question as current. TrackNumClick therefore reads the clicked question's
                    // status.
                    Refresh(paperData, question);
                    TrackNumClick();
                });
                if(currentQuestion!=null)
                    questionItem.asCom.GetController("selected").SetSelectedIndex(question.id == currentQuestion.id ? 1 : 0);

                // 重置评语
                // 不要重置button_state
                var commentController = questionItem.asCom.GetController("comment");
                // Each render starts with the bell hidden. Only a programming question in analyze
                // mode can turn it on below.
                commentController.SetSelectedIndex(0);
                var stateController = questionItem.asCom.GetController("button_state");
                if (appProxy.isExamAnalyzeMode)
                {
                    // Correct/uncorrect is the default in analyze mode. Programming and scale
                    // questions then override it with answered/unanswered.
                    stateController.SetSelectedPage(question.IsRight == 1 ? "correct" : "uncorrect");

                    if (question.IsProgramming)
                    {
                        // 查看老师是否有评语
                        var showCommentFlag = DoesLatestHaveRemark(question);
                        // 老师有评论则显示小铃铛
                        commentController.SetSelectedIndex(showCommentFlag ? 1 : 0);
                        // 编程题按是否作答显示
                        stateController.SetSelectedPage(HasAnswered(question) ? "answered" : "unanswered");
                    }
                    else if (IsScaleQuestion(question))
                    {
                        // Scale questions count as answered only when their latest answer is
                        // completed.
                        stateController.SetSelectedPage(question.HasAnswer && question.LastAnswer.IsCompleted ? "answered" : "unanswered");
                    }
                }
                else
                {
                    // Outside analyze mode every question uses IsQuestionComplete.
                    stateController.SetSelectedPage(IsQuestionComplete(question) ? "answered" : "unanswered");
                }
                // 1 当前未作答的最后一道题
                // 2 已经做了上一道是显示动画
                //     1.currentQuestion.id != question.id 
                //     && 
                //     2.currentQuestion != null && lastUnansweredQuestion != null && question.id == lastUnansweredQuestion.id
                // 3 未做大于一道题显示动画
                //     currentQuestion == null
                if (((currentQuestion != null && lastUnansweredQuestion != null && question.id == lastUnansweredQuestion.id && currentQuestion.id != question.id) ||
                    (currentQuestion == null && lastUnansweredQuestion != null && question.id == lastUnansweredQuestion.id)) && 
                    paperData.IsAssessment())
                {
                    // Only one hand animation exists at a time. Any earlier instance is disposed
                    // before a new one is attached to this button.
                    if (handClickAnimCom != null)
                    {
                        handClickAnimCom.Dispose();
                        handClickAnimCom = null;
                    }
                    if(handClickAnimCom == null)
                    {
                        handClickAnimCom = UIPackage.CreateObject("Exam", "handClickAnim").asCom;
                        questionItem.asCom.AddChild(handClickAnimCom);
                        // Centred on the button by using half its width and height.
                        handClickAnimCom.SetXY(questionItem.width / 2, questionItem.height / 2);
                        var handClickAnim = handClickAnimCom.GetTransition("start");
                        handClickAnim.Play(-1, 0f, () =>
                        {
                            handClickAnimCom.Dispose();
                            handClickAnimCom = null;
                        });
                    }
                }
            };
            // Setting numItems runs the renderer above once per question in this section.
            list.numItems = questions.Count;
            list.ResizeToFit();
        }

        private bool IsQuestionComplete(Question question)
        {
            // The condition groups as (scale or programming) ? completed-check : HasAnswer. Scale
            // and programming questions need a completed last answer, while the others only need
            // any answer.
            return IsScaleQuestion(question) || question.IsProgramming ? question.HasAnswer && question.LastAnswer.IsCompleted : question.HasAnswer;
        }

        private bool IsScaleQuestion(Question question)
        {
            return question.QuestionType == "SCALE";
        }

        /// <summary>
        /// Compares the unit type with the assessment type. Assessment papers block redo and change
        /// the submit prompt.
        /// </summary>
        private bool IsAssessment() { 
            return paperData.unitInfo.unitType == UnitTypeDefine.Assessment;
        }
        
        /// <summary>
        /// A programming question counts as answered if it has saved works entries or an answer
        /// record.
        /// </summary>
        private bool HasAnswered(Question question)
        { 
            return (appProxy.myWorksShowExamDataDict != null && 
                    appProxy.myWorksShowExamDataDict.ContainsKey(question.id) && appProxy.myWorksShowExamDataDict[question.id].Count > 0) || 
                    question.HasAnswer;
        }

        /// <summary>
        /// Only the first works entry is inspected. One remark not flagged as default is enough to
        /// show the bell.
        /// </summary>
        private bool DoesLatestHaveRemark(Question question)
        {
            var showCommentFlag = false;
            if (question.IsProgramming)
            {
                // 查看老师是否有评语
                if (appProxy.myWorksShowExamDataDict != null && appProxy.myWorksShowExamDataDict.ContainsKey(question.id) && appProxy.myWorksShowExamDataDict[question.id].Count > 0)
                {
                    var myWorkShowData = appProxy.myWorksShowExamDataDict[question.id].First();
                    if (myWorkShowData != null && myWorkShowData.myWorkRemarkDatas != null && myWorkShowData.myWorkRemarkDatas.Count > 0)
                    {
                        // 过滤掉默认评语，如果有非默认评语则需要提示小铃铛
                        foreach (var remark in myWorkShowData.myWorkRemarkDatas)
                        {
                            if (!remark.isDefaultRemark)
                            {
                                showCommentFlag = true;
                                break;
                            }
                        }
                    }
                }
            }
            return showCommentFlag;
        }

        /// <summary>
        /// Finds the rendered button for the question and scrolls so its row is in view. Nothing
        /// scrolls if no rendered button matches.
        /// </summary>
        private void ScrollToView(Question question)
        {
            bool stop = false;
            foreach (var item in listQuestionView.GetChildren())
            {
                GList list = item.asCom.GetChild("list").asList;
                foreach (var questionItem in list.GetChildren())
                {
                    var q = questionItem.data as Question;
                    if (question.id == q.id)
                    {
                        // 每一列是3
                        int columnIndex = Mathf.CeilToInt(allQustionInOrder.IndexOf(question)/3);
                        // Rows hold three buttons each. For example, index 7 of 10 gives row 7/3 =
                        // 2 and a row count of ceil(10/3) = 4, so the scroll moves to 0.5.
                        int columnCount = Mathf.CeilToInt(allQustionInOrder.Count / 3f);
                        float percentY = (float)columnIndex / columnCount;
                        listQuestionView.scrollPane.SetPercY(percentY, true);
                        stop = true;
                        break;
                    }
                }
                if (stop)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only runs in analyze mode. Accuracy covers choice and completion questions, leaving out
        /// programming and scale ones.
        /// </summary>
        private void RefreshRightRate()
        {
            if (appProxy.isExamAnalyzeMode)
            {
                int questionCount = 0;
                int rightCount = 0;
                foreach (var q in appProxy.ExamMortonData.Questions)
                {
                    if(!q.IsProgramming && !IsScaleQuestion(q))
                    {
                        questionCount++;
                        if(q.HasAnswer && q.IsRight == 1)
                        {
                            rightCount++;
                        }
                    }
                }
                // The floor of 1 avoids dividing by zero when no scored questions exist. For
                // example, 7 right of 9 gives ceil(77.8) = 78.
                questionCount = Mathf.Max(questionCount, 1);
                rightRate = Mathf.CeilToInt(rightCount * 100.0F / questionCount);

                var str = "";
                // The accuracy line is added only when HasNoneProgram() is true. Otherwise the
                // title reads only "重新答题".
                if (paperData.HasNoneProgram())
                {
                    str = $"重新答题\n[size=18]正确率：{rightRate}%[/size]";
                }
                else
                {
                    str = "重新答题";
                }
                btnRedo.title = str;
                // Both the local and mediator redo buttons receive the title, but only the local
                // one is greyed for assessments.
                btnRedo.grayed = IsAssessment();
                examPaperMediator.btnRedo.title = str;
            }
        }

        /// <summary>
        /// Public so the owner can push counts directly. It also runs at the end of every Refresh.
        /// </summary>
        public void RefreshAnswerCount(int answeredCount, int answerTotalCount)
        {
            unAnsweredCount = answerTotalCount - answeredCount;
            var title = $"提前交卷 [size=19]{answeredCount}/{answerTotalCount}[/size]";
            btnSubmitAhead.title = title;
            examPaperMediator.btnSubmitAhead.title = title;
            // Button state 2 is analysis, 1 is all answered and 0 is still in progress. The mobile
            // controller on the mediator copies the result.
            buttonStateController.SetSelectedIndex(appProxy.isExamAnalyzeMode ? 2 : (answeredCount == answerTotalCount) ? 1 : 0);
            examPaperMediator.mobileButtonStateController.SetSelectedIndex(buttonStateController.selectedIndex);
            // paperData can still be null if this is called before the first Refresh, so the
            // assessment state is only updated once it is set.
            if(paperData != null)
            {
                isAssessState.SetSelectedIndex(IsAssessment() ? 1 : 0);
                examPaperMediator.isAssessState.SetSelectedIndex(isAssessState.selectedIndex);
                title = $"答题进度 {answeredCount}/{answerTotalCount}";
                btnAssessProgress.title = title;
            }
        }

        /// <summary>
        /// MsgBox resolves to 1 for OK. The click is reported with "确定" or "取消" before anything
        /// else happens.
        /// </summary>
        private async void ConfirmSubmit()
        {
            int ret;
            if (unAnsweredCount > 0)
            {
                ret = await UIModule.MsgBox($"还有{unAnsweredCount}道题未答题", "确认提前交卷吗？", MsgBoxType.OkCancle);
                appProxy.SendQuestionBankUnitAnswerSheetSubmitPopupClickEvent(paperData, "提前提交", ret == 1 ? "确定" : "取消");
            }
            else
            {
                var msg = IsAssessment() ? "同一份测评试卷不可重复作答哦，\n确认提交测评吗？" : "确认交卷吗？";
                ret = await UIModule.MsgBox("", msg, MsgBoxType.OkCancle);
                appProxy.SendQuestionBankUnitAnswerSheetSubmitPopupClickEvent(paperData, "正常提交", ret == 1 ? "确定" : "取消");
            }
            if (ret == 1)
            {
                // The clock stops before the owner's submit callback runs, so the time no longer
                // advances after submitting.
                isCounting = false;
                OnSubmitClickCallback?.Invoke();
            }
        }

        /// <summary>
        /// On confirm, reports the quit, shows the loading view, waits 500 ms, clears the analyze
        /// flag and target question, then re-enters the exam with the same paper.
        /// </summary>
        private async void ConfirmRedo()
        {
            int ret = await UIModule.MsgBox("", "确认重新答题吗？", MsgBoxType.OkCancle);
            appProxy.SendQuestionBankUnitAnswerSheetReAnswerPopupClickEvent(paperData, ret == 1 ? "确定" : "取消");
            if (ret == 1)
            {
                // costMilliSec is the time since the last finish. For example, 120 s elapsed with
                // CostSecLastFinish at 90000 gives 30000, and costMilliSecLastFinish gives 120000.
                int costMilliSec = Mathf.RoundToInt(timeElapsed * 1000 - appProxy.CostSecLastFinish);
                int costMilliSecLastFinish = Mathf.RoundToInt(timeElapsed * 1000);
                appProxy.SendLearningEventExamQuit(paperData, false, costMilliSec, costMilliSecLastFinish, appProxy.CostSecIncludePast + costMilliSec);
                VeryFacade.Instance.NavigateView("Loading.Common");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 20);
                await FSTask.Delay(500);
                // Cleared before the enter command is sent, so the exam reopens in answering mode.
                appProxy.isExamAnalyzeMode = false;
                appProxy.navigateExamQuestionId = -1;
                VeryFacade.Instance.SendNotification("CMD_ENTER_EXAM_MORTON", paperData);
            }
        }

        /// <summary>
        /// Fired once from OnRegister on mobile. It hides the bar only if no touch has happened in
        /// the meantime and the bar is still open.
        /// </summary>
        private async void AutoHideBar()
        {
            await FSTask.Delay(2000);
            if (!isAutoHideCanceled && CurrentBarState == BarState.Opened)
            { 
                Hide();
            }
        }

        /// <summary>
        /// Splits into hours and minutes and adds one minute before the hour split. For example,
        /// 90000 ms gives 90 s, then 1 min 30 s, then "2分钟"; 0 ms gives "1分钟".
        /// </summary>
        private string FormatTimeStr(int milliSeconds)
        {
            int hour = 0;
            int minute = 0;
            int second = 0;
            second = milliSeconds / 1000;
            if (second > 60)
            {
                minute = second / 60;
                second %= 60;
            }
            minute++;
            // Hours appear only when the minute count exceeds 60. For example, 125 minutes gives
            // "2小时5分钟".
            if (minute > 60)
            {
                hour = minute / 60;
                minute %= 60;
            }
            if(hour > 0)
                return $"{hour}小时{minute}分钟";
            else
                return $"{minute}分钟";
        }

        #region bar动画部分
        /// <summary>
        /// 答题界面的左侧区域
        /// </summary>
        private enum BarState
        {
            /// <summary>
            /// 打开状态
            /// </summary>
            Opened,

            /// <summary>
            /// 正在动画中
            /// </summary>
            Tweening,

            /// <summary>
            /// 关闭只剩下一个条的状态
            /// </summary>
            Closed
        }


        /// <summary>
        /// Slides back to the position Hide stored, over 0.3 s. It is only reached from the Closed
        /// state, which Hide sets.
        /// </summary>
        private void Show()
        {
            CurrentBarState = BarState.Tweening;
            Vector2 destination = originalPos;
            // While the tween runs the state is Tweening, and OnBtnBarClick ignores clicks until
            // onComplete sets Opened.
            var twenner = DOTween.To(() => component.xy, (v) => component.xy = v, destination, 0.3f);
            twenner.onComplete = () =>
            {
                CurrentBarState = BarState.Opened;
                barStateController.SetSelectedPage("opened");
            };
        }

    

        /// <summary>
        /// Stores the current position, then slides the bar right by its own width, leaving only
        /// the toggle strip in view.
        /// </summary>
        private void Hide()
        {
            originalPos = component.xy;
            CurrentBarState = BarState.Tweening;
            float destinationX = component.position.x + component.width;
            float destinationY = component.position.y;
            Vector2 destination = new Vector2(destinationX, destinationY);
            var twenner = DOTween.To(() => component.xy, (v) => component.xy = v, destination, 0.3f);
            twenner.onComplete = () =>
            {
                CurrentBarState = BarState.Closed;
                barStateController.SetSelectedPage("closed");
            };
        }
        #endregion

        private void OnScroll()
        {
            // The shadow appears once the list content has scrolled up by more than 5 pixels.
            listShadow.visible = listQuestionView.container.y < -5;
        }

        #region 移动端下切换两个按钮状态，切换时会自动消失
        private void OnStageTouch(EventContext context)
        {
            // The touch target is read from GRoot because the stage event does not say which
            // component was touched.
            var target = FairyGUI.GRoot.inst.touchTarget;
            var contains = component.IsAncestorOf(target);
            // Any touch, inside or outside the bar, permanently cancels the pending auto-hide for
            // this registration.
            isAutoHideCanceled = true;
            if (CurrentBarState == BarState.Opened && !contains && isMobile)//因为界面中任何有touch事件的地方都会触发该回调，所以要判断触摸位置，要求在该区域外
            {
                Hide();
            }
        }

        /// <summary>
        /// Toggles between open and closed. Clicks during a slide are dropped, so a second tween
        /// never starts on top of the first.
        /// </summary>
        private void OnBtnBarClick()
        {
            if (CurrentBarState != BarState.Tweening)
            {
                if (CurrentBarState == BarState.Opened)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }
        #endregion


        /// <summary>
        /// Tracking reads the button state after the confirm dialog has been started, not after the
        /// user answers it.
        /// </summary>
        public void OnSubmitClick()
        {
            ConfirmSubmit();
            TrackSubmitClick();
        }

        public void OnRedoClick()
        {
            // Assessment papers cannot be redone, so the click does nothing and nothing is
            // tracked.
            if (IsAssessment())
            {
                return;
            }
            ConfirmRedo();
            TrackRedoClick();
        }

        /// <summary>
        /// Undoes what OnRegister added. On mobile a closed bar is snapped back to its stored
        /// position, so the next registration starts open.
        /// </summary>
        public void OnRemove()
        {
            Stage.inst.onTouchEnd.Remove(OnStageTouch);
            AppModule.onUpdate -= OnUpdate;
            isAutoHideCanceled = true;
            if (isMobile && CurrentBarState == BarState.Closed)
            {
                component.xy = originalPos;
                CurrentBarState = BarState.Opened;
                barStateController.SetSelectedPage("opened");
            }
        }

        #region 埋点
        private void TrackNumClick()
        {
            var properties = new Dictionary<string, object>();
            // Refresh has already made the clicked question current, so this reports whether that
            // question was answered.
            properties["question_status"] = currentQuestion.HasAnswer ? "已作答" : "未作答";
            appProxy.FillExamPaperCommonProperty(paperData, properties);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_answerSheet_numberButton_click", properties);
        }

        public void TrackSubmitClick()
        {
            var properties = new Dictionary<string, object>();
            // Index 1 means every question is complete, and any other index is reported as an
            // early submit.
            properties["buttonName"] = buttonStateController.selectedIndex == 1 ? "已做完交卷" : "提前交卷";
            appProxy.FillExamPaperCommonProperty(paperData, properties);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_answerSheet_submitButton_click", properties);
        }
        public void TrackRedoClick()
        {
            var properties = new Dictionary<string, object>();
            // Sends -1 instead of the accuracy when HasNoneProgram() is false, the same condition
            // that decides whether the redo title shows the rate.
            properties["accuracyRate"] = paperData.HasNoneProgram() ? rightRate : -1;
            appProxy.FillExamPaperCommonProperty(paperData, properties);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_answerSheet_reAnswerButton_click", properties);
        }
        #endregion
    }

}
