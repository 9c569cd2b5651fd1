/*
 * Reuses the profile editor inside a popup window instead of a full page. OnCreate keeps the
 * window, then makes its first child the view before base setup, so every base control lookup
 * searches inside the popup's content. Closing hides the window instead of navigating back.
 */
using FairyGUI;
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    [View("PopupUserProfile.Main")]
    public class PopupUserProfileMediator : UserProfileMediator
    {
        public override string MediatorName => "PopupUserProfileMediator";
        private PopupWindow window;
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            window = ViewComponent as PopupWindow;
            // This swap must come before base.OnCreate, because the base looks up nickname, year
            // and the other controls on ViewComponent.
            ViewComponent = ViewComponent.GetChildAt(0).asCom;
            base.OnCreate();
            HeadIcon = ViewComponent.GetChild("headIcon");
           
        }

        public override string[] ListNotificationInterests()
        {
            return base.ListNotificationInterests();
        }

        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="notification">消息体</param>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification({1})", MediatorName, notification.Name);
            base.HandleNotification(notification);
           
        }

        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
        }

        /// <summary>
        /// Replaces the base's navigate-back with hiding the popup window kept in OnCreate.
        /// </summary>
        protected override void OnClose(EventContext context)
        {
            window.Hide();
        }
    }
}
