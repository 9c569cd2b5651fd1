/*
 * Runs the full-screen mini-game popup by passing its lifecycle and every subscribed notification
 * to a ScratchMiniGameController. OnCreate builds the controller and a 130 by 60 graph anchored to
 * the content pane's top-right corner. OnRegister sets the static IsVisible flag, turns on
 * CourseProxy.UseWebView and registers that graph as a click area with PopupLockNodeMediator;
 * OnRemove undoes each of these.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [ViewAttribute("PopupMiniGameView.Morton", Group = 0)]
    public class PopupMiniGameMediator : VeryMediator
    {
        public override string MediatorName => "PopupMiniGameMediator";
        /// <summary>
        /// Static, so other code can check whether the popup is open; true between OnRegister and
        /// OnRemove.
        /// </summary>
        public static bool IsVisible = false;

        /// <summary>
        /// Mixes event constants with literal names such as the MiniGameTemplate events; none is
        /// handled here, and all are passed to mController.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            FairyGUIEvent.EVENT_LEAVE_QUESTION,
            FairyGUIEvent.EVT_ON_JUMP_SCENE_CLOSE,
            FairyGUIEvent.EVT_ON_JUMP_SCENE_OPEN,
            "CMD_IMG_TXT_MIXED_POPUP",
            FairyGUIEvent.EVT_ON_POPUP_TASK_CLOSE,
            FairyGUIEvent.EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN,
            SubSceneEvent.EVENT_BEGIN_CONNECTMICROPHONE,
            SubSceneEvent.EVENT_END_CONNECTMICROPHONE,
            GlobalEvent.EVT_AUDIO_PLAYED,
            GlobalEvent.EVT_POPUP_MSGBOX_OPEN,
            GlobalEvent.EVT_POPUP_MSGBOX_CLOSE,
            GlobalEvent.EVT_IM_RECORD_BEGIN,
            GlobalEvent.EVT_IM_RECORD_END,
            GlobalEvent.EVT_VIDEO_PLAYED,
            GlobalEvent.EVT_HIDE_SCRATCH_MORTON_POPUP,
            GlobalEvent.EVT_IDE_EXITCOURSE_STATE,
            GlobalEvent.EVT_AUDIO_STOPPED,
            GlobalEvent.EVT_ADDBROADCAST_AUDIO,
            GlobalEvent.EVT_PROMPT_IMAGE_VIEW_CLOSED,
            GlobalEvent.EVT_PROMPT_AUDIO_VIEW_CLOSED,
            GlobalEvent.EVT_EXIT_CLASSROOM,
            GlobalEvent.EVENT_FREE_CREATION_REUPLOAD,
            HintIDEEvent.ESCAPEKEYDOWNANYWAY,
            GlobalEvent.APP_PAUSE,
            GlobalEvent.APP_RESUME,
            GlobalEvent.PROJECT_PROMPT_REQUESTED,
            GlobalEvent.EVT_VIDEO_TIPS_CHANGED,
            FairyGUIEvent.CHANGE_IDE_SCREEN,
            GlobalEvent.EVT_LIVE_COURSE_JUMP_TO_SCENE,

            "MiniGameTemplate.EventEnter",
            "MiniGameTemplate.EventExit",
            "MiniGameTemplate.EventFinished",
            "MiniGameTemplate.OnBackClick",
            "MiniGameTemplate.EventClickSelectLevel",
            "MiniGameTemplate.EventGamePause",

            HintIDEEvent.CMD_LOCK_SCREEN,
            "EVT_SKIP_QUESTION",
        };
        private ScratchMiniGameController mController;

        private GObject mMenuRectHolder;
        
        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            // Turns off bringing the window to front on click and its show animation before the
            // controller takes over the view.
            var win = ViewComponent as PopupWindow;
            win.bringToFontOnClick = false;
            win.onShowAnimation = null;

            // The controller gets the view and this mediator, and must exist here because
            // OnRegister, OnRemove and HandleNotification all call it.
            mController = new ScratchMiniGameController(ViewComponent, this);
            mController.OnCreate();

            // The graph covers a 130x60 area at (1760, 25); its Top_Top and Right_Right relations
            // keep that offset from the content pane's top and right edges when the pane resizes.
            mMenuRectHolder = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            mMenuRectHolder.name = "menuRectHolder";
            mMenuRectHolder.width = 130;
            mMenuRectHolder.height = 60;
            mMenuRectHolder.SetXY(1760, 25);
            mMenuRectHolder.AddRelation(win.contentPane, RelationType.Top_Top);
            mMenuRectHolder.AddRelation(win.contentPane, RelationType.Right_Right);
            win.contentPane.AddChild(mMenuRectHolder);

            (ViewComponent as GComponent).MakeFullScreen();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.Info("OnRegister: " + MediatorName);

            // IsVisible is raised before the controller's OnRegister runs.
            IsVisible = true;
            mController.OnRegister(args);

            var proxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            proxy.UseWebView = true;
            // Click areas are registered under MediatorName so OnRemove can drop them by the same
            // key.
            PopupLockNodeMediator.AddClickAreas(MediatorName, new List<GObject> {mMenuRectHolder});
            mController.InitLockViewClickAreas();
        }

        public override void OnRemove()
        {
            HotLog.Info("OnRemove: " + MediatorName);
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
            PopupLockNodeMediator.RemoveClickActions(MediatorName);

            IsVisible = false;
            mController.OnRemove();
            // On iPhone devices flagged as low-memory, the resolution is set to 0.75 when the
            // popup closes.
            if (DeviceInfo.LowMemoryDevice &&
                UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                VeryFS.Framework.Runtime.Utils.SetResolution(0.75f);
            }

            // Sets UseWebView back to false, undoing OnRegister.
            var proxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            proxy.UseWebView = false;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            // No filtering happens here; the controller decides what each notification does.
            mController.HandleNotification(notification);
        }
    }
}
