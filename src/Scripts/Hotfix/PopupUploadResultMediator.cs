/*
 * Shows the result of a save: the first argument picks a page of the mode controller and the
 * optional second argument fills an extra-info text. Pages 0 and 1 close by themselves after two
 * seconds with result 0; higher pages stay open until a linked button sets the window result
 * (retry 1, quit 2, close 0) and hides it. No notifications are routed to it.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using Scripts.Application;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupUploadResult.Morton")]
    public class PopupUploadResultMediator : VeryMediator
    {
        /// <summary>
        /// Empty, so ListNotificationInterests names nothing for this mediator.
        /// </summary>
        static readonly string[] notificationInterests = new string[] {};
        Controller mode;
        GTextField _extraInfo;
        /// <summary>The popup's first argument: which result page it shows.</summary>
        public enum UploadResult
        {
            /// <summary>Saved; closes by itself.</summary>
            SUCCESS = 0,
            /// <summary>Saving failed; closes by itself.</summary>
            FAIL = 1,
        }

        public override string MediatorName { get { return "PopupUploadResultMediator"; } }

        private PopupWindow Window { get { return ViewComponent as PopupWindow; } }


        public override void OnCreate()
        {
            HotLog.LogTrack(this.MediatorName, "OnCreate");
            Window.LinkButtonResult("btnRetry", 1);
            Window.LinkButtonResult("btnQuit", 2);
            Window.LinkButtonResult("btnClose", 0);

            mode = Window.contentPane.GetController("mode");

            _extraInfo = Window.contentPane.GetChild("extra").asTextField;
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(this.MediatorName, "OnRegister");
            // Without arguments res stays 0 and the success page is shown; args[0] must be a boxed
            // int and args[1], when present, a string.
            int res = 0;
            string extra = "";
            if (args != null)
            {
                res = (int)args[0];
                if (args.Length > 1)
                {
                    extra = (string)args[1];
                }
            }

            // Whitespace-only text counts as none, so the field is cleared instead of keeping text
            // from an earlier showing.
            if (!string.IsNullOrWhiteSpace(extra))
            {
                this._extraInfo.text = extra;
            }
            else
            {
                this._extraInfo.text = "";
            }

            mode.selectedIndex = res;

            // Only pages 0 and 1 auto-hide; for example res = 2 leaves the popup waiting for a
            // button.
            if (mode.selectedIndex < 2)
            {
                HideAfter2Sec();
            }
        }


        /// <summary>
        /// Nothing awaits this; after 2000 ms it sets result 0, the same value the close button
        /// gives, before hiding.
        /// </summary>
        private async void HideAfter2Sec()
        {
            await FSTask.Delay(2000);

            this.Window.result = 0;
            this.Window.Hide();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(this.MediatorName, "OnRemove");
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", this.MediatorName);
        }
    }
}
