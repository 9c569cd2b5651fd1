/*
 * Mediators for the IM popup. On creation they build an IM main view over the popup's content pane
 * with its own recorder, then turn framework notifications into calls on that view. OnRegister
 * shows the popup, hooks the per-frame update, posts EVT_IM_POPUPVIEW_OPEN and sets IsVisible;
 * OnRemove undoes these steps and marks every held IM message outOfDate. The PC variant builds
 * IMMainViewPC from the child named IMView and also forwards each notification to it. It makes the
 * background ignore touches and, while an IM guide runs, reports the IM entry step.
 */
using System.Collections.Generic;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using ViewAttribute = VeryFS.Framework.Runtime.MVC.ViewAttribute;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// IM PopupView
    /// </summary>
    [ViewAttribute("PopupIMView.IM")]
    public class PopupIMMediator : VeryMediator
    {
        protected AppProxy _appProxy;
        protected IMMainView _mainView;

        protected AudioSource audio;
        protected IMRecorder recorder;

        /// <summary>
        /// Static, so the flag is shared by both mediator classes; OnRegister sets it and OnRemove
        /// clears it.
        /// </summary>
        public static bool IsVisible;

        /// <summary>
        /// Names with no case in HandleNotification, such as EVT_GENE_GUIDE_COMPLETE_STEP, do
        /// nothing in the base mediator and reach only the PC view, through its forwarding.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVT_IM_MESSAGE_ARRIVED",
            "EVT_IM_HISTORY_MESSAGE_ARRIVED",
            "EVT_IM_MESSAGE_PULL_END",
            "EVT_IM_SEND_SCREEN_CAPTURE",
            "APP_PAUSE",
            "CLOSE_IM_VIEW",
            "EVT_AUDIO_PLAYED",
            "EVT_ON_JUMP_SCENE_OPEN",
            "EVT_AUDIO_STOPPED",
            "IDE_TOP_CONTAINER_STATUS",
            "EVENT_LEAVE_QUESTION",
            "EVENT_MORTONG_SHUT_DOWN",
            "EVT_IDE_SHOW_MSG_BOX",
            "EVT_IM_MESSAGE_UPDATE",
            "EVT_IM_MESSAGE_STOP_AUDIO_BY_MSGID",
            "EVT_IM_MESSAGE_SHOW_IMAGE_RECALL_TIPS",
            "EVT_IM_SHOW_TOP_TIP",
            "switch_teacher",
            "EVENT_IM_HIDE_POPUPVIEW",
            "EVENT_IM_SHOW_POPUPVIEW",
            "EVT_WALKIETALKIE_PLAY",
            "EVT_WALKIETALKIE_STOP",
            "EVT_GENE_GUIDE_COMPLETE_STEP",
            "EVT_GENE_GUIDE_NEXT_STEP",
            "EVT_GENE_GUIDE_SET_FAKE_AUDIO",
            "EVENT_END_SCENE",
            "EVT_GENE_GUIDE_FORCE_STOP"
        };

        public override string MediatorName => "PopupIMMediator";

        protected PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            ((GObject)ViewComponent).MakeFullScreen();

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var window = ViewComponent as PopupWindow;
            window.onShowAnimation = (pop) =>
            {
            };
            // The recorder must exist before InitView, which passes it, together with _appProxy,
            // to the main view.
            recorder = new IMRecorder(1f, 10f);
            InitView();
        }

        protected virtual void InitView()
        {
            var contentPane = (ViewComponent as PopupWindow).contentPane;
            // Relies on child order: index 0 is the background graph and index 1 is the IM panel.
            // Clicking the background slides the panel past the right edge over 0.5 s and hides
            // the window when the tween ends.
            var IMView = contentPane.GetChildAt(1).asCom;
            var bgGraph = contentPane.GetChildAt(0).asGraph;
            _mainView = new IMMainView(_appProxy, IMView, recorder);
            bgGraph.onClick.Add(() => IMView.TweenMoveX(GRoot.inst.width, 0.5f).OnComplete(() => (ViewComponent as PopupWindow).Hide()));
        }

        protected void Update()
        {
            _mainView?.OnUpdate();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            // The view is registered with the normalized args. The Update hook added below is
            // removed in OnRemove, so register and remove calls must stay paired.
            _mainView.OnRegister(ConvertToArgs(args));
            ((GObject)ViewComponent).visible = true;
            AppModule.onUpdate += Update;
            SendNotification("EVT_IM_POPUPVIEW_OPEN");
            IsVisible = true;
        }

        /// <summary>
        /// An IMViewArgs in args[0] is used as it is, and a bool becomes ShowMixTip; null, an empty
        /// array or any other type gives IMViewArgs.Default. For example, args = {true} yields
        /// ShowMixTip = true.
        /// </summary>
        protected static IMViewArgs ConvertToArgs(object[] args)
        {
            if (args != null && args.Length > 0)
            {
                IMViewArgs viewArgs = args[0] as IMViewArgs;
                if (viewArgs != null)
                    return viewArgs;

                bool showMixTip = false;
                switch (args[0])
                {
                    case bool flag:
                        showMixTip = flag;
                        break;
                    default:
                        return IMViewArgs.Default;
                }
                return new IMViewArgs{ShowMixTip = showMixTip};
            }
            return IMViewArgs.Default;
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            AppModule.onUpdate -= Update;
            _mainView?.OnRemove();
            SendNotification("EVT_IM_POPUPVIEW_CLOSED");
            IsVisible = false;
            IMMainView.IMViewOpen = false;
            List<IMMessage> array = IMHelper.Instance.MessagesData;
            foreach (var msg in array)
            {
                msg.outOfDate = true;
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_IM_MESSAGE_ARRIVED":
                    _mainView.HandleIMMsgArrived((IMMessage)notification.Body);
                    break;
                case "EVT_IM_MESSAGE_PULL_END":
                    _mainView.HandlePullMsgEnd((MsgPullEndType) notification.Body);
                    break;
                case "EVT_IM_SEND_SCREEN_CAPTURE":
                    _mainView.HandleSendScreenCapture((int) notification.Body);
                    break;
                case "EVT_IM_HISTORY_MESSAGE_ARRIVED":
                    _mainView.HandleHistoryMsg();
                    break;
                case "APP_PAUSE":
                    _mainView.OnApplicationPause();
                    break;
                case "EVENT_END_SCENE":
                case "EVT_ON_JUMP_SCENE_OPEN":
                    _mainView.CloseView(anim: false);
                    break;
                case "EVT_GENE_GUIDE_FORCE_STOP":
                    _mainView.CloseView(anim: false);
                    break;
                case "CLOSE_IM_VIEW":
                    _mainView.CloseView(anim: false);
                    break;
                case "EVT_AUDIO_STOPPED":
                    _mainView.HandleAudioStopped((string)notification.Body);
                    break;
                // The body must be a bool. It shows or hides the whole popup without removing the
                // mediator.
                case "IDE_TOP_CONTAINER_STATUS":
                    ((GObject)ViewComponent).visible = (bool)notification.Body;
                    break;
                case "EVENT_LEAVE_QUESTION":
                case "EVENT_MORTONG_SHUT_DOWN":
                case "EVT_IDE_SHOW_MSG_BOX":
                    Window.Hide();
                    break;
                case "EVT_IM_MESSAGE_UPDATE":
                    // A null body refreshes with the view's default; any other body must be a
                    // bool.
                    if (notification.Body != null)
                    {
                        var r = (bool)notification.Body;
                        _mainView.UpdateIMMsgList(r);
                    }
                    else
                    {
                        _mainView.UpdateIMMsgList();
                    }
                    break;
                case "EVT_IM_MESSAGE_STOP_AUDIO_BY_MSGID":
                    _mainView.HandleAudioStopByMsgId((string) notification.Body);
                    break;
                case "EVT_IM_MESSAGE_SHOW_IMAGE_RECALL_TIPS":
                    _mainView.ShowIMToast("该图片已被撤回");
                    break;
                case "EVT_AUDIO_PLAYED":
                    _mainView.HandleAudioPlay((string)notification.Body);
                    break;
                case "EVT_IM_SHOW_TOP_TIP":
                    _mainView.ShowTopTip((string)notification.Body);
                    break;
                case "switch_teacher":
                    _mainView.RefreshIMAvatar();
                    break;
                case "EVT_WALKIETALKIE_PLAY":
                    _mainView.ShowWalkieTalkieAnim();
                    break;
                case "EVT_WALKIETALKIE_STOP":
                    _mainView.StopWalkieTalkieAnim();
                    break;
                case "EVENT_IM_HIDE_POPUPVIEW":
                    ((GObject) ViewComponent).visible = false;
                    break;
                case "EVENT_IM_SHOW_POPUPVIEW":
                {
                    // The popup is made visible again unless a screen-share popup is showing. If
                    // that view isn't registered, or its window isn't a PopupWindow that is
                    // showing, visibility is restored.
                    var popupView = VeryFacade.Instance.RetrieveView("PopupShareScreen.Morton");
                    if (popupView == null)
                    {
                        ((GObject) ViewComponent).visible = true;
                    }
                    else
                    {
                        var popup = popupView.Object as UIPopup;
                        var window = popup?.Component as PopupWindow;
                        if (window == null || !window.isShowing)
                        {
                            ((GObject) ViewComponent).visible = true;
                        }
                    }
                    break;
                }
            }
        }
    }

    [ViewAttribute("PopupIMView.PCIM")]
    public class PopupIMPCMediator : PopupIMMediator
    {
        private IMMainViewPC _mainViewPc;
        public override string MediatorName => "PopupIMPCMediator";

        /// <summary>
        /// Unlike the base, no background click handler is attached. _mainViewPc keeps a typed
        /// reference for the forwarding below.
        /// </summary>
        protected override void InitView()
        {
            var contentPane = Window.contentPane;
            var IMView = contentPane.GetChild("IMView").asCom;
            _mainView = new IMMainViewPC(_appProxy, IMView, recorder);
            _mainViewPc = _mainView as IMMainViewPC;
        }

        public override void HandleNotification(INotification notification)
        {
            // Base handling runs first, and then IMMainViewPC receives every notification,
            // including those the base has already handled.
            base.HandleNotification(notification);
            _mainViewPc.HandleNotification(notification);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Runs after base registration; the background is made non-touchable.
            var bgGraph = Window.contentPane.GetChildAt(0).asGraph;
            bgGraph.touchable = false;
            // Only the IM and LowAgeIM guide types complete their IM entry step here; other guide
            // types send nothing.
            if (_appProxy.curGuideType == GeneGuideType.IM)
            {
                GeneGuideStep step = new GeneGuideStep();
                step.stepType = GeneGuideStep.GeneGuideStepType.ClickImEntry;
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", step);
            }
            else if (_appProxy.curGuideType == GeneGuideType.LowAgeIM)
            {
                GeneGuideStep step = new GeneGuideStep();
                step.stepType = GeneGuideStep.GeneGuideStepType.LowAgeClickImEntry;
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", step);
            }
        }
    }
}
