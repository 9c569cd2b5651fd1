/*
 * Plays a feedback video in a popup: the first argument is the video URL and the optional second
 * says whether the popup closes when playback completes. A VideoPlayerControl is built on the
 * "video" child only for a non-empty URL; otherwise the field stays null and later calls on it are
 * skipped by the null-conditional operator. Registration and removal each send a window show or
 * hide notification immediately plus a video open or closed notification, the closed one carrying
 * the URL. App pause, other audio and a screen lock pause the video, while leaving the question or
 * pressing Escape hides the popup.
 */
using UnityEngine;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Utility;
using Dravilix.Morton3D.Player;
using UnityEngine.UI;
using Scripts.Application;

namespace Scripts.Hotfix
{
    [View("PopupVideoFeedback.Morton")]
    public class PopupVideoFeedbackMediator : VeryMediator
    {
        /// <summary>
        /// Returned by ListNotificationInterests; HandleNotification acts on each of these names.
        /// </summary>
        private static readonly string[] notificationInterests = {
            NameEvent.APP_PAUSE,
            NameEvent.EVENT_LEAVE_QUESTION,
            NameEvent.ESCAPEKEYDOWN,
            NameEvent.EVT_AUDIO_PLAYED,
            CourseProxy.CMD_LOCK_SCREEN,
        };
        string _videoUrl;
        VideoPlayerControl _videoPlayerCtl;

        public override string MediatorName { get { return "PopupVideoFeedbackMediator"; } }

        private PopupWindow Window { get { return ViewComponent as PopupWindow; } }

        public override void OnCreate()
        {
            Window.LinkButtonResult("btnOk", 0);
            // Clicking the popup does not bring it to the front of other windows.
            Window.bringToFontOnClick = false;
        }

        public override void OnRegister(object[] args)
        {
            string url = "";
            bool autoClose = false;
            if (args != null && args.Length >= 1)
            {
                url = (string)args[0];
            }
            // Kept so OnRemove can report which video was closed.
            _videoUrl = url;
            if (args != null && args.Length >= 2)
            {
                autoClose = (bool)args[1];
            }
            Debug.Log(MediatorName + " videoUrl:" + url);
            if (!string.IsNullOrEmpty(url))
            {
                var videoView = Window.contentPane.GetChild("video").asCom;
                _videoPlayerCtl = new VideoPlayerControl(
                    videoView,
                    url,
                    true,
                    VideoPlayers.Default);

                if (autoClose)
                {
                    _videoPlayerCtl.OnComplete = () =>
                    {
                        Window.Hide();
                    };
                }
            }
            // The window-show event is sent immediately with the view name, the same name the hide
            // event in OnRemove carries.
            Facade.SendNotificationImmediately(NameEvent.EVT_POPUP_WINDOW_SHOW, "PopupVideoFeedback.Morton");
            Facade.SendNotification(NameEvent.EVT_POPUP_VIDEO_VIEW_OPEN);
        }

        public override void OnRemove()
        {
            // Disposing and then nulling the field turns any later pause call into a no-op.
            _videoPlayerCtl?.Dispose();
            _videoPlayerCtl = null;
            Facade.SendNotificationImmediately(NameEvent.EVT_POPUP_WINDOW_HIDE, "PopupVideoFeedback.Morton");
            Facade.SendNotification(NameEvent.EVT_POPUP_VIDEO_VIEW_CLOSED, _videoUrl);
            FeedbackTrack.TrackHide();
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
                // App pause and other audio only pause the video; nothing here resumes it.
                case NameEvent.APP_PAUSE:
                    {
                        _videoPlayerCtl?.Pause();
                    }
                    break;
                case NameEvent.EVENT_LEAVE_QUESTION:
                case NameEvent.ESCAPEKEYDOWN:
                    Window.Hide();
                    break;
                case NameEvent.EVT_AUDIO_PLAYED:
                    {
                        _videoPlayerCtl?.Pause();
                    }
                    break;
                case CourseProxy.CMD_LOCK_SCREEN:
                    {
                        HandleLockScreen();
                    }
                    break;
            }
        }

        /// <summary>
        /// Acts only when the lock turns on; turning it off does nothing, so the video stays
        /// paused.
        /// </summary>
        private void HandleLockScreen()
        {
            CourseProxy courseProxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            if (courseProxy.lockScreenData.LockScreen)
            {
                _videoPlayerCtl?.Pause();
            }
            else
            {
            }
        }
    }
}
