/*
 * Sets up the C++ code IDE screen when this controller is registered, and holds the helper steps
 * it uses. OnRegister reads a CPPCommonInfo from its arguments and resets per-session state. It
 * then sets layout controllers from the IDE type and loads the embedded web IDE, judging data,
 * default code, an optional H5 page and an optional stage player, reporting progress through
 * UI_LOADING_TEXT and UI_LOADING_PROGRESS notifications. It finishes by hiding the loading popup
 * and using ConditionCheck to send CMD_IDE_READY once the IDE answers as ready. The other members
 * mark browsers closed or open, pass completer ids and editable data to the page's JavaScript,
 * offer to restart from a draft, run a three-step tutorial overlay, update input composition each
 * frame and save a snapshot.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using UnityEngine;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Newtonsoft.Json;
using PureMVC.Patterns.Facade;
using PureMVC.Patterns.Mediator;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Utilities.Log;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix.Proxies;
using Dravilix.Morton3D.Runtime;
using Object = System.Object;
using Scripts.Hotfix;
using FairyGUI.Utils;
using Newtonsoft.Json.Linq;
using Storage;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Because this is async void, callers cannot await it. All failures land in the single
        /// catch at the end. An early return (failed browser init or failed H5 check) skips every
        /// later step, including hiding the loading popup and the readiness callback.
        /// </summary>
        public override async void OnRegister(System.Object[] args)
        {
            try
            {
                _classViewCom.GetChild("imEntry").visible = false;
                exitClassTokenSource = new CancellationTokenSource();
                CodeTimer.Start("Cpp Old start");
                // args[0] must be a CPPCommonInfo. An empty array or another type throws here, and
                // the catch below handles it. The info and the homework flag are both set before
                // base.OnRegister runs.
                _cppCodeCommonInfo = (CPPCommonInfo) args[0];
                _isHomework = _cppCodeCommonInfo.isHomework;
                base.OnRegister(args);
                
                _pendingFinishQuestion = false;
                PythonWebServer.ServerPath = CppConstDefine.WebCodeType;
                _courseProxy.UseWebView = true;
                _isIdeRegisterReady = false;
                scratchIdeIsReady = true;
                // With isRemoveLoading the run state is set to index 1 and the cached C++ browser
                // image is attached to the content background at once. Otherwise the image is
                // attached only if one is cached.
                if (GlobalDefine.isRemoveLoading)
                {
                    gRunState.SetSelectedIndex(1);
                    _commonQuickInput.SetRunState(1, false);
                    GImage img = _codeView.GetChild("contentbgPC_1").asImage;
                    CommonWebIdeUtil.Instance.AddToParent(img, CommonWebIdeUtil.cppBroswerImg);
                }
                else
                {
                    if (CommonWebIdeUtil.cppBroswerImg != null)
                    {
                        GImage img = _codeView.GetChild("contentbgPC_1").asImage;
                        CommonWebIdeUtil.Instance.AddToParent(img, CommonWebIdeUtil.cppBroswerImg);
                    }
                }
                // This page-load check runs before any web IDE init. The same check runs again
                // after InitWebIde further down.
                await CommonWebIdeUtil.Instance.CheckIDELoadedStatus(this, _ideBrowser, CodeIDEServer, CppConstDefine.WebCodeType, CppConstDefine.CodeBundlePath, CodeCommonMission, TAG, "pageStatus","ide.html");
                InitExamButton();

                // These per-session flags, counters and run info are cleared on every
                // registration, so values from an earlier run of this controller do not carry
                // over.
                SetIDEFocusCallback();
                isShowKeyboard = false;
                runClickTimes = 0;
                RunSuccessTimes = 0;
                _runTimes = 0;
                isOJCompileIng = false;
                pcLockEnglishNotice = false;
                _lastUploadSuccessTime = 0;
                isNot404DraftUrl = false;
                hasSetCursorDefault = false;
                isReseting = false;
                cppCommonInfo.cppCodeRunInfo.Reset();

                PrintCourseInfo();

                // The loading window is shown unless it is already visible or the fast path holds
                // (isRemoveLoading, not in a live course, preload complete). It is always shown
                // when isRemoveLoading is set and the IDE page needs a reload. Example:
                // isRemoveLoading true, not live, preload complete and no reload error means no
                // window. FunnyC courses get a different loading window.
                if (!(PopupLoadingMediator.IsVisible || (GlobalDefine.isRemoveLoading && !VeryFS.Framework.App.AppModule.IsInLiveCourse && GlobalDefine.isRemoveLoading &&
                                                       CommonWebIdeUtil.Instance.IsPreloadCompete)) ||
                    (GlobalDefine.isRemoveLoading && CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload))
                {
                    if (_cppCodeCommonInfo.isFunnyC)
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupCommonCodeLoading.Common");
                    }
                    else
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common");
                    }
                }
                
                _codeView.GetController("pythonMode").selectedIndex = 1;
                _rootView.GetController("isTeacherMode").selectedIndex = _cppCodeCommonInfo.isTeacherMode ? 0 : 1;

                // If the loading popup is on stage, it is raised so it stays above the IDE view
                // that is being built.
                PureMVC.Interfaces.IMediator popuploadingMediator = Facade.RetrieveMediator("PopupLoadingMediator");
                if (popuploadingMediator != null) {
                    GComponent view = popuploadingMediator.ViewComponent as GComponent;
                    if (view != null && view.onStage) {
                        UIUtil.BringViewToFront(view);
                    }
                }

                _rootView.alpha = 1;
                isFullWebLoaded = false;
                // popupCaches is created before HandlePopupShow is subscribed. isFullWebLoaded
                // stays false until just before CacheHandlePopupShow runs near the end.
                popupCaches = new Dictionary<UIPopup, bool>();

                await AVGStage.Instance.WaitMobileFading();
                await FSTask.Delay(20);
                UIPopup.OnPopupShow += HandlePopupShow;
                // On low-memory iPhones the resolution factor is set to 1.
                if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) Utils.SetResolution(1f);
                _isHintShowing = false;
                isDebugMode = false;
                _lastSaveCodes = string.Empty;
                skulptZipName = string.Empty;
                userDraftCode = string.Empty;
                _nextSceneId = -1;

                // When a course player exists, its current node name replaces the course name from
                // the info before it is shown in the title bar.
                if (_courseProxy.Player != null) {
                    _cppCodeCommonInfo.courseName = _courseProxy.Player.Course.CurrentNode.nodeName;
                }
                _titleBar.GetChild("courseName").asTextField.text = _cppCodeCommonInfo.courseName;

                _btnComplete.visible = _isHomework;

                if (_showSaveCtrl != null) {
                    // Page 0 shows the save button. Page 1 hides it inside a share node or while
                    // editing homework.
                    bool showSave = !(_courseProxy.IsInShareNode() || _isEditHomework);
                    _showSaveCtrl.selectedIndex = showSave ? 0 : 1;
                }

                if (_showQuitCtrl != null)
                    _showQuitCtrl.selectedIndex = (!_isEditHomework && !_cppCodeCommonInfo.isFreeCreation) ? 0 : 1;

                UpdateShareNodeStatus();

                VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");

                if (_isHomework) {
                    if (_courseProxy.Player != null && _courseProxy.Player.Course != null) {
                        // The cast is null-safe and falls back to false. The commit state moves to
                        // page 1 only for homework that was already submitted.
                        if ((_questionTemplate as CodeQuestionTemplate)?.HasAlreadySubmitHomework ?? false) {
                            if (_commitStateController != null)
                                _commitStateController.selectedIndex = 1;
                        }
                    }
                }

                ideMode = 0;
                stageAndTerminalMode = 0;



                // Mapping from IDE type to ideMode / stageAndTerminalMode: OJ is 0/0; PtoS is 1
                // with 1 when sb3Url is set, else 0; Normal is 2/2; Skulpt is 0/0; any other type
                // keeps 0/0. Example: PtoS with an empty sb3Url gives 1/0.
                if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ) {
                    ideMode = 0;
                    stageAndTerminalMode = 0;
                    
                } else if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.PtoS) {
                    ideMode = 1;
                    stageAndTerminalMode = string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url) ? 0 : 1;
                } else if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Normal) {
                    ideMode = 2;
                    stageAndTerminalMode = 2;
                } else if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt) {
                    ideMode = 0;
                    stageAndTerminalMode = 0;
                }

                if (!_cppCodeCommonInfo.isHomework) AddSkipProjectCompareDenominator();
                // Teacher mode overrides the stage mode to 1 after the type mapping. So PtoS
                // without sb3Url in teacher mode ends up as 1/1.
                if (_cppCodeCommonInfo.isTeacherMode) stageAndTerminalMode = 1;

                ideModeController?.SetSelectedIndex(stageAndTerminalMode);
                // The root mode controller picks page 1 only for Normal (ideMode 2).
                ideModeRootController?.SetSelectedIndex(ideMode == 2 ? 1 : 0);
                // Only OJ folds the code input area and shows the output input page. It also shows
                // the input area and hides the terminal list; every other type does the reverse.
                _codeInputAreaController.SetSelectedPage(_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ
                    ? "fold"
                    : "none");
                _output_area_input.SetSelectedPage(_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ
                    ? "input"
                    : "none");
                terminalOutputList.visible = _cppCodeCommonInfo.ideType != PythonSoftIdeType.OJ;
                _codeInputArea.visible = _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ;
                _outputInputField.text = "";

                // The OJ and UI partial registrations run after the mode controllers and area
                // visibility are set.
                OnRegister_OJPartial();
                OnRegister_UIPartial();
                
                InitH5Button();
                
                // Set replaces any earlier click handler, so registering again does not stack
                // handlers.
                _inputAreaFold.onClick.Set(x =>
                {
                    CalculateOJListHeight();
                });

                // The stage view is hidden only when stageAndTerminalMode is 0.
                _stageView.visible = stageAndTerminalMode != 0;
                if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Normal) {
                    // Normal mode's turtle height is fixed before the stage, turtle and terminal
                    // sizes are recomputed below.
                    _turtleView.height = defaultTurtleWidth + 70;
                }
               
                UpdateStageTurtleTerminalViewSize(false);
                
                float size = _terminalView.size.y;
                // The OJ output box takes the terminal height minus the input area height and 120.
                // Example: terminal 800, input area 200 gives a height of 480.
                if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
                    _ojRunOutputCom.SetSize(_ojRunOutputCom.size.x, size - _codeInputArea.height - 120);
                
                AnswerBuider =  BuildAnswer;

                if (!_cppCodeCommonInfo.isTeacherMode) {
                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJudgementUrl) &&
                        !_cppCodeCommonInfo.grammarJudgementUrl.StartsWith("https:")) {
                        _cppCodeCommonInfo.grammarJudgementUrl =
                            "https:" + _cppCodeCommonInfo.grammarJudgementUrl;
                    }
                }

                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "初始化IDE...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 20);
                
                CodeTimer.Start("Cpp Old InitWebIde");
                await FSTask.Delay(20);
                // The InitWebIde result is checked only after the second load check and the
                // large-stage resize. A false result logs an error and ends registration.
                var re = await InitWebIde();
                // The browser is made transparent while loading and set visible. The alpha is
                // restored later on the fast path or near the end.
                SetBrowserShowAlpha(false);
                await FSTask.Delay(15);
                _ideBrowser?.SetVisible(true);
                
                    await CommonWebIdeUtil.Instance.CheckIDELoadedStatus(this, _ideBrowser, CodeIDEServer,
                        CppConstDefine.WebCodeType, CppConstDefine.CodeBundlePath, this.CodeCommonMission, TAG,
                        "pageStatus", "ide.html");

                if (_cppCodeCommonInfo.isLargeStage)
                {
                    LargeStageResize();
                }

                CodeTimer.Stop("Cpp Old InitWebIde");
                if (!re) {
                    IL2Log.LogError($"CPP  web  浏览器初始化失败", TAG);
                    return;
                }

                if (GlobalDefine.isCppJsCCReplaceScratchJudging)
                {
                    InitJsCCExJudging();
                }

                
                
                // With isRemoveLoading, the default code loads here, before the loading popup is
                // hidden. Without it, the same step runs later, after
                // EVT_PYTHON_SOFT_IDE_WEB_LOADED. For a student exactly one of the two runs; in
                // teacher mode neither does.
                if (!_cppCodeCommonInfo.isTeacherMode && GlobalDefine.isRemoveLoading) {
                    string tipTxt = (_cppCodeCommonInfo.isFreeCreation && string.IsNullOrEmpty(_cppCodeCommonInfo.projectUrl))
                        ? "加载项目文件..."
                        : "下载项目文件...";
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", tipTxt);
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 60);
                    CodeTimer.Start("Cpp Old InitDefaultCode");
                    await InitDefaultCode();
                    await FSTask.Delay(20);
                    CodeTimer.Stop("Cpp Old InitDefaultCode");
                }
               
                
                
                // On the fast path the loading popup is hidden and the browser shown early. This
                // is roughly the same condition that skipped showing the loading window above.
                if (GlobalDefine.isRemoveLoading && !VeryFS.Framework.App.AppModule.IsInLiveCourse && CommonWebIdeUtil.Instance.IsPreloadCompete && !CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload) {
                    Facade.SendNotification("EVT_HIDE_POPUP_LOADING");
                    _ideBrowser?.SetVisible(true);
                    SetBrowserShowAlpha(true);
                }

                if (!_cppCodeCommonInfo.isTeacherMode) {
                  
                    
                    if (!_cppCodeCommonInfo.isFreeCreation ) {
                        VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "加载判题代码...");
                        VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 40);
                    }
                    CodeTimer.Start("Cpp old InitProjectData");
                    isSyntaxCheckReady = true;
                    var initProject = false;
                    // isUseNewJsLogic chooses between parsing the JS data on the server and
                    // loading project data locally. Either way, false throws a TimeoutException,
                    // and the catch handles it based on _appProxy.Status. This method sets that
                    // status to InIDE only later.
                    if (GlobalDefine.isUseNewJsLogic)
                    {
                        initProject = await ParseJSDataByServer();
                    }
                    else
                    {
                        initProject = await InitProjectData(null, "");
                    }

                    CodeTimer.Stop("Cpp old InitProjectData");
                    if (!initProject)
                    {
                        throw new TimeoutException("Cpp->浏览器获取JS语法判定文件失败->超时");
                    }

                    if (!_cppCodeCommonInfo.isFreeCreation ) {
                        // Free-creation projects register no mission web content.
                        await CodeCommonMission.RegisterMissionWebContent(CppConstDefine.WebCodeType);
                    }

                    
                }

                if (_cppCodeCommonInfo.isSupportH5) {
                    // CaptureEmbeddedBrowsers is set before the result is checked. A failed H5
                    // check still leaves it set and then ends registration.
                    var result = await CheckWebH5();
                    CaptureEmbeddedBrowsers = new EmbeddedBrowser[] {IdeBrowser, CodeCommonMission.missionContentWebBrowser};
                    if (!result) {
                        return;
                    }
                } else {
                    _webH5ViewCom_View.visible = false;
                }

                await FSTask.Delay(20);

                Facade.SendNotificationImmediately("EVT_PYTHON_SOFT_IDE_WEB_LOADED");

                if (!_cppCodeCommonInfo.isTeacherMode && !GlobalDefine.isRemoveLoading) {
                    string tipTxt = (_cppCodeCommonInfo.isFreeCreation && string.IsNullOrEmpty(_cppCodeCommonInfo.projectUrl))
                        ? "加载项目文件..."
                        : "下载项目文件...";
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", tipTxt);
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 60);
                    CodeTimer.Start("Cpp Old InitDefaultCode");
                    await InitDefaultCode();
                    await FSTask.Delay(20);
                    CodeTimer.Stop("Cpp Old InitDefaultCode");
                }
                if (_isEditHomework) {
                    // When editing homework, the editor text read here is kept as _originCodes.
                    _originCodes = await GetEditorString(-1);
                }
                _rootView.GetController("isPadSize").selectedIndex = 1;

                // The stage player is loaded only for students with an sb3Url. The URL gets its
                // HTTP prefix first, and the load call is not awaited.
                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url) && !_cppCodeCommonInfo.isTeacherMode) {
                    await FSTask.Delay(30);
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "加载舞台区...");
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 80);
                    _cppCodeCommonInfo.sb3Url = WebAPI.AddHttpPrefix(_cppCodeCommonInfo.sb3Url);
                    LoadSB3Player(_cppCodeCommonInfo.sb3Url);
                }
                // The run state and teacher-mode page are set again after loading, so they hold
                // whatever steps above did.
                gRunState.SetSelectedIndex(1);
                _commonQuickInput.SetRunState(1, false);
                _rootView.GetController("isTeacherMode").selectedIndex = _cppCodeCommonInfo.isTeacherMode ? 0 : 1;

                await FSTask.Delay(20);
                Facade.SendNotification("EVT_HIDE_POPUP_LOADING");
                CodeTimer.Stop("Cpp Old start");
                
                
                // A stored PythonTheme of 1 passes true. A missing key reads as 0 and passes
                // false.
                HandleEvtUpdateSoftTheme(PlayerPrefs.GetInt("PythonTheme", 0) == 1);
                _appProxy.CodeIdeType = CodeIDEType.CPP;
                // The IDE status is set only here, so exceptions thrown before this point are
                // judged by whatever status was set earlier.
                _appProxy.Status = AppStatus.InIDE;

                AppModule.onUpdate += OnUpdate;
                
                _ideBrowser?.SetVisible(true);
                // All browsers are marked open (IsClose false) before the mission web is shown.
                HandleBrowserState(false);
                SetBrowserShowAlpha(true);

                if (!_cppCodeCommonInfo.isTeacherMode)
                    VeryFacade.Instance.SendNotificationImmediately("CMD_SHOW_MISSION_WEB");

                NotifyJsWebPort();

                // isFullWebLoaded is set before CacheHandlePopupShow is awaited.
                isFullWebLoaded = true;
                await CacheHandlePopupShow();

                if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt) {
                    // Skulpt opens the file tree popup on the workspace folder. A student with no
                    // open file then loses IDE focus.
                    Facade.ShowWindowAsync("PopupFileSystemTree.PythonIDE",
                        new object[] {new FileTreeParams(_cppCodeCommonInfo.isFreeCreation, ProjectPath + workspace,
                            _cppCodeCommonInfo.defaultOpenFile)}, false);
                    _codeView.GetController("noCodeFile").selectedIndex = 0;

                    if (!_cppCodeCommonInfo.isTeacherMode && string.IsNullOrEmpty(curOpenFileName)) {
                        SetIdeFocused(false);
                    }
                } else {
                    _codeView.GetController("noCodeFile").selectedIndex = 0;
                }

                // Quick input gets the code templates, the same theme flag, the English lock and
                // the default-use setting.
                _commonQuickInput.InitOnRegister(_cppCodeCommonInfo.codeTemplates,
                    PlayerPrefs.GetInt("PythonTheme", 0) == 1, _cppCodeCommonInfo.lockEnglishInput, _cppCodeCommonInfo.UseQuickInputDefault);
                
                UpdateOJKeyboardInput();
                // Completer ids are sent only for students outside free creation.
                if (!_cppCodeCommonInfo.isTeacherMode && !_cppCodeCommonInfo.isFreeCreation) {
                    SetAssociateParam();
                }

                Facade.SendNotification("EVT_PYTHON_IDE_LOAD_SUCCESS");
                Facade.SendNotification("EVT_IDE_LOAD_SUCCESS");

                if (!_cppCodeCommonInfo.isTeacherMode) {
                    PythonSoftInitClassView();
                } 
                _classViewCom.visible = !_cppCodeCommonInfo.isTeacherMode;

                if (!_cppCodeCommonInfo.isTeacherMode) {
                    // The null-safe cast means LoadFinish is set only when the current question's
                    // template is a CodeQuestionTemplate.
                    var ui = _courseProxy.CurQuestion?.template;
                    CodeQuestionTemplate pt = ui as CodeQuestionTemplate;
                    if (pt != null) {
                        pt.LoadFinish = true;
                    }
                } 

                string path = ProjectPath + workspace;
                // The workspace hash is taken from the project folder. It is cleared to empty for
                // free creation with no project URL.
                _workspaceHash = FileSystemOperationUtils.GetDirectoryHashString(path);
                if (_cppCodeCommonInfo.isFreeCreation && string.IsNullOrEmpty(_cppCodeCommonInfo.projectUrl)) {
                    _workspaceHash = string.Empty;
                }
                
                // The condition is polled with the default time, so each retry waits 1000
                // ms; the callback runs once, only after CheckIdeIsReady(false) first returns
                // true, and this call is not awaited, so _isIdeRegisterReady is set before the
                // callback runs.
                ConditionCheck(() =>
                    (CheckIdeIsReady(false)), callBack: () =>
                {
                    if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate temp)
                    {
                        // The jump action marks the examination finished, reports end events for
                        // the examination and then the current scene, and only then jumps.
                        _courseProxy.LearningProxy.offlineClassData.JumpToSceneAction = new System.Action<int>(sid =>
                        {
                            _courseProxy.CurQuestion.examination.IsFinish = true;
                            _courseProxy.Player.ForceReportEndEvent(_courseProxy.CurQuestion.examination);
                            var realScene = _courseProxy.Player.Course.GetScene(_courseProxy.Player.CurrentSceneId);
                            _courseProxy.Player.ForceReportEndEvent(realScene);
                            Jump2Scene(sid);
                        });
                        temp.OnQuestionViewAppear();
                    }
                    VeryFacade.Instance.SendNotification("CMD_IDE_READY");
                });
                _isIdeRegisterReady = true;
                RegisterRuleServiceVars();
                
            }
            catch (Exception e)
            {
                Debug.LogError("CppCodeViewControllermessage" + e.Message + e.StackTrace);
                // If the IDE status was never reached or the message is IDE_LOAD_EXCEPTION, the
                // controller quits without a prompt. Otherwise it shows a message box and quits
                // only when the box returns 0.
                if (_appProxy.Status != AppStatus.InIDE || e.Message == "IDE_LOAD_EXCEPTION") {
                    Facade.SendNotification("IDE_QUIT_FROM_ERR");
                    Debug.LogError("onregister IDE退出 完成 -- 非IDE状态，不弹提示框");
                    return;
                }

                int ret = await UIModule.MsgBox("提示", "加载数据出现错误，请重新进入课程", MsgBoxType.ConfirmButton, "ideLoadErr");
                if (ret == 0) {
                    Facade.SendNotification("IDE_QUIT_FROM_ERR");
                    Debug.LogError(" onregister IDE退出 完成 ");
                }
            }
        }

        /// <summary>
        /// The condition is checked before any delay, so if it is already true the callback runs at
        /// once. Otherwise it waits time*1000 ms, truncated to int, between checks (time 0.5 gives
        /// 500 ms). It never finishes if the condition stays false, and when it does finish it
        /// returns true.
        /// </summary>
        private async FSTask<bool> ConditionCheck(Func<bool> condition,float time = 1f,System.Action callBack=null)
        {
            while (condition() == false)
            {
                await FSTask.Delay((int)(time * 1000));
            }

            if (callBack != null)
            {
                callBack.Invoke();
            }

            return await FSTask.FromResult(true);
        }
        /// <summary>
        /// IsClose is applied to the IDE, H5 and mission browsers, skipping any that are null.
        /// </summary>
        public void HandleBrowserState(bool isClose) {
            if (_ideBrowser != null) _ideBrowser.IsClose = isClose;
            if (_webH5Browser != null) _webH5Browser.IsClose = isClose;
            if (CodeCommonMission.missionContentWebBrowser != null) CodeCommonMission.missionContentWebBrowser.IsClose = isClose;
        }
        
        public CodeCommonController CodeCommonController { get; set; }
        
        /// <summary>
        /// Sends SetCompleterIds a single "--"-joined string: user id, class id, the subject id 21,
        /// unit id, current question id and access token. This needs CurQuestion to be non-null.
        /// </summary>
        private void SetAssociateParam()
        {
            var learningProxy = _courseProxy.LearningProxy;
            var userId = _appProxy.UserId;
            var classId = learningProxy.ClassId;
            var subjectId = 21;
            var unitId = learningProxy.UnitId;
            var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            var newParam = $"{userId}--{classId}--{subjectId}--{unitId}--{_courseProxy.CurQuestion.id}--{appProxy.AccessToken}";
            
            CallJsCode("SetCompleterIds",newParam, true);
        }
        
        /// <summary>
        /// With no draft URL, the method only sends the close message when called after the
        /// tutorial. No prompt is shown during the tutorial, in a live course or in a share node.
        /// When UnitFinish is 0, the IDE is unfocused and no prompt is shown.
        /// </summary>
        private async void ShowNeedRestart(bool afterTutorial = false) {
            RestartBoxShow = false;
            if (string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl)) {
                if (afterTutorial) {
                    Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG");
                }
                return;
            }
            
            if (tutorialIndex > 0) return;

            if (AppModule.IsInLiveCourse) {
                return;
            }

            if (_courseProxy.IsInShareNode()) return;

            if (_courseProxy.LearningProxy.UnitFinish == 0) {
                
                SetIdeFocused(false);

                if (afterTutorial) {
                    Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG");
                }
                return;
            }

            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            RestartBoxShow = true;
            // A result of 0 resets the project via ResetProject(false); any other result keeps the
            // code. Both branches clear RestartBoxShow and send the close message.
            var ret = await UIModule.MsgBox("", "是否继续编写上次的代码？", MsgBoxType.CancelAndConfirm, "sb3");
            if (ret == 0) {
                RestartBoxShow = false;
                Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG");
                ResetProject(false);
            }
            else {
                Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG");
                RestartBoxShow = false;
            }

            Debug.LogFormat("{0} 是否继续上一次编辑？ {1}", TAG, ret == 0 ? "重新开始" : "继续");
        }
        
        /// <summary>
        /// Builds the tutorial overlay at the root view's full size, top-left aligned. All three
        /// next buttons share OnClickNextTutorial.
        /// </summary>
        private void InitTutorial() {
            tutorialView = UIPackage.CreateObjectFromURL("ui://PythonIDE/PythonSoftTutorialBack").asCom;
            tutorialView.SetSize(_rootView.width, _rootView.height);
            _rootView.AddChild(tutorialView);
            tutorialView.SetXY(0f, 0f);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next1").asCom.onClick.Add(OnClickNextTutorial);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next2").asCom.onClick.Add(OnClickNextTutorial);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next3").asCom.onClick.Add(OnClickNextTutorial);
        }
        private void UpdateRectSizeAndPos() {
            if (tutorialView != null) {
                var rectCom = tutorialView.GetChild("tutorial").asCom.GetChild("rect");
                GObject targetCom = null;
                // tutorialIndex 1 targets rect1 and 2 targets rect2; any other value, including 0
                // and 3, targets rect3.
                switch (tutorialIndex)
                {
                    case 1: targetCom = tutorialView.GetChild("tutorial").asCom.GetChild("rect1"); break;
                    case 2: targetCom = tutorialView.GetChild("tutorial").asCom.GetChild("rect2"); break;
                    default: targetCom = tutorialView.GetChild("tutorial").asCom.GetChild("rect3"); break;
                }

                rectCom.x = targetCom.x;
                rectCom.y = targetCom.y;
                // For step 1 the size comes from rect1's movie clip, not from the loader. Other
                // steps copy the target's own size.
                if (tutorialIndex == 1) {
                    rectCom.width = tutorialView.GetChild("tutorial").asCom.GetChild("rect1").asLoader.movieClip.width;
                    rectCom.height = tutorialView.GetChild("tutorial").asCom.GetChild("rect1").asLoader.movieClip.height;
                }
                else {
                    rectCom.width = targetCom.width;
                    rectCom.height = targetCom.height;
                }
            }
        }
        /// <summary>
        /// The index is raised before the highlight moves. Example: from index 0 and step 0, clicks
        /// give index 1 and step 1, then index 2 and step 2. A third click gives index 3 (rect3),
        /// then ends the tutorial and resets the index to 0.
        /// </summary>
        private void OnClickNextTutorial() {
            var contro = tutorialView.GetChild("tutorial").asCom.GetController("step");
            tutorialIndex++;
            UpdateRectSizeAndPos();
            var curIndex = contro.selectedIndex;
            if (curIndex == 2) {
                Facade.SendNotification("EVT_PYTHON_SOFT_TUTORIAL_END");
                tutorialIndex = 0;
                _rootView.RemoveChild(tutorialView);
                // CheckTutorialState(false) is not awaited. With false it only waits for
                // CheckReady and shows nothing. The stored value 3 marks the tutorial as done.
                CheckTutorialState(false);
                PlayerPrefs.SetInt("PythonTutorialIndex", 3);
            }
            else {
                contro.SetSelectedIndex(curIndex + 1);
            }
        }

        private async FSTask CheckTutorialState(bool open) {
            await CheckReady();
            if (open) ShowTutorial();
        }
        private async FSTask ShowTutorial() {
            await FSTask.Delay(500);
            PopupTutorialUtil.instance.ToggleTutorial(_codeView, PopupTutorialConst.IDE_SHOW_TIP);
        }

        public void JumpTutorial() {
            try {
                // A missing PythonTutorialIndex reads as 0, so the tutorial is torn down unless it
                // was already marked done with 3. Errors are logged, not thrown.
                if (PlayerPrefs.GetInt("PythonTutorialIndex") < 3) {
                    Facade.SendNotification("EVT_PYTHON_SOFT_TUTORIAL_END");
                    tutorialIndex = 0;
                    _rootView.RemoveChild(tutorialView);
                    CheckTutorialState(false);
                    PlayerPrefs.SetInt("PythonTutorialIndex", 3);
                }
            } catch (Exception e) {
                IL2Log.LogError(e.Message, TAG);
            }
        }
        
        private void OnUpdate()
        {
            // The composition string is updated every frame only while the IDE has focus.
            if (isIdeFocus)
            {
                _commonQuickInput.UpdateIDECompositionString();
            }
        }
        
        protected async FSTask CaptureScreen() {
            // The thumbnail uses the course's code thumb width and height and is saved as the
            // question snapshot.
            TextureAsset asset = await ScratchIDE.Common.ProjectCaptureUtil.TryCreateThumb(_courseProxy.Player.Course.CodeThumbWidth,_courseProxy.Player.Course.CodeThumbHeight);
            _courseProxy.LearningProxy.SaveQuestionSnapshot(asset);
        }

        protected override async void OnClickBtnComplete()
        {
            HookClickBtnComplete(_questionTemplate?.HasAlreadySubmitHomework??false);
            HideSubmitGuide();
            // Homework exits with Fail, and everything else exits with UnFinish. The hook receives
            // whether homework was already submitted (false when there is no template).
            QuitIDE(_isHomework ? ScratchViewController.ScratchExitAction.Fail : ScratchViewController.ScratchExitAction.UnFinish);
        }
        
        private void SetEditableData()
        {
            // Nothing is sent without a default extend JSON. Both JSON values are URI-escaped and
            // passed as the two string arguments of SetEditableData. The second is empty when
            // there is no project extend JSON, and the script's result is ignored.
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectDefaultExtendJson))
            {
                var cmdStr = "SetEditableData";
                var defaultBase64 =System.Uri.EscapeUriString(_cppCodeCommonInfo.projectDefaultExtendJson);
                var loadBase64 = "";
                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectExtendJson))
                {
                    loadBase64 = System.Uri.EscapeUriString(_cppCodeCommonInfo.projectExtendJson);
                }
                string njson = cmdStr+"(\"" + defaultBase64+"\",\"" + loadBase64 + "\")";
                _ideBrowser?.EvaluateJavaScript(njson,
                    data => { }); 
                
                IL2Log.LogOnline("SetEditableData->" + _cppCodeCommonInfo.projectExtendJson, TAG);
            }
        }
    }
}
