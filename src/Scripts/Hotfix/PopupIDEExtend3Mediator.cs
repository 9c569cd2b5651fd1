/*
 * Full-screen picker for extra coding modules. Item 1 selects the "music" module and item 2
 * selects "pen" through the IDE proxy. Each choice, and the return button, closes the window.
 */
using PureMVC.Interfaces;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupExtend.Morton")]
    public class PopupIDEExtend3Mediator : VeryMediator
    {
        public override string MediatorName => "PopupExtend3";
        PopupWindow Window => ViewComponent as PopupWindow;

        AppProxy _appProxy;
        private static readonly string[] notificationInterests = {
        };

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var popup = ViewComponent as PopupWindow;

            // An empty show animation, so the popup appears without any animation.
            popup.onShowAnimation = (pop) =>
            {
            };
            // Clicking the popup does not bring it to the front.
            popup.bringToFontOnClick = false;

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var musicItem = popup.contentPane.GetChild("item1").asButton;
            musicItem.onClick.Add(() =>
            {
                ScratchIDE.Proxy.IDEProxy.OnModuleSelect("music");
                Window.Hide();
            });

            var penItem = popup.contentPane.GetChild("item2").asButton;

            penItem.onClick.Add(() =>
            {
                ScratchIDE.Proxy.IDEProxy.OnModuleSelect("pen");
                Window.Hide();
            });

            var btnReturn = popup.contentPane.GetChild("btn_return").asButton;
            btnReturn.onClick.Add(() =>
            {
                Window.Hide();
            });

            // Stretches the view to fill the screen once all buttons are wired.
            ViewComponent.MakeFullScreen();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
        }
    }
}
