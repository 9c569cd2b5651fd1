/*
 * Shows a QR code built from a URL passed at registration, with a prompt text, and optionally
 * turns it into a bind flow driven by a key in a third argument. In that flow the window hides at
 * once if the logged-in user already has a phone number. Otherwise it switches to the bind style,
 * starts the proxy's polling loop and arms a five-minute expiry timer. A successful login-result
 * notification closes the window only while in bind style. CloseWindow goes through HideWindow,
 * which cancels the timer and then clears the prompt, URL and texture, and OnRemove stops the
 * proxy's loop.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupQRCode.Common")]
    public class PopupQRCodeMediator : VeryMediator
    {
        /// <summary>
        /// A const copy of the proxy's event name, so it can serve as a case label in
        /// HandleNotification.
        /// </summary>
        private const string EVENT_LOGIN_RESULT = AppProxy.EVENT_LOGIN_RESULT;

        /// <summary>
        /// Returned by ListNotificationInterests, so login results are the only notification this
        /// mediator asks for.
        /// </summary>
        private static readonly string[] notificationInterests = new[]
        {
            EVENT_LOGIN_RESULT
        };

        private GTextField promptText;
        private GLoader qrcode;

        private Controller styleCtrl;
        /// <summary>
        /// Holds the active style even when styleCtrl is null; OnRegister and HandleNotification
        /// branch on it.
        /// </summary>
        private int curStyle = STYLECOMMOM;
        private const int STYLECOMMOM = 0;
        private const int STYLEBANDING = 1;

        public override string MediatorName => "PopupQRCodeMediator";

        private PopupWindow window;
        private GComponent view;
        private string qrUrl;
        private FSTimer fSTimer;
        public override void OnCreate()
        {
            // When ViewComponent is not a PopupWindow, this returns early and view, promptText and
            // qrcode stay unset.
            window = ViewComponent as PopupWindow;
            if (window == null)
                return;

            // The popup's content is the first child of the window component.
            view = ViewComponent.GetChildAt(0).asCom;

            // The close button reports result 0, the same value HideWindow writes before hiding.
            window.LinkButtonResult("btnClose", 0);
            promptText = view.GetChild("prompt").asTextField;
            qrcode = view.GetChild("qrcode").asLoader;

            // This path is optional, and a click handler is attached only when it resolves.
            var frame = view.GetChildByPath("frame.closeBtn");
            if (frame != null)
            {
                frame.onClick.Add(() => { CloseWindow(); });
            }
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            Debug.Log("OnRegister");

            var proxy = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;

            // When present, args must hold at least two entries: [0] the prompt text and [1] the
            // URL to encode; an optional [2] holds the key for the bind check.
            if (args != null)
            {
                promptText.text = args[0].ToString();
                qrUrl = args[1].ToString();
                Debug.Log("qrUrl = " + qrUrl);
                var tex = QRCodeTool.QRCode.Encode(qrUrl, 320);
                qrcode.texture = new NTexture(tex);

                styleCtrl = ViewComponent.GetController("style");
                // Resets to the common style on each registration, so a bind style from an earlier
                // showing does not carry over.
                SetStyle(STYLECOMMOM);

                if (args.Length >= 3)
                {
                    string wechatKey = args[2].ToString();

                    // A user who already has a phone number gets the window hidden, and the bind
                    // style, polling and timer below do not start.
                    if (!string.IsNullOrEmpty(proxy?.LoginInfo?.user?.phoneNumber))
                    {
                        HideWindow();
                        return;
                    }

                    SetStyle(STYLEBANDING);
                    // Starts the proxy's polling with the key as a bind check, using the web API's
                    // QR check method; OnRemove cancels it.
                    proxy.LoopChecher(wechatKey,AppProxy.CheckType.Bind, WebAPI.Instance.BindWechatQRCodeCheckLoginAsync);

                    // 5*60000 is 300000 ms, or five minutes. When the callback runs without
                    // cancel, it shows an expiry hint and closes; either way it clears the field.
                    fSTimer = FSTimer.Create(5*60000, cancel =>
                    {
                        fSTimer = null;
                        if (!cancel)
                        {
                            Facade.ShowHint("二维码已过期，请重新扫码登录",false);
                            CloseWindow();
                        }
                    });
                }
            }

            // curStyle is the bind style only when the third argument was given and the user had
            // no phone number, because the early return skips this check.
            if (curStyle == STYLEBANDING)
            {
                view.GetChild("frame").asCom.GetChild("closeBtn").asButton.onClick.Add(() => { CloseWindow(); });
            }

            // Closes immediately when the prompt or the URL is empty, which also covers a null
            // args.
            if (string.IsNullOrEmpty(promptText.text) || string.IsNullOrEmpty(qrUrl))
            {
                CloseWindow();
            }
        }

        private void CloseWindow()
        {
            // Hides first so that the expiry timer is cancelled before the fields are cleared.
            HideWindow();

            promptText.text = string.Empty;
            qrUrl = string.Empty;
            qrcode.texture = null;
        }

        private void HideWindow()
        {
            fSTimer?.Cancel();
            fSTimer = null;
            // Writes result 0 before Hide, matching the value the close button reports.
            window.result = 0;

            window.Hide();
        }
        public override void OnRemove()
        {
            base.OnRemove();

            var proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // Stops the polling that OnRegister started for the bind check.
            proxy.CancelLoop();
        }
        
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {

                case EVENT_LOGIN_RESULT:
                    var isSuccess = false;
                    // A null body or text other than a boolean leaves isSuccess false, so that
                    // case is treated as a failure.
                    bool.TryParse(notification.Body?.ToString(), out isSuccess);

                    // Only bind style reacts; in common style, login results leave the window
                    // open.
                    if (isSuccess && curStyle == STYLEBANDING)
                    {
                        CloseWindow();
                    }

                    break;

            }
        }

        /// <summary>
        /// Sets curStyle before touching the controller, so the style is recorded even if styleCtrl
        /// has not been fetched yet.
        /// </summary>
        private void SetStyle(int index = STYLECOMMOM)
        {
            curStyle = index;
            if (styleCtrl != null)
                styleCtrl.selectedIndex = index;
        }
    }
}
