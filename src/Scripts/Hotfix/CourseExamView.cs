/*
 * Runs the exam screen of a course chapter on FairyGUI: OnCreate binds widgets and handlers once,
 * then OnRegister takes the exam and its history and opens either answering mode or answer-review
 * mode. Navigation goes through a paged list of numbered buttons, ten per page, and a next button;
 * all handlers share selIndex and curPage. Images load asynchronously, so option heights and
 * positions are recomputed in a late-update hook whenever a dirty flag is set. Submitting sends a
 * notification, and the response comes back through HandleNotification. A quiz then shows a score
 * report; other exams mark the options right or wrong in place.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class CourseExamView : ICourseView
    {
        VeryFS.Framework.Runtime.MVC.VeryFacade Facade { get; }
        Scratch2DProxy mainProxy;
        GComponent ViewComponent { get; set; }

        GTextField title;
        ChapterItemExamInfo examInfo;
        ExamHistoryInfo examHistory;
        Controller showAnswer;
        GList questionList;
        GButton btnQuestionListPrev;
        GButton btnQuestionListNext;
        GButton btnNextQuestion;
        GButton btnSubmit;
        GButton btnExit;
        GButton btnRetry;
        GButton btnContinue;

        /// <summary>
        /// True only when the exam type is "QUIZ". A quiz shows a report after submission and can
        /// reopen its history in review mode; other exams mark answers inline and show Continue.
        /// </summary>
        bool IsQuiz { get { return examInfo != null && examInfo.exam.type == "QUIZ"; } }
        /// <summary>
        /// Index 1 of the showAnswer controller is review mode; everywhere else the view treats
        /// index 0 as answering.
        /// </summary>
        bool IsShowAnswer { get { return showAnswer != null && showAnswer.selectedIndex == 1; } }

        /// <summary>
        /// curPage is the zero-based page of the number list, and selIndex is the absolute question
        /// index across all pages. pageNum and questionNum are recomputed each time the exam is
        /// (re)entered.
        /// </summary>
        int curPage;
        int selIndex;
        int pageNum;
        int questionNum;
        const int COUNT_PER_PAGE = 10;
        GComponent questionContent;
        GRichTextField questionTitle;
        GTextField questionType;
        GLoader questionPic;
        GList questionOptions;
        /// <summary>
        /// Position i in both arrays maps option index i to its display label and to the letter
        /// stored in userAnswer, so only six options have a letter.
        /// </summary>
        string[] optStr = { "A.", "B.", "C.", "D.", "E.", "F." };
        string[] answerStr = { "A", "B", "C", "D", "E", "F" };
        /// <summary>
        /// Set by option renderers, image callbacks and picture size changes, and cleared in
        /// OnUpdate. Layout therefore runs once per late update, after sizes have settled, rather
        /// than on every change.
        /// </summary>
        bool questionOptionListLayoutDirty = false;

        GComponent answerContent;
        GTextField myAnswer;
        GLoader answerPic;

        /// <summary>
        /// Becomes true only in non-quiz mode once the submission response arrives. It switches the
        /// list and the options to showing results.
        /// </summary>
        bool submitted = false;
        GComponent examReport;
        GTextField score;
        GTextField costTime;
        GTextField correctCount;
        GTextField incorrectCount;
        GButton btnReportRetry;
        GButton btnReview;
        GButton btnFinish;

        /// <summary>
        /// Reset on register, review and retry. It is the base for the submitted cost time and for
        /// the elapsed time tracked on finish.
        /// </summary>
        float startTime;

        public CourseExamView()
        {
            Facade = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance;
        }

        /// <summary>
        /// Must run before OnRegister, which touches examReport, btnContinue and the lists found
        /// here.
        /// </summary>
        public void OnCreate(GComponent view)
        {
            ViewComponent = view;
            this.title = ViewComponent.GetChild("title").asTextField;
            mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
            this.showAnswer = ViewComponent.GetController("showAnswer");
            GComponent listCom = ViewComponent.GetChild("questionList").asCom;
            this.questionList = listCom.GetChild("list").asList;
            // List indices are relative to the page, so the page offset is added back; for
            // example, item 2 on page 1 (zero-based) becomes question 12.
            this.questionList.onClickItem.Add(() => { OnSelectQuestion(curPage * COUNT_PER_PAGE + questionList.selectedIndex); });
            this.btnQuestionListPrev = listCom.GetChild("btnPrev").asButton;
            this.btnQuestionListNext = listCom.GetChild("btnNext").asButton;
            this.btnQuestionListPrev.onClick.Add(() =>
            {
                if (curPage > 0)
                {
                    curPage--;
                    RefreshQuestionList();
                }
            });
            this.btnQuestionListNext.onClick.Add(() =>
            {
                if (curPage < pageNum - 1)
                {
                    curPage++;
                    RefreshQuestionList();
                }
            });

            this.btnNextQuestion = ViewComponent.GetChild("btnNextQuestion").asButton;
            this.btnNextQuestion.onClick.Add(OnClickNextQuestion);
            this.btnSubmit = ViewComponent.GetChild("btnSubmit").asButton;
            this.btnSubmit.onClick.Add(OnClickSubmit);
            GButton btnAllTask = ViewComponent.GetChild("btnAllTask").asButton;
            // Set rather than Add, so any handler already attached to this button is replaced.
            btnAllTask.onClick.Set(() =>
            {
                Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
            });

            GButton btnExitCourse = ViewComponent.GetChild("btnExitCourse").asButton;
            btnExitCourse.onClick.Add(ExitCourseAsync);

            questionContent = ViewComponent.GetChild("questionContent").asCom;
            questionType = questionContent.GetChild("questionType").asTextField;
            questionTitle = questionContent.GetChild("questionTitle").asRichTextField;
            questionPic = questionContent.GetChild("questionPic").asLoader;
            // When the picture's size changes, for example after its url loads, the options below
            // it must move, so the layout is flagged.
            questionPic.onSizeChanged.Add(() =>
            {
                questionOptionListLayoutDirty = true;
            });
            questionOptions = questionContent.GetChild("questionOptionList").asList;
            questionOptions.onClickItem.Add(OnSelectAnswer);

            answerContent = ViewComponent.GetChild("answerContent").asCom;
            myAnswer = answerContent.GetChild("myAnswer").asTextField;
            answerPic = answerContent.GetChild("answerPic").asLoader;
            this.btnRetry = ViewComponent.GetChild("btnRetry").asButton;
            this.btnRetry.onClick.Add(() =>
            {
                // Retry from review mode is tracked as "analysis" and retry from the report popup
                // as "pop"; both then reset through OnRetryExam.
                mainProxy.TrackExamStart("analysis");
                OnRetryExam();
            });
            this.btnExit = ViewComponent.GetChild("btnExit").asButton;
            this.btnExit.onClick.Add(OnFinishExam);
            this.btnContinue = ViewComponent.GetChild("btnContinue").asButton;
            this.btnContinue.onClick.Add(OnClickContinue);

            examReport = ViewComponent.GetChild("examReport").asCom;
            score = examReport.GetChild("score").asTextField;
            costTime = examReport.GetChild("costTime").asTextField;
            correctCount = examReport.GetChild("correctCount").asTextField;
            incorrectCount = examReport.GetChild("incorrectCount").asTextField;

            btnReportRetry = examReport.GetChild("btnRetry").asButton;
            btnReportRetry.onClick.Add(() =>
            {
                examReport.visible = false;
                mainProxy.TrackExamStart("pop");
                OnRetryExam();
            });

            btnReview = examReport.GetChild("btnReview").asButton;
            // Review reopens the exam in answer mode from question one. startTime is restarted, so
            // OnFinishExam measures the time spent reviewing.
            btnReview.onClick.Add(() =>
            {
                mainProxy.TrackExamStartCheck();
                examReport.visible = false;
                showAnswer.SetSelectedIndex(1);
                curPage = 0;
                selIndex = 0;
                RefreshQuestionList();
                RefreshAnswerContent();
                btnNextQuestion.visible = selIndex < questionNum - 1;
                btnSubmit.visible = false;
                startTime = Time.realtimeSinceStartup;
            });
            btnFinish = examReport.GetChild("btnFinish").asButton;
            btnFinish.onClick.Add(() =>
            {
                examReport.visible = false;
                OnFinishExam();
            });
        }
        /// <summary>
        /// Asks for confirmation and acts only on result 1. Before navigating back and clearing the
        /// proxy's cache, it awaits the scene change to "main".
        /// </summary>
        private async void ExitCourseAsync()
        {
            int ret = await VeryFS.Framework.Runtime.UIModule.MsgBox(I18NEx.Str("ExitClassroom"), I18NEx.Str("ExitClassroomMsg"), MsgBoxType.OkAndCancel, "quitCourse", null);
            if (ret == 1)
            {
                mainProxy.TrackLeaveChapter();
                mainProxy.TrackExitClassRoom();
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EXIT_SCRATCH_COURSE");
                await VeryFS.Framework.App.AppModule.ChangeSceneAsync("main", 0, true);
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.NavigateBack();
                mainProxy.ClearResCache();
            }
        }

        /// <summary>
        /// Hooks the late update that OnRemove unhooks, then resets all per-exam state. Only an
        /// args array of exactly two items fills examInfo and examHistory; anything else leaves the
        /// content unrendered, while the chapter-load tracking below still runs.
        /// </summary>
        public void OnRegister(object[] args)
        {
            VeryFS.Framework.App.AppModule.onLateUpdate += OnUpdate;
            examInfo = null;
            examHistory = null;
            examReport.visible = false;
            btnContinue.visible = false;
            submitted = false;
            startTime = Time.realtimeSinceStartup;
            if (args != null && args.Length == 2)
            {
                examInfo = args[0] as ChapterItemExamInfo;
                examHistory = args[1] as ExamHistoryInfo;
            }

            if (examInfo != null && examHistory != null)
            {
                this.title.text = $"L{mainProxy.SelectedCourse.sequence}-{mainProxy.SelectedUnit.sequence} {mainProxy.SelectedUnit.name}-{examInfo.exam.name}";
                // A quiz that already has history opens straight in review mode. Here questionNum
                // comes from the submission details, not from the question list.
                if (IsQuiz && examHistory.HasData)
                {
                    this.showAnswer.SetSelectedIndex(1);
                    questionNum = examHistory.submissionDetails.Count;
                    // Ceiling division: 23 questions give (23 + 9) / 10 = 3 pages; 0 questions
                    // give 0 pages.
                    pageNum = (questionNum + COUNT_PER_PAGE - 1) / COUNT_PER_PAGE;
                    this.curPage = 0;
                    this.selIndex = 0;
                    RefreshQuestionList();
                    RefreshAnswerContent();
                    btnNextQuestion.visible = selIndex < questionNum - 1;
                    btnSubmit.visible = false;
                }
                else
                {
                    mainProxy.TrackExamStart("auto");
                    this.showAnswer.SetSelectedIndex(0);
                    questionNum = examInfo.questions.Count;
                    pageNum = (questionNum + COUNT_PER_PAGE - 1) / COUNT_PER_PAGE;
                    this.curPage = 0;
                    this.selIndex = 0;
                    RefreshQuestionList();
                    RefreshQuestionContent();
                    questionContent.scrollPane.posY = 0;
                    btnNextQuestion.visible = selIndex < questionNum - 1;
                    // Submit appears only on the last question. With a single question, Next is
                    // hidden and Submit is shown at once.
                    btnSubmit.visible = selIndex >= questionNum - 1;
                }
            }

            mainProxy.TrackTechKeyChapterLoad(10000, string.Empty, string.Empty);
        }

        private void RefreshQuestionList()
        {
            // The renderer is reassigned on every refresh. Its closure reads curPage when items
            // render, so it always maps to the current page.
            questionList.itemRenderer = (index, item) =>
            {
                item.asButton.title = $"{(curPage * COUNT_PER_PAGE + index + 1):d2}";
                int result = 0;
                // In review or after submission, each number shows its result and stays clickable.
                // While answering, a number is clickable only once that question has a saved
                // answer, so only answered questions can be reached by the list.
                if (IsShowAnswer || submitted)
                {
                    // A detail result of 0 is shown as correct; any other value is shown as wrong.
                    result = examHistory.submissionDetails[curPage * COUNT_PER_PAGE + index].result == 0 ? 1 : 2; // 1:对,2:错
                    item.asButton.touchable = true;
                }
                else
                {
                    item.asButton.touchable = !string.IsNullOrEmpty(this.examInfo.questions[curPage * COUNT_PER_PAGE + index].userAnswer);
                }
                item.asButton.GetController("result").SetSelectedIndex(result);
            };
            // Items on this page: with 23 questions on curPage 2, min(23 - 20, 10) = 3.
            questionList.numItems = Mathf.Min(questionNum - curPage * COUNT_PER_PAGE, COUNT_PER_PAGE);
            // The selection is highlighted only when the selected question lies on the shown page;
            // otherwise it is cleared.
            if (selIndex >= curPage * COUNT_PER_PAGE && selIndex < (curPage + 1) * COUNT_PER_PAGE)
            {
                questionList.selectedIndex = selIndex - curPage * COUNT_PER_PAGE;
            }
            else
            {
                questionList.ClearSelection();
            }
            btnQuestionListPrev.visible = curPage > 0;
            btnQuestionListNext.visible = curPage < pageNum - 1;
        }

        /// <summary>
        /// Repeats the vertical stacking of RefreshQuestionContent without resetting any content.
        /// It runs from OnUpdate after images or text have changed the heights.
        /// </summary>
        private void LayoutQuestionContent()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                ExamQuestion curQues = examInfo.questions[selIndex];
                var question = curQues.question;
                var options = curQues.options;
                if (question.questionType == 2)
                {
                    questionType.text = I18NEx.Str("SingleSelectQuestion");
                }
                else if (question.questionType == 3)
                {
                    questionType.text = I18NEx.Str("FillQuestion");
                }
                else if (question.questionType == 4)
                {
                    questionType.text = I18NEx.Str("MultiSelectQuestion");
                }

                // yPos starts at the title's top and grows by the height of each visible block, so
                // each block sits directly under the previous one.
                float yPos = questionTitle.y;
                if (!string.IsNullOrEmpty(question.content))
                {
                    yPos += questionTitle.height;
                    if (question.questionType == 3)
                    {
                        // The fill-in input lives inside the rich text, so its centring is
                        // reapplied on every layout pass.
                        var ele = questionTitle.richTextField.GetHtmlElement("answer");
                        if (ele != null && ele.type == FairyGUI.Utils.HtmlElementType.Input)
                        {
                            FairyGUI.Utils.HtmlInput htmlInput = (FairyGUI.Utils.HtmlInput)ele.htmlObject;
                            htmlInput.textInput.align = AlignType.Center;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(question.picUrl))
                {
                    questionPic.y = yPos;
                    yPos += questionPic.height;
                }

                if (options.Count > 0)
                {
                    questionOptions.y = yPos;
                    GObject[] children = questionOptions.GetChildren();
                    // Walks the items row by row and gives each row the height of its tallest
                    // item. With 2 columns and heights 100, 140, 120, the first row becomes 140
                    // and 140, and the third item stays 120.
                    for (int first = 0; first < children.Length; first += questionOptions.columnCount)
                    {
                        float maxHeight = 0;
                        for (int i = first; i < first + questionOptions.columnCount && i < children.Length; i++)
                        {
                            maxHeight = Mathf.Max(maxHeight, children[i].height);
                        }
                        for (int i = first; i < first + questionOptions.columnCount && i < children.Length; i++)
                        {
                            children[i].height = maxHeight;
                        }
                    }
                    // The list is shrunk to its rows so the next block, if any, can start at its
                    // bottom.
                    questionOptions.ResizeToFit();
                    yPos += questionOptions.height;
                }
                else
                {
                    questionOptions.y = yPos;
                    questionOptions.height = 0;
                }
            }
        }

        /// <summary>
        /// Fills the type label, title, picture and options for selIndex, using first-guess
        /// heights. It ends by setting the dirty flag, so OnUpdate re-stacks the blocks once the
        /// real sizes are known.
        /// </summary>
        private void RefreshQuestionContent()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                ExamQuestion curQues = examInfo.questions[selIndex];
                var question = curQues.question;
                var options = curQues.options;
                if (question.questionType == 2)
                {
                    questionType.text = I18NEx.Str("SingleSelectQuestion");
                }
                else if (question.questionType == 3)
                {
                    questionType.text = I18NEx.Str("FillQuestion");
                }
                else if (question.questionType == 4)
                {
                    questionType.text = I18NEx.Str("MultiSelectQuestion");
                }

                float yPos = questionTitle.y;
                if (!string.IsNullOrEmpty(question.content))
                {
                    questionTitle.visible = true;
                    if (question.questionType == 3)
                    {
                        // For fill-in questions, the ${answer} placeholder becomes an input named
                        // 'answer' prefilled with the saved answer; TrySaveAnswer later reads that
                        // input back by name.
                        questionTitle.text = question.content.Replace("${answer}", string.Format("<input name='answer' width='200' height='40' type='text' value='{0}'/>", curQues.userAnswer));
                    }
                    else
                    {
                        questionTitle.text = question.content;
                    }
                    yPos += questionTitle.height;
                }
                else
                {
                    questionTitle.visible = false;
                    questionTitle.text = "";
                }

                if (!string.IsNullOrEmpty(question.picUrl))
                {
                    questionPic.visible = true;
                    questionPic.y = yPos;
                    // The stored picture path is passed through AddHttpPrefix before it is used as
                    // the loader url.
                    questionPic.url = WebAPI.AddHttpPrefix(question.picUrl);
                    yPos += questionPic.height;
                }
                else
                {
                    questionPic.visible = false;
                }

                if (options.Count > 0)
                {
                    questionOptions.visible = true;
                    questionOptions.y = yPos;
                    questionOptions.columnCount = question.columns;
                    questionOptions.columnGap = 20;
                    questionOptions.lineGap = 20;
                    questionOptions.layout = ListLayoutType.FlowHorizontal;
                    // Type 2 allows one choice. Every other type with options allows several,
                    // toggled by single clicks.
                    questionOptions.selectionMode = question.questionType == 2 ? ListSelectionMode.Single : ListSelectionMode.Multiple_SingleClick;
                    questionOptions.itemRenderer = (index, item) =>
                    {
                        var option = options[index];
                        // The width is split evenly per column minus 20 for the column gap; for
                        // example, a width of 840 with 2 columns gives items of 400.
                        item.width = questionOptions.width / question.columns - 20;
                        item.asCom.GetChild("option").asTextField.text = optStr[index];
                        GLoader pic = item.asCom.GetChild("pic").asLoader;
                        GTextField content = item.asCom.GetChild("content").asTextField;
                        if (!string.IsNullOrEmpty(option.picUrl))
                        {
                            content.visible = false;
                            pic.visible = true;
                            // The height of 120 is provisional. Once the image arrives, the
                            // callback sets the height to the picture's height plus 80 and flags
                            // the layout again.
                            item.height = 120;
                            WebAPI.Instance.LoadImage(option.picUrl, (uTexture) =>
                            {
                                if (uTexture)
                                {
                                    pic.texture = new NTexture(uTexture);
                                }
                                pic.height = pic.movieClip.height;
                                item.height = pic.height + 80;
                                questionOptionListLayoutDirty = true;
                            });
                        }
                        else
                        {
                            content.visible = true;
                            pic.visible = false;
                            content.text = option.content;
                            item.height = content.height + 80;
                        }
                        // After submission, a chosen option shows 1 if it is correct and 2 if not.
                        // An unchosen correct option also shows 1, so the right answer is always
                        // visible. Everything else shows 0.
                        int result = 0;
                        if (submitted)
                        {
                            bool selected = IsAnswerContain(index, curQues.userAnswer);
                            bool isCorrect = IsAnswerContain(index, question.answerContent);
                            if (selected)
                            {
                                result = isCorrect ? 1 : 2; // 1:对,2:错
                            }
                            else if (isCorrect)
                            {
                                result = 1;
                            }
                        }
                        item.asCom.GetController("result").SetSelectedIndex(result);
                        questionOptionListLayoutDirty = true;
                    };
                    questionOptions.numItems = options.Count;
                    // Saved letters are turned back into list selections without scrolling; choice
                    // answers persist only as the userAnswer string.
                    questionOptions.ClearSelection();
                    if (!string.IsNullOrEmpty(curQues.userAnswer))
                    {
                        for (int i = 0; i < options.Count; i++)
                        {
                            if (IsAnswerContain(i, curQues.userAnswer))
                            {
                                questionOptions.AddSelection(i, false);
                            }
                        }
                    }
                }
                else
                {
                    questionOptions.visible = false;
                    questionOptions.numItems = 0;
                }
                questionOptionListLayoutDirty = true;
            }
        }

        /// <summary>
        /// Uses a substring test on the comma-joined letters, so "A,C" contains index 0 and index 2
        /// but not index 1.
        /// </summary>
        private bool IsAnswerContain(int index, string answer)
        {
            if (index >= 0 && index < answerStr.Length)
            {
                return answer.Contains(answerStr[index]);
            }
            return false;
        }

        /// <summary>
        /// A typed fill-in answer is saved before switching, but only while still answering: a quiz
        /// not in review, or a non-quiz exam not yet submitted.
        /// </summary>
        private void OnSelectQuestion(int questionIndex)
        {
            if ((IsQuiz && !IsShowAnswer) || (!IsQuiz && !submitted)) TrySaveAnswer();
            selIndex = questionIndex;
            if (IsShowAnswer)
            {
                RefreshAnswerContent();
            }
            else
            {
                RefreshQuestionContent();
            }
            questionContent.scrollPane.posY = 0;
            btnNextQuestion.visible = selIndex < questionNum - 1;
            if (IsShowAnswer)
            {
                btnSubmit.visible = false;
            }
            else
            {
                btnSubmit.visible = selIndex >= questionNum - 1;
            }
        }

        /// <summary>
        /// Review mode shows the user's answer text and the answer image from the submission detail
        /// at the same index.
        /// </summary>
        private void RefreshAnswerContent()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                var detail = examHistory.submissionDetails[selIndex];
                myAnswer.text = (string)I18NEx.Str("MyAnswer") + detail.userAnswer;
                answerPic.url = WebAPI.AddHttpPrefix(detail.answerUrl);
            }
        }

        /// <summary>
        /// costTime is whole seconds split into minutes and seconds; for example, 135 gives 2分15秒.
        /// A question counts as correct only when userAnswer equals answer as exact strings. The
        /// submit event is tracked in milliseconds.
        /// </summary>
        private void RefreshExamReport()
        {
            if (examHistory != null)
            {
                score.text = examHistory.score.ToString();
                costTime.text = string.Format("{0}分{1}秒", examInfo.costTime / 60, examInfo.costTime % 60);
                int correctNum = 0, incorrectNum = 0;
                foreach (var detail in examHistory.submissionDetails)
                {
                    if (detail.userAnswer == detail.answer)
                    {
                        correctNum++;
                    }
                    else
                    {
                        incorrectNum++;
                    }
                }
                correctCount.text = correctNum.ToString() + "道";
                incorrectCount.text = incorrectNum.ToString() + "道";

                mainProxy.TrackExamSubmit(examInfo.costTime * 1000, examHistory.score, correctNum, incorrectNum);
            }
        }

        /// <summary>
        /// Rebuilds the answer from the current selection in the order the list returns it; for
        /// example, selections [0, 2] give "A,C". Fill-in answers are saved by TrySaveAnswer
        /// instead.
        /// </summary>
        private void OnSelectAnswer()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                var examQues = examInfo.questions[selIndex];
                List<int> selections = questionOptions.GetSelection();
                string answer = "";
                foreach (var selection in selections)
                {
                    if (answer.Length == 0)
                    {
                        answer += answerStr[selection];
                    }
                    else
                    {
                        answer += "," + answerStr[selection];
                    }
                }
                examQues.userAnswer = answer;
            }
        }

        /// <summary>
        /// Hooked to the app's late update in OnRegister, so any layout flagged during a frame runs
        /// once after that frame's changes.
        /// </summary>
        private void OnUpdate()
        {
            if (questionOptionListLayoutDirty)
            {
                LayoutQuestionContent();
                this.questionOptionListLayoutDirty = false;
            }
        }

        /// <summary>
        /// Without this unhook, each registration would add another OnUpdate handler.
        /// </summary>
        public void OnRemove()
        {
            VeryFS.Framework.App.AppModule.onLateUpdate -= OnUpdate;
        }

        /// <summary>
        /// The response body replaces examHistory. A quiz shows the report; any other exam flags
        /// submission, shows Continue and re-renders the numbers and options with their results.
        /// </summary>
        public void HandleNotification(INotification notification)
        {
            if (notification.Name == "EXAM_SUBMIT_ANSWER_RESPONSE")
            {
                this.examHistory = notification.Body as ExamHistoryInfo;
                if (IsQuiz)
                {
                    this.examReport.visible = true;
                    RefreshExamReport();
                }
                else
                {
                    this.submitted = true;
                    this.btnContinue.visible = true;
                    RefreshQuestionList();
                    RefreshQuestionContent();
                }
            }
        }

        /// <summary>
        /// The move is tracked before selIndex changes, with selIndex + 1 as the zero-based index
        /// of the next question. In review mode the view just advances; while answering, the
        /// current question must be answered first.
        /// </summary>
        private void OnClickNextQuestion()
        {
            if ((IsQuiz && !IsShowAnswer) || (!IsQuiz && !submitted)) TrySaveAnswer();
            if (selIndex < questionNum - 1)
            {
                var curExamQues = examInfo.questions[selIndex];
                var nextExamQues = examInfo.questions[selIndex + 1];
                mainProxy.TrackExamNextQuestion(curExamQues.question.id, nextExamQues.question.id, selIndex + 1, IsShowAnswer);
                if (IsShowAnswer)
                {
                    selIndex++;
                    if (selIndex >= curPage * COUNT_PER_PAGE && selIndex < (curPage + 1) * COUNT_PER_PAGE)
                    {
                        questionList.selectedIndex = selIndex - curPage * COUNT_PER_PAGE;
                    }
                    else
                    {
                        // Stepping past the end of a page moves to the page that holds the new
                        // index; for example, selIndex 10 gives curPage 1.
                        curPage = selIndex / COUNT_PER_PAGE;
                        RefreshQuestionList();
                    }
                    RefreshAnswerContent();
                    btnNextQuestion.visible = selIndex < questionNum - 1;
                    btnSubmit.visible = false;
                }
                else
                {
                    if (string.IsNullOrEmpty(examInfo.questions[selIndex].userAnswer))
                    {
                        string hintMsg = examInfo.questions[selIndex].question.questionType == 3 ? I18NEx.Str("InputAnswer") : I18NEx.Str("ChooseAnswer");
                        VeryFS.Framework.Runtime.UIModule.MsgBox(I18NEx.Str("Error"), hintMsg);
                    }
                    else
                    {
                        selIndex++;
                        if (selIndex >= curPage * COUNT_PER_PAGE && selIndex < (curPage + 1) * COUNT_PER_PAGE)
                        {
                            questionList.selectedIndex = selIndex - curPage * COUNT_PER_PAGE;
                        }
                        else
                        {
                            curPage = selIndex / COUNT_PER_PAGE;
                        }
                        // The list is refreshed even when the page is unchanged, so the number of
                        // the question just answered becomes clickable.
                        RefreshQuestionList();
                        RefreshQuestionContent();
                        questionContent.scrollPane.posY = 0;
                        btnNextQuestion.visible = selIndex < questionNum - 1;
                        btnSubmit.visible = selIndex >= questionNum - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Only the current question is checked here, because Next already refuses to move on from
        /// an unanswered one. The cost time is truncated to whole seconds before the exam is sent.
        /// </summary>
        private void OnClickSubmit()
        {
            if ((IsQuiz && !IsShowAnswer) || (!IsQuiz && !submitted)) TrySaveAnswer();
            var curExamQues = examInfo.questions[selIndex];
            if (string.IsNullOrEmpty(curExamQues.userAnswer))
            {
                string hintMsg = curExamQues.question.questionType == 3 ? "请先输入答案" : "请先选择答案";
                VeryFS.Framework.Runtime.UIModule.MsgBox(I18NEx.Str("Error"), hintMsg);
            }
            else
            {
                float curTime = Time.realtimeSinceStartup;
                examInfo.costTime = (int)(curTime - startTime);
                this.Facade.SendNotification("CMD_EXAM_SUBMIT_ANSWER", examInfo);
            }
        }

        /// <summary>
        /// Only fill-in questions are read here, from the input in the title; choice answers are
        /// already stored by OnSelectAnswer on each click.
        /// </summary>
        private void TrySaveAnswer()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                var examQues = examInfo.questions[selIndex];
                if (examQues.question.questionType == 3)
                {
                    var ele = questionTitle.richTextField.GetHtmlElement("answer");
                    if (ele != null && ele.type == FairyGUI.Utils.HtmlElementType.Input)
                    {
                        FairyGUI.Utils.HtmlInput htmlInput = (FairyGUI.Utils.HtmlInput)ele.htmlObject;
                        examQues.userAnswer = htmlInput.textInput.text;
                    }
                }
            }
        }

        private void OnClickContinue()
        {
            this.Facade.SendNotification("CMD_CHAPTER_COMPLETE");
        }

        /// <summary>
        /// Elapsed milliseconds since startTime; after review this is the time spent reviewing.
        /// </summary>
        private void OnFinishExam()
        {
            int elapsed = (int)((Time.realtimeSinceStartup - startTime) * 1000);
            mainProxy.TrackExamFinishCheck(elapsed);
            this.Facade.SendNotification("CMD_CHAPTER_COMPLETE");
        }

        /// <summary>
        /// Replaces the history with an empty ExamHistoryInfo, clears every saved answer, and
        /// returns to answering mode at the first question with a fresh start time.
        /// </summary>
        private void OnRetryExam()
        {
            examHistory = new ExamHistoryInfo();
            foreach (var examQues in examInfo.questions)
            {
                examQues.userAnswer = "";
            }
            this.showAnswer.SetSelectedIndex(0);
            questionNum = examInfo.questions.Count;
            pageNum = (questionNum + COUNT_PER_PAGE - 1) / COUNT_PER_PAGE;
            this.curPage = 0;
            this.selIndex = 0;
            RefreshQuestionList();
            RefreshQuestionContent();
            questionContent.scrollPane.posY = 0;
            btnNextQuestion.visible = selIndex < questionNum - 1;
            btnSubmit.visible = selIndex >= questionNum - 1;
            startTime = Time.realtimeSinceStartup;
        }
    }
}
