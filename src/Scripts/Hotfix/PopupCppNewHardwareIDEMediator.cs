/*
 * Builds the full-screen hardware C++ IDE popup out of one central view controller plus several
 * sub-controllers, each constructed around that controller and/or the shared popup view, and
 * relays PureMVC lifecycle calls and notifications to them. OnCreate must run first: it constructs
 * and wires the controllers and publishes the view and view controller through static fields of
 * PopupCppNewCodeIDEMediator. OnRegister sets the global IDE flags, forwards its args and
 * registers lock click areas; OnRemove tears the controllers down and resets those flags.
 * UIUtil.isNewCppIDE, IsVisible and AppProxy.CppIdeType are shared state read outside this class.
 */
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupCppNewHardwareCodeIDE.CppNewIDE")]
    public class PopupCppNewHardwareIDEMediator : VeryMediator, ICodeIdeMediator
    {
        /// <summary>
        /// Also the key for PopupLockNodeMediator click areas, so registering and removing them
        /// must use this same name.
        /// </summary>
        public override string MediatorName => "PopupCppNewHardwareIDEMediator";

        /// <summary>
        /// Central controller; most sub-controllers receive it in their constructor, so it has to
        /// exist before any of them.
        /// </summary>
        private CppNewHardwareViewController _cppCodeViewController;
        /// <summary>
        /// Declared as the common mission type but holds the hardware-specific
        /// CppNewCodeHardwarCommonMission created in OnCreate.
        /// </summary>
        private CppNewCodeCommonMission _commonMissionController;
        /// <summary>
        /// Holds the hardware-specific CppNewCodeHardwareCommonTerminal created in OnCreate.
        /// </summary>
        private CppNewCodeCommonTerminal _commonTerminalController;
        private CppNewCodeCommonTitleBar _commonTitleBarController;
        private CppNewCodeCommonCodeCommonItemPage _codeCommonCommonItemPage;
        private CppNewCodeVirtualKeybard _virtualKeyboard;
        private CppNewCodeIDESoftTeacherTitleBar _cppCodeIdeSoftTeacherTitleBar;
        private CppNewCodeWindowedScratchVirtualKeyboard _cppCodeWindowedScratchVirtualKeyboard;
        private CodeCommonController _codeCommonController;
        private AppProxy _appProxy;
        /// <summary>
        /// Static, so it can be read without a mediator instance; true from OnRegister until
        /// OnRemove.
        /// </summary>
        public static bool IsVisible = false;

        public FairyGUI.GComponent ViewCom { get; set; }

        /// <summary>
        /// Exposes the view controller through the interface; stays null until OnCreate has run.
        /// </summary>
        public ICodeIdeViewController ViewController { get { return _cppCodeViewController;} }

        // Notification constants
        private static readonly string[] notificationInterests = {
             "IDE_QUIT",
            "IDE_QUIT_FREECREATION",
            "IDE_PROJECT_LOAD_FINISH",
            "IDE_TOP_CONTAINER_STATUS",
            "IDE_RESULT_WITHOUT_INCENTIVE",
            "IDE_RESULT",
            "IDE_TIPS_UPDATE",
            "IDE_SAVE",
            "EVENT_LEAVE_QUESTION",
            "EVENT_COMMIT_HOMEWORK",
            "EVT_IM_POPUPVIEW_CLOSED",
            "EVT_IM_POPUPVIEW_OPEN",
            "EVT_BROADCAST_AUDIO",
            "EVT_SHOW_HISTORYVIDEO",
            "EVT_HISTORYVIDEO_HIDE",
            "EVT_ON_JUMP_SCENE_CLOSE",
            "EVT_ON_JUMP_SCENE_OPEN",
            "CMD_IMG_TXT_MIXED_POPUP",
            "EVT_ON_POPUP_TASK_CLOSE",
            "EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN",
            "EVT_ON_IM_AUDIO_PLAY",
            "EVENT_BEGIN_CONNECTMICROPHONE",
            "EVT_AUDIO_PLAYED",
            "EVT_POPUP_VIDEO_VIEW_OPEN",
            "EVT_POPUP_VIDEO_VIEW_CLOSED",
            "EVT_IM_RECORD_BEGIN",
            "EVT_IM_RECORD_END",
            "EVT_POPUP_MSGBOX_OPEN",
            "EVT_POPUP_MSGBOX_CLOSE",
            "EVT_VIDEO_PLAYED",
            "over_broadAudio",
            "EVT_HIDE_SCRATCH_MORTON_POPUP",
            "EVT_AUDIO_STOPPED",
            "EVT_ADDBROADCAST_AUDIO",
            "EVT_PROMPT_IMAGE_VIEW_CLOSED",
            "EVT_PROMPT_AUDIO_VIEW_CLOSED",
            "EVT_EXIT_CLASSROOM",
            "EVENT_FREE_CREATION_REUPLOAD",
            "EVT_PROMPT_TIP_COUNT",
            "ESCAPEKEYDOWN",
            "PROJECT_PROMPT_REQUESTED",
            "EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE",
            "EVT_VIDEO_TIPS_CHANGED",
            "NOTIFY_HARDWARE_DOWNLOAD_SUCCESS",
            "APP_RESUME",
            "EVT_POPUP_WINDOW_SHOW",
            "EVT_POPUP_WINDOW_HIDE",
            "SHOW_HINT",
            "EVT_SHOW_DRAVILIX_KEYBOARD_TIP",
            "EVT_CHANGE_KEYBOARD_SETTING",
            "EVT_WEB_IDE_SHOW_HINT",
            "EVT_MAGIC_PYTHON_NOTICE_RESULT",
            "EVT_IDE_ENTERED",
            "EVT_UPDATE_SOFT_THEME",
            "EVT_UPDATE_KEYBOARD_TYPE",
            "STAGE_INPUT_FIELD_FOCUS_UPDATE",
            "ANSWER_INPUT_FIELD_FOCUS_UPDATE",
            "EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION",
            "EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK",
            "EVT_FILE_TREE_ITEM_DOUBLE_CLICKED",
            "EVT_HIDE_POPUP_LOADING",
            "EVT_RENAME_FILE_END",
            "EVT_DELETE_FILE",
            "EVT_PYTHON_FOLDER_STATE_CHANGE",
            "EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK",
            "EVT_UPDATE_KEYBOARD_STATE",
            "EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW",
            "EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE",
            "EVT_PYTHON_SOFT_CLOSE_RESTART_MSG",
            "EVT_PYTHON_SOFT_TUTORIAL_END",
            "EVT_PYTHON_SOFT_STOP_RUN",
            "EVT_PYTHON_SOFT_IDE_WEB_LOADED",
            "EVT_PYTHON_SOFT_CLASSVIEW_INITED",
            "EVT_PYTHON_GUTTER_WIDTH",
            "EVT_UPDATE_TERMINAL_KEYBOARD_INPUT",
            "EVT_PYTHON_IDE_FOCUS",
            "EVT_PYTHON_IDE_RENAME_START",
            "EVT_WEB_CAPTURE_FINISH",
            "PYTHON_IDE_DESTROY",
            "EVT_PYTHON_IDE_GET_VARIABLE",
            "EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD",
            "EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD",
            "EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT",
            "EVT_JS_CPP_POST_UNITY_FUNC",
            "EVT_JS_ERROR_LOG",
            "EVT_WEB_SERVER_CHANGE_PORT",
            "EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT",
            "EVT_LIVE_COURSE_JUMP_TO_SCENE",
            "EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END",
            "EVT_LIVE_COURSE_QUIZ_STATE_CHANGE",
            "EVT_LIVE_COURSE_START_PREVIEW",
            "EVT_LIVE_COURSE_STOP_PREVIEW",
            "EVT_IDE_LAYER_BOTTOM",
            "EVT_IDE_LAYER_TOP",
            "EVT_PYTHON_QUICK_INPUT_VIEW_SHOW",
            "CMD_IDE_READY",
            "EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE",
            "EVT_PYTHON_IDE_NO_FOCUS",
            "EVT_IDE_TASK_TARETWEB_SIZE",
            "EVT_CPP_OJ_JUDGE_COMPLETE",
            "EVT_WEB_SIZE_CHANGE",
            "EVT_CODE_JS_EXECUTE_FINISH",
            "EVT_CPP_SCRATCH_RUN_RESULT",
            "STAGE_INPUT_FIELD_FOCUS_UPDATE_FALSE",
            "EVT_IDE_DRAG_MOBILE_END",
            "EVT_WEB_END_CAPTURE_FINISH",
            "EVT_CPP_OJ_RUN_RETRY",
            "CMD_SHOW_MISSION_WEB",
            "EVT_CHANGE_IDE_FRONT_SIZE",
            "EVT_WEB_SIZE_CHANGE_TWEEN_END",
            "EVT_PYTHON_QUICK_INPUT_INSERT_CODE",
            "EVT_CPP_ERROR_TRANSLATE",
            "APP_STATE_PAUSE",
            "EVT_INIT_PROMPT",
            "CMD_MISSION_READY",
            "EVT_DOG_REFRESH_FACE_INPUT_STATE",
            "EVT_IDE_IDE_REPORT_PRE",
            "EVT_IDE_IDE_REPORT_LATER",
            "EVT_CPP_ERROR_EXPLAIN"
        };
        /// <summary>
        /// Constructs the controllers in dependency order; no controller's OnRegister runs here.
        /// </summary>
        public override void OnCreate()
        {
            // Set again in OnRegister and cleared only in OnRemove.
            UIUtil.isNewCppIDE = true;
            HotLog.LogTrack(MediatorName, "OnCreate");
             // ViewComponent must be a PopupWindow; with any other type the cast yields null and
             // the next property access throws.
             var viewComponent = this.ViewComponent as PopupWindow;
            ViewCom = this.ViewComponent;
            viewComponent.bringToFontOnClick = false;
            viewComponent.onShowAnimation =
                pop =>
                {
                };
            viewComponent.MakeFullScreen();

            // OnRegister and OnRemove dereference _appProxy without a null check, so the AppProxy
            // proxy must already be registered when this mediator is created.
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            // Published on the other mediator's static fields so code that goes through
            // PopupCppNewCodeIDEMediator reaches this hardware view and controller.
            PopupCppNewCodeIDEMediator.StaticViewComponnet = this.ViewComponent;
            _cppCodeViewController = new CppNewHardwareViewController(this.ViewComponent, this);
            // The view controller's OnCreate runs before the mission and common controllers are
            // attached to it, so it cannot rely on them at this point.
            _cppCodeViewController?.OnCreate();
            PopupCppNewCodeIDEMediator.CppNewController = _cppCodeViewController;
            _commonMissionController = new CppNewCodeHardwarCommonMission(_cppCodeViewController, this.ViewComponent);
            _commonMissionController?.OnCreate();
            // Links the mission back into the view controller only after the mission's own
            // OnCreate has finished.
            _cppCodeViewController.CodeCommonMission = _commonMissionController;
            _commonTerminalController = new CppNewCodeHardwareCommonTerminal(_cppCodeViewController, this.ViewComponent);
            _commonTerminalController?.OnCreate();
            _commonTitleBarController = new CppNewCodeCommonTitleBar(this.ViewComponent, this);
            _commonTitleBarController?.OnCreate();
            _codeCommonCommonItemPage = new CppNewCodeCommonCodeCommonItemPage(_cppCodeViewController, this.ViewComponent);
            _codeCommonCommonItemPage?.OnCreate();
            _virtualKeyboard = new CppNewCodeVirtualKeybard(_cppCodeViewController, this.ViewComponent);
            _virtualKeyboard?.OnCreate();
            // Needs the mission controller, which is why the mission is created before the title
            // bars.
            _cppCodeIdeSoftTeacherTitleBar = new CppNewCodeIDESoftTeacherTitleBar(this.ViewComponent, this, _commonMissionController);
            _cppCodeIdeSoftTeacherTitleBar?.OnCreate();
            _cppCodeWindowedScratchVirtualKeyboard = new CppNewCodeWindowedScratchVirtualKeyboard(
                _cppCodeViewController, this.ViewComponent);
            _cppCodeWindowedScratchVirtualKeyboard?.OnCreate();
            _codeCommonController = new CppNewCommonController(_cppCodeViewController, this.ViewComponent);
            _codeCommonController?.OnCreate();
            // Attached last, after its OnCreate, completing the view controller's references.
            _cppCodeViewController.codeCommonController = _codeCommonController;
        }

        /// <summary>
        /// Called after OnCreate; forwards args to the controllers in the same order they were
        /// created.
        /// </summary>
        public override void OnRegister( object[] args)
        {
            UIUtil.isNewCppIDE = true;
            // Marks the hardware variant as the active C++ IDE; OnRemove resets it to None.
            _appProxy.CppIdeType = CppIDEType.CppNewHard;
            HotLog.LogTrack(MediatorName, "OnRegister");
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

            // The click areas come from the view controller, so its OnRegister runs before they
            // are collected.
            PopupLockNodeMediator.AddClickAreas(MediatorName, _cppCodeViewController.GetLockViewClickObjects());
            // In sub-window mode the background is hidden while this IDE is shown and made visible
            // again in OnRemove.
            if (UIModule.IsSubWindowMode)
            {
                UIModule.SetSubWindowBGVisible(false);
            }
        }

        /// <summary>
        /// Undoes OnRegister: the view controller is removed first, then the lock click areas, then
        /// the other controllers in creation order, and finally the global flags are reset.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            _cppCodeViewController?.OnRemove();
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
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
            // Cleared last, after every controller's OnRemove has run.
            UIUtil.isNewCppIDE = false;
            _appProxy.CppIdeType = CppIDEType.None;
        }

        /// <summary>
        /// Merges this class's static list with ClassViewController's and drops duplicates while
        /// keeping first-occurrence order; for example a name present in both lists appears once,
        /// at its position in the static list.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            var notificationInterests = new List<string> ();
            // The qualified name reaches the static array that the local list above shadows.
            notificationInterests.AddRange(PopupCppNewHardwareIDEMediator.notificationInterests);
            notificationInterests.AddRange(ClassViewController.ListNotificationInterests());
            var _notificationInterests = new List<string>();

            foreach (var item in notificationInterests)
            {
                // Linear Contains keeps the original order, unlike a set-based filter.
                if (!_notificationInterests.Contains(item))
                {
                    _notificationInterests.Add(item);
                }
            }

            return _notificationInterests.ToArray();
        }

        /// <summary>
        /// Passes each incoming notification unchanged to the controllers in a fixed order; the
        /// null-conditional calls skip controllers that have not been created.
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
        }

        /// <summary>
        /// Asks the terminal controller to refresh its keyboard input state; does nothing while the
        /// terminal controller is null.
        /// </summary>
        public void UpdateFairyGUIKeyboardInput(bool keyboardInput)
        {
            _commonTerminalController?.UpdateKeybordInput();
        }
    }
}
