/*
 * Mediator for the new C++ code IDE popup. It builds one central CppNewCodeViewController plus
 * sub-controllers for the mission panel, terminal, title bars, item page, keyboards and common
 * logic, then forwards lifecycle calls and notifications to them. OnCreate must run before
 * OnRegister, since it builds the controllers and fetches the AppProxy that OnRegister writes.
 * Static fields publish visibility, the view component and the central controller to other code.
 * UIUtil.isNewCppIDE and AppProxy.CppIdeType are set while the popup is registered and reset on
 * removal.
 */
using System.Collections.Generic;
using FairyGUI; 
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupCppNewCodeIDE.CppNewIDE", 0)]
    public class PopupCppNewCodeIDEMediator : VeryMediator, ICodeIdeMediator
    {
        /// <summary>
        /// Set to true in OnRegister and false in OnRemove. It is static, so all instances share
        /// it.
        /// </summary>
        public static bool IsVisible = false;

        /// <summary>
        /// Set to the view component in OnCreate. The screen size properties below measure against
        /// it.
        /// </summary>
        public static GComponent StaticViewComponnet = null;
        /******************* Mediator Properties *******************/

        #region Mediator Properties

        public GComponent ViewCom { get; set; }

        public override string MediatorName
        {
            get { return "PopupCppNewCodeIDEMediator"; }
        }

        /// <summary>
        /// Exposes the central controller through the ICodeIdeMediator interface. It is null until
        /// OnCreate has run.
        /// </summary>
        public ICodeIdeViewController ViewController
        {
            get { return _cppCodeViewController; }
        }
        #endregion

        /// <summary>
        /// Falls back to the Unity screen size before any view is created. Otherwise it is width
        /// minus x: a 1920 wide view at x 0 gives 1920, and at x 100 gives 1820.
        /// </summary>
        public static int FairyGuiScreenWidth =>
            StaticViewComponnet == null ? UnityEngine.Screen.width : (int) (StaticViewComponnet.width - StaticViewComponnet.x);
        
        public static int FairyGuiScreenHeight =>
            StaticViewComponnet == null ? UnityEngine.Screen.height : (int) (StaticViewComponnet.height - StaticViewComponnet.y);

        /// <summary>
        /// Notifications this IDE listens for. ListNotificationInterests merges them with
        /// ClassViewController's list and drops duplicates, so a name that appears in both is
        /// registered once.
        /// </summary>
        private static readonly string[] notificationInterests = new []
        {
            "IDE_QUIT",
            NotificationConst.IDE_QUIT_FREECREATION,
            "IDE_PROJECT_LOAD_FINISH",
            "IDE_TOP_CONTAINER_STATUS",
            "IDE_RESULT_WITHOUT_INCENTIVE",
            "IDE_RESULT",
            "IDE_TIPS_UPDATE",
            "IDE_SAVE",
            NotificationConst.EVENT_LEAVE_QUESTION,
            NotificationConst.EVENT_COMMIT_HOMEWORK,
            "EVT_IM_POPUPVIEW_CLOSED",
            "EVT_IM_POPUPVIEW_OPEN",
            "EVT_BROADCAST_AUDIO",
            "EVT_SHOW_HISTORYVIDEO",
            "EVT_HISTORYVIDEO_HIDE",
            NotificationConst.EVT_ON_JUMP_SCENE_CLOSE,
            NotificationConst.EVT_ON_JUMP_SCENE_OPEN,
            NotificationConst.CMD_IMG_TXT_MIXED_POPUP,
            NotificationConst.EVT_ON_POPUP_TASK_CLOSE,
            NotificationConst.EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN,
            NotificationConst.EVT_ON_IM_AUDIO_PLAY,
            "EVENT_BEGIN_CONNECTMICROPHONE",
            NotificationConst.EVT_AUDIO_PLAYED,
            NotificationConst.EVT_POPUP_VIDEO_VIEW_OPEN,
            NotificationConst.EVT_POPUP_VIDEO_VIEW_CLOSED,
            NotificationConst.EVT_IM_RECORD_BEGIN,
            NotificationConst.EVT_IM_RECORD_END,
            "EVT_POPUP_MSGBOX_OPEN",
            "EVT_POPUP_MSGBOX_CLOSE",
            NotificationConst.EVT_VIDEO_PLAYED,
            NotificationConst.over_broadAudio,
            NotificationConst.EVT_HIDE_SCRATCH_MORTON_POPUP,
            NotificationConst.EVT_AUDIO_STOPPED,
            NotificationConst.EVT_ADDBROADCAST_AUDIO,
            NotificationConst.EVT_PROMPT_IMAGE_VIEW_CLOSED,
            NotificationConst.EVT_PROMPT_AUDIO_VIEW_CLOSED,
            "EVT_EXIT_CLASSROOM",
            "EVENT_FREE_CREATION_REUPLOAD",
            NotificationConst.EVT_PROMPT_TIP_COUNT,
            "ESCAPEKEYDOWN",
            "PROJECT_PROMPT_REQUESTED",
            NotificationConst.EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE,
            NotificationConst.EVT_VIDEO_TIPS_CHANGED,
            NotificationConst.NOTIFY_HARDWARE_DOWNLOAD_SUCCESS,
            NotificationConst.APP_RESUME,
            NotificationConst.EVT_POPUP_WINDOW_SHOW,
            NotificationConst.EVT_POPUP_WINDOW_HIDE,
            
            "SHOW_HINT",
            NotificationConst.EVT_SHOW_DRAVILIX_KEYBOARD_TIP,
            NotificationConst.EVT_CHANGE_KEYBOARD_SETTING,
            NotificationConst.EVT_WEB_IDE_SHOW_HINT,
            NotificationConst.EVT_MAGIC_PYTHON_NOTICE_RESULT,
            NotificationConst.EVT_IDE_ENTERED,
            NotificationConst.EVT_UPDATE_SOFT_THEME,
            NotificationConst.EVT_UPDATE_KEYBOARD_TYPE,
            NotificationConst.STAGE_INPUT_FIELD_FOCUS_UPDATE,
            NotificationConst.ANSWER_INPUT_FIELD_FOCUS_UPDATE,
            NotificationConst.EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION,
            NotificationConst.EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK,
            NotificationConst.EVT_FILE_TREE_ITEM_DOUBLE_CLICKED,
            NotificationConst.EVT_HIDE_POPUP_LOADING,
            NotificationConst.EVT_RENAME_FILE_END,
            NotificationConst.EVT_DELETE_FILE,
            NotificationConst.EVT_PYTHON_FOLDER_STATE_CHANGE,
            NotificationConst.EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK,
            NotificationConst.EVT_UPDATE_KEYBOARD_STATE,
            NotificationConst.EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW,
            NotificationConst.EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE,
            NotificationConst.EVT_PYTHON_SOFT_CLOSE_RESTART_MSG,
            NotificationConst.EVT_PYTHON_SOFT_TUTORIAL_END,
            NotificationConst.EVT_PYTHON_SOFT_STOP_RUN,
            NotificationConst.EVT_PYTHON_SOFT_IDE_WEB_LOADED,
            NotificationConst.EVT_PYTHON_SOFT_CLASSVIEW_INITED,
            NotificationConst.EVT_PYTHON_GUTTER_WIDTH,
            NotificationConst.EVT_UPDATE_TERMINAL_KEYBOARD_INPUT,
            NotificationConst.EVT_PYTHON_IDE_FOCUS,
            NotificationConst.EVT_PYTHON_IDE_RENAME_START,
            NotificationConst.EVT_WEB_CAPTURE_FINISH,
            NotificationConst.PYTHON_IDE_DESTROY,
            NotificationConst.EVT_PYTHON_IDE_GET_VARIABLE,
            
            NotificationConst.EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD,
            NotificationConst.EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD,
            NotificationConst.EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT,
            NotificationConst.EVT_JS_CPP_POST_UNITY_FUNC,
            NotificationConst.EVT_JS_ERROR_LOG,

            NotificationConst.EVT_WEB_SERVER_CHANGE_PORT,
            
            NotificationConst.EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT,
            NotificationConst.EVT_LIVE_COURSE_JUMP_TO_SCENE,
            NotificationConst.EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END,
            NotificationConst.EVT_LIVE_COURSE_QUIZ_STATE_CHANGE,
            NotificationConst.EVT_LIVE_COURSE_START_PREVIEW,
            NotificationConst.EVT_LIVE_COURSE_STOP_PREVIEW,
            NotificationConst.EVT_IDE_LAYER_BOTTOM,
            NotificationConst.EVT_IDE_LAYER_TOP,
            NotificationConst.EVT_PYTHON_QUICK_INPUT_VIEW_SHOW,
            
            NotificationConst.CMD_IDE_READY,
            NotificationConst.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE,
            NotificationConst.EVT_PYTHON_IDE_NO_FOCUS,

            NotificationConst.EVT_IDE_TASK_TARETWEB_SIZE,
            NotificationConst.EVT_CPP_OJ_JUDGE_COMPLETE,
            NotificationConst.EVT_WEB_SIZE_CHANGE,

            NotificationConst.EVT_CODE_JS_EXECUTE_FINISH,
            NotificationConst.EVT_CPP_SCRATCH_RUN_RESULT,
            NotificationConst.STAGE_INPUT_FIELD_FOCUS_UPDATE_FALSE,
            NotificationConst.EVT_IDE_DRAG_MOBILE_END,
            NotificationConst.EVT_WEB_END_CAPTURE_FINISH,
            NotificationConst.EVT_CPP_OJ_RUN_RETRY,
            NotificationConst.CMD_SHOW_MISSION_WEB,
            
            NotificationConst.EVT_CHANGE_IDE_FRONT_SIZE,
            NotificationConst.EVT_WEB_SIZE_CHANGE_TWEEN_END,
            NotificationConst.EVT_PYTHON_QUICK_INPUT_INSERT_CODE,
            NotificationConst.EVT_CPP_ERROR_TRANSLATE,
            NotificationConst.APP_STATE_PAUSE,
            NotificationConst.EVT_INIT_PROMPT,
            NotificationConst.CMD_MISSION_READY,
            NotificationConst.EVT_MISSION_WEB_EXPAND_CLICK,
            
            NotificationConst.EVT_IDE_IDE_REPORT_PRE,
            NotificationConst.EVT_IDE_IDE_REPORT_LATER,
            
            NotificationConst.EVT_CPP_ERROR_EXPLAIN,

        };

        /// <summary>
        /// Sub-controllers built in OnCreate. Each is null before then, which is why calls on them
        /// use the null-conditional operator.
        /// </summary>
        private CppNewCodeViewController _cppCodeViewController = null;
        private CppNewCodeCommonMission _commonMissionController = null;
        private CppNewCodeCommonTerminal _commonTerminalController = null;
        private CppNewCodeCommonTitleBar _commonTitleBarController = null;
        private CppNewCodeCommonCodeCommonItemPage _codeCommonCommonItemPage = null;
        private CppNewCodeVirtualKeybard _virtualKeyboard = null;
        private CppNewCodeIDESoftTeacherTitleBar _cppCodeIdeSoftTeacherTitleBar = null;
        private CppNewCodeWindowedScratchVirtualKeyboard _cppCodeWindowedScratchVirtualKeyboard = null;
        private CodeCommonController _codeCommonController = null;
        /// <summary>
        /// Static copy of the central controller, set in OnCreate, so other code can reach it.
        /// </summary>
        public static CppNewCodeViewController CppNewController; 
        private AppProxy _appProxy;
        /******************* Mediator Functions *******************/

        #region Mediator Functions

        public override void OnCreate()
        {
            // The flag is set here and again in OnRegister, and cleared only in OnRemove.
            UIUtil.isNewCppIDE = true;
            HotLog.LogTrack(MediatorName, "OnCreate");
            // The view is expected to be a PopupWindow. Its show animation callback is replaced
            // with an empty one.
            PopupWindow popupWindow = base.ViewComponent as PopupWindow;
            ViewCom = base.ViewComponent;
            popupWindow.bringToFontOnClick = false;
            popupWindow.onShowAnimation = (pop) =>
            {
       
            };
            // The view is made full screen before it is published in StaticViewComponnet.
            base.ViewComponent.MakeFullScreen();
            StaticViewComponnet = base.ViewComponent;
            
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // The central controller is created first because every sub-controller except the two
            // title bars takes it in its constructor.
            _cppCodeViewController = new CppNewCodeViewController(base.ViewComponent, this);
            _cppCodeViewController?.OnCreate();

            CppNewController = _cppCodeViewController;

            _commonMissionController = new CppNewCodeCommonMission(_cppCodeViewController, ViewComponent);
            _commonMissionController?.OnCreate();
            // The mission controller is handed back to the central controller after creation.
            _cppCodeViewController.CodeCommonMission = _commonMissionController;

            _commonTerminalController = new CppNewCodeCommonTerminal(_cppCodeViewController, ViewComponent);
            _commonTerminalController?.OnCreate();
            
            _commonTitleBarController = new CppNewCodeCommonTitleBar(ViewComponent, this);
            _commonTitleBarController?.OnCreate();
            
            _codeCommonCommonItemPage = new CppNewCodeCommonCodeCommonItemPage(_cppCodeViewController, ViewComponent);
            _codeCommonCommonItemPage?.OnCreate();
            
            _virtualKeyboard = new CppNewCodeVirtualKeybard(_cppCodeViewController, ViewComponent);
            _virtualKeyboard?.OnCreate();
            
            // The teacher title bar takes the mission controller, so it has to be built after it.
            _cppCodeIdeSoftTeacherTitleBar = new CppNewCodeIDESoftTeacherTitleBar(ViewComponent, this,_commonMissionController);
            _cppCodeIdeSoftTeacherTitleBar?.OnCreate();
            
            _cppCodeWindowedScratchVirtualKeyboard = new CppNewCodeWindowedScratchVirtualKeyboard(_cppCodeViewController, ViewComponent);
            _cppCodeWindowedScratchVirtualKeyboard?.OnCreate();
            
            _codeCommonController = new CppNewCommonController(_cppCodeViewController, ViewComponent);
            _codeCommonController?.OnCreate();
            // Like the mission controller, the common controller is stored on the central
            // controller after creation.
            _cppCodeViewController.codeCommonController = _codeCommonController;
        }

        public override void OnRegister(object[] args)
        {
            UIUtil.isNewCppIDE = true;
            HotLog.LogTrack(MediatorName, "OnRegister");
            IsVisible = true;
            // _appProxy comes from OnCreate and is used without a null check. OnRegister therefore
            // depends on OnCreate having run and found the AppProxy.
            _appProxy.CppIdeType = CppIDEType.CppNewSoft;
            // Sub-controllers are registered in the same order they were created.
            _cppCodeViewController?.OnRegister(args);
            _commonMissionController?.OnRegister(args);
            _commonTerminalController?.OnRegister(args);
            _commonTitleBarController?.OnRegister(args);
            _codeCommonCommonItemPage?.OnRegister(args);
            _virtualKeyboard?.OnRegister(args);
            _cppCodeIdeSoftTeacherTitleBar?.OnRegister(args);
            _cppCodeWindowedScratchVirtualKeyboard?.OnRegister(args);
            _codeCommonController?.OnRegister(args);
            // The lock view's click areas are registered under MediatorName, the same key OnRemove
            // uses to remove them.
            PopupLockNodeMediator.AddClickAreas(MediatorName, _cppCodeViewController.GetLockViewClickObjects());
            // In sub-window mode, the sub-window background is hidden while this IDE is shown and
            // shown again in OnRemove.
            if (UIModule.IsSubWindowMode)
            {
                UIModule.SetSubWindowBGVisible(false);
            }
        }

        
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // The central controller is removed first, then the lock click areas, then the
            // sub-controllers in creation order.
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
            // Shared state is reset last, after every sub-controller has been removed.
            UIUtil.isNewCppIDE = false;
            _appProxy.CppIdeType = CppIDEType.None;
        }

        #endregion

        /****************** Logic Mediator Interface *****************/

        #region Logic Mediator Interface

        public override string[] ListNotificationInterests()
        {
            // This mediator's own interests come first, so the deduplicated array keeps their
            // order. ClassViewController's names only add what is not already listed.
            List<string> interests = new List<string>();
            interests.AddRange(notificationInterests);
            interests.AddRange(ClassViewController.ListNotificationInterests());
            var temp = new List<string>();
            // The Contains check keeps the first occurrence of each name; for example, A, B, A
            // gives A, B.
            foreach (var item in interests)
            {
                if (!temp.Contains(item))
                {
                    temp.Add(item);
                }
            }
            return temp.ToArray();
        }

        public override void HandleNotification(INotification notification)
        {
            // Every notification is passed to each of these controllers in this order, with no
            // filtering by name here.
            _cppCodeViewController?.HandleNotification(notification);
            _commonMissionController?.HandleNotification(notification);
            _commonTerminalController?.HandleNotification(notification);
            _commonTitleBarController?.HandleNotification(notification);
            _codeCommonCommonItemPage?.HandleNotification(notification);
            _virtualKeyboard?.HandleNotification(notification);
            _cppCodeIdeSoftTeacherTitleBar?.HandleNotification(notification);
            _codeCommonController?.HandleNotification(notification);
        }

        #endregion
        public void UpdateFairyGUIKeyboardInput(bool keyboardInput)
        {
            // Forwards to the terminal controller. Before OnCreate the terminal controller is
            // null, so the call does nothing.
            _commonTerminalController?.UpdateKeybordInput();
        }
    }
}
