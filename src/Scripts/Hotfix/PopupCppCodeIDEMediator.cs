/*
 * Shows a full-screen C++ code-editing popup. It builds a main view controller plus a set of
 * sub-controllers around it, then passes lifecycle calls and notifications on to them. OnCreate
 * creates the main controller first, because most of the others take it as a constructor argument,
 * and then links some of them back into it. OnRegister and OnRemove call each sub-controller in
 * turn. The mediator also runs an IDE guided walkthrough: a guide-start notification opens the
 * first step, and every completed step makes HandleGeneGuideComplete compute the next highlight
 * rectangle and send it. A single pending timer, owned by this instance, watches for wrong
 * keyboard clicks.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds the mediator to a UI view loaded from this package/component url. OnCreate expects the
    /// resulting view component to be a PopupWindow.
    /// </summary>
    [View(viewType = ViewType.UI, url = "PopupCppCodeIDE.PythonIDE")]
    public class PopupCppCodeIDEMediator : VeryMediator, ICodeIdeMediator
    {
        /// <summary>
        /// The "mission" child of the popup's content pane. Its global rectangle is the highlight
        /// area for the first guide step in StartIDEGuide.
        /// </summary>
        private GComponent _missionView;
        private RuleProxy mRuleProxy;

        /// <summary>
        /// The central controller. Most sub-controllers receive it in their constructors, and it is
        /// the target for JavaScript calls made during the guide.
        /// </summary>
        private CppCodeViewController _cppCodeViewController; //主界面
        private CppCodeCommonMission _commonMissionController; //任务界面
        private CppCodeCommonTerminal _commonTerminalController; //通用命令行
        private CppCodeCommonTitleBar _commonTitleBarController; //通用标题栏
        private CppCodeCommonCodeCommonItemPage _codeCommonCommonItemPage;//通用文件树
        private CppCodeVirtualKeybard _virtualKeyboard;//自定义键盘
        private CppCodeIDESoftTeacherTitleBar _cppCodeIdeSoftTeacherTitleBar;//课内导播顶部栏
        private CppCodeWindowedScratchVirtualKeyboard _cppCodeWindowedScratchVirtualKeyboard; //小窗口键盘 
        private CodeCommonController _codeCommonController; //调用代码板块的逻辑
        /// <summary>
        /// Retrieved in OnRegister, so it is null until then. Its curGuideType is written when a
        /// guide starts and checked when a guide step completes.
        /// </summary>
        private AppProxy _appProxy;

        /// <summary>
        /// Delay passed to TimerSystem.TimeOnce before quickInput.GuideIfClickWrong runs during the
        /// keyboard guide steps.
        /// </summary>
        private const float waitClickKeyboardTime = 7;

        /// <summary>
        /// Static, so other code can read it without a reference to the mediator. It is true from
        /// OnRegister until OnRemove.
        /// </summary>
        public static bool IsVisible = false;

        /// <summary>
        /// Set to ViewComponent in OnCreate.
        /// </summary>
        public GComponent ViewCom { get; set; }

        public override string MediatorName => "PopupCppCodeIDEMediator";

        /// <summary>
        /// Exposes the main controller through its interface type. It is null before OnCreate runs.
        /// </summary>
        public ICodeIdeViewController ViewController { get { return _cppCodeViewController; } }
        /// <summary>
        /// Configures the popup window and builds the sub-controllers. The main controller must
        /// come first, because the others need it. The mission, title bar and common code
        /// controllers are assigned back onto the main controller only after their own OnCreate has
        /// run.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            mRuleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as RuleProxy;

            // If ViewComponent is not a PopupWindow, this cast yields null and the next line
            // throws.
            PopupWindow win = ViewComponent as PopupWindow;
            ViewCom = ViewComponent;
            win.bringToFontOnClick = false;
            win.onShowAnimation = (pop) => { };
            ViewComponent.MakeFullScreen();

            // Looked up by child name; StartIDEGuide reads its position and size.
            _missionView = win.contentPane.GetChild("mission").asCom;
            _cppCodeViewController = new CppCodeViewController(ViewComponent, this);
            _cppCodeViewController?.OnCreate();
            _commonMissionController = new CppCodeCommonMission(_cppCodeViewController, ViewComponent);
            _commonMissionController?.OnCreate();
            // Gives the main controller a reference to the mission controller. This happens after
            // the mission controller's OnCreate.
            _cppCodeViewController.CodeCommonMission = _commonMissionController;
            _commonTerminalController = new CppCodeCommonTerminal(_cppCodeViewController, ViewComponent);
            _commonTerminalController?.OnCreate();
            _commonTitleBarController = new CppCodeCommonTitleBar(ViewComponent, this);
            _commonTitleBarController?.OnCreate();
            // Gives the main controller a reference to the title bar, which was built with the
            // mediator rather than with the main controller.
            _cppCodeViewController.TitleBarController = _commonTitleBarController;
            _codeCommonCommonItemPage = new CppCodeCommonCodeCommonItemPage(_cppCodeViewController, ViewComponent);
            _codeCommonCommonItemPage?.OnCreate();
            _virtualKeyboard = new CppCodeVirtualKeybard(_cppCodeViewController, ViewComponent);
            _virtualKeyboard?.OnCreate();
            // This title bar takes the mediator and the mission controller rather than the main
            // controller.
            _cppCodeIdeSoftTeacherTitleBar = new CppCodeIDESoftTeacherTitleBar(ViewComponent, this, _commonMissionController);
            _cppCodeIdeSoftTeacherTitleBar?.OnCreate();
            _cppCodeWindowedScratchVirtualKeyboard = new CppCodeWindowedScratchVirtualKeyboard(_cppCodeViewController, ViewComponent);
            _cppCodeWindowedScratchVirtualKeyboard?.OnCreate();
            _codeCommonController = new CodeCommonController(_cppCodeViewController, ViewComponent);
            _codeCommonController?.OnCreate();
            // Attached last, once every other sub-controller exists.
            _cppCodeViewController.codeCommonController = _codeCommonController;
        }

        /// <summary>
        /// Fetches the app proxy, marks the popup visible, and registers every sub-controller with
        /// the same args. Lock-screen click areas are registered only after that, so the main
        /// controller has completed its own OnRegister before its clickable objects are collected.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            IsVisible = true;

            _cppCodeViewController?.OnRegister(args);
            _commonMissionController?.OnRegister(args);
            _commonTerminalController?.OnRegister(args);
            _commonTitleBarController?.OnRegister(args);
            _codeCommonCommonItemPage?.OnRegister(args);
            _virtualKeyboard?.OnRegister(args);
            _cppCodeIdeSoftTeacherTitleBar?.OnRegister(args);
            _cppCodeWindowedScratchVirtualKeyboard?.OnRegister(args);
            _codeCommonController?.OnRegister(args);

            // The areas are keyed by MediatorName, and OnRemove removes them with the same key.
            PopupLockNodeMediator.AddClickAreas(MediatorName, _cppCodeViewController.GetLockViewClickObjects());
            // In sub-window mode the shared sub-window background is hidden while this popup is
            // shown; OnRemove shows it again.
            if (UIModule.IsSubWindowMode)
            {
                UIModule.SetSubWindowBGVisible(false);
            }
        }

        /// <summary>
        /// Removes the lock-screen click areas before tearing down the sub-controllers. It then
        /// clears the visibility flag, restores the sub-window background, and cancels this
        /// instance's timers.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
            _cppCodeViewController?.OnRemove();
            _commonMissionController?.OnRemove();
            _commonTerminalController?.OnRemove();
            _commonTitleBarController?.OnRemove();
            _codeCommonCommonItemPage?.OnRemove();
            _virtualKeyboard?.OnRemove();
            _cppCodeIdeSoftTeacherTitleBar?.OnRemove();
            _cppCodeWindowedScratchVirtualKeyboard?.OnRemove();
            _codeCommonController?.OnRemove();
            
            IsVisible = false;
            
            if (UIModule.IsSubWindowMode)
            {
                UIModule.SetSubWindowBGVisible(true);
            }
            // Cancels any pending GuideIfClickWrong callback scheduled by the keyboard guide
            // steps, so it cannot fire after the popup is gone.
            TimerSystem.Instance.ClearAll(this);
        }


        /// <summary>
        /// Notifications handled by this mediator or its sub-controllers. ListNotificationInterests
        /// merges this list with the class view controller's list.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            NotiConst.IDE_QUIT,
            NotiConst.IDE_QUIT_FREECREATION,
            NotiConst.IDE_PROJECT_LOAD_FINISH,
            NotiConst.IDE_TOP_CONTAINER_STATUS,
            NotiConst.IDE_RESULT_WITHOUT_INCENTIVE,
            NotiConst.IDE_RESULT,
            NotiConst.IDE_TIPS_UPDATE,
            NotiConst.IDE_SAVE,
            NotiConst.EVENT_LEAVE_QUESTION,
            NotiConst.EVENT_COMMIT_HOMEWORK,
            NotiConst.EVT_IM_POPUPVIEW_CLOSED,
            NotiConst.EVT_IM_POPUPVIEW_OPEN,
            NotiConst.EVT_BROADCAST_AUDIO,
            NotiConst.EVT_SHOW_HISTORYVIDEO,
            NotiConst.EVT_HISTORYVIDEO_HIDE,
            NotiConst.EVT_ON_JUMP_SCENE_CLOSE,
            NotiConst.EVT_ON_JUMP_SCENE_OPEN,
            NotiConst.CMD_IMG_TXT_MIXED_POPUP,
            NotiConst.EVT_ON_POPUP_TASK_CLOSE,
            NotiConst.EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN,
            NotiConst.EVT_ON_IM_AUDIO_PLAY,
            NotiConst.EVENT_BEGIN_CONNECTMICROPHONE,
            NotiConst.EVT_AUDIO_PLAYED,
            NotiConst.EVT_POPUP_VIDEO_VIEW_OPEN,
            NotiConst.EVT_POPUP_VIDEO_VIEW_CLOSED,
            NotiConst.EVT_IM_RECORD_BEGIN,
            NotiConst.EVT_IM_RECORD_END,
            NotiConst.EVT_POPUP_MSGBOX_OPEN,
            NotiConst.EVT_POPUP_MSGBOX_CLOSE,
            NotiConst.EVT_VIDEO_PLAYED,
            NotiConst.over_broadAudio,
            NotiConst.EVT_HIDE_SCRATCH_MORTON_POPUP,
            NotiConst.EVT_AUDIO_STOPPED,
            NotiConst.EVT_ADDBROADCAST_AUDIO,
            NotiConst.EVT_PROMPT_IMAGE_VIEW_CLOSED,
            NotiConst.EVT_PROMPT_AUDIO_VIEW_CLOSED,
            NotiConst.EVT_EXIT_CLASSROOM,
            NotiConst.EVENT_FREE_CREATION_REUPLOAD,
            NotiConst.EVT_PROMPT_TIP_COUNT,
            NotiConst.ESCAPEKEYDOWN,
            NotiConst.PROJECT_PROMPT_REQUESTED,
            NotiConst.EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE,
            NotiConst.EVT_VIDEO_TIPS_CHANGED,
            NotiConst.NOTIFY_HARDWARE_DOWNLOAD_SUCCESS,
            NotiConst.APP_RESUME,
            NotiConst.EVT_POPUP_WINDOW_SHOW,
            NotiConst.EVT_POPUP_WINDOW_HIDE,
            NotiConst.SHOW_HINT,
            NotiConst.EVT_SHOW_DRAVILIX_KEYBOARD_TIP,
            NotiConst.EVT_CHANGE_KEYBOARD_SETTING,
            NotiConst.EVT_WEB_IDE_SHOW_HINT,
            NotiConst.EVT_MAGIC_PYTHON_NOTICE_RESULT,
            NotiConst.EVT_IDE_ENTERED,
            NotiConst.EVT_UPDATE_SOFT_THEME,
            NotiConst.EVT_UPDATE_KEYBOARD_TYPE,
            NotiConst.STAGE_INPUT_FIELD_FOCUS_UPDATE,
            NotiConst.ANSWER_INPUT_FIELD_FOCUS_UPDATE,
            NotiConst.EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION,
            NotiConst.EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK,
            NotiConst.EVT_FILE_TREE_ITEM_DOUBLE_CLICKED,
            NotiConst.EVT_HIDE_POPUP_LOADING,
            NotiConst.EVT_RENAME_FILE_END,
            NotiConst.EVT_DELETE_FILE,
            NotiConst.EVT_PYTHON_FOLDER_STATE_CHANGE,
            NotiConst.EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK,
            NotiConst.EVT_UPDATE_KEYBOARD_STATE,
            NotiConst.EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW,
            NotiConst.EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE,
            NotiConst.EVT_PYTHON_SOFT_CLOSE_RESTART_MSG,
            NotiConst.EVT_PYTHON_SOFT_TUTORIAL_END,
            NotiConst.EVT_PYTHON_SOFT_STOP_RUN,
            NotiConst.EVT_PYTHON_SOFT_IDE_WEB_LOADED,
            NotiConst.EVT_PYTHON_SOFT_CLASSVIEW_INITED,
            NotiConst.EVT_PYTHON_GUTTER_WIDTH,
            NotiConst.EVT_UPDATE_TERMINAL_KEYBOARD_INPUT,
            NotiConst.EVT_PYTHON_IDE_FOCUS,
            NotiConst.EVT_PYTHON_IDE_RENAME_START,
            NotiConst.EVT_WEB_CAPTURE_FINISH,
            NotiConst.PYTHON_IDE_DESTROY,
            NotiConst.EVT_PYTHON_IDE_GET_VARIABLE,
            NotiConst.EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD,
            NotiConst.EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD,
            NotiConst.EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT,
            NotiConst.EVT_JS_CPP_POST_UNITY_FUNC,
            NotiConst.EVT_JS_ERROR_LOG,
            NotiConst.EVT_WEB_SERVER_CHANGE_PORT,
            NotiConst.EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT,
            NotiConst.EVT_LIVE_COURSE_JUMP_TO_SCENE,
            NotiConst.EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END,
            NotiConst.EVT_LIVE_COURSE_QUIZ_STATE_CHANGE,
            NotiConst.EVT_LIVE_COURSE_START_PREVIEW,
            NotiConst.EVT_LIVE_COURSE_STOP_PREVIEW,

            NotiConst.EVT_GENE_GUIDE_COMPLETE_STEP,
            NotiConst.EVT_GENE_GUIDE_NEXT_STEP,
            NotiConst.EVT_GENE_GUIDE_START,
            NotiConst.EVT_GENE_GUIDE_FORCE_STOP,
            NotiConst.EVT_IDE_LAYER_BOTTOM,
            NotiConst.EVT_IDE_LAYER_TOP,
            NotiConst.EVT_PYTHON_QUICK_INPUT_VIEW_SHOW,
            NotiConst.CMD_IDE_READY,
            NotiConst.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE,
            NotiConst.EVT_PYTHON_IDE_NO_FOCUS,
            NotiConst.EVT_IDE_TASK_TARETWEB_SIZE,
            
            NotiConst.CMD_LOCK_SCREEN,
            NotiConst.CMD_SHOW_MISSION_WEB,
            NotiConst.EVT_RULE_ACTION,
            NotiConst.EVT_WEB_END_CAPTURE_FINISH,
            
            NotiConst.EVENT_END_CONNECTMICROPHONE,
            NotiConst.EVT_WALKIETALKIE_STOP
        };

        /// <summary>
        /// Merges the static list with ClassViewController's list and removes duplicates while
        /// keeping first-seen order. For example, a name present in both lists appears once, at its
        /// position in the static list.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            List<string> listNotificationInterests = new List<string>();
            listNotificationInterests.AddRange(notificationInterests);
            listNotificationInterests.AddRange(ClassViewController.ListNotificationInterests());
            List<string> retList = new List<string>();
            foreach (var v in listNotificationInterests)
            {
                if (!retList.Contains(v))
                {
                    retList.Add(v);
                }
            }

            return retList.ToArray();
        }

        /// <summary>
        /// Every sub-controller except the windowed scratch keyboard receives the notification
        /// first, in a fixed order. After that, the mediator handles lock-screen and guide
        /// notifications itself.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            _cppCodeViewController?.HandleNotification(notification);
            _commonMissionController?.HandleNotification(notification);
            _commonTerminalController?.HandleNotification(notification);
            _commonTitleBarController?.HandleNotification(notification);
            _codeCommonCommonItemPage?.HandleNotification(notification);
            _virtualKeyboard?.HandleNotification(notification);
            _cppCodeIdeSoftTeacherTitleBar?.HandleNotification(notification);
            _codeCommonController?.HandleNotification(notification);
            
            switch (notification.Name)
            {
                // Stops running code only when the course proxy reports the screen as locked. An
                // unlock does nothing here.
                case NotiConst.CMD_LOCK_SCREEN:
                {
                    var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                    if (courseProxy.lockScreenData.LockScreen)
                    {
                        _cppCodeViewController?.StopRun(true);
                    }
                }
                    break;
                case NotiConst.EVT_GENE_GUIDE_COMPLETE_STEP:
                {
                    // Completion notifications from other guide types are ignored. curGuideType is
                    // set in the EVT_GENE_GUIDE_START case.
                    if (_appProxy.curGuideType == GeneGuideType.IDE)
                    {
                        var completeStep = (GeneGuideStep)notification.Body;
                        HandleGeneGuideComplete(completeStep);
                    }
                }
                    break;
                case NotiConst.EVT_GENE_GUIDE_NEXT_STEP:
                {
                    var guideStep = (GeneGuideStep)notification.Body;
                    // This range check depends on the three ClickKeyboardNWhenNoInput values being
                    // contiguous in the enum. When such a step arrives, the pending wrong-click
                    // timer is cancelled.
                    if (guideStep.stepType >= GeneGuideStep.GeneGuideStepType.ClickKeyboard1WhenNoInput && guideStep.stepType <= GeneGuideStep.GeneGuideStepType.ClickKeyboard3WhenNoInput)
                    {
                        TimerSystem.Instance.ClearAll(this);
                    }
                }
                    break;
                case NotiConst.EVT_GENE_GUIDE_FORCE_STOP:
                {
                    // Gives the browser its input back and clears the editor mask that
                    // StartIDEGuide set.
                    ResetGuideIDEState();
                }
                    break;
                case NotiConst.EVT_PYTHON_SOFT_IDE_WEB_LOADED:
                {
                    //web加载v完成之后，再通知开始强制引导
                    var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                    // The IDE guide starts only after the web IDE has loaded and only if the
                    // course flags it. The start notification carries GeneGuideType.IDE and is
                    // handled by the case below.
                    if (courseProxy.willEnterIDEGuide)
                    {
                        Facade.SendNotification(NotiConst.EVT_GENE_GUIDE_START,GeneGuideType.IDE);
                    }
                }
                    break;
                case NotiConst.EVT_GENE_GUIDE_START:
                {
                    // Records the guide type before starting, so that later completion
                    // notifications pass the IDE check above.
                    var guideType = (GeneGuideType)notification.Body;
                    _appProxy.curGuideType = guideType;
                    if (guideType == GeneGuideType.IDE)
                    {
                        StartIDEGuide();
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Opens the guide panel and sends the first step, which highlights the mission view and
        /// finishes when its audio ends. It then masks the editor through JavaScript and blocks
        /// browser input. ResetGuideIDEState undoes both steps.
        /// </summary>
        private void StartIDEGuide()
        {
            Log.Info("[guide] start ide guide");
            Facade.ShowWindowAsync("PopupGeneGuidePanel.Common");
            
            var guideStep = new GeneGuideStep();
            guideStep.stepType = GeneGuideStep.GeneGuideStepType.ShowTask;
            // Local (0,0) converted to global coordinates gives the mission view's top-left corner
            // on screen.
            guideStep.showPos = _missionView.LocalToGlobal(Vector2.zero);
            guideStep.showArea = _missionView.size;
            guideStep.cornerRadius = 0;
            guideStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
            SendNotification(NotiConst.EVT_GENE_GUIDE_NEXT_STEP, guideStep);
            _cppCodeViewController.IdeBrowser?.EvaluateJavaScript("window.SetEditorMask(\"1\", \"0\")", (data) =>
            {
            });
            _cppCodeViewController.IdeBrowser?.EnableBrowserInput(false);
        }

        /// <summary>
        /// Builds the next step from the one just completed. The default type is the completed type
        /// plus one, and the default finish is a click on the hole. Each case then overrides the
        /// position, area, finish type or timers. Because the next type comes from enum arithmetic,
        /// the guide step enum order must match the walkthrough order.
        /// </summary>
        private void HandleGeneGuideComplete(GeneGuideStep completeStep)
        {
            Log.Info("PopupCppCodeIDEMediator HandleGeneGuideComplete: " + completeStep.stepType.ToString());
            var nextStep = new GeneGuideStep();
            nextStep.stepType = completeStep.stepType + 1;
            nextStep.finishType = GeneGuideStep.StepFinishType.ClickHole;
            // May be null. The keyboard cases then send the next step without setting a position
            // or area.
            var quickInput = _cppCodeViewController?.GetQuickInput();
            switch (completeStep.stepType)
            {
                case GeneGuideStep.GeneGuideStepType.ShowTask:
                {
                    // Fallback rectangle, used when the JavaScript call returns empty data.
                    nextStep.showPos = new Vector2(550,350);
                    nextStep.showArea = new Vector2(200,100);
                    // This callback sends nextStep itself. The shared send at the end of the
                    // method is skipped only when the next type is ClickCodeArea.
                    _cppCodeViewController.IdeBrowser?.EvaluateJavaScript("window.GetEditableRangeBounds(\"0\")", (data) =>
                    {
                        Log.Info("[guide] GetEditableRangeBounds= " + data);
                        if (!string.IsNullOrEmpty(data))
                        {
                            var webData = JsonMapper.ToObject(data);
                            var webImg = CommonWebIdeUtil.cppBroswerImg;
                            float x = webData.ReadFloat("x");
                            float y = webData.ReadFloat("y");
                            float width = webData.ReadFloat("width");
                            float height = webData.ReadFloat("height");
                            // The returned x, y, width and height are treated as fractions of the
                            // browser image's size. For example, on a 1000x600 image with pivot
                            // 0.5, x=0.2 and y=0.1 give oriX=200 and oriY=60. The local position
                            // is then (200-500, 60-300) = (-300, -240). A width of 0.3 and height
                            // of 0.2 give an area of (300, 120).
                            float oriX = webImg.width * x;
                            float oriY = webImg.height * y;
                            Log.Info($"[guide] x={x}, y={y}, width={width}, height={height} webImg.width={webImg.width} webImg.height={webImg.height}");
                            var localPos = new UnityEngine.Vector2(oriX - webImg.width * webImg.pivotX, oriY - webImg.height * webImg.pivotY);
                            nextStep.showPos = webImg.LocalToGlobal(localPos);
                            nextStep.showArea = new UnityEngine.Vector2(width * webImg.width, height * webImg.height);
                        }
                        SendNotification(NotiConst.EVT_GENE_GUIDE_NEXT_STEP, nextStep);

                    });
                }
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickCodeArea:
                {
                    _cppCodeViewController.IdeBrowser?.EvaluateJavaScript("window.FocusFirstEditableRange()", (data) =>
                    {
                    });
                    _cppCodeViewController.IdeBrowser?.EvaluateJavaScript("window.SetEditorMask(\"1\", \"0\")", (data) =>
                    {
                    });
                    // After the code area is clicked, the first editable range is focused and the
                    // mask is reapplied. The next step covers the whole screen from the origin and
                    // finishes when its audio ends.
                    nextStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
                    nextStep.showPos = Vector2.zero;
                    nextStep.showArea = GRoot.inst.size;
                }
                    break;
                case GeneGuideStep.GeneGuideStepType.ShowCursor:
                {
                    if (quickInput != null)
                    {
                        // Rounded highlight on the quick-input button. This step finishes on a
                        // notification rather than a hole click.
                        nextStep.cornerRadius = 40;
                        nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                        nextStep.showPos = quickInput.RootBtnQuickInput.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = quickInput.RootBtnQuickInput.size;
                    }
                }
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickKeyboardEntry:
                {
                    nextStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
                    if (quickInput != null)
                    {
                        nextStep.showPos = quickInput.QuickInputView.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = quickInput.QuickInputView.size;
                    }
                }
                    break;
                case GeneGuideStep.GeneGuideStepType.ShowKeyboard:
                {
                    nextStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
                    if (quickInput != null)
                    {
                        // Starts the keyboard's blink before it is highlighted.
                        quickInput.PlayBlink();
                        nextStep.showPos = quickInput.QuickInputView.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = quickInput.QuickInputView.size;
                    }
                }
                    break;
                case GeneGuideStep.GeneGuideStepType.ShowKeyboardBlink:
                {
                    nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                    if (quickInput != null)
                    {
                        // ClearAll followed by TimeOnce keeps exactly one wrong-click timer
                        // pending. curGuideStep tells the quick input which key press it should
                        // expect next.
                        TimerSystem.Instance.ClearAll(this);
                        TimerSystem.Instance.TimeOnce(this,waitClickKeyboardTime, quickInput.GuideIfClickWrong);
                        quickInput.curGuideStep = GeneGuideStep.GeneGuideStepType.ClickKeyboard1;
                        nextStep.showPos = quickInput.QuickInputView.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = quickInput.QuickInputView.size;
                        nextStep.needWaitAudio = false;
                        // The "guide_block_area" child is optional; a block area is added to the
                        // step only when that child exists.
                        var blockArea = quickInput.QuickInputView.GetChild("guide_block_area");
                        if (blockArea != null)
                        {
                            nextStep.blockArea = new GeneGuideStep.GeneBlockAreaInfo();
                            nextStep.blockArea.pos = blockArea.LocalToGlobal(Vector2.zero);
                            nextStep.blockArea.size = blockArea.size;
                        }
                    }
                }
                    break;
                // The plain step and its WhenNoInput variant are handled the same way.
                // nextStep.stepType is still the completed value plus one.
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard1:
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard1WhenNoInput:
                {
                    nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                    if (quickInput != null)
                    {
                        TimerSystem.Instance.ClearAll(this);
                        TimerSystem.Instance.TimeOnce(this,waitClickKeyboardTime, quickInput.GuideIfClickWrong);
                        quickInput.curGuideStep = GeneGuideStep.GeneGuideStepType.ClickKeyboard2;
                        nextStep.showPos = quickInput.QuickInputView.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = quickInput.QuickInputView.size;
                        nextStep.needWaitAudio = false;
                        var blockArea = quickInput.QuickInputView.GetChild("guide_block_area");
                        if (blockArea != null)
                        {
                            nextStep.blockArea = new GeneGuideStep.GeneBlockAreaInfo();
                            nextStep.blockArea.pos = blockArea.LocalToGlobal(Vector2.zero);
                            nextStep.blockArea.size = blockArea.size;
                        }
                    }
                }
                    break;
                // Same handling as the previous keyboard step, but needWaitAudio is not assigned
                // here.
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard2:
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard2WhenNoInput:
                {
                    nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                    if (quickInput != null)
                    {
                        TimerSystem.Instance.ClearAll(this);
                        TimerSystem.Instance.TimeOnce(this, waitClickKeyboardTime, quickInput.GuideIfClickWrong);
                        quickInput.curGuideStep = GeneGuideStep.GeneGuideStepType.ClickKeyboard3;
                        nextStep.showPos = quickInput.QuickInputView.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = quickInput.QuickInputView.size;
                        var blockArea = quickInput.QuickInputView.GetChild("guide_block_area");
                        if (blockArea != null)
                        {
                            nextStep.blockArea = new GeneGuideStep.GeneBlockAreaInfo();
                            nextStep.blockArea.pos = blockArea.LocalToGlobal(Vector2.zero);
                            nextStep.blockArea.size = blockArea.size;
                        }
                    }
                }
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard3:
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard3WhenNoInput:
                {
                    // Last key: the timer is cancelled without being restarted. The computed next
                    // type is replaced with ClickRunButton, and the "btn_run" child of the
                    // keyboard view is highlighted.
                    if (quickInput != null)
                    {
                        TimerSystem.Instance.ClearAll(this);
                        nextStep.cornerRadius = 40;
                        nextStep.stepType = GeneGuideStep.GeneGuideStepType.ClickRunButton;
                        quickInput.curGuideStep = GeneGuideStep.GeneGuideStepType.ClickRunButton;
                        var runBtn = quickInput.QuickInputView.GetChild("btn_run");
                        nextStep.showPos = runBtn.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = runBtn.size;
                    }
                }
                    break;
                // The guide ends: browser input and the editor mask are restored and timers are
                // cleared. The shared send below still runs with the completed type plus one.
                case GeneGuideStep.GeneGuideStepType.ClickRunButton:
                {
                    ResetGuideIDEState();
                    TimerSystem.Instance.ClearAll(this);
                }
                    break;
            }
            // ClickCodeArea steps are sent from the asynchronous JavaScript callback instead, once
            // the editable range bounds are known.
            if (nextStep.stepType != GeneGuideStep.GeneGuideStepType.ClickCodeArea)
            {
                SendNotification(NotiConst.EVT_GENE_GUIDE_NEXT_STEP, nextStep);
            }
        }

        /// <summary>
        /// Reverses StartIDEGuide's editor mask and input lock. It is called on a forced stop and
        /// after the run button step.
        /// </summary>
        private void ResetGuideIDEState()
        {
            _cppCodeViewController.IdeBrowser?.EnableBrowserInput(true);
            _cppCodeViewController.IdeBrowser?.EvaluateJavaScript("window.SetEditorMask(\"0\", \"0\")", (data) =>
            {
            });
        }

        /// <summary>
        /// Asks the terminal controller and the main controller to refresh their keyboard input
        /// state.
        /// </summary>
        public void UpdateFairyGUIKeyboardInput(bool keyboardInput)
        {
            _commonTerminalController?.UpdateKeybordInput();
            _cppCodeViewController?.UpdateOJKeyboardInput();
        }
    }
}
