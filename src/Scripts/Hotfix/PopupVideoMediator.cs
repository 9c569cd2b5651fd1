/*
 * Shows a video in a full-screen popup that switches between a small, round-masked view and a
 * large one. OnCreate builds the player: it creates a VideoPlayer object from the package, ties
 * its size and top-left corner to the "video" placeholder, inserts it at the placeholder's index,
 * and wires the close, replay, max/min and outside-click controls. OnRegister hooks the
 * late-update loop, the error callback and the broadcast-voice playing check, resets to the small
 * state and plays the URL from the first argument; OnRemove undoes each hook before disposing the
 * player. Other audio, app pause and a screen lock all pause playback.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupVideo.Morton")]
    public class PopupVideoMediator : VeryMediator
    {
        private const float DESIGN_RATIO = 1.7777778f;

        GComponent _videoView;
        GObject _videoMask;

        UINewVideoPlayer _videoPlayer;
        Controller _stateCtrl;
        Controller _videoStateCtrl;

        Controller _showMenuCtrl;
        Controller _topBarCtrl;
        Controller _completeCtrl;
        VideoModeSwitch _videoModeSwitch;
        GTextField _videoName;
        GButton _minMaxBtn;

        private SoVideo _video;

        AppProxy _appProxy;
        Scripts.Hotfix.Proxies.CourseProxy _courseProxy;
        string _videoUrl;

        /// <summary>
        /// Names routed to HandleNotification; each one either pauses the player or checks the
        /// screen lock.
        /// </summary>
        static readonly string[] notificationInterests = {
            NameEvent.EVT_AUDIO_PLAYED,
            NameEvent.EVT_ADDBROADCAST_AUDIO,
            NameEvent.APP_PAUSE,
            CourseProxy.CMD_LOCK_SCREEN,
            NameEvent.EVT_WALKIETALKIE_PLAY,
        };

        public override string MediatorName { get { return "PopupVideoMediator"; } }

        private PopupWindow Window { get { return ViewComponent as PopupWindow; } }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void OnCreate()
        {
            this.ViewComponent.MakeFullScreen();

            var videoView = Window.contentPane.GetChild("video").asCom;
            GObject video = videoView.GetChild("video");
            Window.bringToFontOnClick = false;
            _videoView = videoView;

            _stateCtrl = videoView.GetController("state");

            _videoName = videoView.GetChild("videoName").asTextField;
            _videoMask = videoView.GetChild("videoMask");
            _completeCtrl = videoView.GetController("complete");

            // State 0 is the small view and always gets the round mask back; the mask is removed
            // by the t0 transition's maxsize hook.
            _stateCtrl.onChanged.Add(() =>
            {
                if (_stateCtrl.selectedIndex == 0)
                {
                    // Min
                    EnableRoundMask(true);
                }
            });

            _videoModeSwitch = new VideoModeSwitch(videoView.GetChild("comboSwitchVP").asComboBox, true);

            var btnReplay = videoView.GetChild("btnReplay");
            btnReplay.onClick.Add(() =>
            {
                _videoPlayer.Replay();
            });

            _topBarCtrl = videoView.GetController("topBar");

            // Both transitions get the same endpoints: the whole view size as max, the placeholder
            // size as min and the placeholder position as start, so switching states scales the
            // video between these two boxes.
            videoView.GetTransition("t0").SetValue("maxsize", new object[] { videoView.width, videoView.height });
            videoView.GetTransition("t0").SetValue("minsize", new object[] { video.width, video.height });

            videoView.GetTransition("t1").SetValue("maxsize", new object[] { videoView.width, videoView.height });
            videoView.GetTransition("t1").SetValue("minsize", new object[] { video.width, video.height });

            videoView.GetTransition("t0").SetValue("startxy", new object[] { video.x, video.y });
            videoView.GetTransition("t1").SetValue("startxy", new object[] { video.x, video.y });

            videoView.GetTransition("t0").SetHook("maxsize", () =>
            {
                EnableRoundMask(false);
            });

            // Relations make the player follow the placeholder's size and top-left corner as the
            // transitions resize it, and inserting it at the placeholder's index gives it the same
            // place in the drawing order.
            GObject videoPlayer = UIPackage.CreateObject("Morton", UINewVideoPlayer.FixResName("VideoPlayer"));
            videoPlayer.AddRelation(video, RelationType.Size);
            videoPlayer.AddRelation(video, RelationType.Top_Top);
            videoPlayer.AddRelation(video, RelationType.Left_Left);
            videoPlayer.position = video.position;
            videoPlayer.size = video.size;
            videoView.AddChildAt(videoPlayer, videoView.GetChildIndex(video));

            GObject closeButton = videoView.GetChild("closeButton");
            // Resets to the small state, then HideVideo stops playback and closes the window.
            closeButton.onClick.Add(() =>
            {
                _stateCtrl.selectedIndex = 0;
                HideVideo();
            });

            _videoStateCtrl = videoPlayer.asCom.GetController("state");
            // The top bar is recomputed whenever the player's own state controller changes.
            _videoStateCtrl.onChanged.Add(() =>
           {
               UpdateTopBarState();
           });

            _videoPlayer = new UINewVideoPlayer(videoPlayer.asCom, false, true);
            _videoPlayer.Setup(true);
            _videoPlayer.DisableEndButtons();

            GObject btnMaxMin = videoView.GetChild("btnMaxMin");
            btnMaxMin.onClick.Add(() =>
            {
                // Toggles between state 0 (small) and state 1 (large).
                _stateCtrl.selectedIndex = _stateCtrl.selectedIndex == 0 ? 1 : 0;
            });
            _minMaxBtn = btnMaxMin.asButton;
            // Check mode lets the button keep a selected look; ShowVideo clears it for each new
            // video.
            _minMaxBtn.mode = ButtonMode.Check;

            GObject _minMask = videoView.GetChild("minMask");
            _minMask.onClick.Add(() =>
            {
                HideVideo();
            });

            // The show-menu controller exists only when the player has a control bar;
            // UpdateTopBarState treats a missing one as a closed menu.
            GComponent controlBar = videoPlayer.asCom.GetChild("controlBar").asCom;
            if (controlBar != null)
            {
                this._showMenuCtrl = controlBar.asCom.GetController("showMenu");
                this._showMenuCtrl.onChanged.Add(() =>
               {
                   UpdateTopBarState();
               });
            }
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            _appProxy = Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            _courseProxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            // Every hook added here is removed in OnRemove, and the proxies are fetched first
            // because HandleUpdate reads _courseProxy.
            AppModule.onLateUpdate += HandleUpdate;
            _videoPlayer.OnErrorReceivedCallback += TrackHistoryVideoError;
            _videoPlayer.AddToStage();

            // Each showing starts small with the round mask, whatever state the last showing ended
            // in.
            _stateCtrl.selectedIndex = 0;
            EnableRoundMask(true);

            UpdateTopBarState();

            _videoModeSwitch.Init();

            // Lets BroadcastVoice ask whether this video is playing.
            BroadcastVoice.avPlayingExtension += AVPlayingChecker;

            _videoName.text = String.Empty;
            // args[0] is the URL; it is also sent with the open notification here and the closed
            // notification in OnRemove.
            _videoUrl = args[0] as string;
            ShowVideo(_videoUrl);
            Facade.SendNotification(NameEvent.EVT_POPUP_VIDEO_VIEW_OPEN, _videoUrl);
        }

        /// <summary>
        /// Removes every hook before RemoveFromStage and Dispose, so no late update or voice check
        /// reaches a disposed player.
        /// </summary>
        public override void OnRemove()
        {
            BroadcastVoice.avPlayingExtension -= AVPlayingChecker;
            AppModule.onLateUpdate -= HandleUpdate;
            _videoModeSwitch.Uninit();
            _videoPlayer.OnErrorReceivedCallback -= TrackHistoryVideoError;
            _videoPlayer.RemoveFromStage();
            _videoPlayer.Dispose();
            base.OnRemove();
            Facade.SendNotification(NameEvent.EVT_POPUP_VIDEO_VIEW_CLOSED, _videoUrl);
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", this.MediatorName);
            switch (notification.Name)
            {
                // Other audio starting, app pause and walkie-talkie playback only pause the
                // player; nothing here resumes it.
                case NameEvent.EVT_AUDIO_PLAYED:
                case NameEvent.EVT_ADDBROADCAST_AUDIO:
                case NameEvent.EVT_WALKIETALKIE_PLAY:
                    if (_videoPlayer != null)
                    {
                        _videoPlayer.Paused = true;
                    }
                    break;
                case NameEvent.APP_PAUSE:
                    if (_videoPlayer != null)
                    {
                        _videoPlayer.Paused = true;
                    }
                    break;
                case CourseProxy.CMD_LOCK_SCREEN:
                    {
                        HandleLockScreen();
                    }
                    break;
            }
        }

        private void ShowVideo(string url)
        {
            this._videoView.visible = true;
            // Starts the URL and resets the max/min button to unselected, matching the small state
            // set in OnRegister.
            _videoPlayer.Play(url, false);

            _minMaxBtn.selected = false;
        }

        /// <summary>
        /// Shared by the close button and the outside mask: stops playback, hides the view and
        /// resets to the small state before hiding the window.
        /// </summary>
        private void HideVideo()
        {
            _videoPlayer.Stop();
            this._videoView.visible = false;
            _stateCtrl.selectedIndex = 0;

            Window.Hide();
        }

        /// <summary>
        /// Advances the player on each late update, but only while the view is visible. During a
        /// screen lock a playing video is paused once its time passes 0.1 s.
        /// </summary>
        private void HandleUpdate()
        {
            if (this._videoView.visible)
            {
                _videoPlayer.UpdateVideoPlayer();

                if(_courseProxy.lockScreenData.LockScreen
                    && _videoPlayer.IsPlaying
                    && _videoPlayer.TimeNow > 0.1f)
                {
                    _videoPlayer.Paused = true;
                }
            }
        }

        /// <summary>
        /// Player states checked: 1 replay, 2 complete, 4 error. The top bar shows (index 1) in any
        /// other state, or in mobile mode with the menu open; for example state 2 with no menu
        /// gives top bar 0 and complete page 1. Showing the top bar also closes the mode-switch
        /// popup.
        /// </summary>
        private void UpdateTopBarState()
        {
            bool isComplete = _videoStateCtrl.selectedIndex == 2;
            bool isReplay = _videoStateCtrl.selectedIndex == 1;
            bool isError = _videoStateCtrl.selectedIndex == 4;
            bool showMenu = UINewVideoPlayer.MobileMode && this._showMenuCtrl != null && this._showMenuCtrl.selectedIndex != 0;

            _topBarCtrl.selectedIndex = ((!isComplete && !isReplay && !isError) || showMenu) ? 1 : 0;
            if (_topBarCtrl.selectedIndex != 0)
            {
                _videoModeSwitch.HidePopup();
            }

            _completeCtrl.selectedIndex = _videoStateCtrl.selectedIndex == 2 ? 1 : 0;
        }

        private void TrackHistoryVideoError(string message)
        {
        }

        /// <summary>
        /// True only while the view exists and is visible and the player is playing.
        /// </summary>
        private bool AVPlayingChecker()
        {
            return _videoView != null && _videoView.visible && _videoPlayer.playing;
        }

        /// <summary>
        /// Uses the videoMask object's display object as the clip; null removes it so the large
        /// view is not clipped.
        /// </summary>
        private void EnableRoundMask(bool enable)
        {
            if (enable)
            {
                _videoView.mask = _videoMask.displayObject;
            }
            else
            {
                _videoView.mask = null;
            }
        }

        /// <summary>
        /// Pauses only when the lock turns on; HandleUpdate also pauses during a lock, which
        /// catches a video that starts playing later.
        /// </summary>
        private void HandleLockScreen()
        {
            CourseProxy courseProxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            if (courseProxy.lockScreenData.LockScreen)
            {
                if (_videoPlayer != null)
                {
                    _videoPlayer.Paused = true;
                }
            }
            else
            {
            }
        }
    }
}
