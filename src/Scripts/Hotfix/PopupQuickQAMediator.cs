/*
 * Drives a full-screen popup window for the quick question-and-answer view, registered through the
 * View attribute. OnRegister builds a class view controller from the content pane's "classView"
 * child and a QuickQAController that wraps the window and that controller, then hooks the global
 * popup-show event. Exit and audio-stop notifications are handled here, and every notification is
 * also passed to the class view controller. OnRemove unhooks the event and releases both
 * controllers.
 */
using FairyGUI;
using PureMVC.Interfaces;

using System.Collections.Generic;

using UnityEngine;

using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View( "PopupQuickQA.FindError" , ViewType.PopupWindow )]
    public class PopupQuickQAMediator : VeryMediator
    {
        private static readonly string[] notificationInterests = new[] { NotificationName.EVENT_MORTONG_SHUT_DOWN , NotificationName.EVENT_LEAVE_QUICK_ANSWER , NotificationName.EVT_AUDIO_STOPPED };
        public const string            TAG                     = "[PopupQuickQA]";

        public const string Name = "PopupQuickQA";

        FindErrorClassViewController mClassViewController;
        QuickQAController            mQuickQAController;

        public override string MediatorName => Name;

        PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            Window.onShowAnimation = ( popup )=> { };

            // Stretches the window over the screen and stops clicks from raising it above other
            // windows.
            Window.MakeFullScreen();
            Window.bringToFontOnClick = false;

            Window.onShowAnimation = null;
        }

        public override void OnRegister( object[] args )
        {
            HotLog.LogTrack( MediatorName , nameof(OnRegister) );
            var component = Window.contentPane.GetChild( "classView" ).asCom;

            mClassViewController = new FindErrorClassViewController( component , this );
            mQuickQAController   = new QuickQAController( ViewComponent , mClassViewController );
            mQuickQAController.OnRegister( args );

            // UIPopup.OnPopupShow is static, so this handler keeps the controller reachable until
            // OnRemove detaches it.
            UIPopup.OnPopupShow += mQuickQAController.HandlePopupShow;
        }

        public void OnExit() { Window.Hide(); }

        public override void OnRemove()
        {
            HotLog.LogTrack( MediatorName , nameof(OnRemove) );
            base.OnRemove();

            UIPopup.OnPopupShow -= mQuickQAController.HandlePopupShow;

            mQuickQAController?.Dispose();
            mClassViewController?.OnRemove();
            mClassViewController = null;
        }

        public override string[] ListNotificationInterests()
        {
            var allInterest = new List<string>();
            allInterest.AddRange( notificationInterests );
            allInterest.AddRange( ClassViewController.ListNotificationInterests() );

            // Copies in order and skips repeats, so a name listed both here and by
            // ClassViewController is returned once, at its first position.
            var interests = new List<string>();

            foreach ( var interesting in allInterest )
            {
                if ( !interests.Contains( interesting ) ) { interests.Add( interesting ); }
            }

            return interests.ToArray();
        }

        public override void HandleNotification( INotification notification )
        {
            HotLog.LogTrack( "{0}.HandleNotification()" , MediatorName );

            switch ( notification.Name )
            {
                // Falls through, so leaving the quick answer and a shutdown both hide the window.
                case NotificationName.EVENT_LEAVE_QUICK_ANSWER :

                case NotificationName.EVENT_MORTONG_SHUT_DOWN : OnExit(); break;

                case NotificationName.EVT_AUDIO_STOPPED : mQuickQAController?.StopAudio(); break;

                default : break;
            }

            // Runs for every notification, including the exit cases handled above.
            mClassViewController?.HandleNotification( notification );
        }
    }
}
