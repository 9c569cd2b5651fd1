/*
 * Drives a saving popup: on register it asks for the message box to show, sets a fixed saving tip
 * and picks a page of the loading controller from an optional bool argument. It then reacts to two
 * notifications: progress notifications carry a string percentage that is appended to the tip, and
 * the upload-end notification hides the window. LoadSpine can place a Spine loading effect in the
 * spine loader, and OnRemove disposes whatever effect is held.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    [View("PopupUpload.Morton")]
    public class PopupUploadMediator : VeryMediator
    {
        /// <summary>
        /// Returned by ListNotificationInterests, so only these two names reach HandleNotification.
        /// </summary>
        static readonly string[] notificationInterests = { NameEvent.EVENT_UPLOAD_END, ScratchIDEProxy.EVT_HOMEWORK_UPLOAD_PROGRESS };
        GLoader3D spineLoader;
        UISpineLoader spine;

        GTextField _tipText;

        Controller _showLoadingCtrl;

        public override string MediatorName { get { return "PopupUploadMediator"; } }

        private PopupWindow Window { get { return ViewComponent as PopupWindow; } }


        public override void OnCreate()
        {
            HotLog.LogTrack(this.MediatorName, "OnCreate");
            spineLoader = Window.contentPane.GetChild("spine").asLoader3D;

            _tipText = Window.contentPane.GetChild("text").asTextField;
            _showLoadingCtrl = Window.contentPane.GetController("loading");
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(this.MediatorName, "OnRegister");

            this.Facade.SendNotification(ScratchIDEProxy.EVT_IDE_SHOW_MSG_BOX);

            // The tip is reset on every registration, which also clears any percentage left from
            // an earlier upload.
            _tipText.text = "正在保存，请勿退出...";

            // Defaults to true, so a missing, empty or non-bool first argument still selects the
            // "true" loading page; only an explicit false selects "false".
            bool showLoading = true;
            if (args != null && args.Length > 0)
            {
                if (args[0] is bool)
                {
                    showLoading = (bool)args[0];
                }
            }
            _showLoadingCtrl.SetSelectedPage(showLoading ? "true" : "false");
        }


        /// <summary>
        /// Disposing and clearing the field lets a later LoadSpine start fresh.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(this.MediatorName, "OnRemove");
            if (spine != null)
            {
                spine.Dispose();
                spine = null;
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", this.MediatorName);
            switch (notification.Name)
            {
                case NameEvent.EVENT_UPLOAD_END:
                    {
                        Window.Hide();
                    }
                    break;
                case ScratchIDEProxy.EVT_HOMEWORK_UPLOAD_PROGRESS:
                    {
                        HandleUploadProgress(notification);
                    }
                    break;
            }
        }

        /// <summary>
        /// Disposes any effect already held before loading the next one, so at most one loader is
        /// alive at a time.
        /// </summary>
        private void LoadSpine()
        {
            if (spine != null)
            {
                spine.Dispose();
                spine = null;
            }
            spine = UISpineLoader.LoadSpine(spineLoader, "prefab/eff_loading_hardware.prefab");
        }

        /// <summary>
        /// Only a string body that parses as an integer from 0 to 100 updates the tip; "42" appends
        /// "42%", while "150", "abc" or a non-string body leave the text unchanged.
        /// </summary>
        private void HandleUploadProgress(INotification notification)
        {
            if (notification.Body is string)
            {
                string rate = (string)notification.Body;
                int progress;
                if (int.TryParse(rate, out progress))
                {
                    if (progress <= 100 && progress >= 0)
                    {
                        _tipText.text = $"正在保存，请勿退出...{progress}%";
                    }
                }
            }
        }
    }
}
