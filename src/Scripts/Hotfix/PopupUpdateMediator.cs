/*
 * Shows the update prompt popup. OnCreate binds the title, the "force" controller and three
 * buttons to popup results: closeButton gives modalClickClose, and okButton and ok1Button both
 * give Confirm. OnRegister expects the arguments [bool force, string version]. It puts the version
 * in the title and selects controller page 0 for a forced update and page 1 otherwise.
 */
using System.Diagnostics;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;

namespace Scripts.Hotfix
{
    [View("PopupUpdate.Common")]
    public class PopupUpdateMediator : VeryMediator
    {
        private static readonly string[] notificationInterests = new string[]
        {
        };

        public override string MediatorName
        {
            get { return "PopupUpdateMediator"; }
        }

        private GTextField title;
        private Controller force;
        private PopupWindow window;
        private GComponent view;

        public override void OnCreate()
        {
            HotLog.Info("PopupUpdateMediator.OnCreate");
            window = ViewComponent as PopupWindow;
            // When the view is not a PopupWindow, OnCreate returns and title, force and the button
            // links stay unset.
            if (null == window)
            {
                return;
            }
            view = ViewComponent.GetChildAt(0).asCom;
            title = view.GetChild("title").asTextField;
            force = view.GetController("force");
            window.LinkButtonResult("closeButton", PopupWindow.Result.modalClickClose);
            window.LinkButtonResult("okButton", PopupWindow.Result.Confirm);
            window.LinkButtonResult("ok1Button", PopupWindow.Result.Confirm);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            HotLog.Info("PopupUpdateMediator.OnRegister");
            // With any other argument count the title and controller keep whatever the previous
            // open set.
            if (null != args && 2 == args.Length)
            {
                bool f = (bool)args[0];
                string v = (string)args[1];
                title.text = "发现新版本 " + v;
                // For example, true selects index 0 and false selects index 1.
                force.SetSelectedIndex(f ? 0 : 1);
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
    }
}
