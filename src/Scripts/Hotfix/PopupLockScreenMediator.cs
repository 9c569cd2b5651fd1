/*
 * Shows a full-screen lock-screen popup whose background is picked by device memory class. Once
 * the window is on stage it subscribes to UIPopup.OnPopupShow and brings itself to front whenever
 * any popup is shown. It unsubscribes on removal.
 */
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using FairyGUI;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    [View("PopupLockScreen.Main", default(CameraTypes))]
    public class PopupLockScreenMediator : VeryMediator
    {
        /// <summary>
        /// PopupLockNodeMediator compares popup names against this value so that it does not raise
        /// itself over the lock screen.
        /// </summary>
        public static readonly string ViewName = "PopupLockScreen";
        public static readonly string NAME = "PopupLockScreenMediator";
        public override string MediatorName => NAME;
        public PopupWindow Window => ViewComponent as PopupWindow;
        public string GetLockScreenBackgroundUrl()
        {
            string bgName = "lock_screen_bg";
            // Low-memory devices load the "_low" variant of the same texture.
            if (DeviceInfo.LowMemoryDevice)
                return $"texture/background/{bgName}_low.png";
            return $"texture/background/{bgName}.png";
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.onShowAnimation = (pop) =>
            {

            };
            ViewComponent.MakeFullScreen();
            Window.bringToFontOnClick = false;
            GLoader bgLoader = Window.contentPane.GetChild("bgLoader").asLoader;
            bgLoader.url = GetLockScreenBackgroundUrl();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            // The popup-show subscription is made in OnAddedToStage rather than here.
            Window.onAddedToStage.Add(OnAddedToStage);
        }
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            Window.onAddedToStage.Remove(OnAddedToStage);
            UIPopup.OnPopupShow -= HandlePopupShow;
        }

        public override void HandleNotification(INotification notification)
        {
        }
        /// <summary>
        /// Runs for every popup shown, with no check on which one, so the lock screen stays above
        /// each newly shown popup.
        /// </summary>
        private void HandlePopupShow(UIPopup popup, bool isShow)
        {

            // when show, we should bring ourselves to top
            if (isShow)
            {
                Window.BringToFront();
            }
        }

        private void OnAddedToStage()
        {
            // Subscribed when the window is added to the stage rather than at register time.
            // Repeated shows without a remove keep a single subscription.
            UIPopup.OnPopupShow -= HandlePopupShow;
            UIPopup.OnPopupShow += HandlePopupShow;
        }


    }
}
