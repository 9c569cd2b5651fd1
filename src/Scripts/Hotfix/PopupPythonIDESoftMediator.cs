/*
 * Hosts a full-screen Python IDE popup as a PureMVC mediator. It builds one central view
 * controller plus several sub-controllers, and hands each of them that view controller and the
 * popup component. OnCreate must run first because it constructs everything, and it wires the
 * mission, title bar and common controller back onto the view controller. OnRegister and OnRemove
 * pass the lifecycle to every sub-controller in a fixed order and toggle the static visibility
 * flag and sub-window background. Every notification is broadcast to all sub-controllers before
 * the mediator handles a few cases itself.
 */
using System.Collections.Generic;

using PureMVC.Interfaces;

using Scripts.Hotfix.Proxies;

using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix {
    [View("PopupPythonSoftIDE.PythonIDE")]
    public class PopupPythonIDESoftMediator:VeryMediator, ICodeIdeMediator {
        /// <summary>
        /// Central controller that every other sub-controller except the two title bars receives in
        /// its constructor; also exposed through ViewController.
        /// </summary>
        private PythonMortonSoftViewController      _pythonViewController;
        /// <summary>
        /// Shared twice after creation: assigned to the view controller's CodeCommonMission and
        /// passed into the teacher title bar.
        /// </summary>
        private PythonIDESoftMission                _commonMissionController;
        private PythonIDESoftTerminal               _commonTerminalController;
        /// <summary>
        /// Assigned to the view controller's TitleBarController so the view controller can reach
        /// the title bar it does not construct.
        /// </summary>
        private PythonIDESoftTitleBar               _commonTitleBarController;
        private PythonIDESoftCodeItemPage           _codeCommonItemPage;
        private PythonIDESoftVirtualKeyboard        _virtualKeyboard;
        private PythonIDESoftTeacherTitleBar        _commonTeacherTitleBarController;
        private PythonIDESoftWindowedScratchVirtualKeyboard         _windowedScratchVirtualKeyboard;
        /// <summary>
        /// Created last and stored on the view controller's codeCommonController field.
        /// </summary>
        private CodeCommonController				_codeCommonController;
        
        /// <summary>
        /// Static, so it is shared by all instances: set true in OnRegister and false near the end
        /// of OnRemove, letting outside code check whether this IDE popup is currently registered.
        /// </summary>
        public static bool IsVisible = false;

        /// <summary>
        /// Filled in OnCreate with the mediator's ViewComponent.
        /// </summary>
        public FairyGUI.GComponent ViewCom { get; set; }

        // map notification list to string array
        private static readonly string[] notificationInterests = {
                NOTIFICATION_NAMES.IDE_QUIT,
                NOTIFICATION_NAMES.IDE_QUIT_FREECREATION,
                NOTIFICATION_NAMES.IDE_PROJECT_LOAD_FINISH,
                NOTIFICATION_NAMES.IDE_TOP_CONTAINER_STATUS,
                NOTIFICATION_NAMES.IDE_RESULT_WITHOUT_INCENTIVE,
                NOTIFICATION_NAMES.IDE_RESULT,
                NOTIFICATION_NAMES.IDE_TIPS_UPDATE,
                NOTIFICATION_NAMES.IDE_SAVE,
                NOTIFICATION_NAMES.EVENT_LEAVE_QUESTION,
                NOTIFICATION_NAMES.EVENT_COMMIT_HOMEWORK,
                NOTIFICATION_NAMES.EVT_IM_POPUPVIEW_CLOSED,
                NOTIFICATION_NAMES.EVT_IM_POPUPVIEW_OPEN,
                NOTIFICATION_NAMES.EVT_BROADCAST_AUDIO,
                NOTIFICATION_NAMES.EVT_SHOW_HISTORYVIDEO,
                NOTIFICATION_NAMES.EVT_HISTORYVIDEO_HIDE,
                NOTIFICATION_NAMES.EVT_ON_JUMP_SCENE_CLOSE,
                NOTIFICATION_NAMES.EVT_ON_JUMP_SCENE_OPEN,
                NOTIFICATION_NAMES.CMD_IMG_TXT_MIXED_POPUP,
                NOTIFICATION_NAMES.EVT_ON_POPUP_TASK_CLOSE,
                NOTIFICATION_NAMES.EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN,
                NOTIFICATION_NAMES.EVT_ON_IM_AUDIO_PLAY,
                NOTIFICATION_NAMES.EVENT_BEGIN_CONNECTMICROPHONE,
                NOTIFICATION_NAMES.EVT_AUDIO_PLAYED,
                NOTIFICATION_NAMES.EVT_POPUP_VIDEO_VIEW_OPEN,
                NOTIFICATION_NAMES.EVT_POPUP_VIDEO_VIEW_CLOSED,
                NOTIFICATION_NAMES.EVT_IM_RECORD_BEGIN,
                NOTIFICATION_NAMES.EVT_IM_RECORD_END,
                NOTIFICATION_NAMES.EVT_POPUP_MSGBOX_OPEN,
                NOTIFICATION_NAMES.EVT_POPUP_MSGBOX_CLOSE,
                NOTIFICATION_NAMES.EVT_VIDEO_PLAYED,
                NOTIFICATION_NAMES.over_broadAudio,
                NOTIFICATION_NAMES.EVT_HIDE_SCRATCH_MORTON_POPUP,
                NOTIFICATION_NAMES.EVT_AUDIO_STOPPED,
                NOTIFICATION_NAMES.EVT_ADDBROADCAST_AUDIO,
                NOTIFICATION_NAMES.EVT_PROMPT_IMAGE_VIEW_CLOSED,
                NOTIFICATION_NAMES.EVT_PROMPT_AUDIO_VIEW_CLOSED,
                NOTIFICATION_NAMES.EVT_EXIT_CLASSROOM,
                NOTIFICATION_NAMES.EVENT_FREE_CREATION_REUPLOAD,
                NOTIFICATION_NAMES.EVT_PROMPT_TIP_COUNT,
                NOTIFICATION_NAMES.ESCAPEKEYDOWN,
                NOTIFICATION_NAMES.PROJECT_PROMPT_REQUESTED,
                NOTIFICATION_NAMES.EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE,
                NOTIFICATION_NAMES.EVT_VIDEO_TIPS_CHANGED,
                NOTIFICATION_NAMES.NOTIFY_HARDWARE_DOWNLOAD_SUCCESS,
                NOTIFICATION_NAMES.APP_RESUME,
                NOTIFICATION_NAMES.EVT_POPUP_WINDOW_SHOW,
                NOTIFICATION_NAMES.EVT_POPUP_WINDOW_HIDE,
                NOTIFICATION_NAMES.SHOW_HINT,
                NOTIFICATION_NAMES.EVT_SHOW_DRAVILIX_KEYBOARD_TIP,
                NOTIFICATION_NAMES.EVT_CHANGE_KEYBOARD_SETTING,
                NOTIFICATION_NAMES.EVT_WEB_IDE_SHOW_HINT,
                NOTIFICATION_NAMES.EVT_MAGIC_PYTHON_NOTICE_RESULT,
                NOTIFICATION_NAMES.EVT_IDE_ENTERED,
                NOTIFICATION_NAMES.EVT_UPDATE_SOFT_THEME,
                NOTIFICATION_NAMES.EVT_UPDATE_KEYBOARD_TYPE,
                NOTIFICATION_NAMES.STAGE_INPUT_FIELD_FOCUS_UPDATE,
                NOTIFICATION_NAMES.ANSWER_INPUT_FIELD_FOCUS_UPDATE,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK,
                NOTIFICATION_NAMES.EVT_FILE_TREE_ITEM_DOUBLE_CLICKED,
                NOTIFICATION_NAMES.EVT_HIDE_POPUP_LOADING,
                NOTIFICATION_NAMES.EVT_RENAME_FILE_END,
                NOTIFICATION_NAMES.EVT_DELETE_FILE,
                NOTIFICATION_NAMES.EVT_PYTHON_FOLDER_STATE_CHANGE,
                NOTIFICATION_NAMES.EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK,
                NOTIFICATION_NAMES.EVT_UPDATE_KEYBOARD_STATE,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_CLOSE_RESTART_MSG,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_TUTORIAL_END,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_STOP_RUN,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_IDE_WEB_LOADED,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_CLASSVIEW_INITED,
                NOTIFICATION_NAMES.EVT_PYTHON_GUTTER_WIDTH,
                NOTIFICATION_NAMES.EVT_UPDATE_TERMINAL_KEYBOARD_INPUT,
                NOTIFICATION_NAMES.EVT_PYTHON_IDE_FOCUS,
                NOTIFICATION_NAMES.EVT_PYTHON_IDE_RENAME_START,
                NOTIFICATION_NAMES.EVT_WEB_CAPTURE_FINISH,
                NOTIFICATION_NAMES.PYTHON_IDE_DESTROY,
                NOTIFICATION_NAMES.EVT_PYTHON_IDE_GET_VARIABLE,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD,
                NOTIFICATION_NAMES.EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT,
                NOTIFICATION_NAMES.EVT_PYTHON_IDE_FOCUS,
                NOTIFICATION_NAMES.EVT_JS_POST_UNITY_FUNC,
                NOTIFICATION_NAMES.EVT_JS_ERROR_LOG,
                NOTIFICATION_NAMES.EVT_WEB_SERVER_CHANGE_PORT,
                NOTIFICATION_NAMES.EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT,
                NOTIFICATION_NAMES.EVT_LIVE_COURSE_JUMP_TO_SCENE,
                NOTIFICATION_NAMES.EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END,
                NOTIFICATION_NAMES.EVT_LIVE_COURSE_QUIZ_STATE_CHANGE,
                NOTIFICATION_NAMES.EVT_LIVE_COURSE_START_PREVIEW,
                NOTIFICATION_NAMES.EVT_LIVE_COURSE_STOP_PREVIEW,
                NOTIFICATION_NAMES.EVT_IDE_LAYER_BOTTOM,
                NOTIFICATION_NAMES.EVT_IDE_LAYER_TOP,
                NOTIFICATION_NAMES.EVT_PYTHON_QUICK_INPUT_VIEW_SHOW,
                NOTIFICATION_NAMES.CMD_IDE_READY,
                NOTIFICATION_NAMES.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE,
                NOTIFICATION_NAMES.EVT_PYTHON_IDE_NO_FOCUS,
                NOTIFICATION_NAMES.EVT_PYTHON_IDE_FOCUS,
                NOTIFICATION_NAMES.EVT_IDE_TASK_TARETWEB_SIZE,
                NOTIFICATION_NAMES.CMD_LOCK_SCREEN,
                NOTIFICATION_NAMES.CMD_SHOW_MISSION_WEB,
                NOTIFICATION_NAMES.EVT_IDE_IDE_REPORT_PRE,
                NOTIFICATION_NAMES.EVT_IDE_IDE_REPORT_LATER
        };
        
        /// <summary>
        /// Used as the tag for the track logs and as the key for the lock-screen click areas, so
        /// add and remove must use the same value.
        /// </summary>
        public override string MediatorName => "PopupPythonIDESoftMediator";

        /// <summary>
        /// Exposes the central controller through the ICodeIdeMediator contract; it is null until
        /// OnCreate has run.
        /// </summary>
        public ICodeIdeViewController ViewController => _pythonViewController;

        /// <summary>
        /// Builds the whole controller graph; the order matters because later constructors take
        /// earlier instances, e.g. the teacher title bar needs the mission controller.
        /// </summary>
        public override void OnCreate() {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // Caches the component before any sub-controller is created so ViewCom is already set
            // when they are built.
            ViewCom = ViewComponent;
            (this.ViewComponent as VeryFS.Framework.Runtime.PopupWindow).bringToFontOnClick = false;
            (ViewComponent as VeryFS.Framework.Runtime.PopupWindow).onShowAnimation = (pop) => {
            };
            // The popup is stretched to full screen before controllers are created, so they see
            // final sizes when they lay out.
            this.ViewComponent.MakeFullScreen();
            // Must come first, since the mission, terminal, item page, keyboards and common
            // controller all take it as a constructor argument.
            _pythonViewController = new PythonMortonSoftViewController(this.ViewComponent, this);
            _pythonViewController?.OnCreate();

            _commonMissionController = new PythonIDESoftMission(_pythonViewController, ViewComponent);
            _commonMissionController?.OnCreate();
            // Back-reference set only after the mission controller's own OnCreate has run.
            _pythonViewController.CodeCommonMission = _commonMissionController;
            
            _commonTerminalController = new PythonIDESoftTerminal(_pythonViewController, ViewComponent);
            _commonTerminalController?.OnCreate();
            
            // The title bar is given the mediator itself rather than the view controller, so it
            // reaches the IDE through ICodeIdeMediator.
            _commonTitleBarController = new PythonIDESoftTitleBar(ViewComponent, this);
            _commonTitleBarController?.OnCreate();
            _pythonViewController.TitleBarController = _commonTitleBarController;

            _codeCommonItemPage = new PythonIDESoftCodeItemPage(_pythonViewController, ViewComponent);
            _codeCommonItemPage?.OnCreate();
            
            _virtualKeyboard = new PythonIDESoftVirtualKeyboard(_pythonViewController, ViewComponent);
            _virtualKeyboard?.OnCreate();

            _windowedScratchVirtualKeyboard = new PythonIDESoftWindowedScratchVirtualKeyboard(_pythonViewController, ViewComponent);
            _windowedScratchVirtualKeyboard?.OnCreate();

            _commonTeacherTitleBarController = new PythonIDESoftTeacherTitleBar(ViewComponent, this, _commonMissionController);
            _commonTeacherTitleBarController?.OnCreate();
            
            _codeCommonController = new CodeCommonController(_pythonViewController, ViewComponent);
            _codeCommonController?.OnCreate();
			// Completes the wiring: the view controller now holds the mission, title bar and
			// common controllers.
			_pythonViewController.codeCommonController = _codeCommonController;
        }

        /// <summary>
        /// Registration order follows creation order; args are passed unchanged to each
        /// sub-controller.
        /// </summary>
        public override void OnRegister(object[] args) {
            HotLog.LogTrack(MediatorName, "OnRegister");
            IsVisible = true;
            _pythonViewController?.OnRegister(args);
            _commonMissionController?.OnRegister(args);
            _commonTerminalController?.OnRegister(args);
            _commonTitleBarController?.OnRegister(args);
            // Called after the title bar's own OnRegister so the virtual-keyboard button is
            // refreshed on a registered title bar.
            _commonTitleBarController?.RefreshVirtualBtn(true);
            _codeCommonItemPage?.OnRegister(args);
            _virtualKeyboard?.OnRegister(args);
            _windowedScratchVirtualKeyboard?.OnRegister(args);
            _commonTeacherTitleBarController?.OnRegister(args);
            _codeCommonController?.OnRegister(args);
            // In sub-window mode the shared background is hidden while the IDE is shown; OnRemove
            // turns it back on.
            if (VeryFS.Framework.Runtime.UIModule.IsSubWindowMode) {
                VeryFS.Framework.Runtime.UIModule.SetSubWindowBGVisible(false);
            }

            // Click areas supplied by the view controller are registered under MediatorName so the
            // lock-screen node can tell which regions belong to this IDE.
            PopupLockNodeMediator.AddClickAreas(MediatorName, _pythonViewController.GetLockViewClickObjects());
        }

        /// <summary>
        /// Click areas are removed first, before any controller is torn down, then teardown follows
        /// the same order as registration.
        /// </summary>
        public override void OnRemove() {
            HotLog.LogTrack(MediatorName, "OnRemove");
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
            _pythonViewController?.OnRemove();
            _commonMissionController?.OnRemove();
            _commonTerminalController?.OnRemove();
            _commonTitleBarController?.OnRemove();
            _codeCommonItemPage?.OnRemove();
            _virtualKeyboard?.OnRemove();
            _windowedScratchVirtualKeyboard?.OnRemove();
            _commonTeacherTitleBarController?.OnRemove();
            _codeCommonController?.OnRemove();
            // Cleared only after all sub-controllers have been removed, so their OnRemove code
            // still sees the flag as true.
            IsVisible = false;
            if (VeryFS.Framework.Runtime.UIModule.IsSubWindowMode) {
                VeryFS.Framework.Runtime.UIModule.SetSubWindowBGVisible(true);
            }
        }

        /// <summary>
        /// Returns the union of three lists: the local array, the class view's interests and the
        /// view controller's aiDog interests. Duplicates are removed while keeping first-occurrence
        /// order, so one subscription is made per name.
        /// </summary>
        public override string[] ListNotificationInterests() {
            List<string> temp = new List<string>();
            temp.AddRange(notificationInterests);
            // Adds the class view controller's interests so its notifications reach this mediator
            // and, through HandleNotification, the sub-controllers.
            temp.AddRange(ClassViewController.ListNotificationInterests());
            temp.AddRange(PythonMortonSoftViewController.aiDogNotificationInterests);

            // 移除重复的消息
            var hashtable = new List<string>();
            // Linear scan with List.Contains, so dedup cost grows with the square of the list
            // length. For example, EVT_PYTHON_IDE_FOCUS appears three times in the local array.
            // Only its first position is kept, and the later two are skipped.
            foreach (var notify in temp) {
                if (!hashtable.Contains(notify)) {
                    hashtable.Add(notify);
                }
            }
            // An empty combined list yields an empty array.
            return hashtable.ToArray();
        }

        /// <summary>
        /// Each notification goes to every sub-controller in creation order, even ones that ignore
        /// it. The mediator's own switch runs only after all of them have handled it.
        /// </summary>
        public override void HandleNotification(INotification notification) {
            _pythonViewController?.HandleNotification(notification);
            _commonMissionController?.HandleNotification(notification);
            _commonTerminalController?.HandleNotification(notification);
            _commonTitleBarController?.HandleNotification(notification);
            _codeCommonItemPage?.HandleNotification(notification);
            _virtualKeyboard?.HandleNotification(notification);
            _windowedScratchVirtualKeyboard?.HandleNotification(notification);
            _commonTeacherTitleBarController?.HandleNotification(notification);
            _codeCommonController?.HandleNotification(notification);
            switch (notification.Name) {
                case NOTIFICATION_NAMES.CMD_LOCK_SCREEN:
				{
					// The proxy is looked up by the name "CourseProxy" on each lock notification
					// rather than cached.
					var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
					// Only the locked state acts here; a notification that clears the lock does
					// not restart anything.
					if (courseProxy.lockScreenData.LockScreen)
					{
						// Running code is stopped with StopRun(true) when the screen becomes
						// locked.
						_pythonViewController?.StopRun(true);
					}
					break;
				}
                // Repeats the virtual-button refresh done in OnRegister when a question is
                // entered.
                case NOTIFICATION_NAMES.EVENT_ENTER_QUESTION:
                    _commonTitleBarController?.RefreshVirtualBtn(true);
                    break;
            }
        }

        /// <summary>
        /// Part of ICodeIdeMediator. The keyboardInput argument is not passed on; the terminal
        /// controller's UpdateKeybordInput is called with no arguments, and nothing happens before
        /// OnCreate because the field is still null.
        /// </summary>
        public void UpdateFairyGUIKeyboardInput(bool keyboardInput) {
            _commonTerminalController?.UpdateKeybordInput();
        }
    }
}
