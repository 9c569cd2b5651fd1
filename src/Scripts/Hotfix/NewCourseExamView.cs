/*
 * Runs an exam screen inside a course, built with FairyGUI, showing one question at a time.
 * OnCreate builds the popup and wires its buttons, list and controllers, so it must run before
 * OnRegister. OnRegister loads the exam and its history from the args, clears earlier answers,
 * locks every question after the first and renders the current question. Next, the top list and
 * the arrow buttons move curQuestionIndex, and RefreshQuestion rebuilds the question content for
 * that index. Submitting sends a notification whose reply, handled in HandleNotification, opens a
 * result popup leading to answer review, finishing the chapter, or a redo.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 课程中的考试页面
    /// </summary>
    public class NewCourseExamView : ICourseView
    {
        /// <summary>
        /// Pairs an exam question with its lock flag. IsRight is plain string equality, so a reset
        /// answer of "" counts as wrong unless the answer content is also "".
        /// </summary>
        class QuestionItem
        {
            public ExamQuestion question;
            /// 是否回答正确
            public bool IsRight => question.userAnswer == question.question.answerContent;
            /// 是否锁住
            public bool locked = false;
        }

        private VeryFacade Facade { get; } = VeryFacade.Instance;
        
        /// <summary>
        /// 当前页面组件
        /// </summary>
        private GComponent ViewComponent { get; set; }
        /// <summary>
        /// 考试的题目Info
        /// </summary>
        ChapterItemExamInfo examInfo;
        /// <summary>
        /// 本次考试记录
        /// </summary>
        ExamHistoryInfo examHistory;
        /// <summary>
        /// 顶部题目列表
        /// </summary>
        private GList topList;
        /// <summary>
        /// Container that each CourseExamQuestionContent renders into; RefreshQuestion replaces the
        /// content here on every question change.
        /// </summary>
        private GComponent questionContentRoot;
        /// <summary>
        /// 下一步按钮
        /// </summary>
        GButton btnNext;
        /// <summary>
        /// 提交按钮
        /// </summary>
        GButton btnSubmit;
        /// <summary>
        /// 左划按钮
        /// </summary>
        GButton btnLeft;
        /// <summary>
        /// 右划按钮
        /// </summary>
        GButton btnRight;
        /// <summary>
        /// 题目列表
        /// </summary>
        List<QuestionItem> questions = new List<QuestionItem>();
        /// <summary>
        /// 当前题号
        /// </summary>
        private int curQuestionIndex = -1;
        /// <summary>
        /// Yields null when the index is -1 or past the end, e.g. with zero questions, and
        /// RefreshQuestion then builds no content.
        /// </summary>
        private QuestionItem CurQuestion => (curQuestionIndex >= 0 && curQuestionIndex < questions.Count) ? questions[curQuestionIndex] : null;
        /// <summary>
        /// 答案模式
        /// </summary>
        bool isAnswerMode = false;
        /// <summary>
        /// 是否是课堂练习（QUIZ）
        /// </summary>
        bool IsQuiz => examInfo != null && examInfo.exam.type == "QUIZ";
        
        //页面状态
        Controller isAnswer;
        /// <summary>
        /// Index 1 when the current question is the last one, 0 otherwise, and 2 when there are no
        /// questions at all.
        /// </summary>
        Controller isLast;
        /// <summary>
        /// Index 1 for single answer, 2 for fill in the blank, and 0 for any other type or when
        /// there is no question.
        /// </summary>
        Controller questionType;
        Controller showScrollDown;

        /// <summary>
        /// Reset on register, redo and answer review; read in seconds for the submit cost and in
        /// milliseconds for the finish-check tracking.
        /// </summary>
        private float startTime = 0f;
        
        /// <summary>
        /// At most one content object exists at a time; it is updated from the late-update hook and
        /// disposed on refresh and in OnRemove.
        /// </summary>
        CourseExamQuestionContent questionContent = null;
        /// <summary>
        /// The three counters below are filled from the submit response and passed on to the result
        /// popup.
        /// </summary>
        int rightNum;
        int wrongNum;
        int score;
        
        Scratch2DProxy mainProxy;

        public void OnCreate(GComponent view)
        {
            // Inserted at child index 0 so the exam page sits beneath the host view's other
            // children.
            var root = UIPackage.CreateObject("Morton", "PopupExam");
            view.AddChildAt(root, 0);
            ViewComponent = root.asCom;
            ViewComponent.MakeFullScreen();
            
            mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
            
            //选关
            ViewComponent.GetChild("btnChooseStage").asButton.onClick.Add(OnChooseStageClick);
            //退出
            ViewComponent.GetChild("btnBack").asButton.onClick.Add(ExitCourseAsync);
            //next按钮
            btnNext = ViewComponent.GetChild("btnNext").asButton;
            btnNext.onClick.Add(OnNextClick);
            //submit按钮
            btnSubmit = ViewComponent.GetChild("btnSubmit").asButton;
            btnSubmit.onClick.Add(OnSubmitClick);
            //完成课程
            ViewComponent.GetChild("btnFinish").asButton.onClick.Add(() =>
            {
                // Elapsed time in milliseconds since startTime, e.g. start at 12.5 s and press at
                // 95.25 s gives (82.75)*1000 = 82750.
                int costTime = (int)((Time.realtimeSinceStartup - startTime) * 1000);
                mainProxy.TrackExamFinishCheck(costTime);
                OnFinishClick();
            });
            //重做
            ViewComponent.GetChild("btnRedo").asButton.onClick.Add(() =>
            {
                mainProxy.TrackExamStart("analysis");
                OnRedoClick();
            });
            //头部题目列表
            topList = ViewComponent.GetChild("topList").asList;
            // FairyGUI calls the renderer for each item whenever numItems is set, so resetting
            // numItems is how the code redraws every question button.
            topList.itemRenderer = RenderQuestionButton;
            topList.onClickItem.Add(OnClickQuestion);
            //左划按钮
            btnLeft = ViewComponent.GetChild("btnLeft").asButton;
            btnLeft.onClick.Add(OnLeftClick);
            //右划按钮
            btnRight = ViewComponent.GetChild("btnRight").asButton;
            btnRight.onClick.Add(OnRightClick);
            //滚动处理
            topList.scrollPane.onScrollEnd.Add(UpdatePageButton);
            //右侧
            var canvas = ViewComponent.GetChild("canvas").asCom;
            //初始大小
            canvas.width = Mathf.Min(1856, canvas.width);
            //题目容器
            questionContentRoot = canvas.GetChild("content").asCom;
            //“向下滚动”显示控制
            showScrollDown = canvas.GetController("showScrollDown");
            //向下滚动
            canvas.GetChild("btnScrollDown").asButton.onClick.Add(() =>
            {
                // Null-conditional because no content exists when the exam has no questions.
                questionContent?.ScrollToBottom();
            });

            //页面状态
            isAnswer = ViewComponent.GetController("isAnswer");
            isLast = ViewComponent.GetController("isLast");
            questionType = ViewComponent.GetController("questionType");
        }
        
        // 退出课程
        private async void ExitCourseAsync()
        {
            // A result of 1 is treated as Yes; the scene change is awaited before navigating back
            // and clearing the resource cache.
            var ret  = await UIModule.MsgBox(I18NEx.Str("ExitClassroom"), I18NEx.Str("ExitClassroomMsg"),MsgBoxType.YesNo,"quitCourse");
            if (ret == 1)
            {
                mainProxy.TrackLeaveChapter();
                mainProxy.TrackExitClassRoom();
                VeryFacade.Instance.SendNotification("EXIT_SCRATCH_COURSE");
                await AppModule.ChangeSceneAsync("main");
                VeryFacade.Instance.NavigateBack();
                mainProxy.ClearResCache();
            }
        }

        /// <summary>
        /// Subscribes to late update on every registration, and OnRemove unsubscribes it. Exam data
        /// loads only when args has exactly two elements of the expected types.
        /// </summary>
        public void OnRegister(object[] args)
        {
            AppModule.onLateUpdate += OnUpdate;
            examInfo = null;
            examHistory = null;

            startTime = Time.realtimeSinceStartup;

            if (args != null && args.Length == 2)
            {
                examInfo = args[0] as ChapterItemExamInfo;
                examHistory = args[1] as ExamHistoryInfo;
            }

            if (examInfo != null && examHistory != null)
            {
                //更新试题列表
                questions.Clear();      // 此界面是重用的

                if (examInfo.questions != null && examInfo.questions.Count > 0)
                {
                    int count = examInfo.questions.Count;

                    for (int i = 0; i < count; i++)
                    {
                        var item = new QuestionItem();
                        item.question = examInfo.questions[i];
                        questions.Add(item);
                    }
                }
                else
                {
                    HotLog.Error("mCourseProxy.CurExamQuestions is null");
                }

                if (questions.Count > 0)
                {
                    //上次做到的题目
                    curQuestionIndex = -1;
                    
                    // curQuestionIndex was set to -1 just above, so whenever questions exist this
                    // branch starts at question 0 and wipes every stored user answer.
                    if (curQuestionIndex == -1)
                    {
                        curQuestionIndex = 0;
                        //清空答题记录
                        for (int i = 0; i < questions.Count; i++)
                        {
                            questions[i].question.userAnswer = "";    // 若已答题重做，重置
                        }
                    }
                    
                    //锁住所有未解锁
                    for (int i = 0; i < questions.Count; i++)
                    {
                        // With the index at 0, item 0 stays unlocked and items 1 to Count-1 are
                        // locked; Next unlocks them one by one.
                        questions[i].locked = i > curQuestionIndex;
                    }
                }
                else
                {
                    curQuestionIndex = -1;
                }
                
                //重置状态
                isAnswerMode = false;
                // Index 0 is the answering layout and 1 the answer-review layout.
                isAnswer.selectedIndex = isAnswerMode ? 1 : 0;
                //设置题目个数
                topList.numItems = questions.Count;    // 试题列表
                
                //刷新题目
                if (curQuestionIndex != -1)
                {
                    topList.selectedIndex = curQuestionIndex;
                    topList.ScrollToView(topList.selectedIndex);
                    RefreshQuestion();
                    // For example, with 5 questions, index 4 sets isLast to 1, which swaps in the
                    // submit layout.
                    isLast.selectedIndex = curQuestionIndex == (questions.Count - 1) ? 1 : 0;
                }
                else
                {
                    isLast.selectedIndex = 2;
                    questionType.selectedIndex = 0;
                }
                
                //更新左右滑动箭头
                UpdatePageButton();
                
                //埋点：开始
                mainProxy.TrackExamStart("auto");
            }
            // Sent even when no exam data was loaded from the args.
            mainProxy.TrackTechKeyChapterLoad(10000, "", "");   //进入界面
        }

        private void OnUpdate()
        {
            // Content is null when there is no current question, hence the check.
            if(questionContent != null)
            {
                questionContent.Update();
            }
        }

        public void OnRemove()
        {
            AppModule.onLateUpdate -= OnUpdate;
            if (questionContent != null)
            {
                questionContent.Dispose();
                questionContent = null;
            }
        }

        public void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            if (notification.Name == "EXAM_SUBMIT_ANSWER_RESPONSE")
            {
                // The response body replaces the stored history. Right and wrong counts come from
                // string equality per submission detail; for example, 3 details with 2 matches
                // give rightNum 2 and wrongNum 1.
                examHistory = notification.Body as ExamHistoryInfo;
                if (examHistory != null)
                {
                    score = examHistory.score;
                    rightNum = 0;
                    wrongNum = 0;
                    foreach (var detail in examHistory.submissionDetails)
                    {
                        if (detail.userAnswer == detail.answer)
                            rightNum++;
                        else
                            wrongNum++;
                    }
                    //埋点：提交
                    mainProxy.TrackExamSubmit(examInfo.costTime * 1000, examHistory.score, rightNum, wrongNum);
                    // costTime is whole seconds set in OnSubmitClick, which is why the tracking
                    // call above multiplies it by 1000.
                    ShowResult(score, rightNum, wrongNum, examInfo.costTime);
                }
            }
        }

        async void OnChooseStageClick()
        {
            // The popup returns the chosen chapter id. The first chapter with that id is started,
            // and no match does nothing.
            var chapterId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main", null, true);
            var scratch2DProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
            var chapterData = scratch2DProxy.ChaptersData;
            foreach (var chapter in chapterData.chapters)
            {
                if (chapterId == chapter.id)
                {
                    Facade.SendNotification("CMD_START_CHAPTER", chapter);
                    break;
                }
            }
        }
        /// <summary>
        /// 点击Next
        /// </summary>
        void OnNextClick()
        {
            // On the last question nothing happens; moving on from there goes through Submit
            // instead.
            if (curQuestionIndex < questions.Count - 1)
            {
                // examInfo.questions matches the questions list by index because OnRegister built
                // one from the other.
                var prev = examInfo.questions[curQuestionIndex];
                var next = examInfo.questions[curQuestionIndex + 1];
                mainProxy.TrackExamNextQuestion(prev.question.id, next.question.id, curQuestionIndex + 1, isAnswerMode);
                //判断是否已作答
                if (!isAnswerMode)
                {
                    // While answering, Next is refused with a hint until the content reports an
                    // answer; OnAnswer and EndAnswer then commit it before moving on. In review
                    // mode nothing is committed.
                    if (!questionContent.IsAnswerReady)
                    {
                        Facade.ShowHint(questionContent.NoAnswerHintText, false);
                        return;
                    }
                    questionContent.OnAnswer();
                    questionContent.EndAnswer();
                }
                curQuestionIndex++;
                
                // Only a newly unlocked question triggers a full list redraw so its button leaves
                // the locked state; revisiting an unlocked one skips this.
                if (questions[curQuestionIndex].locked)
                {
                    questions[curQuestionIndex].locked = false;
                    topList.numItems = questions.Count;
                }
                topList.selectedIndex = curQuestionIndex;
                // The true argument animates the scroll to the newly selected button.
                topList.ScrollToView(topList.selectedIndex, true);
                
                RefreshQuestion();
                
                isLast.selectedIndex = curQuestionIndex == (questions.Count - 1) ? 1 : 0;
            }
        }
        
        /// <summary>
        /// 提交结果
        /// </summary>
        void OnSubmitClick()
        {
            // Submit also needs an answer on the current question. The cost is truncated to whole
            // seconds, e.g. 83.9 s becomes 83.
            if (!questionContent.IsAnswerReady)
            {
                Facade.ShowHint(questionContent.NoAnswerHintText, false);
            }
            else
            {
                questionContent.OnAnswer();
                questionContent.EndAnswer();
                var finishTime = Time.realtimeSinceStartup;
                examInfo.costTime =(int)(finishTime - startTime);
                // The server reply comes back as EXAM_SUBMIT_ANSWER_RESPONSE in
                // HandleNotification.
                Facade.SendNotification("CMD_EXAM_SUBMIT_ANSWER", examInfo);
            }
        }
        /// <summary>
        /// 完成
        /// </summary>
        private void OnFinishClick()
        {
            Facade.SendNotification("CMD_CHAPTER_COMPLETE");
        }
        /// <summary>
        /// 重试
        /// </summary>
        private void OnRedoClick()
        {
            // Redo resets the same state as OnRegister but sends no exam-start tracking itself;
            // its callers track with "analysis" or "pop" first.
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            courseProxy?.LearningProxy.TrackMortonTestRedoClickEvent();
        
            startTime = Time.realtimeSinceStartup;
            
            if (questions.Count > 0)
            {
                curQuestionIndex = 0;
                //清空答题记录
                for (int i = 0; i < questions.Count; i++)
                {
                    questions[i].question.userAnswer = "";
                    // Clears every answer and relocks all questions after the first, so the exam
                    // starts over from question 1.
                    questions[i].locked = i > curQuestionIndex;
                }
            }
            else
            {
                curQuestionIndex = -1;
            }
            //重置状态
            isAnswerMode = false;
            
            isAnswer.selectedIndex = isAnswerMode ? 1 : 0;
            //设置题目个数
            topList.numItems = questions.Count;
            
            //刷新题目
            if (curQuestionIndex != -1)
            {
                topList.selectedIndex = curQuestionIndex;
                topList.ScrollToView(topList.selectedIndex);
                RefreshQuestion();
                isLast.selectedIndex = curQuestionIndex == (questions.Count - 1) ? 1 : 0;
            }
            else
            {
                isLast.selectedIndex = 2;
                questionType.selectedIndex = 0;
            }

            //更新左右滑动箭头
            UpdatePageButton();
        }

        /// <summary>
        /// 渲染题目列表
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        private void RenderQuestionButton(int index, GObject item)
        {
            // Buttons show 1-based numbers. The state controller uses 0 for unlocked and 1 for
            // locked while answering, and 2 for right and 3 for wrong in review.
            item.asButton.text = (index + 1).ToString();
            var question = questions[index];
            var state = item.asCom.GetController("state");
            if (isAnswerMode)
            {
                state.selectedIndex = question.IsRight ? 2 : 3;
            }
            else
            {
                state.selectedIndex = question.locked ? 1 : 0;
            }
            // In review every button is clickable; while answering, only unlocked ones are.
            item.asButton.touchable = isAnswerMode || !question.locked;
        }
        /// <summary>
        /// 点击题目按钮
        /// </summary>
        private void OnClickQuestion()
        {
            // Clicking the already selected question is ignored, so its content is not rebuilt.
            if (curQuestionIndex == topList.selectedIndex) return;
            curQuestionIndex = topList.selectedIndex;
            RefreshQuestion();
            isLast.selectedIndex = curQuestionIndex == (questions.Count - 1) ? 1 : 0;
        }
        
        /// <summary>
        /// 更新滑动箭头
        /// </summary>
        private void UpdatePageButton()
        {
            //不超过10个无法滑动
            if (topList.numItems <= 10)
            {
                // With 10 or fewer buttons the list cannot scroll, so both arrows are hidden.
                btnLeft.visible = false;
                btnRight.visible = false;
            }
            else
            {
                // percX runs from 0 to 1; the left arrow shows once scrolled past 1%, and the
                // right arrow until 99%.
                btnLeft.visible = topList.scrollPane.percX > 0.01f;
                btnRight.visible = topList.scrollPane.percX < 0.99f;
            }
        }
        /// <summary>
        /// 按下左滑按钮
        /// </summary>
        private void OnLeftClick()
        {
            //每次滑动一个格子6+72
            if (topList.numItems > 10)
            {
                // After the animated scroll ends, onScrollEnd calls UpdatePageButton, which
                // refreshes which arrows are visible.
                topList.scrollPane.SetPosX(topList.scrollPane.posX - 78, true);
            }
        }
        /// <summary>
        /// 按下右滑按钮
        /// </summary>
        private void OnRightClick()
        {
            //每次滑动一个格子6+72
            if (topList.numItems > 10)
            {
                topList.scrollPane.SetPosX(topList.scrollPane.posX + 78, true);
            }
        }

        /// <summary>
        /// 刷新当前题目
        /// </summary>
        private void RefreshQuestion()
        {
            // The old content is disposed first, so only one content object is bound to
            // questionContentRoot.
            if (questionContent != null)
            {
                questionContent.Dispose();
                questionContent = null;
            }

            if (CurQuestion != null)
            {
                //题目类型
                if (CurQuestion.question.question.questionType == QuestionType.SINGLE_ANSWER)
                {
                    questionType.selectedIndex = 1;
                }
                else if (CurQuestion.question.question.questionType == QuestionType.FILL_IN_THE_BLANK)
                {
                    questionType.selectedIndex = 2;
                }
                else
                {
                    questionType.selectedIndex = 0;
                }
                // isAnswerMode lets the content show correct answers in review, and it shares the
                // proxy's resource cache.
                questionContent = new CourseExamQuestionContent(questionContentRoot, CurQuestion.question, isAnswerMode, mainProxy.ResCache);
            }

            if (questionContent != null)
            {
                // The callbacks are attached before Render, so anything raised during rendering
                // reaches this view.
                questionContent.OnAnswerReady = OnAnswerReady;
                questionContent.OnShowScrollDown = OnShowScrollDown;
                questionContent.Render();
            }
        }
        void OnAnswerReady(bool ready)
        {
            if (!isAnswerMode)
            {
                // Gray index 1 dims Next and Submit until an answer is ready; in review mode the
                // buttons are left as they are.
                btnNext.GetController("gray").selectedIndex = ready ? 0 : 1;
                //答案变化
                btnSubmit.GetController("gray").selectedIndex = ready ? 0 : 1;
            }
        }
        void OnShowScrollDown(bool show)
        {
            // Shows the scroll-down button when the content asks for it (index 1).
            showScrollDown.selectedIndex = show ? 1 : 0;
        }

        /// <summary>
        /// 显示结果
        /// </summary>
        /// <param name="score"></param>
        /// <param name="rightNum"></param>
        /// <param name="wrongNum"></param>
        /// <param name="costTime"></param>
        async void ShowResult(int score, int rightNum, int wrongNum, int costTime)
        {
            // The result popup returns 0 to review answers, 1 to finish the chapter, and any other
            // value to redo.
            var ret = await Facade.ShowWindowAsync("PopupExamResult.Morton", new object[] { score, rightNum, wrongNum, costTime }, true);
            if (ret == 0)
            {
                ShowAnswer();
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                courseProxy?.LearningProxy.TrackMortonTestAnswerClickEvent();
            }
            else if (ret == 1)
            {
                OnFinishClick();
            }
            else
            {
                //埋点：开始
                mainProxy.TrackExamStart("pop");
                OnRedoClick();
            }
        }
        /// <summary>
        /// 查看答案
        /// </summary>
        private void ShowAnswer()
        {
            mainProxy.TrackExamStartCheck();

            startTime = Time.realtimeSinceStartup;
        
            if (questions.Count > 0)
            {
                // Review starts at the first wrong question, or at question 0 if all are right;
                // for example, right, wrong, wrong gives index 1.
                int firstWrogIndex = -1;
                curQuestionIndex = 0;
                //跳转到错误的题目
                for (int i = 0; i < questions.Count; i++)
                {
                    if (!questions[i].IsRight)
                    {
                        firstWrogIndex = i;
                        break;
                    }
                }
                if (firstWrogIndex != -1)
                    curQuestionIndex = firstWrogIndex;
            }
            else
            {
                curQuestionIndex = -1;
            }
            //重置状态
            isAnswerMode = true;
            
            // Switching to the review layout and resetting numItems redraws every button with its
            // right or wrong state.
            isAnswer.selectedIndex = isAnswerMode ? 1 : 0;
            //设置题目个数
            topList.numItems = questions.Count;
            
            //刷新题目
            if (curQuestionIndex != -1)
            {
                topList.selectedIndex = curQuestionIndex;
                topList.ScrollToView(topList.selectedIndex);
                RefreshQuestion();
                isLast.selectedIndex = curQuestionIndex == (questions.Count - 1) ? 1 : 0;
            }
            else
            {
                isLast.selectedIndex = 2;
                questionType.selectedIndex = 0;
            }

            //更新左右滑动箭头
            UpdatePageButton();
        }
    }
}
