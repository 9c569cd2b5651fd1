/*
 * A full-screen popup that plays an exam-paper explanation video from a URL. OnCreate builds the
 * page once: it fits the video area to a fixed aspect ratio, layers the player over it, and sets
 * up min/max transitions and buttons. Each OnRegister takes the URL, the open channel and the
 * paper data, resets the layout, subscribes to the late-update and error events, starts playback
 * and reports a show event. OnRemove reports how far the video played, unsubscribes and disposes
 * of the player. App pause and audio-played notifications pause the player, and resume unpauses
 * it. The top bar and the "complete" overlay follow the player's state controller.
 */
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Newtonsoft.Json;
using PureMVC.Patterns;
using Scripts.Application;
using SensorsAnalytics;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    [ViewAttribute("PopupExamPaperVideo.Exam")]
    public class PopupExamPaperVideoMediator : VeryMediator
    {
        public enum OpenChannel
        {
            Button, //口播按钮
            Tips    //题卡的提示
        }
        /// <summary>
        /// Width-to-height ratio the video area is fitted to.
        /// </summary>
        private const float DESIGN_RATIO = 1.3343916f;
        public override string MediatorName => "PopupExamPaperVideoMediator";
        private AppProxy _appProxy;
        GComponent _historyVideo;
        private Controller _stateCtrl;
        private GTextField _videoName;
        private GObject _videoMask;
        private Controller _completeCtrl;
        private Controller _videoStateCtrl;
        private GComboBox _comboVideoPlayers = null;
        private Controller _topBarCtrl = null;

        private UINewVideoPlayer _videoPlayer = null;

        private GButton _minMaxBtn = null;
        private Controller _showMenuCtrl = null;

        private PopupWindow Window => ViewComponent as PopupWindow;

        private SoVideo _video = null;
        private string _videoUrl;

        private Vector2 _startVideoSize;

        private GObject _videoGraph;

        private OpenChannel _openChannel;
        private ExamPaperData _paperData;
        private VideoModeSwitch _videoModeSwitch;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private object _userData;  //传入api回调

        public override void OnCreate()
        {
            Window.SetSize(GRoot.inst.width,GRoot.inst.height);
            var page = UIPackage.CreateObject("Morton", "HistoryVideo").asCom;
            _videoGraph = page.GetChild("video");
            _historyVideo = page;
            _stateCtrl = page.GetController("state");
            _videoName = page.GetChild("videoName").asTextField;
            _videoMask = page.GetChild("videoMask");
            _completeCtrl = page.GetController("complete");
            // Going back to state 0 (the small view) turns the rounded mask back on; the "maxsize"
            // hook on t0 turns it off.
            _stateCtrl.onChanged.Add(()=>
            {
                if (_stateCtrl.selectedIndex == 0)
                {
                    EnableRoundMask(true);
                }
            });
            page.size = Window.contentPane.size;
            page.AddRelation(Window.contentPane, RelationType.Size);

            Window.contentPane.AddChild(page);
            
            var ratio = _videoGraph.width / _videoGraph.height; // 1.3343916
            // Shrinks the side that is too long and centers along it. Example: 800×400 has ratio
            // 2, so the width becomes about 533.8 and x centers it on screen.
            if (ratio >= DESIGN_RATIO) // 长度换算成高度
            {
                _videoGraph.width = _videoGraph.height * DESIGN_RATIO;
                _videoGraph.x = (int)((GRoot.inst.width - _videoGraph.size.x) / 2);
            }
            else
            {
                _videoGraph.height = _videoGraph.width / DESIGN_RATIO;
                _videoGraph.y = (int)((GRoot.inst.height - _videoGraph.size.y) / 2);
            }

            _startVideoSize = _videoGraph.size;
            
            _videoModeSwitch = new VideoModeSwitch(page.GetChild("comboSwitchVP").asComboBox,true);

            page.GetChild("btnReplay").onClick.Add(() =>
            {
                _videoPlayer.Replay();
            });

            // Centers the fitted area on both axes and keeps that as the small-view layout used
            // below by the transitions.
            _videoGraph.size = _startVideoSize;
            _videoGraph.x = (int)((GRoot.inst.width - _videoGraph.size.x) / 2);
            _videoGraph.y = (int)((GRoot.inst.height - _videoGraph.size.y) / 2);
            
            _topBarCtrl = page.GetController("topBar");
            // The transitions get the page size as the full size and the fitted video size and
            // position as the small one; they are set before the player is created and so use the
            // fitted values.
            page.GetTransition("t0").SetValue("maxsize", page.width, page.height);
            page.GetTransition("t0").SetValue("minsize", _videoGraph.width, _videoGraph.height);
            page.GetTransition("t1").SetValue("maxsize", page.width, page.height);
            page.GetTransition("t1").SetValue("minsize", _videoGraph.width, _videoGraph.height);
            page.GetTransition("t0").SetValue("startxy", _videoGraph.x, _videoGraph.y);
            page.GetTransition("t1").SetValue("startxy", _videoGraph.x, _videoGraph.y);
            page.GetTransition("t0").SetHook("maxsize", () =>
            {
                EnableRoundMask(false);
            });

            var player = UIPackage.CreateObject("Morton", UINewVideoPlayer.FixResName("VideoPlayer"));
            // Keeps the player matched to the video area's size and top-left corner, so the
            // transitions move and resize the player too.
            player.AddRelation(_videoGraph, RelationType.Size);
            player.AddRelation(_videoGraph, RelationType.Top_Top);
            player.AddRelation(_videoGraph, RelationType.Left_Left);
            player.position = _videoGraph.position;
            player.size = _videoGraph.size;
            // Puts the player at the video area's child index, which places it just below that
            // object in the draw order.
            page.AddChildAt(player, page.GetChildIndex(_videoGraph));

            var closeButton = page.GetChild("closeButton");
            closeButton.onClick.Add(() =>
            {
                HideVideo();
            });

            _videoStateCtrl = player.asCom.GetController("state");
            _videoStateCtrl.onChanged.Add(() =>
            {
                UpdateTopBarState();
            });
            _videoPlayer = new UINewVideoPlayer(player.asCom, false);
            _videoPlayer.enableExceptionRecover = true;
            _videoPlayer.Setup(true, false);
            _videoPlayer.SetStopClearRecord(false);
            _videoPlayer.DisableEndButtons();
            var btnMaxMin = page.GetChild("btnMaxMin");
            btnMaxMin.onClick.Add(() =>
            {
                // Toggles between the small view (0) and the large view (1).
                _stateCtrl.selectedIndex = _stateCtrl.selectedIndex == 0 ? 1 : 0;
            });
            _minMaxBtn = btnMaxMin.asButton;
            _minMaxBtn.mode = ButtonMode.Check;
            var minMask = page.GetChild("minMask");
            minMask.onClick.Add(() =>
            {
                HideVideo();
            });
            // Not every player layout has a control bar, so the menu-driven top-bar update is only
            // attached when one exists.
            var controlBar = player.asCom.GetChild("controlBar")?.asCom;    //当为移动端的时候才存在这个玩意
            if (controlBar != null)
            {
                _showMenuCtrl = controlBar.asCom.GetController("showMenu");
                _showMenuCtrl.onChanged.Add(() =>
                {
                    UpdateTopBarState();
                });
            }
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // Needs at least three args in this order; a wrong type throws on the cast.
            _videoUrl = (string)args[0];
            _openChannel = (OpenChannel) args[1];
            _paperData = (ExamPaperData) args[2];
         
            AppModule.onLateUpdate += HandleUpdate;
            _videoPlayer.OnErrorReceivedCallback += TrackHistoryVideoError;
            _videoPlayer.AddToStage();
            // Brings back the small, masked, centered layout, since the previous showing may have
            // left the page in the large view.
            _historyVideo.visible = false;
            _stateCtrl.selectedIndex = 0;
            EnableRoundMask(true);
            UpdateTopBarState();
            _videoGraph.size = _startVideoSize;
            _videoGraph.x = (int)((GRoot.inst.width - _videoGraph.size.x) / 2);
            _videoGraph.y = (int)((GRoot.inst.height - _videoGraph.size.y) / 2);

            BroadcastVoice.avPlayingExtension += AVPlayingChecker;
            _videoModeSwitch.Init(true);
            _videoName.text = "";
            ShowVideo();
            
            // Channel Button (0) and Tips report different source labels.
            _appProxy.SendProgrammingQuestionAnalyzeVideoPopupShowEvent(_paperData, (int) _openChannel == 0 ? "讲解视频按钮" : "引导弹窗");
        }

        public override string[] ListNotificationInterests()
        {
            return new[]
            {
                AppCommandList.APP_STATE_PAUSE,
                AppEvent.EVT_AUDIO_PLAYED,
                AppCommandList.APP_PAUSE,
                AppCommandList.APP_RESUME,
                "EVT_SHOW_HISTORYVIDEO"
            };
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case AppCommandList.APP_PAUSE:
                    if (_videoPlayer!=null){
                        _videoPlayer.Paused = true;
                    }
                    break;
                case AppCommandList.APP_RESUME:
                    if (_videoPlayer != null)
                    {
                        _videoPlayer.Paused = false;
                    }
                    break;
                case AppEvent.EVT_AUDIO_PLAYED:
                    if (_videoPlayer != null)
                    {
                        _videoPlayer.Paused = true;
                    }
                    break;
            }
        }

        private int GetVideoProgress()
        {
            // Gives whole percent played. Example: 30 s of 120 s gives 25; a length of zero or
            // less gives 0.
            var totalLength = _videoPlayer.mPlayer.length;
            var currentTime = _videoPlayer.mPlayer.time;
            if (totalLength <= 0f) return 0;
            return (int)(currentTime * 100f / totalLength);
        }

        public override void OnRemove()
        {
            // Reads progress before the player is disposed a few lines below.
            _appProxy.SendProgrammingQuestionAnalyzeVideoPopupCloseEvent(_paperData, GetVideoProgress());
            
            BroadcastVoice.avPlayingExtension -= AVPlayingChecker;
        
            AppModule.onLateUpdate -= HandleUpdate;
            _videoPlayer.OnErrorReceivedCallback -= TrackHistoryVideoError;
            _videoPlayer.RemoveFromStage();
            _videoPlayer.Dispose();
            _videoModeSwitch.Uninit();
            base.OnRemove();
        }
        
        private void TrackHistoryVideoError(string message)
        {
            var nodeDataJson = new JsonData();
            nodeDataJson["device_info"] = _appProxy.BuildTrackU3DDeviceCommon();
            nodeDataJson["video_error"] = message;
            // Sends each player error message with the common device info as a tracking event.
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("node_video_review", nodeDataJson, (int)TrackNodeEvent.TRACK_EVENT_NORMAL));
        }

        private void ShowVideo()
        {
            _historyVideo.visible = true;
            // Also resets the max/min button to its unchecked state to match the small view.
            _videoPlayer.Play(_videoUrl, false);
            _minMaxBtn.selected = false;
        }
        
        private void HideVideo()
        {
            _videoPlayer.Stop();
            _historyVideo.visible = false;
            _stateCtrl.selectedIndex = 0;
            // Stops playback and resets the view to small before hiding the window.
            Window.Hide();
        }

        private void HandleUpdate()
        {
            // Drives the player once per late update, but only while the page is visible.
            if (_historyVideo.visible)
            {
                _videoPlayer.UpdateVideoPlayer();
            }
        }

        private bool AVPlayingChecker()
        {
            // Registered with BroadcastVoice while the popup is registered; true only while the
            // page is visible and the player is playing.
            return _historyVideo != null && _historyVideo.visible && _videoPlayer.playing;
        }

        private void OnSwitchVideoPlayer()
        {
            VideoPlayerType.VideoPlayer = (VideoPlayers)_comboVideoPlayers.selectedIndex;
        }

        private void UpdateTopBarState()
        {
            // The top bar is set to 1 while playing (not ended, paused or buffering), or on mobile
            // while the control menu is open; otherwise it is 0.
            if ((_videoStateCtrl.selectedIndex != (int)UINewVideoPlayer.State.ENDED &&
                _videoStateCtrl.selectedIndex != (int)UINewVideoPlayer.State.PAUSED &&
                _videoStateCtrl.selectedIndex != (int)UINewVideoPlayer.State.BUFFERING) ||
                (UINewVideoPlayer.MobileMode && _showMenuCtrl != null && _showMenuCtrl.selectedIndex != 0))
            {
                _topBarCtrl.selectedIndex = 1;
            }
            else
            {
                _topBarCtrl.selectedIndex = 0;
            }

            // When the top bar leaves state 0, the mode-switch popup is closed.
            if (_topBarCtrl.selectedIndex != 0)
            {
                _videoModeSwitch.HidePopup();
            }
            _completeCtrl.selectedIndex = _videoStateCtrl.selectedIndex == (int)UINewVideoPlayer.State.ENDED ? 1 : 0;
        }

        private void EnableRoundMask(bool enable)
        {
            if (enable)
            {
                // The mask object clips the whole page, which gives the video its rounded shape in
                // the small view.
                _historyVideo.mask = _videoMask.displayObject;
            }
            else
            {
                _historyVideo.mask = null;
            }
        }
    }
}
