/*
 * Plays a replay video on top of the scene-jump popup. OnCreate builds a HistoryVideo component,
 * fits its video area to a fixed aspect ratio, and lays a new video player over that area. The
 * player then follows the area's size and position, including during the min/max transitions. An
 * EVT_SHOW_HISTORYVIDEO notification carries the video and a caller token. ShowVideo starts
 * playback and reports EVT_HISTORYVIDEO_SHOW, and the close actions stop it and report
 * EVT_HISTORYVIDEO_HIDE with the same token. A late-update hook drives the player each frame while
 * the view is visible. Audio, pause and lock-screen events pause playback.
 */
using System.Collections.Generic;
using Dravilix.Morton3D.Player.Config;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupScratchJumpScene.Main")]
    public class PopupHistoryVideoMediator : VeryMediator
    {

        /// <summary>
        /// Audio playback, broadcast audio and app pause all pause the player, and
        /// CLOSE_JUMP_WINDOW closes the mode-switch dropdown.
        /// </summary>
        private static readonly string[] notificationInterests = {
            "EVT_SHOW_HISTORYVIDEO",
            "EVT_AUDIO_PLAYED",
            "EVT_ADDBROADCAST_AUDIO",
            "APP_PAUSE",
            "CLOSE_JUMP_WINDOW"
        };

        public override string MediatorName => "PopupHistoryVideoMediator";
        PopupWindow Window => ViewComponent as PopupWindow;




        GComponent _historyVideo;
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

        private AppProxy _appProxy;
        private Proxies.CourseProxy _courseProxy;

        /// <summary>
        /// Target width-to-height ratio that OnCreate fits the video area to.
        /// </summary>
        const float DESIGN_RATIO = 1.3343916f;

        // data received to show the video.
        private object _userData;
        /// <summary>
        /// The video now on screen. Error tracking reads its scene and id, so it is set before
        /// ShowVideo plays.
        /// </summary>
        private SoVideo _video;
        public override void OnCreate()
        {
            GComponent jumpersComponent = Window.contentPane.GetChild("sceneJumpers").asCom;
            jumpersComponent.GetChild("btn_close").onClick.Add(delegate ()
            {
                HideVideo();
            });

            // The replay view is sized to the content pane and keeps that size through a Size
            // relation.
            var ro = UIPackage.CreateObject("Morton", "HistoryVideo").asCom;
            GObject histVideo = ro.GetChild("video");
            _historyVideo = ro;

            _stateCtrl = ro.GetController("state");
            _videoName = ro.GetChild("videoName").asTextField;
            _videoMask = ro.GetChild("videoMask");
            _completeCtrl = ro.GetController("complete");
            // Going back to state 0 (the small view) puts the rounded mask back on. The "t0" hook
            // removes it when growing to full size.
            _stateCtrl.onChanged.Add(() =>
            {
                if (_stateCtrl.selectedIndex == 0)
                {
                    EnableRoundMask(true);
                }
            });

            ro.size = Window.contentPane.size;
            ro.AddRelation(Window.contentPane, RelationType.Size);
            Window.contentPane.AddChild(ro);

            float height = histVideo.height;
            float histY = histVideo.y;

            // A wide area keeps its height and narrows to match the ratio. For example, 800x500
            // gives 1.6, which is at least 1.334, so the width becomes about 667 and x centres it
            // within minMask. A taller area keeps its width, shrinks its height and is centred
            // vertically in its parent.
            float ratio = histVideo.width / histVideo.height;
            if (ratio >= DESIGN_RATIO)
            {
                var maskArea = ro.GetChild("minMask");
                histVideo.width = histVideo.height * DESIGN_RATIO;
                histVideo.x = (int)((maskArea.width - histVideo.width) / 2);
            }
            else
            {
                histVideo.height = histVideo.width / DESIGN_RATIO;
                histVideo.y = (int)((histVideo.parent.height - histVideo.height) / 2);
            }

            _videoModeSwitch = new VideoModeSwitch(ro.GetChild("comboSwitchVP").asComboBox, true);
            ro.GetChild("btnReplay").onClick.Add(delegate ()
            {
                _videoPlayer.Replay();
            });
            _topBarCtrl = ro.GetController("topBar");
            // The transition endpoints use the fitted size and position, so these calls must come
            // after the resize above.
            ro.GetTransition("t0").SetValue("maxsize", ro.width, ro.height);
            ro.GetTransition("t0").SetValue("minsize", histVideo.width, histVideo.height);
            ro.GetTransition("t1").SetValue("maxsize", ro.width, ro.height);
            ro.GetTransition("t1").SetValue("minsize", histVideo.width, histVideo.height);
            ro.GetTransition("t0").SetValue("startxy", histVideo.x, histVideo.y);
            ro.GetTransition("t1").SetValue("startxy", histVideo.x, histVideo.y);
            ro.GetTransition("t0").SetHook("maxsize", delegate ()
            {
                EnableRoundMask(false);
            });

            // wirte the new video component on!
            var videoComp = UIPackage.CreateObject("Morton", UINewVideoPlayer.FixResName("VideoPlayer"));
            videoComp.AddRelation(histVideo, RelationType.Size);
            videoComp.AddRelation(histVideo, RelationType.Top_Top);
            videoComp.AddRelation(histVideo, RelationType.Left_Left);
            videoComp.position = histVideo.position;
            videoComp.size = histVideo.size;
            ro.AddChildAt(videoComp, ro.GetChildIndex(histVideo));

            GObject closeBtn = ro.GetChild("closeButton");
            closeBtn.onClick.Add(() => { HideVideo(); });

            // The top bar depends on the player's state, so both this controller and the control
            // bar's showMenu controller refresh it.
            _videoStateCtrl = videoComp.asCom.GetController("state");
            _videoStateCtrl.onChanged.Add(delegate ()
            {
                UpdateTopBarState();
            });
            _videoPlayer = new UINewVideoPlayer(videoComp.asCom, false, false);
            _videoPlayer.Setup(true, false);
            _videoPlayer.DisableEndButtons();

            var btnMaxMin = ro.GetChild("btnMaxMin");
            btnMaxMin.onClick.Add(delegate ()
            {
                // Switches the state controller between 0 and 1. The button is in Check mode so
                // its selected look can follow, and ShowVideo clears it.
                _stateCtrl.selectedIndex = _stateCtrl.selectedIndex == 0 ? 1 : 0;
            });
            _minMaxBtn = btnMaxMin.asButton;
            _minMaxBtn.mode = ButtonMode.Check;

            var minMask = ro.GetChild("minMask");
            minMask.onClick.Add(delegate ()
            {
                HideVideo();
            });

            var controlBar = videoComp.asCom.GetChild("controlBar");
            // Without a controlBar, _showMenuCtrl stays null, and UpdateTopBarState allows for
            // that.
            if (controlBar != null)
            {
                _showMenuCtrl = controlBar.asCom.GetController("showMenu");
                _showMenuCtrl.onChanged.Add(delegate ()
                {
                    UpdateTopBarState();
                });
            }
        }

        /// <summary>
        /// Resets to hidden, small and masked, and hooks the update, error and audio-check
        /// callbacks. OnRemove removes each of these, and disposes the player last.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            // HandleUpdate runs on every late update, but only does work while the view is
            // visible.
            AppModule.onLateUpdate += HandleUpdate;

            _videoPlayer.OnErrorReceivedCallback += TrackHistoryVideoError;

            _videoPlayer.AddToStage();
            _historyVideo.visible = false;
            _stateCtrl.selectedIndex = 0;
            EnableRoundMask(true);
            UpdateTopBarState();
            _videoModeSwitch.Init(true);
            _userData = null;

            // Lets BroadcastVoice ask whether this replay is playing.
            BroadcastVoice.avPlayingExtension += AVPlayingChecker;
        }

        public override void OnRemove()
        {
            BroadcastVoice.avPlayingExtension -= AVPlayingChecker;

            AppModule.onLateUpdate -= HandleUpdate;
            _videoModeSwitch.Uninit();
            _videoPlayer.OnErrorReceivedCallback -= TrackHistoryVideoError;
            _videoPlayer.RemoveFromStage();
            _videoPlayer.Dispose();
            base.OnRemove();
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
                // If a video was already shown, its token gets a HIDE first, so the old caller is
                // told before the new video takes over.
                case "EVT_SHOW_HISTORYVIDEO":
                    //hide current playing video
                    if (_userData != null)
                    {
                        SendNotification("EVT_HISTORYVIDEO_HIDE", _userData);
                    }
                    // The body must be an object array holding a SoVideo at 0 and the caller's
                    // token at 1. The cast throws for any other shape.
                    object[] data = (object[])notification.Body;
                    _video = (SoVideo)data[0];
                    _videoName.text = string.Empty;
                    _userData = data[1];
                    ShowVideo(_video);
                    break;
                case "EVT_AUDIO_PLAYED":
                case "EVT_ADDBROADCAST_AUDIO":
                    if (_videoPlayer != null)
                    {
                        _videoPlayer.Paused = true;
                    }
                    break;
                case "APP_PAUSE":
                    if (_videoPlayer != null)
                    {
                        _videoPlayer.Paused = true;
                    }
                    break;
                case "CLOSE_JUMP_WINDOW":
                    _videoModeSwitch.HidePopup();
                    break;
            }
        }


        /// <summary>
        /// Caching the next video uses null-conditional calls, so a missing course proxy or player
        /// just skips it. The show notification reads the URL from the inner player after Play has
        /// been given it.
        /// </summary>
        private void ShowVideo(SoVideo video)
        {

            _historyVideo.visible = true;
            // 传递本视频数据到 context, 并开始加载和播放视频
            _videoPlayer.context = _video;
            _courseProxy?.Player?.VideoPlayerStreaming?.TryCacheNextVideo(video);
            _videoPlayer.Play(video.videoRes.GetURL(), false);
            _minMaxBtn.selected = false;
            _stateCtrl.selectedIndex = 0;
            var dt = new Dictionary<string, object>
            {
                { "videoUrl", _videoPlayer.mPlayer.url },
                { "userData", _userData }
            };
            SendNotification("EVT_HISTORYVIDEO_SHOW", dt);
        }

        /// <summary>
        /// 点击回看右下角的x，关闭全局历史回看
        /// </summary>
        private void HideVideo()
        {
            _videoPlayer.Stop();
            _historyVideo.visible = false;
            _stateCtrl.selectedIndex = 0;
            //通知全局回看取消
            SendNotification("EVT_HISTORYVIDEO_HIDE", _userData);
        }

        /// <summary>
        /// When the lock screen forces full screen, the video is paused once it has played past 0.1
        /// seconds.
        /// </summary>
        private void HandleUpdate()
        {
            if (_historyVideo.visible)
            {
                _videoPlayer.UpdateVideoPlayer();
                if (_courseProxy.lockScreenData.LockFullScreen && _videoPlayer.playing && _videoPlayer.TimeNow > 0.1f)
                {
                    _videoPlayer.Paused = true;
                }
            }
        }

        /// <summary>
        /// The top bar shows (index 0) when the player state is 1, 2 or 4, unless mobile mode is on
        /// and the control menu is open. Otherwise it is hidden and the mode dropdown is closed.
        /// The "complete" controller goes to 1 only in player state 2.
        /// </summary>
        private void UpdateTopBarState()
        {
            _topBarCtrl.selectedIndex = ((_videoStateCtrl.selectedIndex == 1 || _videoStateCtrl.selectedIndex == 2 || _videoStateCtrl.selectedIndex == 4) && !(UINewVideoPlayer.MobileMode && _showMenuCtrl != null && _showMenuCtrl.selectedIndex != 0)) ? 0 : 1;
            if (_topBarCtrl.selectedIndex != 0)
            {
                _videoModeSwitch.HidePopup();
            }
            _completeCtrl.selectedIndex = (_videoStateCtrl.selectedIndex == 2) ? 1 : 0;
        }


        /// <summary>
        /// Builds a tracking event named node_video_review with device info, scene id, video id and
        /// the error text, and sends it through WebAPI.
        /// </summary>
        private void TrackHistoryVideoError(string message)
        {
            var data = new LitJson.JsonData();
            data["device_info"] = _appProxy.BuildTrackU3DDeviceCommon();
            data["scene_id"] = _video.scene.id;
            data["video_id"] = _video.id;
            data["video_error"] = message;
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("node_video_review", data));
        }

        /// <summary>
        /// 检查回看视频音频是否正在播放中
        /// </summary>
        /// <returns></returns>
        private bool AVPlayingChecker()
        {
            return _historyVideo != null && _historyVideo.visible && _videoPlayer.playing;
        }

        /// <summary>
        /// The mask is taken from the videoMask child's display object. Removing it lets the view
        /// fill the window at full size.
        /// </summary>
        private void EnableRoundMask(bool enable)
        {
            if (enable)
            {
                _historyVideo.mask = _videoMask.displayObject;
            }
            else
            {
                _historyVideo.mask = null;
            }
        }
    }
}
