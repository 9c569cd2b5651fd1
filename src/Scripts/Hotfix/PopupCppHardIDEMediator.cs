/*
 * Shows a full-screen C++ hardware IDE popup driven by a single CppHardwareViewController, held
 * through its ScratchViewController base type. The mediator passes lifecycle calls and every
 * notification it receives to that controller and adds no handling of its own. While the popup is
 * registered, it registers lock-screen click areas and keeps a static visibility flag set. Its
 * notification interests are a fixed list merged with ClassViewController's interests, with
 * duplicates removed.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds the mediator to a UI view loaded from this url. OnCreate expects that view to be a
    /// PopupWindow.
    /// </summary>
    [View(viewType = ViewType.UI, url = "PopupCppHardIDE.PythonIDE")]
    public class PopupCppHardIDEMediator : VeryMediator
    {
        /// <summary>
        /// Declared as the ScratchViewController base type but assigned a CppHardwareViewController
        /// in OnCreate.
        /// </summary>
        private ScratchViewController _codeViewController;

        public override string MediatorName => "PopupCppHardIDEMediator";

        public ScratchViewController ViewController { get { return _codeViewController; } }
        /// <summary>
        /// Applies the same popup settings as the code IDE mediator, then builds and creates the
        /// single view controller.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            PopupWindow win = ViewComponent as PopupWindow;
            win.bringToFontOnClick = false;
            win.onShowAnimation = (pop) => { };
            ViewComponent.MakeFullScreen();


            _codeViewController = new CppHardwareViewController(ViewComponent, this);
            _codeViewController?.OnCreate();
        }

        /// <summary>
        /// Sets the flag before the controller registers, and collects the lock-screen click
        /// objects after it.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            IsVisible = true;

            _codeViewController?.OnRegister(args);

            PopupLockNodeMediator.AddClickAreas(MediatorName, _codeViewController.GetLockViewClickObjects());
        }

        /// <summary>
        /// The controller is removed before its click areas are unregistered, which is the reverse
        /// of the order used in the code IDE mediator. No timers are cleared here.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            _codeViewController?.OnRemove();

            IsVisible = false;
            
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
        }

        /// <summary>
        /// Static, so it can be read without a mediator reference. It is true between OnRegister
        /// and OnRemove.
        /// </summary>
        public static bool IsVisible = false;

        /// <summary>
        /// A smaller set than the code IDE's list, with no guide or live-course notifications.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            NotiConst.IDE_QUIT,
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
            NotiConst.EVT_POPUP_MSGBOX_OPEN,
            NotiConst.EVT_POPUP_MSGBOX_CLOSE,
            NotiConst.EVT_IM_RECORD_BEGIN,
            NotiConst.EVT_IM_RECORD_END,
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
            NotiConst.EVT_UPDATE_KEYBOARD_STATE,
            NotiConst.EVT_UPDATE_KEYBOARD_TYPE,
            NotiConst.EVT_JS_CPP_POST_UNITY_FUNC,
            NotiConst.EVT_WEB_SERVER_CHANGE_PORT,
        };

        /// <summary>
        /// Combines the static list with ClassViewController's list and keeps the first occurrence
        /// of each name.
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
        /// All notification handling is left to the view controller.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            _codeViewController?.HandleNotification(notification);
        }
    }
}
