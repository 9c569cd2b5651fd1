using Cysharp.Threading.Tasks;
using ExpressionEvaluator;
using FairyGUI;
using Dravilix.Morton3D.AirClass;
using Dravilix.Morton3D.Coding;
using Dravilix.Morton3D.ConstDefine;
using Dravilix.Morton3D.Job;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Player.Learning;
using Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Runtime;
using Hetu;
using Hetu.Coding;
using Newtonsoft.Json;
using Scratch;
using Scripts.Core.ScratchIDE;
using Scripts.Hotfix.Utilities;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime.Net;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Utilities.CodeAnalysis;
using VerySheepEngine.Framework.Model;


namespace Scripts.Hotfix
{
    /// <summary>
    /// 新版C++界面
    /// </summary>
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {

        /// <summary>
        /// 加载Code
        /// </summary>
        /// <param name="args">参数</param>
        public async void OnRegister(params object[] args)
        {
            try
            {
                _classViewCom.GetChild("imEntry").visible = false; //C++的消息队列入口 不开启消息队列入口
                //监测新版ide中
                UIUtil.isNewCppIDE = true;
                // A fresh token per registration, so cancelling a previous lesson exit does not
                // carry over.
                exitClassTokenSource = new CancellationTokenSource();
                // args[0] must be a CPPNewCommonInfo; any other type throws here and goes to the
                // error prompt.
                _cppCodeCommonInfo = (CPPNewCommonInfo)args[0];
                _isHomework = _cppCodeCommonInfo.isHomework;
                base.OnRegister(args);
                CodeTimer.Start("CppNewCodeViewController Loading");
                // These fields survive between lessons on the same controller, so each is reset
                // before the new load starts.
                createWebBroswrState = CreateWebBroswrState.None;
                _isIdeRegisterReady = false;
                scratchIdeIsReady = true;
                _courseProxy.UseWebView = true;
                InitExamButton();
                SetIDEFocusCallback();

                PythonWebServer.ServerPath = CppNewConstDefine.WebCodeType;
                isShowKeyboard = false;
                lastClickRunCodeTime = 0;
                lastClockStopRunTime = 0;
                runClickTimes = 0;
                RunSuccessTimes = 0;
                _runTimes = 0;
                isOJCompileIng = false;
                pcLockEnglishNotice = false;
                _lastUploadSuccessTime = 0;
                isNot404DraftUrl = false;
                hasSetCursorDefault = false;
                isReseting = false;
                PrintCourseInfo();
                _cppCodeCommonInfo.cppCodeRunInfo.Reset();
                // The loading popup is shown unless one is already visible, or unless the
                // no-loading mode is on outside a live course with preload complete; the
                // no-loading mode still forces it when the IDE web page hit a null error and must
                // reload.
                if (!(PopupLoadingMediator.IsVisible == true || ( GlobalDefine.isRemoveLoading && !AppModule.IsInLiveCourse
                  && (!GlobalDefine.isRemoveLoading || CommonWebIdeUtil.Instance.IsPreloadCompete))) || (GlobalDefine.isRemoveLoading && CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload))
                {
                    if (_cppCodeCommonInfo.isFunnyC)
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupCommonCodeLoading.Common", null, true);
                    }
                    else
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
                    }
                }
                isFullWebLoaded = false;
                popupCaches = new Dictionary<UIPopup, bool>();
                // Popups shown during loading are recorded in popupCaches and handled after the
                // full web load by CacheHandlePopupShow.
                UIPopup.OnPopupShow += HandlePopupShow;

                await AVGStage.Instance.WaitMobileFading();
                // Low-memory iPhones drop the render resolution scale to 1.
                if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) Utils.SetResolution(1f);

                isMobilePause = false;
                _isHintShowing = false;
                isDebugMode = false;
                _lastSaveCodes = string.Empty;
                skulptZipName = string.Empty;
                userDraftCode = string.Empty;
                _nextSceneId = -1;

                // In no-loading mode the browser placeholder image is always attached; otherwise
                // only when one exists.
                if (GlobalDefine.isRemoveLoading)
                {
                    GImage loadingImg = codeEditor.GetChild("contentbgPC").asImage;
                    CommonWebIdeUtil.Instance.AddToParent(loadingImg, CommonWebIdeUtil.newCppBroswerImg);
                    loadingImg = null;
                }
                else
                {
                    if (CommonWebIdeUtil.newCppBroswerImg != null)
                    {
                        GImage loadingImg = codeEditor.GetChild("contentbgPC").asImage;
                        CommonWebIdeUtil.Instance.AddToParent(loadingImg, CommonWebIdeUtil.newCppBroswerImg);
                        loadingImg = null;
                    }
                }



                // The result is not read; the call is repeated after InitWebIde below.
                bool checkResult = await CommonWebIdeUtil.Instance.CheckIDELoadedStatus(this, _ideBrowser, CodeIDEServer, CppNewConstDefine.WebCodeType, CppNewConstDefine.CodeBundlePath, CodeCommonMission,
                                                                                        TAG, nameof(GHTMLComponent.pageStatus), "ide.html");
                if (!_cppCodeCommonInfo.isHomework) AddSkipProjectCompareDenominator();
                if (_courseProxy.Player != null)
                {
                    _cppCodeCommonInfo.courseName = _courseProxy.Player.Course.CurrentNode.nodeName;
                }
                if (codeCommonController != null)
                {
                    if (codeCommonController is CppNewCommonController commonCtr)
                    {
                        commonCtr.SetTitleText(courseTitleTxt, _cppCodeCommonInfo.courseName);
                    }
                }
                else
                {
                    courseTitleTxt.text = _cppCodeCommonInfo.courseName;
                }
                UpdateShareNodeStatus();
                VeryFacade.Instance.SendNotification(EventNames.TECH_KEY_ENTER, null, null);

                //延期作业且还在作答时间，置为可提交
                if (_isHomework)
                {
                    // A homework already submitted gets commit button style 2; any other homework
                    // gets the blue style.
                    if (_courseProxy.Player != null && _questionTemplate is CodeQuestionTemplate template && template.HasAlreadySubmitHomework)
                    {
                        _cppNewCodeCommonTerminal.SetCommitBtnStyle(2);
                    }
                    else
                    {
                        _cppNewCodeCommonTerminal.SetCommitBtnStyle(QuestionCommitBtnCommon.QuestionCommitBtnType.Blue);
                    }
                }

                //重置js解析answer的方法
                AnswerBuider = BuildAnswer;
                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJudgementUrl) && !_cppCodeCommonInfo.grammarJudgementUrl.StartsWith("https:"))
                    {
                        _cppCodeCommonInfo.grammarJudgementUrl = "https:" + _cppCodeCommonInfo.grammarJudgementUrl;
                    }
                }

                VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_TEXT, "初始化IDE...");
                VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_PROGRESS, 20);

                CodeTimer.Start("Cpp InitWebIde");
                await FSTask.Delay(20);
                bool isInitWebIde = await InitWebIde();
                SetBrowserShowAlpha(false);
                await FSTask.Delay(15);
                // OJ exercises turn the floating run menu off; every other IDE type turns it on.
                CallJsCode(_ideBrowser, "window.ToggleFloatMenuRunning", _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ ? "false" : "true");
                _ideBrowser?.SetVisible(true);
                await CommonWebIdeUtil.Instance.CheckIDELoadedStatus(this, _ideBrowser, CodeIDEServer, CppNewConstDefine.WebCodeType, CppNewConstDefine.CodeBundlePath, CodeCommonMission,
                                                     TAG, nameof(GHTMLComponent.pageStatus), "ide.html");
                // Returning here skips the catch block, so a failed browser init leaves the
                // loading popup and registration state as they are and shows no error box.
                if (!isInitWebIde)
                {
                    IL2Log.LogError("CPP  web  浏览器初始化失败", TAG);
                    return;
                }

                if (GlobalDefine.isCppJsCCReplaceScratchJudging) //CC初始化，JS评测可选，仅接入CC
                {
                    InitJsCCExJudging();
                }


                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_TEXT, "下载项目文件...");
                    VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_PROGRESS, 60);
                    CodeTimer.Start("Cpp InitDefaultCode");
                    await InitDefaultCode();
                    CodeTimer.Stop("Cpp InitDefaultCode");
                }

                // In no-loading mode outside a live course, the popup is hidden and the browser
                // revealed once the starter code is in, before grading data loads.
                if (GlobalDefine.isRemoveLoading && !AppModule.IsInLiveCourse && CommonWebIdeUtil.Instance.IsPreloadCompete && !CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload)
                {
                    Facade.SendNotification(EventNames.EVT_HIDE_POPUP_LOADING);
                    _ideBrowser?.SetVisible(true);
                    SetBrowserShowAlpha(true);
                }

                CodeTimer.Stop("Cpp InitWebIde");

                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_TEXT, "加载判题代码...");
                    VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_PROGRESS, 40);
                    CodeTimer.Start("Cpp InitProjectData");
                    isSyntaxCheckReady = true;
                    bool isSyntaxDataReady = false;
                    if (GlobalDefine.isUseNewJsLogic)
                    {
                        isSyntaxDataReady = await ParseJSDataByServer();
                    }
                    else
                    {
                        isSyntaxDataReady = await InitProjectData();
                    }
                    CodeTimer.Stop("Cpp InitProjectData");
                    // A false result is turned into an exception so the catch block shows the
                    // re-enter prompt.
                    if (!isSyntaxDataReady)
                    {
                        throw new TimeoutException("Cpp->浏览器获取JS语法判定文件失败->超时");
                    }

                    // The imitation content must be registered before the mission web content, and
                    // the common info is set only if no earlier one exists.
                    if (_cppCodeCommonInfo.IsCodeImitation)
                        CodeCommonMission.RegisterImitationWebContent(CppNewConstDefine.WebCodeType);
                    if (CodeCommonMission._codeComminInfo == null)
                        CodeCommonMission._codeComminInfo = _cppCodeCommonInfo;
                    await CodeCommonMission.RegisterMissionWebContent(CppNewConstDefine.WebCodeType);
                }


                if (_cppCodeCommonInfo.ptoSUseCCMode && _cppCodeCommonInfo.isEnableDebugMode)
                {
                    bool isInitDebug = await InitCCDebugMode();
                    if (!isInitDebug)
                    {
                        throw new Exception("Cpp-> NewIDE 调试模式初始化失败！");
                    }
                }

                //说明是支持H5视图-> 不支持的话就直接取消H5视图
                if (_cppCodeCommonInfo.isSupportH5)
                {
                    //检测是否要弹框提示h5正在生成
                    CodeTimer.Start("Cpp CheckWebH5");
                    bool checkH5Success = await CheckWebH5();
                    CodeTimer.Stop("Cpp CheckWebH5");
                    //如果返回false，说明生成h5失败-> 直接结束加载
                    if (!checkH5Success)
                    {
                        // A failed H5 check ends loading the same way, without the error prompt
                        // and without reaching the hide-loading notification below.
                        return;
                    }
                }
                else
                {
                    _webH5ViewCom_View.visible = false;
                }

                Facade.SendNoLogNotification(nameof(EventNames.EVT_PYTHON_SOFT_IDE_WEB_LOADED));
                if (_isEditHomework)
                {
                    _originCodes = await GetEditorString(-1);
                }

                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url) && !_cppCodeCommonInfo.isTeacherMode)
                {
                    // The fake debug sb3 URL skips the stage player but still shows the task stage
                    // area.
                    if (_cppCodeCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url)
                    {
                        await FSTask.Delay(30);
                        VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_TEXT, "加载舞台区...");
                        VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_PROGRESS, 80);

                        _cppCodeCommonInfo.sb3Url = WebAPI.AddHttpPrefix(_cppCodeCommonInfo.sb3Url); //添加http前缀
                        LoadSB3Player(_cppCodeCommonInfo.sb3Url, false);
                    }

                    taskScratch.visible = true;
                }
                else
                {
                    taskScratch.visible = false;
                }

                Facade.SendNotification(EventNames.EVT_HIDE_POPUP_LOADING);
                CodeTimer.Stop("CppNewCodeViewController Loading");

                //应用当前的主题
                HandleEvtUpdateSoftTheme(PlayerPrefs.GetInt("CppNewTheme", 0) == 1);

                _appProxy.CodeIdeType = CodeIDEType.CPPNew;
                _appProxy.Status = AppStatus.InIDE;
                // Per-frame updates are hooked only after the IDE state is set, so OnUpdate never
                // runs during loading.
                AppModule.onUpdate += OnUpdate;

                if (!GlobalDefine.isRemoveLoading)
                {
                    SetBrowserShowAlpha(false);
                }
                HandleBrowserState(false);
                _ideBrowser?.SetAutoResize(false);
                CodeCommonMission.missionContentWebBrowser?.SetAutoResize(false);
                VeryFacade.Instance.SendNotificationImmediately(EventNames.CMD_SHOW_MISSION_WEB);
                NotifyJsWebPort();
                isFullWebLoaded = true;
                await CacheHandlePopupShow();
                _commonQuickInput?.InitOnRegister(_cppCodeCommonInfo.codeTemplates, PlayerPrefs.GetInt("CppNewTheme", 0) == 1, _cppCodeCommonInfo.lockEnglishInput, _cppCodeCommonInfo.UseQuickInputDefault);
                UpdateOJKeyboardInput();

                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    SetAssociateParam();
                }

                if (_cppCodeCommonInfo.ptoSUseCCMode)
                {
                    OnCCEnter();
                }
                else
                {
                    _cppNewCodeCommonTerminal.SetCommitBtnGray(false);
                }

                Facade.SendNotification(EventNames.EVT_PYTHON_IDE_LOAD_SUCCESS);
                Facade.SendNotification(EventNames.EVT_IDE_LOAD_SUCCESS);
                if (!_cppCodeCommonInfo.isTeacherMode && _courseProxy.CurQuestion?.template is CodeQuestionTemplate codeQuestionTemplate)
                {
                    codeQuestionTemplate.LoadFinish = true;
                }
                string currentProjectPath = ProjectPath + workspace;
                // Hash of the workspace directory at load time, a baseline for later change
                // checks.
                _workspaceHash = FileSystemOperationUtils.GetDirectoryHashString(currentProjectPath);
                _ideBrowser?.SetVisible(true);
                SetBrowserShowAlpha(true);
                SetIdeLocalInput();
                // Polls CheckIdeIsReady for up to 180 seconds at one-second steps; the ready
                // notification, the scene jump hook and OnIDEReady run only if it turns true in
                // that window. The returned bool is not awaited, so registration continues without
                // waiting.
                ConditionCheck(() => CheckIdeIsReady(),
                180, () =>
                {
                    VeryFacade.Instance.SendNotification(EventNames.CMD_IDE_READY);
                    if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate codeQuestion)
                    {
                        // Before jumping, the current examination is marked finished and end
                        // events are forced for both it and the current scene, so reporting closes
                        // out before the scene changes.
                        _courseProxy.LearningProxy.offlineClassData.JumpToSceneAction = (sId) =>
                        {
                            _courseProxy.CurQuestion.examination.IsFinish = true;
                            _courseProxy.Player.ForceReportEndEvent(_courseProxy.CurQuestion.examination);
                            var scene = _courseProxy.Player.Course.GetScene(_courseProxy.Player.CurrentSceneId);
                            _courseProxy.Player.ForceReportEndEvent(scene);

                            Jump2Scene(sId);
                        };
                        codeQuestion.OnQuestionViewAppear();
                    }

                    OnIDEReady();
                },
                "OnRegister-ConditionCheck-CheckIdeIsReady");
                // Set here, before the ready check above has passed, so it marks that the load
                // sequence finished rather than that the IDE reported ready.
                _isIdeRegisterReady = true;
            }
            catch (Exception e)
            {
                // Any failure in the load sequence lands here, including the timeout thrown when
                // grading data is not ready and the debug mode init failure.
                Debug.LogError("CppNewCodeViewControllermessage" + e.Message + e.StackTrace);
                SetBrowserShowAlpha(false);
                //退出课程
                if (_appProxy.Status != AppStatus.InIDE || e.Message == "IDE_LOAD_EXCEPTION")
                {
                    Facade.SendNotification(EventNames.IDE_QUIT_FROM_ERR);
                    Debug.LogError("onregister IDE退出 完成 -- 非IDE状态，不弹提示框");
                    return;
                }

                int result = await UIModule.MsgBox("提示", "加载数据出现错误，请重新进入课程", MsgBoxType.ConfirmOnly, "ideLoadErr", null);
                if (result == 0)
                {
                    Facade.SendNotification(EventNames.IDE_QUIT_FROM_ERR);
                    Debug.LogError(" onregister IDE退出 完成 ");
                }
            }
        }

        /// <summary>
        /// 等待条件达成，跳出本函数
        /// </summary>
        /// <param name="condition">表达式方法 </param>
        /// <param name="time">设置多久没达成视为失败</param>
        /// <param name="callBack">成功CallBack</param>
        /// <param name="funcName">事件名字-用于debug打印检测</param>
        /// <returns>是否成功</returns>
        protected async FSTask<bool> ConditionCheck(Func<bool> condition, float time = 5f, Action callBack = null, string funcName = "")
        {
            //多少时长处理
            float startTime = Time.realtimeSinceStartup;
            // Elapsed time uses real time, so it is not slowed or paused by Time.timeScale. With
            // time 0 or less the condition is never checked and false is returned.
            float elapsed = 0f;
            while (elapsed < time)
            {
                bool temp = condition.Invoke();
                if (temp)
                {
                    callBack?.Invoke();
                    return true;
                }
                // The one-second delay means the condition may be seen up to a second late, and
                // the last check can land slightly past the limit.
                await FSTask.Delay(1000);
                elapsed = Time.realtimeSinceStartup - startTime;
            }
            return false;
        }
    }
}
