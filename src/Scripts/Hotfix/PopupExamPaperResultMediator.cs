/*
 * Shows the result popup after an exam paper is submitted: accuracy, time used, answered count,
 * and a list of question groups whose items jump to a question's analysis. OnRegister takes the
 * paper data, a retry function and the time spent, then runs the answer-info load through the
 * shared loading popup. The answer info is read from the app proxy, and its cost time is
 * overwritten with the time passed in. RefreshUI hides the main group, fills the controllers,
 * texts and list, and shows the group again once data has loaded, placing it vertically from the
 * screen and background heights. Each button sends an analytics event labelled by the paper's
 * programming mix, sets Window.result to record how the popup ended, and hides it.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupExamPaperResult.Exam")]
    public class PopupExamPaperResultMediator : VeryMediator
    {
        public override string MediatorName => "PopupExamPaperResultMediator";

        private PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// Clamp range, in pixels, applied by SizeToFit to the question list's height.
        /// </summary>
        const int MaxListHeight = 306;
        const int MinListHeight = 120;

        GTextField mCorrectValue;
        GComponent mRetryAnswerBtn;
        GTextField mUseTime;
        GTextField mQuestionCount;
        GButton mLookAnalysisBtn;
        GButton mExitBtn1;
        GList mList1;
        GLoader mClose;
        GGroup mMain;
        GGraph mBg;

        Controller mPanelStyleController;
        Controller mCorrectStyleController;
        Controller mMarkStyleController;

        private AppProxy mAppProxy;

        // 试卷数据
        private ExamPaperData mExamPaperData;
        // 答题结果，从接口拿的
        private ExamAnswerInfo examAnswerInfo;
        // 答题详情列表，一个界面的数据
        private List<List<ExamQuestionDetailInfo>> listData;
        // 界面名称列表
        private List<string> names;

        private UIState mCurrentState = UIState.loading;

        /// <summary>
        /// Holds one wrapper per list index. RenderListItem creates them lazily, and RefreshList
        /// clears them.
        /// </summary>
        List<ExamPaperQuestionListItem> listItemData = new List<ExamPaperQuestionListItem>();

        /// <summary>
        /// Assigned only when the answer info loads successfully; the button and list-item handlers
        /// call it.
        /// </summary>
        AppProxy appProxy;

        /// <summary>
        /// Supplied as args[1] and awaited by the retry button. A true result closes the popup with
        /// result 1.
        /// </summary>
        System.Func<System.Threading.Tasks.Task<bool>> retryAnswerAction;

        public override void OnCreate()
        {
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mMain = Window.contentPane.GetChild("Main").asGroup;
            mBg = Window.contentPane.GetChild("Bg").asGraph;
            mClose = Window.contentPane.GetChild("Close").asLoader;
            mUseTime = Window.contentPane.GetChild("UseTime").asTextField;
            mQuestionCount = Window.contentPane.GetChild("QuestionCount").asTextField;
            mCorrectValue = Window.contentPane.GetChild("CorrectValue").asTextField;
            mRetryAnswerBtn = Window.contentPane.GetChild("RetryAnswerBtn").asCom;
            mList1 = Window.contentPane.GetChild("List1").asList;
            mLookAnalysisBtn = Window.contentPane.GetChild("LookAnalysisBtn").asButton;
            mExitBtn1 = Window.contentPane.GetChild("ExitBtn1").asButton;
            mPanelStyleController = Window.contentPane.GetController("panelStyle");
            mCorrectStyleController = Window.contentPane.GetController("correctStyle");
            mMarkStyleController = Window.contentPane.GetController("mark_style");

            // The close loader starts hidden. When clicked, it behaves exactly like the exit
            // button below.
            mClose.visible = false;
            mClose.onClick.Set(() =>
            {
                var popypType = "无编程题";
                var accuracyRate = examAnswerInfo.score;
                if (examAnswerInfo.IsOnlyProgramming())
                {
                    popypType = "只有编程题";
                }
                else if (examAnswerInfo.IsHasProgramming())
                {
                    popypType = "都有";
                }
                appProxy.SendQuestionBankUnitCompletedPopupExitButtonClickEvent(mExamPaperData, popypType, accuracyRate);

                // Result 0 marks an exit; the retry button sets 1 and the analysis button sets 2.
                this.Window.result = 0;
                this.Window.Hide();
            });

            mExitBtn1.onClick.Set(() =>
            {
                var popypType = "无编程题";
                var accuracyRate = examAnswerInfo.score;
                if (examAnswerInfo.IsOnlyProgramming())
                {
                    popypType = "只有编程题";
                }
                else if (examAnswerInfo.IsHasProgramming())
                {
                    popypType = "都有";
                }
                appProxy.SendQuestionBankUnitCompletedPopupExitButtonClickEvent(mExamPaperData, popypType, accuracyRate);

                this.Window.result = 0;
                this.Window.Hide();
            });

            mRetryAnswerBtn.onClick.Set(async () =>
            {
                var popypType = "无编程题";
                var accuracyRate = examAnswerInfo.score;
                if (examAnswerInfo.IsOnlyProgramming())
                {
                    popypType = "只有编程题";
                }
                else if (examAnswerInfo.IsHasProgramming())
                {
                    popypType = "都有";
                }
                appProxy.SendQuestionBankUnitCompletedPopupReAnswerButtonClickEvent(mExamPaperData, popypType, accuracyRate);

                // The window is hidden while the retry runs. On success, result 1 is set and the
                // window is made visible just before Hide; on failure, it is simply shown again.
                this.Window.visible = false;
                var result = await retryAnswerAction();
                if (result)
                {
                    this.Window.result = 1;
                    this.Window.visible = true;
                    Window.Hide();
                }
                else
                {
                    this.Window.visible = true;
                }

                
            });

            mLookAnalysisBtn.onClick.Set(() =>
            {
                var popypType = "无编程题";
                var accuracyRate = examAnswerInfo.score;
                if (examAnswerInfo.IsOnlyProgramming())
                {
                    popypType = "只有编程题";
                }
                else if (examAnswerInfo.IsHasProgramming())
                {
                    popypType = "都有";
                }
                appProxy.SendQuestionBankUnitCompletedPopupAnalysisButtonClickEvent(mExamPaperData, popypType, accuracyRate);
                this.Window.result = 2;
                Window.Hide();
            });

            mList1.itemRenderer = RenderListItem;
        }

        /// <summary>
        /// Time spent, supplied as args[2]. It overwrites the loaded answer info's costTime.
        /// </summary>
        private int costTime = 0;

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            base.OnRegister(args);

            // args is read without a length check: [0] is the paper data, [1] the retry function,
            // [2] the int time spent.
            mExamPaperData = (ExamPaperData)args[0];
            retryAnswerAction = (System.Func<System.Threading.Tasks.Task<bool>>)args[1];
            costTime = (int)(args[2]);
            mCurrentState = UIState.loading;

            // The state is loading here, so RefreshUI only hides the main group until the request
            // finishes.
            RefreshUI();
            RequestExamAnswerInfo();

            mList1.scrollPane.percY = 0;

            // Assessment units get no retry button.
            mRetryAnswerBtn.visible = !(mExamPaperData.unitInfo.unitType == UnitTypeDefine.Assessment);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
        }

        async void RefreshUI()
        {
            /*
             * 为了解决重新作答后的重新弹窗显示问题
             * 先隐藏主体，然后在需要的地方显示
             * 虽然不够优雅，但是满足需求
             */
            mMain.visible = false;
            // During loading, or without data, the main group stays hidden. This way a popup
            // reopened after a retry does not show stale content.
            if (mCurrentState == UIState.loading || examAnswerInfo == null) return;

            // Panel style 1 is for papers with only programming questions. Mark style is 0 when
            // any programming question is present and 1 otherwise.
            mPanelStyleController.SetSelectedIndex(examAnswerInfo.IsOnlyProgramming() ? 1 : 0);
            mMarkStyleController.SetSelectedIndex(examAnswerInfo.IsHasProgramming() ? 0 : 1);
            RefreshCorrectRate();
            RefreshUseTime();
            RefreshList();
            // Waits 10 ms before positioning the group from the background's size.
            await System.Threading.Tasks.Task.Delay(10);
            // Centres the background vertically, then shifts it up by 101 pixels. For example, a
            // screen height of 1334 and a background of 600 give y = 667 - 300 - 101 = 266.
            mMain.SetXY(mMain.x, GRoot.inst.height / 2.0f - mBg.size.y / 2.0f - 101);
            mMain.visible = mCurrentState != UIState.loading;
        }

        void RefreshCorrectRate()
        {
            var rate = examAnswerInfo.GetCorrectRate();
            // The rate is truncated, so 87.9 shows as 87, followed by a percent sign made smaller
            // with size markup.
            mCorrectValue.text = $"{(int)rate}[size=40]%[/size]";
            // Style 0 is used only for a rate of 100 or more.
            mCorrectStyleController.SetSelectedIndex(rate >= 100 ? 0 : 1);
        }

        void RefreshUseTime()
        {
            mUseTime.text = "答题用时：" + examAnswerInfo.GetCostTimeStr();
            mQuestionCount.text = $"答题数量：{examAnswerInfo.GetReplyNum()}/{examAnswerInfo.GetTotalNum()}";
        }

        void RefreshList()
        {
            listItemData.Clear();
            // GetQuestionList returns the groups along with a parallel list of names.
            // RenderListItem indexes both with the same item index.
            listData = examAnswerInfo.GetQuestionList(out var realtiveNames);
            names = realtiveNames;
            // Setting numItems triggers RenderListItem, which refills listItemData before
            // SizeToFit sums it. SizeToFit is not awaited.
            mList1.numItems = listData.Count;
            SizeToFit();
        }

        private async UniTask SizeToFit()
        {
            int h = 0;
            foreach (var item in listItemData)
            {
                var size = item.GetSize();
                h += (int)size.y;
            }
            // Examples: three items of 80 give 240, which is kept; one item of 60 rises to 120;
            // five items of 80 give 400, which is capped at 306.
            h = Mathf.Min(Mathf.Max(h, MinListHeight), MaxListHeight);

            mList1.SetSize(mList1.width, h);
            await Cysharp.Threading.Tasks.UniTask.DelayFrame(5, Cysharp.Threading.Tasks.PlayerLoopTiming.Update);
            // Checks after five frames. Bounceback is turned off when all content fits in the view
            // and turned on when it scrolls.
            if (mList1.viewHeight >= mList1.scrollPane.contentHeight)
            {
                mList1.scrollPane.bouncebackEffect = false;
            }
            else
            {
                mList1.scrollPane.bouncebackEffect = true;
            }
        }

        async void RequestExamAnswerInfo()
        {
            var requestAPI = new System.Action(async () =>
            {
                // Read synchronously from the proxy. A null result reports failure to the loading
                // popup.
                examAnswerInfo = mAppProxy.GetCurrentExamPaperAnswerInfo();
                if (examAnswerInfo == null)
                {
                    SendNotification("CMD_LOADING_COMMON_FAIL");
                }
                else
                {
                    examAnswerInfo.costTime = costTime;
                    SendNotification("CMD_LOADING_COMMON_SUCCESS");
                    mCurrentState = UIState.normal;
                    RefreshUI();
                    var popypType = "无编程题";
                    var accuracyRate = examAnswerInfo.score;
                    if (examAnswerInfo.IsOnlyProgramming())
                    {
                        popypType = "只有编程题";
                    }
                    else if (examAnswerInfo.IsHasProgramming())
                    {
                        popypType = "都有";
                    }
                    // appProxy is first set here, just before the show event is sent.
                    appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    appProxy.SendQuestionBankUnitCompletedPopupShow(mExamPaperData, popypType, accuracyRate);
                }
            });
            var closeAction = new System.Action(() =>
            {
                Window.Hide();
            });
            await VeryFS.Utilities.Async.FSTask.Delay(10);
            // The loading popup gets the request, for retries, and a close action that hides this
            // popup. The first attempt runs after 100 ms.
            Facade.ShowWindowAsync("PopupLoadingCommon.Exam", new object[] { requestAPI, closeAction }, false);
            await VeryFS.Utilities.Async.FSTask.Delay(100);
            requestAPI.Invoke();
        }

        private void RenderListItem(int index, GObject obj)
        {
            // A wrapper is created the first time an index is rendered. Later renders of that
            // index reuse it and only update its data.
            if (index >= listItemData.Count)
            {
                listItemData.Add(new ExamPaperQuestionListItem(obj, id =>
                {
                    // The click looks up the question id within this item's group. The state is
                    // unanswered, right, or wrong for ordinary questions, and submitted for
                    // answered custom questions.
                    var questionDetailInfo = this.listData[index].Find(q => q.id == id);
                    var testName = this.names[index];
                    string questionState = "未作答";
                    if (questionDetailInfo.isAnswered)
                    {
                        if (questionDetailInfo.isRight && !questionDetailInfo.IsCustomeQuestion())
                        {
                            questionState = "正确";
                        }
                        else if (!questionDetailInfo.IsCustomeQuestion())
                        {
                            questionState = "错误";
                        }
                        else
                        {
                            questionState = "已提交";
                        }
                    }
                    var popypType = "无编程题";
                    var accuracyRate = examAnswerInfo.score;
                    if (examAnswerInfo.IsOnlyProgramming())
                    {
                        popypType = "只有编程题";
                    }
                    else if (examAnswerInfo.IsHasProgramming())
                    {
                        popypType = "都有";
                    }
                    appProxy.SendQuestionBankUnitCompletedPopupNumberButtonClickEvent(mExamPaperData, testName, questionState, popypType, accuracyRate);
                    // Switches the app into analysis mode before requesting that the paper be
                    // opened at this question, then closes the popup.
                    mAppProxy.isExamAnalyzeMode = true;
                    SendNotification("CMD_DOWNLOAD_EXAM_MORTON", new object[] { mExamPaperData, id });
                    Window.Hide();
                }));
            }
            listItemData[index].SetData(listData[index], names[index]);
        }

        protected enum UIState
        {
            loading = 0,
            normal = 1,
        }
    }
}
