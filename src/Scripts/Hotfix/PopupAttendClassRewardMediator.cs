/*
 * Mediator for the attendance reward popup. On register it reads the current coin count, the new
 * count and a double flag from args. It shows the current count in a NumSlotWidget and passes the
 * widget, with the difference, to GoldRewardAnimContent. When the coin lands, a sound plays, the
 * widget rolls to the new count, "scale" plays, and the window hides two seconds later. OnRemove
 * disposes the animation content, which also disposes the widget.
 */
namespace Scripts.Hotfix
{
    using System;
    using VeryFS.Framework;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Framework.Utility;
    using FairyGUI;
    using PureMVC.Interfaces;
    using UnityEngine;
    using VeryFS.Utilities.Async;

    [View("PopupAttendClassReward.Morton")]
    public class PopupAttendClassRewardMediator : VeryMediator
    {
        private GComponent _animRoot;
        private GoldRewardAnimContent _animContent;

        public override string MediatorName => nameof(PopupAttendClassRewardMediator);

        private PopupWindow Window => base.ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // Replaces the show animation with one that does nothing.
            Window.onShowAnimation = (PopupWindow pop)=>
            {
            };
            ViewComponent.MakeFullScreen();
            _animRoot = Window.contentPane.GetChild("content").asCom;
        }

        public override void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            // The args must be int, int, bool in this order; a missing or mistyped entry throws.
            var curNum = (int)args[0];
            var nextNum = (int)args[1];
            var isDouble = (bool)args[2];
            var coinNumCom = Window.contentPane.GetChild("coinNumWidget").asCom;
            var numSlotWidget = new NumSlotWidget(coinNumCom.GetChild("numSlot").asCom);
            numSlotWidget.SetNum(curNum);
            // The reward shown is the difference; for example, 120 and 150 give 30.
            _animContent = new GoldRewardAnimContent(_animRoot, numSlotWidget, nextNum - curNum, isDouble);
            _animContent.ReceiveCoinEndCallback += async () =>
            {
                await AudioUtil.PlaySound("audio/goldReward/增加金币.mp3");
                // Hiding is timed at 2000 ms and is not tied to the roll finishing.
                numSlotWidget.SetNum(nextNum, true);
                coinNumCom.GetTransition("scale").Play();
                await FSTask.Delay(2000);
                Window.Hide();
            };
            UniversalEventTrack.TrackCheckingInShow();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            _animContent?.Dispose();
            _animContent = null;
        }

        /// <summary>
        /// Empty, so this mediator subscribes to no notifications and HandleNotification only
        /// traces.
        /// </summary>
        private static readonly string[] notificationInterests = new string[0];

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
