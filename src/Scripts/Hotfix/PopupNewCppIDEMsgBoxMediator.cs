using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using FairyGUI;
using Dravilix.Morton3D.Player;
using static Scripts.Hotfix.Model;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
    [View("PopupCppNewIDEMsgBox.CppNewIDE")]
    public class PopupNewCppIDEMsgBoxMediator : VeryMediator
    {
        public override string MediatorName
        {
            get { return "PopupNewCppIDEMsgBoxMediator"; }
        }
        private PopupWindow window { get { return ViewComponent as PopupWindow; } }

        private GComponent _rootView;
        AppProxy appProxy;
        CourseProxy courseProxy;

        #region ojRun
        private GLoader3D _ojLoading;
        private UISpineLoader _ojLoadingSpineLoader;
        #endregion

        #region OJCommit

        private GComponent ojCommitCom;
        private Controller boxType;
        private GButton resumeLevelBtn;
        private GButton nextLevelBtn;
        private GButton resumeLevelCenterBtn;

        private GButton commitHomework;
        private Controller type;
        private GButton failedCancel;
        private GButton failedRetry;
        private GButton timeOutNextLevelCenter;
        private GLoader3D _judgeResult;
        private UISpineLoader _judgeResultSpineLoader;
        private GLoader3D _caidaiLoader;
        private UISpineLoader _sahuaSpineLoader;
        private Transition foldTransition;
        private Controller stateController;
        private bool isJudgeComplete = false;
        CPPNewErrorInfo curErrorInfo;
        private bool isRunMode = false;
        private bool isFirstPass = true;
        private bool isBreakAutoNextLevel = false;

        private const string NEW_IDE_MSG_CAPTURE = "NEW_IDE_MSG_CAPTURE";

        private bool isLocalTimeOut = false;        
        #endregion

        #region OJSuccessBox2
        private GComponent ojSuccessBox2;
        private OJChallengeCompleteView _ojChallengeCompleteView;
        #endregion
        private string[] errorTranslates;
        private string SamplePass_com = "ui://ntf22cy0ogjjak";
        private string ResultSampleTitle = "ui://ntf22cy0qzurvip";
        private string SampleResultItem = "ui://ntf22cy0ogjjam";
        private string SampleResultGroupItem = "ui://ntf22cy0k5u2viu";
        private string GoldComResPath = "ui://ntf22cy0uzxwvj0";
        private ErrorTranslateType tempErrorTranslateType;
        private CppNewCodeViewController _cppNewCodeViewController;

        private bool isShowGold = false;
        GObject goldComObjPrefab = null;
        GObject goldComObj = null;
        private int tempCount = 0;

        private bool isJudgePass = false;

        private Controller bottomGroupStateController;
        private Controller bottomGroupResultController;
        private Controller bottomGroupTypeController;

        private Controller topBarGroupStateController;
        private Controller topBarGroupResultController;
        private Controller topBarGroupTypeController;

        #region SampleResultProperty

        private GTextField passState;
        private Controller resultController;
        private GTextField scoreNumber;
        private GTextField scoreTitle;
        private GTextField passCount;
        private GTextField useTimeResult;
        private GTextField passResult;
        private GComponent samplePassComContainer;
        private GComponent errorGroup;
        private GComponent errorTip;
        private Controller lastChildListItemController;
        private Controller lastGroupListItemController;
        private bool isExistGroup = false;
        private Controller isGroupController;
        private GComponent isFirstErrorCom;
        private bool isShowErrorUseCase = false;
        CancellationTokenSource _cancellationTokenSource;
        private GList sampleResultListGroup;
        private GList sampleResultList;
        const int GROUP_SHOW_COUNT = 1;

        #endregion

        public static string SetTextWithEllipsis(GTextField textField, string content, float lineHeight,
            int maxLines = 18)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            textField.text = content;

            // 计算最大允许高度
            float maxAllowedHeight = lineHeight * maxLines;

            // 如果当前文本高度未超过限制，直接返回
            if (textField.textHeight <= maxAllowedHeight)
            {
                return content;
            }

            // 使用二分法查找合适的子字符串长度
            int low = 0;
            int high = content.Length;
            while (low < high - 1)
            {
                int mid = (low + high) / 2;
                textField.text = content.Substring(0, mid) + "...";

                if (textField.textHeight <= maxAllowedHeight)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }

            // 返回处理后的文本
            return content.Substring(0, low) + "...";
        }
        #region SampleResultProperty

        // 渲染列表每个Item的回调
        #region 总列表
        private string OnItemProvider(int index)
        {
            if (isShowGold && (index == 0 || index == 1 || index == 2))
            {
                if (index == 0)
                    return GoldComResPath;
                if (index == 1)
                    return SamplePass_com;

                if (index == 2)
                    return ResultSampleTitle;
            }
            else
            {
                if (index == 0)
                    return SamplePass_com;
                if (index == 1)
                    return ResultSampleTitle;
            }
            return SampleResultItem;
        }
        #endregion
        #region 正确结果的主列表
        private string OnItemProviderSamplePassCom(int index)
        {
            return SamplePass_com;
        }
        #endregion

        #region 多个样例的列表
        private string OnItemProviderGroup(int index)
        {
            if ((index == 0 || index == 1) && isShowGold)
            {
                if (index == 0)
                    return GoldComResPath;
                if (index == 1)
                    return SamplePass_com;
            }
            else
            {
                if (index == 0)
                    return SamplePass_com;
            }
            return SampleResultGroupItem;
        }
        #endregion

        #region 多个样例的子列表
        private string OnItemProviderGroupChild(int index)
        {
            return SampleResultItem;
        }
        #endregion

        #region 单个用例的那个普通的列表
        private void RenderSampleResultList(int index, GObject item)
        {
            try
            {
                GComponent curItem = item.asCom;
                string compState = "fade_full";
                if (index == 0)
                {
                }
                else if (index == 1)
                {
                }
                else
                {
                    if (isShowGold && index == 2)
                    {
                    }
                    else
                    {
                        if (curErrorInfo.resultCases != null)
                        {
                            int jIndex = index - (isShowGold ? 3 : 2);
                            var curRenderInfo = curErrorInfo.resultCases[jIndex];
                            var timeGController = item.asCom.GetChild("useTime");
                            if (timeGController == null)
                                return;

                            timeGController.text = curRenderInfo.timeused.ToString() + "ms";
                            curItem.GetChild("useMemory").text = curRenderInfo.memoryused.ToString() + "kb";

                            var subItemState = curItem.GetController("state");
                            var errorFold = curItem.GetController("errorFold");
                            if (lastChildListItemController != null)
                                lastChildListItemController.selectedIndex = 0;

                            if (curRenderInfo.runResult == 0)
                            {
                                subItemState.selectedIndex = 1;
                                errorFold.selectedIndex = 2;
                            }
                            else if (curRenderInfo.runResult == 1 || curRenderInfo.runResult == 2 ||
                                     curRenderInfo.runResult == 3 || curRenderInfo.runResult == 4)
                            {
                                subItemState.selectedIndex = 3;
                                if (isFirstErrorCom == null)
                                {
                                    isFirstErrorCom = curItem;
                                }

                                int fold = isShowErrorUseCase ? 0 : 2;
                                errorFold.selectedIndex = fold;
                            }
                            else
                            {
                                subItemState.selectedIndex = 2;
                                if (isFirstErrorCom == null)
                                {
                                    isFirstErrorCom = curItem;
                                }

                                int fold = isShowErrorUseCase ? 0 : 2;
                                errorFold.selectedIndex = fold;
                            }

                            curItem.GetChild("state").text =
                                PythonSoftUtil.GetNewResultShow(curRenderInfo.runResult, false);
                            curItem.GetChild("index").text = (jIndex + 1).ToString();

                            compState = "fade_full";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.StackTrace, "RenderSampleResultList");
            }
        }
        #endregion

        #region 单个用例的折叠列表Group
        void RenderSampleResultListGroup(int index, GObject item)
        {
            try
            {
                if (isShowGold && (index == 0 || index == 1))
                {
                }
                else
                {
                    if (index == 0)
                    {
                    }
                    else
                    {
                        GComponent curItem = item.asCom;
                        GObject curSubBg = curItem.GetChild("bg");
                        if (curSubBg == null)
                            return;

                        GTextField titleText = curItem.GetChild("title").asTextField;
                        titleText.SetVar("count", (index - (isShowGold ? 1 : 0)).ToString());
                        titleText.FlushVars();

                        GTextField score = curItem.GetChild("score").asTextField;
                        index = index - (isShowGold ? 2 : 1);
                        if (curErrorInfo.resultCaseGroup != null)
                        {
                            float s = curErrorInfo.resultCaseGroup[index][0].groupScore;
                            score.SetVar("score", s.ToString(CultureInfo.InvariantCulture));
                            score.FlushVars();
                        }

                        curSubBg.onClick.Set(() => { OnClickListItemGroup(curSubBg.parent); });

                        GGraph curSubBg_false = curItem.GetChild("bg_false").asGraph;
                        curSubBg_false.onClick.Set(() => { OnClickListItemGroup(curSubBg_false.parent); });

                        Controller showCaseCon = curItem.GetController("showErrorCase");
                        showCaseCon.selectedIndex = isShowErrorUseCase ? 1 : 0;

                        var showErrorChild = curItem.GetChild("resultSampleTitle").asCom;
                        var showErrorChildCon = showErrorChild.GetController("showErrorCase");
                        showErrorChildCon.selectedIndex = isShowErrorUseCase ? 2 : 3;

                        if (index == 0)
                        {
                            OnClickListItemGroup(curSubBg.parent);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.StackTrace, "RenderSampleResultListGroup");
            }
        }
        #endregion

        #region 单个用例的折叠列表Group中的子List
        void RenderSampleResultListGroupChildList(int index, GObject item)
        {
            GComponent curItem = item.asCom;
            try
            {
                if (curErrorInfo.resultCaseGroup != null)
                {
                    int indexGroup =
                        sampleResultListGroup.GetChildIndex(item.parent.parent) - (isShowGold ? 2 : 1);
                    Controller errorFold = item.asCom.GetController("errorFold");

                    CppNewResultCases[] cppNewResultCasesArray = curErrorInfo.resultCaseGroup[indexGroup];
                    errorFold.selectedIndex = isShowErrorUseCase ? 0 : 2;
                    var timeGController = curItem.GetChild("useTime");
                    if (timeGController == null)
                        return;

                    timeGController.text = cppNewResultCasesArray[index].timeused.ToString() + "ms";
                    curItem.GetChild("useMemory").text = cppNewResultCasesArray[index].memoryused.ToString() + "kb";

                    var subItemState = curItem.GetController("state");
                    if (cppNewResultCasesArray[index].runResult == 0)
                    {
                        subItemState.selectedIndex = 1;
                        errorFold.selectedIndex = 2;
                    }
                    else if (cppNewResultCasesArray[index].runResult == 1 ||
                             cppNewResultCasesArray[index].runResult == 2 ||
                             cppNewResultCasesArray[index].runResult == 3 ||
                             cppNewResultCasesArray[index].runResult == 4)
                    {
                        subItemState.selectedIndex = 3;
                        if (isFirstErrorCom == null)
                        {
                            isFirstErrorCom = curItem;
                        }
                    }
                    else
                    {
                        subItemState.selectedIndex = 2;
                        if (isFirstErrorCom == null)
                        {
                            isFirstErrorCom = curItem;
                        }
                    }

                    if (cppNewResultCasesArray != null)
                        curItem.GetChild("state").text =
                            PythonSoftUtil.GetNewResultShow(cppNewResultCasesArray[index].runResult, false);
                    curItem.GetChild("index").text = (index + 1).ToString();
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.StackTrace, "RenderSampleResultListGroupChildList");
            }
        }
        #endregion

        #endregion

        private void RetryRunOJ()
        {
            try
            {
                SafeDestroySpine();
                OnRemove();
                VeryFacade.Instance.SendNotification("EVT_CPP_OJ_RUN_RETRY", isRunMode);
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "RetryRunOJ");
            }
            finally
            {
                window.Hide();
                UIUtil.EndCaptureWebView(NEW_IDE_MSG_CAPTURE);
            }
        }

        public override void OnCreate()
        {
            window.bringToFontOnClick = false;
            window.onShowAnimation = (PopupWindow pop) => { };
            ViewComponent.MakeFullScreen();
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            _rootView = window.contentPane;
            boxType = _rootView.GetController("boxType");
            //关卡进度弹窗提交作业部分界面
            ojCommitCom = _rootView.GetChild("ojCommit").asCom;

            samplePassComContainer =
                ojCommitCom.GetChild("SamplePassCom").asCom;
            _ojLoading = ojCommitCom.GetChild("loading").asLoader3D;
            _judgeResult = ojCommitCom.GetChild("JudegeResult").asLoader3D;
            _caidaiLoader = ojCommitCom.GetChild("caidai").asLoader3D;
            var bottomBtnGroup = ojCommitCom.GetChild("BottomBtnGroup").asCom;
            bottomGroupStateController = bottomBtnGroup.GetController("state");
            bottomGroupResultController = bottomBtnGroup.GetController("Result");
            bottomGroupTypeController = bottomBtnGroup.GetController("type");

            var topBar = ojCommitCom.GetChild("topBar").asCom;
            topBarGroupStateController = topBar.GetController("state");
            topBarGroupResultController = topBar.GetController("Result");
            topBarGroupTypeController = topBar.GetController("type");

            stateController = ojCommitCom.GetController("state");
            // 小猴子通关
            ojSuccessBox2 = _rootView.GetChild("ojSuccessBox2").asCom;

            resumeLevelBtn = bottomBtnGroup.GetChild("resunmeLevel").asButton;
            resumeLevelCenterBtn = bottomBtnGroup.GetChild("resunmeLevelCenter").asButton;
            commitHomework = bottomBtnGroup.GetChild("commitHomework").asButton;
            errorGroup = ojCommitCom.GetChild("ErrorGroup").asCom;
            errorTip = errorGroup.GetChild("errorTip").asCom;
            commitHomework.onClick.Add(() =>
            {
                window.Hide();
                UIUtil.EndCaptureWebView(NEW_IDE_MSG_CAPTURE);
                VeryFacade.Instance.SendNotification("EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK", false);
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_gonext", "score", curErrorInfo != null ? curErrorInfo.totalScore : 0);
            });

            type = ojCommitCom.GetController("type");


            // 小猴子失败
            var judgeFailed = ojCommitCom.GetChild("JudgeFailed").asCom;
            failedCancel = judgeFailed.GetChild("cancel").asButton;
            failedCancel.onClick.Add(() =>
            {
                window.Hide();
                UIUtil.EndCaptureWebView(NEW_IDE_MSG_CAPTURE);
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
                SafeDestroySpine();
                isLocalTimeOut = false;
            });

            failedRetry = judgeFailed.GetChild("retry").asButton;
            failedRetry.onClick.Add(() => { RetryRunOJ(); });

            var topBar2 = ojCommitCom.GetChild("topBar").asCom;
            passState = topBar2.GetChild("passState").asTextField;
            resultController = topBar2.GetController("Result");
            scoreNumber = ((GObject)topBar2).asCom.GetChild("scoreNumber").asTextField;
            scoreTitle = ojCommitCom.GetChild("topBar").asCom.GetChild("scoreTitle").asTextField;

            resumeLevelBtn.onClick.Add(() =>
            {
                window.Hide();
                UIUtil.EndCaptureWebView(NEW_IDE_MSG_CAPTURE);
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
                SafeDestroySpine();
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_tryagain", "score", curErrorInfo != null ? curErrorInfo.totalScore : 0);
            });
            resumeLevelCenterBtn.onClick.Add(() =>
            {
                window.Hide();
                UIUtil.EndCaptureWebView(NEW_IDE_MSG_CAPTURE);
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
                SafeDestroySpine();
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_tryagain", "score", curErrorInfo != null ? curErrorInfo.totalScore : 0);
            });

            nextLevelBtn = bottomBtnGroup.GetChild("nextLevel").asButton;
            timeOutNextLevelCenter = bottomBtnGroup.GetChild("timeOutNextLevelCenter").asButton;

            stateController.onChanged.Set(() =>
            {
                if (bottomGroupStateController != null)
                    bottomGroupStateController.selectedIndex = stateController.selectedIndex;
                if (topBarGroupStateController != null)
                    topBarGroupStateController.selectedIndex = stateController.selectedIndex;
            });
            resultController.onChanged.Set(() =>
            {
                if (bottomGroupResultController != null)
                    bottomGroupResultController.selectedIndex = resultController.selectedIndex;
                if (topBarGroupResultController != null)
                    topBarGroupResultController.selectedIndex = resultController.selectedIndex;
            });

            type.onChanged.Set(() =>
            {
                if (bottomGroupTypeController != null)
                    bottomGroupTypeController.selectedIndex = type.selectedIndex;
                if (topBarGroupTypeController != null)
                    topBarGroupTypeController.selectedIndex = type.selectedIndex;
            });

            nextLevelBtn.onClick.Add(() =>
            {
                if (curErrorInfo != null && curErrorInfo.isClickNextIng)
                {
                    return;
                }

                OnClickBtnNext();
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_gonext", "score", curErrorInfo != null ? curErrorInfo.totalScore : 0);
            });

            timeOutNextLevelCenter.onClick.Add(() =>
            {
                if (!UnityEngine.Application.isEditor)
                {
                    isBreakAutoNextLevel = true;
                }
                else
                {
                    resumeLevelCenterBtn.onClick.Call();
                }
            });
        }
        public static bool IsVisible = false;

        private static readonly string[] notificationInterests =
        {
            // CPP新OJ判题完成
            "EVT_CPP_OJ_JUDGE_COMPLETE",
            "EVT_CPP_ERROR_TRANSLATE",
            "EVT_CPP_ERROR_TRANSLATE_OR_EXPLAIN_RESULT"
        };
        public override async void OnRegister(object[] args)
        {
            try
            {
                _cppNewCodeViewController = PopupCppNewCodeIDEMediator.CppNewController;
                isLocalTimeOut = false;
                IsVisible = true;
                boxType.selectedIndex = 0;
                stateController.selectedIndex = 0;
                isJudgeComplete = false;
                isBreakAutoNextLevel = false;
                isFirstErrorCom = null;
                lastChildListItemController = null;
                isShowErrorUseCase = _cppNewCodeViewController.CPPNewCommonInfo.showErrorCaseInfoSample;
                if (courseProxy != null && courseProxy.Player != null && courseProxy.Player.Course != null)
                {
                    isFirstPass = !courseProxy.Player.Course.IsNextSceneUnlocked();
                }

                tempErrorTranslateType = _cppNewCodeViewController.CPPNewCommonInfo.errorTranslateType;
                switch (tempErrorTranslateType)
                {
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD:
                        _cppNewCodeViewController.CPPNewCommonInfo.errorTranslateType =
                            ErrorTranslateType.ORIGINAL;
                        break;
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN:
                        _cppNewCodeViewController.CPPNewCommonInfo.errorTranslateType =
                            ErrorTranslateType.ORIGINAL_WITH_TRANSLATION;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message ?? "",MediatorName);
            }

            _cancellationTokenSource = new CancellationTokenSource();
            await UIUtil.BeginCaptureWebView(NEW_IDE_MSG_CAPTURE, true, true);
            await ShowLoadingSpine();
            bool timeOut = await TimeOutCheck(() => isJudgeComplete, _cppNewCodeViewController._cppCodeCommonInfo.IsNewOJJudge ? 60 : 30);
            if (!timeOut)
            {
                await ShowJudgeResult();
                if (!UnityEngine.Application.isEditor)
                {
                    await AutoTimeoutNextLevel();
                }
            }
            else
            {
                isLocalTimeOut = true;
                isJudgeComplete = true;
                stateController.selectedIndex = 1;
            }
        }
        private async FSTask AutoTimeoutNextLevel()
        {
#if UNITY_EDITOR
            return;
#endif
            if (!(isJudgePass && isFirstPass) || curErrorInfo.isHomework)
            {
                return;
            }

            for (int i = 3; i > 0 && !isBreakAutoNextLevel; i--)
            {
                timeOutNextLevelCenter.title = $"下一关 ({i}s)";
                await FSTask.Delay(1000);
            }

            OnClickBtnNext();
        }
        private async FSTask<bool> TimeOutCheck(Func<bool> condition, float time = 1f)
        {
            float tempTime = 0;
            float addTime = 0.2f;
            while (tempTime < time)
            {
                if (condition.Invoke())
                {
                    return false;
                }

                await FSTask.Delay(200);
                tempTime += addTime;
            }

            StackTrace st = new StackTrace(true);
            IL2Log.LogError("方法执行超时->" + st.ToString(),MediatorName);
            return true;
        }

        private void SetErrorText(string content)
        {
            try
            {
                var contextText = errorTip.GetChild("title").asTextField;
                var isError = errorTip.GetController("isError");
                isError.selectedIndex = 1;

                contextText.text = content;
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.StackTrace, "SetErrorText");
            }
        }

        public override void OnRemove()
        {
            PopupCppNewCodeIDEMediator.CppNewController.CPPNewCommonInfo.errorTranslateType =
                tempErrorTranslateType;
            isShowGold = false;
            isLocalTimeOut = false;
            IsVisible = false;
            foldTransition?.Stop();
            foldTransition?.PlayReverse();
            foldTransition?.Stop();
            if (lastGroupListItemController != null)
            {
                lastGroupListItemController.selectedIndex = 0;
            }

            if (lastGroupListItemController != null)
            {
                lastGroupListItemController.selectedIndex = 0;
            }
            if (sampleResultListGroup != null)
                sampleResultListGroup.numItems = 0;
            if (sampleResultList != null)
                sampleResultList.numItems = 0;
            isFirstErrorCom = null;
            SafeDestroySpine();
            if (stateController != null) stateController.selectedIndex = 0;
            isJudgeComplete = false;
            if (curErrorInfo != null) curErrorInfo.isClickNextIng = false;
            isFirstPass = false;
            isJudgePass = false;
            isJudgeComplete = false;
            curErrorInfo = null;
            errorTranslates = null;
            isFirstErrorCom = null;
            lastChildListItemController = null;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }

        private async FSTask ShowLoadingSpine()
        {
            _ojLoadingSpineLoader?.Dispose();
            _ojLoadingSpineLoader = null;
            _ojLoadingSpineLoader = UISpineLoader.LoadSpine(_ojLoading, "prefab/eff_cpp_oj_loading.prefab", 1);
        }

        protected void OnClickBtnNext()
        {
            if (window.isShowing)
            {
                curErrorInfo.isClickNextIng = true;
                SafeDestroySpine();
                VeryFacade.Instance.SendNotification("EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION", false);
                window.Hide();
                UIUtil.EndCaptureWebView(NEW_IDE_MSG_CAPTURE);
            }
        }

        private async FSTask ShowJudgeResult()
        {
            try
            {
                if (curErrorInfo != null)
                {
                    isJudgePass = curErrorInfo.errorType == PythonErrorType.OjSuccess;
                    if (!isJudgePass)
                        isFirstPass = false;

                    if (!isFirstPass || curErrorInfo.isHomework)
                    {
                        type.selectedIndex = curErrorInfo.isHomework ? 1 : 0;
                    }
                    else
                    {
                        type.selectedIndex = 2;
                    }

                    if (isJudgePass && isFirstPass)
                    {
                        resultController.selectedIndex = 3;
                    }
                    else if (isJudgePass)
                    {
                        resultController.selectedIndex = 0;
                    }
                    else
                    {
                        resultController.selectedIndex = 1;
                    }

                    if (curErrorInfo.resultCases == null ||
                        (!string.IsNullOrEmpty(curErrorInfo.errorInfo) && !isJudgePass))
                    {
                        resultController.selectedIndex = 2;
                    }

                    isGroupController = samplePassComContainer.GetController("isGroup");

                    LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                    AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                    LessonLevelUnitData lessonLevelUnitData = appProxy.GetLearningUnit()?.lessonLevelUnitData;
                    var isGoldLevelUnit = lessonProxy.IsGoldRewardUnit(lessonLevelUnitData);
                    if (UnityEngine.Application.isEditor)
                    {
                        isGoldLevelUnit = (tempCount++) % 2 == 0;
                    }
                    isShowGold = isJudgePass && isGoldLevelUnit;
                    if (isShowGold)
                    {
                        if (goldComObjPrefab == null)
                        {
                            goldComObjPrefab = UIPackage.CreateObjectFromURL(GoldComResPath);
                        }
                    }


                    string spineUrl = "";
                    var errorType = curErrorInfo.result;
                    if (curErrorInfo.resultCases != null && errorType != 7)
                    {
                        var groupCases = curErrorInfo.resultCaseGroup;

                        if (groupCases != null && groupCases.Length > 1)
                        {
                            int count = isShowGold ? 2 : 1;
                            isExistGroup = true;
                            isGroupController.selectedIndex = 1;
                            sampleResultListGroup = samplePassComContainer.GetChild("sampleResultListGroup").asList;

                            (errorGroup as GComponent).visible = false;
                            (sampleResultListGroup as GComponent).visible = true;

                            sampleResultListGroup.itemProvider = OnItemProviderGroup;
                            sampleResultListGroup.itemRenderer = RenderSampleResultListGroup;

                            sampleResultListGroup.numItems = count + groupCases.Length;
                            if (sampleResultListGroup.scrollPane != null)
                                sampleResultListGroup.scrollPane.ScrollTop();
                            int index = isShowGold ? 1 : 0;
                            GComponent com =
                                (sampleResultListGroup.GetChildAt(
                                     sampleResultListGroup.ItemIndexToChildIndex(index)) as
                                 GComponent)
                                .asCom;

                            if (isShowGold)
                            {
                                goldComObj = sampleResultListGroup.GetChildAt(0);
                            }

                            if (com != null)
                            {
                                passCount = com.GetChild("passCount").asTextField;
                                useTimeResult = com.GetChild("useTimeResult").asTextField;
                                passResult = com.GetChild("passResult").asTextField;
                            }

                            GComponent com1 =
                                (sampleResultListGroup.GetChildAt(
                                     sampleResultListGroup.ItemIndexToChildIndex(index + 1)) as
                                 GComponent)
                                .asCom;
                            if (com1 != null)
                            {
                                Controller showCaseCon = com1.GetController("showErrorCase");
                                if (showCaseCon != null)
                                {
                                    showCaseCon.selectedIndex = isShowErrorUseCase ? 0 : 1;
                                }
                            }

                            spineUrl = SetScoreNumber();
                        }
                        else
                        {
                            curErrorInfo.resultCaseGroup = null;
                            isExistGroup = false;

                            sampleResultList = samplePassComContainer.GetChild("sampleResultList").asList;
                            var count = isShowGold ? 3 : 2;
                            isGroupController.selectedIndex = 0;
                            (errorGroup as GComponent).visible = false;
                            (sampleResultList as GComponent).visible = true;

                            sampleResultList.itemProvider = OnItemProvider;
                            sampleResultList.itemRenderer = RenderSampleResultList;
                            sampleResultList.numItems = count +
                                                        (curErrorInfo.resultCases.Length > 99
                                                            ? 99
                                                            : curErrorInfo.resultCases.Length);

                            if (isShowGold)
                                goldComObj = sampleResultList.GetChildAt(0);
                            int index = isShowGold ? 1 : 0;
                            GComponent com =
                                (sampleResultList.GetChildAt(sampleResultList.ItemIndexToChildIndex(index)) as
                                    GComponent)
                                .asCom;
                            passCount = com.GetChild("passCount").asTextField;
                            useTimeResult = com.GetChild("useTimeResult").asTextField;
                            passResult = com.GetChild("passResult").asTextField;

                            GComponent com1 =
                                (sampleResultList.GetChildAt(sampleResultList.ItemIndexToChildIndex(index + 1)) as
                                    GComponent)
                                .asCom;
                            if (com1 != null)
                            {
                                Controller showCaseCon = com1.GetController("showErrorCase");
                                if (showCaseCon != null)
                                {
                                    showCaseCon.selectedIndex = isShowErrorUseCase ? 0 : 1;
                                }
                            }

                            spineUrl = SetScoreNumber();

                            if (isShowErrorUseCase)
                            {
                                sampleResultList.onClickItem.Set((EventContext context) =>
                                {
                                    if (curErrorInfo != null)
                                    {
                                        context.StopPropagation();
                                        int childIndex = sampleResultList.GetChildIndex(context.data as GObject);
                                        childIndex = childIndex - (isShowGold ? 3 : 2);
                                        OnClickListItem(context.data as GObject, childIndex, isExistGroup,
                                            curErrorInfo.resultCases);
                                    }
                                });
                            }

                            if ((sampleResultList as GComponent).scrollPane != null)
                                (sampleResultList as GComponent).scrollPane.ScrollTop();
                        }
                    }
                    else
                    {
                        isExistGroup = false;
                        isJudgePass = false;
                        isShowGold = false;
                        //错误结果直接吧第二个sample pass替换成字符串
                        GList list = null;
                        if (isExistGroup)
                            list = samplePassComContainer.GetChild("sampleResultListGroup").asList;
                        else
                            list = samplePassComContainer.GetChild("sampleResultList").asList;

                        list.numItems = 0;
                        list.itemProvider = OnItemProviderSamplePassCom;
                        list.numItems = 1;
                        if (((GComponent)list).scrollPane != null)
                            ((GComponent)list).scrollPane.ScrollTop();
                        GComponent com =
                            ((GComponent)list.GetChildAt(list.ItemIndexToChildIndex(0))).asCom;
                        passCount = com.GetChild("passCount").asTextField;
                        useTimeResult = com.GetChild("useTimeResult").asTextField;
                        passResult = com.GetChild("passResult").asTextField;
                        spineUrl = SetScoreNumber();
                        isGroupController.selectedIndex = 0;

                        (errorGroup as GComponent).visible = true;
                        if (errorGroup.scrollPane != null)
                            errorGroup.scrollPane.ScrollTop();

                        string errorComText = string.Empty;
                        string[] printContents = _cppNewCodeViewController.CPPNewCommonInfo.errorTranslateType == ErrorTranslateType.ONLY_ERROR ? new string[] { "<marker color='#FFD8D8'>错误解释生成中... </marker>" } : curErrorInfo.printContents;
                        printContents = errorTranslates ?? printContents;
                        for (int i = 0;
                             i < printContents.Length;
                             i++)
                        {
                            var line = string.Empty;
                            line = printContents[i];
                            if (!line.EndsWith("\n"))
                                line += "\n";

                            errorComText += line;
                        }

                        CppNewCodeCommonTerminal.SetErrorExplainTextHead(curErrorInfo, errorTip,
                            PopupCppNewCodeIDEMediator.CppNewController);
                        SetErrorText(errorComText);
                    }

                    await ShowJudeResultSpine(isJudgePass, spineUrl, isShowGold);
                }
                else
                {
                    if (curErrorInfo != null && curErrorInfo.printContents != null)
                    {
                        stateController.selectedIndex = curErrorInfo.printContents.Length;
                    }
                    else
                    {
                        isJudgeComplete = true;
                        stateController.selectedIndex = 1;
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.StackTrace, MediatorName);
            }
        }

        private string SetScoreNumber()
        {
            string spineUrl = string.Empty;
            try
            {
                if (isJudgePass)
                {
                    passState.text = "通过";
                    scoreNumber.visible = true;
                    scoreTitle.visible = true;
                    spineUrl = "prefab/eff_cpp_oj_success.prefab";
                }
                else if (curErrorInfo.totalScore >= 80 && curErrorInfo.totalScore <= 99)
                {
                    passState.text = "就差一点点";
                    scoreNumber.visible = true;
                    scoreTitle.visible = true;
                    spineUrl = "prefab/eff_cpp_oj_yellow.prefab";
                }
                else if (curErrorInfo.totalScore >= 60 && curErrorInfo.totalScore <= 79)
                {
                    passState.text = "再接再厉";
                    scoreNumber.visible = true;
                    scoreTitle.visible = true;
                    spineUrl = "prefab/eff_cpp_oj_yellow.prefab";
                }
                else if (curErrorInfo.totalScore < 60)
                {
                    passState.text = "加油，再来一次";
                    scoreNumber.visible = false;
                    scoreTitle.visible = false;
                    spineUrl = "prefab/eff_cpp_oj_gray.prefab";
                }

                scoreNumber.text = curErrorInfo.totalScore.ToString();
                passCount.text = curErrorInfo.passCaseCount.ToString();
                useTimeResult.text = curErrorInfo.timeCost + "/" + curErrorInfo.memoryCost;
                passResult.text = isJudgePass ? "[color=#00BC0D]通过[/color]" : "[color=#EA2144]未通过[/color]";
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.StackTrace, "SetScoreNumber");
            }

            return spineUrl;
        }


        async void OnClickListItem(GObject com, int index, bool isExistGroup, CppNewResultCases[] cppNewResultCasesArray)
        {
            try
            {
                GComponent comItem = com.asCom;
                if (comItem != null)
                {
                    Controller controller = com.asCom.GetController("errorFold");
                    Controller stateontroller = com.asCom.GetController("state");
                    if (stateontroller != null && stateontroller.selectedIndex == 1)
                        return;

                    if (lastChildListItemController != null && lastChildListItemController != controller)
                    {
                        lastChildListItemController.selectedIndex = isShowErrorUseCase ? 0 : 2;
                    }

                    if (isShowErrorUseCase)
                        controller.selectedIndex ^= 1;
                    else
                    {
                        controller.selectedIndex = 2;
                    }

                    lastChildListItemController = controller;
                    if (controller.selectedIndex == 1)
                    {
                        if (curErrorInfo != null && cppNewResultCasesArray != null)
                        {
                            if (index >= 0 && index < cppNewResultCasesArray.Length)
                            {
                                CppNewResultCases caseInfo = cppNewResultCasesArray[index];
                                GTextField inputtextField = comItem.GetChild("input").asCom.GetChild("title")
                                    .asTextField;
                                GTextField outputtextField = comItem.GetChild("output").asCom.GetChild("title")
                                    .asTextField;

                                GButton improtSampleBtn = comItem.GetChild("improtSampleBtn").asButton;
                                improtSampleBtn.onClick.Set(async (EventContext x) =>
                                {
                                    x.StopPropagation();
                                    _cancellationTokenSource.Cancel();
                                    _cancellationTokenSource = new CancellationTokenSource();
                                    caseInfo.SetInoutContent(ResultCaseInoutType.In,
                                        (string incon) =>
                                        {
                                            _cppNewCodeViewController.CppNewCodeCommonTerminal.ImportSample(
                                                incon, false);
                                            isRunMode = true;
                                            RetryRunOJ();
                                            courseProxy.LearningProxy.TrackIdeStageCommonWithParams("learning_class_cpp_oj_casetest",
                                                new Dictionary<string, object>
                                                {
                                                    { "caseId", index + 1 }
                                                });
                                            _cancellationTokenSource.Cancel();
                                        }, _cancellationTokenSource.Token);
                                });

                                if (index < cppNewResultCasesArray.Length)
                                {
                                    bool isInc = false;
                                    bool isOutc = false;
                                    Action<string> inSetComponent = x =>
                                    {
                                        inputtextField.text = SetTextWithEllipsis(
                                            inputtextField, x,
                                            inputtextField.textFormat.size +
                                            inputtextField.textFormat.lineSpacing, 18);
                                        isInc = true;
                                    };
                                    Action<string> outSetComponent = x =>
                                    {
                                        outputtextField.text = SetTextWithEllipsis(
                                            outputtextField, x,
                                            outputtextField.textFormat.size +
                                            outputtextField.textFormat.lineSpacing, 18);
                                        isOutc = true;
                                        caseInfo.IsExpanded = !caseInfo.IsExpanded;
                                    };
                                    if (sampleResultList != null & isExistGroup)
                                    {
                                        float heightSize = 0;
                                        for (int i = 0; i < ((GComponent)sampleResultList).numChildren; i++)
                                        {
                                            float baseHeight = ((GComponent)sampleResultList).GetChildAt(i).size.y;
                                            heightSize += baseHeight + sampleResultList.lineGap;
                                        }

                                        ((GComponent)sampleResultList).viewHeight = heightSize;
                                    }
                                    else
                                    {
                                        if (sampleResultList != null) sampleResultList.ScrollToView(index);
                                    }

                                    caseInfo.SetInoutContent(ResultCaseInoutType.In, inSetComponent,
                                        _cancellationTokenSource.Token);
                                    caseInfo.SetInoutContent(ResultCaseInoutType.Out, outSetComponent,
                                        _cancellationTokenSource.Token);
                                    await FSTask.When(() => (isInc && isOutc) ||
                                                            _cancellationTokenSource.Token
                                                                .IsCancellationRequested);
                                }
                            }
                        }
                    }

                    await FSTask.Delay(20);
                    if (sampleResultList != null & isExistGroup)
                    {
                        float heightSize = 0;
                        for (int i = 0; i < ((GComponent)sampleResultList).numChildren; i++)
                        {
                            float baseHeight = ((GComponent)sampleResultList).GetChildAt(i).size.y;
                            heightSize += baseHeight + sampleResultList.lineGap;
                        }

                        ((GComponent)sampleResultList).viewHeight = heightSize;
                    }
                    else
                    {
                        if (sampleResultList != null) sampleResultList.ScrollToView(index);
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "OnClickListItem");
            }
        }


        async void OnClickListItemGroup(GObject obj, int index = -1)
        {
            try
            {
                Controller showCaseCon = obj.asCom.GetController("showErrorCase");
                showCaseCon.selectedIndex = isShowErrorUseCase ? 1 : 0;

                var resultSampleTitle = obj.asCom.GetChild("resultSampleTitle").asCom;
                var showErrorChildCon = resultSampleTitle.GetController("showErrorCase");
                showErrorChildCon.selectedIndex = isShowErrorUseCase ? 2 : 3;

                Controller controller = obj.asCom.GetController("errorFold");
                if (lastGroupListItemController != null && lastGroupListItemController != controller)
                {
                    lastGroupListItemController.selectedIndex = 0;
                }

                if (controller.selectedIndex == 2)
                    controller.selectedIndex = 0;

                if (index != -1)
                {
                    controller.selectedIndex = index;
                }
                else
                {
                    controller.selectedIndex ^= 1;
                }

                lastGroupListItemController = controller;
                if (controller.selectedIndex == 1)
                {
                    int groupIndex = sampleResultListGroup.GetChildIndex(obj);
                    groupIndex = groupIndex - (isShowGold ? 2 : 1);
                    if (curErrorInfo.resultCaseGroup != null &&
                        curErrorInfo.resultCaseGroup[groupIndex] != null)
                    {
                        sampleResultList = obj.asCom.GetChild("sampleResultList").asList;
                        sampleResultList.itemProvider = OnItemProviderGroupChild;
                        sampleResultList.itemRenderer = RenderSampleResultListGroupChildList;
                        sampleResultList.numItems = curErrorInfo.resultCaseGroup[groupIndex].Length;

                        if (isShowErrorUseCase)
                        {
                            sampleResultList.onClickItem.Set((EventContext context) =>
                            {
                                OnClickListItem(context.data as GObject,
                                    sampleResultList.GetChildIndex(context.data as GObject),
                                    isExistGroup, curErrorInfo.resultCaseGroup[groupIndex]);
                            });
                            if (curErrorInfo.resultCaseGroup[groupIndex].Length != 0)
                            {
                                if (curErrorInfo.resultCaseGroup[groupIndex][0].result == 0)
                                {
                                    if (isShowErrorUseCase)
                                    {
                                        showErrorChildCon.selectedIndex = 4;
                                    }
                                }
                            }
                        }

                        await FSTask.Delay(20);
                        if (isShowErrorUseCase)
                        {
                            if (sampleResultList != null && sampleResultList.numItems != 0)
                            {
                                if (curErrorInfo.resultCaseGroup[groupIndex].Length != 0)
                                {
                                    if (curErrorInfo.resultCaseGroup[groupIndex][0].result == 0)
                                    {
                                        if (isShowErrorUseCase)
                                        {
                                            showErrorChildCon.selectedIndex = 4;
                                        }
                                    }

                                    int errorIndex = 0;
                                    for (int i = 0; i < curErrorInfo.resultCaseGroup[groupIndex].Length; i++)
                                    {
                                        if (curErrorInfo.resultCaseGroup[groupIndex][i].result != 0)
                                        {
                                            errorIndex = i;
                                            break;
                                        }
                                    }

                                    OnClickListItem(sampleResultList.GetChildAt(errorIndex),
                                        errorIndex, true, curErrorInfo.resultCaseGroup[groupIndex]);
                                }
                            }
                        }

                        if (sampleResultList != null)
                        {
                            float heightSize = 0;
                            for (int i = 0; i < sampleResultList.numChildren; i++)
                            {
                                float baseHeight = sampleResultList.GetChildAt(i).size.y;
                                heightSize += baseHeight + sampleResultList.lineGap;
                            }

                            ((GComponent)sampleResultList).viewHeight = heightSize;
                        }

                        showErrorChildCon.selectedIndex = isShowErrorUseCase ? 2 : 3;
                    }
                }
                else
                {
                    if (lastChildListItemController != null && lastChildListItemController != controller)
                    {
                        lastChildListItemController.selectedIndex = 0;
                    }
                }

                showCaseCon.selectedIndex = isShowErrorUseCase ? 1 : 0;
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.StackTrace, "OnClickListItemGroup");
            }
        }

        private async FSTask ShowJudeResultSpine(bool isPass, string resPath, bool isGold = false)
        {
            try
            {
                _judgeResultSpineLoader?.Dispose();
                _judgeResultSpineLoader = null;
                _sahuaSpineLoader?.Dispose();
                _sahuaSpineLoader = null;

                if (!string.IsNullOrEmpty(resPath))
                    _judgeResultSpineLoader = UISpineLoader.LoadSpine(_judgeResult, resPath, 1f);

                string foldName = isPass ? "fold_pass" : "fold_unpass";
                foldTransition = ojCommitCom.GetTransition(foldName);
                if ((errorGroup as GComponent).visible)
                {
                    foldTransition.Play(1, 0, 0, 1.5f, null);
                }
                else
                {
                    if (_cppNewCodeViewController.CPPNewCommonInfo.showErrorCaseInfoSample && foldName == "fold_unpass" || isGroupController.selectedIndex == 1)
                    {
                        if (curErrorInfo.resultCases != null && curErrorInfo.resultCases.Length <= 5)
                        {
                            foldTransition.Play(1, 0, 0, 1.5f, null);
                        }
                        else
                        {
                            foldTransition.Play(1, 0, 0, 2, null);
                        }
                    }
                    else
                    {
                        foldTransition.Play(1, 0, 0, 1.5f, null);
                    }
                }

                if (isPass)
                {
                    if (isGold)
                    {
                        ShowGold();
                    }

                    await FSTask.Delay(760);
                    _sahuaSpineLoader = UISpineLoader.LoadSpine(_caidaiLoader, "prefab/eff_cpp_oj_caidai.prefab", 1);
                }

                if (isShowErrorUseCase)
                {
                    await FSTask.Delay(1300);
                    if (isFirstErrorCom != null && sampleResultList != null)
                    {
                        CppNewResultCases[] cppNewResultCases = null;
                        if (curErrorInfo.resultCaseGroup != null && curErrorInfo.resultCaseGroup.Length > 1)
                        {
                            cppNewResultCases = curErrorInfo.resultCaseGroup[0];
                            int indexGroup = sampleResultList.GetChildIndex(isFirstErrorCom);
                            indexGroup = indexGroup - (isShowGold ? 2 : 1);
                        }
                        else
                        {
                            cppNewResultCases = curErrorInfo.resultCases;
                            int indexGroup = sampleResultList.GetChildIndex(isFirstErrorCom);
                            indexGroup = indexGroup - (isShowGold ? 3 : 2);

                            OnClickListItem(isFirstErrorCom, indexGroup, isExistGroup, cppNewResultCases);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.StackTrace, "ShowJudeResultSpine");
            }
        }

        private void FillBehaviourInfo(Question question)
        {
            if (question?.template is CodeQuestionTemplate template)
            {
                question.behaviorInfo = new BehaviorInfo()
                {
                    isFirstTry = (template.WrongTimes < 1 && question.IsRight == 1) ? 1 : 0,
                };
            }
        }

        private void ShowGold()
        {
            if (goldComObj == null)
                return;
            var goldTypeCtrl = goldComObj.asCom.GetController("goldType");
            goldTypeCtrl.SetSelectedPage("none");
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            Question question = courseProxy.CurQuestion;

            if (question != null)
            {
                FillBehaviourInfo(question);
                var nodeId = courseProxy.LearningProxy.CurrentNodeId;
                var nodePassed = courseProxy.IsCurrentNodePassed();
                GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                if (question.examination == null)
                    return;
                var goldDataReceived = goldProxy.model.HasGoldRecord(nodeId, question.examination.SourceId, question.examination.BusinessKey);
                var isReceived = goldDataReceived || nodePassed;
                if (goldProxy.model.IsQuestionOpen)
                {
                    isReceived = false; // 开放式针对每题只发一次金币，等一次性过完再显示【已获得】
                }

                var firstAnswerRight = question.ErrorCount2 < 1;
                double goldCount = firstAnswerRight ? goldProxy.model.GetMaxGoldCount(question) : goldProxy.model.GetQuestionBaseCount(question, true);
                if (firstAnswerRight)
                {
                    passState.text = "一次通过";
                }

                int coinNumInt = (int)Math.Ceiling(goldCount);
                GoldLog.Log("cpp oj coin num " + coinNumInt);

                foldTransition.SetHook("goldBegin", () =>
                {
                    if (!IsVisible)
                    {
                        return;
                    }

                    var coinNumLabel = goldComObj.asCom.GetChild("goldCnt").asTextField;
                    if (!isReceived)
                    {
                        goldTypeCtrl.SetSelectedPage("gold");
                        if (coinNumInt > 0)
                        {
                            UIUtil.PlayNumberChangeAnim(coinNumLabel, "+{0}", 0, coinNumInt, 60, () =>
                            {
                                coinNumLabel.text = string.Format("+{0}", coinNumInt);
                            }, () =>
                            {
                                if (Time.frameCount % 3 == 0)
                                    AudioModule.PlaySound("audio/goldReward/gold.mp3");
                            });
                        }
                    }
                    else
                    {
                        goldTypeCtrl.SetSelectedPage("received");
                    }
                });
            }
        }

        private void SafeDestroySpine()
        {
            try
            {
                if (_ojLoadingSpineLoader != null)
                {
                    _ojLoadingSpineLoader?.Dispose();
                    _ojLoadingSpineLoader = null;
                }

                if (_judgeResultSpineLoader != null)
                {
                    _judgeResultSpineLoader?.Dispose();
                    _judgeResultSpineLoader = null;
                }

                if (_sahuaSpineLoader != null)
                {
                    _sahuaSpineLoader?.Dispose();
                    _sahuaSpineLoader = null;
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError("SafeDestroySpine " + e.Message, MediatorName);
            }
        }

        public override string[] ListNotificationInterests()
        {
            List<string> list = new List<string>();
            list.AddRange(notificationInterests);
            list.AddRange(ClassViewController.ListNotificationInterests());

            List<string> finalList = new List<string>();
            foreach (var item in list)
            {
                if (!finalList.Contains(item))
                {
                    finalList.Add(item);
                }
            }

            return finalList.ToArray();
        }
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_CPP_OJ_JUDGE_COMPLETE":
                    curErrorInfo = notification.Body as CPPNewErrorInfo;
                    if (isLocalTimeOut)
                        return;

                    if (curErrorInfo != null)
                    {
                        //严格判题OJ成功
                        if (curErrorInfo.errorType == PythonErrorType.OjSuccess)
                        {
                            isJudgeComplete = true;
                            stateController.selectedIndex = 2;
                        }
                        else
                        {
                            stateController.selectedIndex = 2;
                            isJudgeComplete = true;
                        }

                        isRunMode = curErrorInfo.isRun;
                    }
                    else
                    {
                        isJudgeComplete = true;
                        stateController.selectedIndex = 1;
                    }

                    break;
                case "EVT_CPP_ERROR_TRANSLATE":
                    CPPNewErrorInfo errorInfo = notification.Body as CPPNewErrorInfo;
                    string errorComText = string.Empty;
                    if (errorInfo != null)
                    {
                        errorTranslates = errorInfo.errorTrnaslateInfo;
                    }
                    break;
                case "EVT_CPP_ERROR_TRANSLATE_OR_EXPLAIN_RESULT":
                    string[] result = notification.Body as string[];
                    if (errorGroup != null)
                    {
                        CppNewCodeCommonTerminal.SetErrorExplainTextHead(curErrorInfo, errorTip,
                            PopupCppNewCodeIDEMediator.CppNewController);
                        string errorComText1 = string.Empty;
                        if (result != null)
                        {
                            for (int i = 0;
                                 i < result.Length;
                                 i++)
                            {
                                var line = result[i];
                                if (!line.EndsWith("\n"))
                                    line += "\n";

                                errorComText1 += line;
                            }
                        }

                        SetErrorText(errorComText1);
                    }

                    break;
                default:
                    break;
            }
        }

        public PopupNewCppIDEMsgBoxMediator()
        {
        }

        private void OnClickSampleResultItem(EventContext context)
        {
            if (curErrorInfo != null)
            {
                context.StopPropagation();
                int index = ((GComponent)sampleResultList).GetChildIndex(context.data as GObject);
                index = index - (isShowGold ? 3 : 2);
                OnClickListItem(context.data as GObject, index, isExistGroup,
                    curErrorInfo.resultCases);
            }
        }
    }
}
