/*
 * Drives a FairyGUI video player panel for one course chapter. OnCreate builds the panel and wires
 * its controls, OnRegister loads the chapter video and hooks a per-frame update, and OnRemove
 * unhooks it and disposes the player. Play creates a player through VideoPlayerType.GetPlayer and
 * a VideoQualityManage that turns rawUrl plus the chosen quality index into the URL actually
 * played. Each late update, UpdateVideoPlayer detects the first playing frame, syncs the progress
 * bar, runs the control bar's auto-hide countdown and refreshes the play, waiting and no-input
 * state. Player callbacks and UI handlers share flags such as isPlaying, isPrepared, isSeeking and
 * isDraging, and user actions are reported to Scratch2DProxy as learning-content events. OnCreate
 * must run before OnRegister, because Play and the update loop use the controls it fetches.
 */
using System;
using Cysharp.Threading.Tasks;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using EventContext = FairyGUI.EventContext;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public class NewCoursePlayerView : ICourseView
    {
        /// <summary>
        /// Chapter video info taken from OnRegister's first argument; it is passed to
        /// FillVideoCommonParam in the tracking calls below, and OnRegister reads its aliUrl as the
        /// video to play.
        /// </summary>
        private ChapterItemVideoInfo videoInfo;    

        private Scratch2DProxy mainProxy;
        /// <summary>
        /// Each read asks videoQualityManage for the URL of the current quality, so it only gives a
        /// usable value after InitVideoUrl has handed the manager rawUrl and an index in Play.
        /// </summary>
        private string VideoUrl
        {
            get
            {
                Debug.Log("获取播放地址");
                string url = videoQualityManage.getVideoUrl();
                Debug.Log("获取播放地址 url="+url);
                return url;
            }
        }        
        /// <summary>
        /// Saved 0–100 volume slider value in PlayerPrefs; both the missing-key branch and the
        /// GetInt default give 60, so a first run starts at 60.
        /// </summary>
        private int LastVolume
        {
            get
            {
                if (PlayerPrefs.HasKey("COURSE_PLAYER_VOLUME"))
                {
                    return PlayerPrefs.GetInt("COURSE_PLAYER_VOLUME", 60);
                }
                return 60;
            }
            set { PlayerPrefs.SetInt("COURSE_PLAYER_VOLUME", value); }
        }

        /// <summary>
        /// Quality index into the quality list. Low-memory devices always read 1 whatever is saved;
        /// a saved value outside 0..2, for example 5 or -1, reads as 0. The setter stores the value
        /// even on low-memory devices, but the getter ignores it there.
        /// </summary>
        private int VideoQuality
        {
            get
            {
                if (DeviceInfo.LowMemoryDevice)  return 1;
                var quality = 0;
                if (UtilityHelper.HasKey("VideoQuality"))
                {
                    quality = UtilityHelper.GetInt("VideoQuality");
                    if (quality > 2 || quality < 0) quality = 0;
                }
                return quality;
            }
            set { UtilityHelper.SetInt("VideoQuality", value); }
        }

        /// <summary>
        /// These values are page indexes of the panel's "state" controller. Normal and Pause are
        /// the playable states, so a check such as selectedIndex &gt; StatePause means end, waiting
        /// or error, in which PauseOrResume does nothing.
        /// </summary>
        private const int StateNormal = 0;

        private const int StatePause = 1;

        private const int StateEnd = 2;

        private const int StateWaiting = 3;

        private const int StateError = 4;

        private VeryFacade Facade { get; }

        private IVideoPlayer mPlayer;
        private GComponent ViewComponent { get; set; }
        private GLoader mView;

        private Controller mState;

        private Controller waitingAnim;

        private bool mIsFinish;

        private GButton btnPlay;

        private GSlider videoProgress;

        private GTextField progressText;

        private GButton btnBack10Seconds;

        private GSlider volume;

        private Controller showMenu;

        private Controller curQuality;

        private Controller curRate;

        private GButton btnQuality;

        private GButton btnRate;

        private GComponent videoProgressCursor;

        private GTextField videoProgressCursorLabel;

        private GTextField videoProgressLabel;

        private Controller videoProgressHover;

        private Controller videoProgressShowLabel;

        private Controller isSoundOff;

        private Controller isPlayingCtrl;

        private Controller isPopupCtrl;

        private Controller isPopupCtrl2;

        private GComponent videoController;

        private GObject popupBg;

        private GComponent seekLabel;

        private GTextField seekCurLen;

        private GTextField seekTotalLen;

        private GLoader3D waitingLoader;

        private UISpineLoader waitingSpine;

        /// <summary>
        /// Pointer position at the last detected activity; UpdateVideoPlayer shows the control bar
        /// again when the pointer moves more than 2 px away from it.
        /// </summary>
        private Vector2 lastTouchPosition;

        private Vector2 lastVideoProgressHoverPos;

        /// <summary>
        /// Scratch "from" value for video_adjust events: whole seconds before a seek, the previous
        /// 0..1 player volume (sent multiplied by 100), or a quality index.
        /// </summary>
        private float fromTemp;

        public static bool MobileMode => false;

        private string rawUrl;
        
        private VideoQualityManage videoQualityManage;

        /// <summary>
        /// Realtime stamp set by Play and reset on the first playing frame unless that frame
        /// follows a quality reload; waiting_duration and watch_duration are measured from it in
        /// milliseconds.
        /// </summary>
        private float startTime;

        private bool isQualityReload = false;

        /// <summary>
        /// Seconds left before the control bar hides; -1 means no countdown is running, and
        /// interactions set it back to 3.
        /// </summary>
        private float hideControllerTime = -1f;

        private bool isRollOver = false;

        /// <summary>
        /// Set true when a seek is issued and cleared by the player's OnSeekEnd, but also
        /// overwritten every frame from mPlayer.IsSeeking. While true, the update loop leaves the
        /// progress bar alone and the waiting animation shows.
        /// </summary>
        private bool isSeeking = false;

        private bool isVideoProgressHover = false;

        /// <summary>
        /// Set on the first frame the player reports IsPlaying, not in OnPlayPrepared; Play and a
        /// quality change clear it so that first-frame work runs again.
        /// </summary>
        private bool isPrepared = false;

        private bool IsStayEnd = true;
        
        private bool IsWindowed = false;

        /// <summary>
        /// Set by AutoChangePlayer and never cleared in this class, so the error handler switches
        /// players at most once per view instance; the retry button can still switch again.
        /// </summary>
        private bool _autoChanged = false;

        private bool isPlaying = false;

        /// <summary>
        /// Last position shown on the progress bar; after a quality reload the first playing frame
        /// seeks back to it.
        /// </summary>
        private float lastCurrentLen = 0f;

        /// <summary>
        /// Video length in seconds, -1 until the first playing frame reads it; handlers check
        /// totalLen &gt; 0 before deriving times from the bar.
        /// </summary>
        private float totalLen = -1f;

        /// <summary>
        /// True while the progress bar or a swipe seek is being dragged, so the per-frame sync does
        /// not overwrite the dragged value.
        /// </summary>
        private bool isDraging = false;

        private bool captureKeyDown = true;

        /// <summary>
        /// Last value sent with EVT_CHECK_NO_INPUT; UpdateCheckNoInput only sends the notification
        /// when this changes.
        /// </summary>
        private bool checkNoInput = false;

        private AppProxy _appProxy;

        /// <summary>
        /// Whether the first load result has been tracked: the first success or error goes through
        /// TrackTechKeyChapterLoad, later errors through TrackTechKeyPointChapterError.
        /// </summary>
        private bool loaded = false;

        private OldScratchCourseMediator _courseMediator;

        private Controller hideTopBar;

        /// <summary>
        /// Only stores the facade and mediator; no UI exists until OnCreate runs.
        /// </summary>
        public NewCoursePlayerView(OldScratchCourseMediator mediator) {
            Facade = VeryFacade.Instance;
            _courseMediator = mediator;
        }

        /// <summary>
        /// Creates the player component, inserts it at child index 0 of the host view so the host's
        /// own children such as btnMenu and btnExit stay above it, makes it full screen, fetches
        /// the controls and registers their handlers.
        /// </summary>
        public void OnCreate(GComponent view)
        {
            var playerView = UIPackage.CreateObject("Morton", "VideoPlayer" + (MobileMode ? "Pad" : ""));
            view.AddChildAt(playerView, 0);

            ViewComponent = playerView.asCom;
            ViewComponent.MakeFullScreen();

            // This controller belongs to the host view, not the player; HideTopbar switches it
            // together with the control bar state.
            hideTopBar = view.GetController("hideTopBar");

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            mainProxy = (Scratch2DProxy)VeryFacade.Instance.RetrieveProxy("Scratch2DProxy");

            var playerCom = ViewComponent;

            mState = playerCom.GetController("state");

            mState.selectedIndex = StateNormal;

            waitingAnim = playerCom.GetController("waiting");

            waitingLoader = playerCom.GetChild("loadingAnim").asLoader3D;

            mView = playerCom.GetChild("view").asLoader;

            popupBg = playerCom.GetChild("popupBg");

            // On desktop, entering the panel shows the control bar by moving Normal to Pause and
            // starts a 3-second countdown. The isRollOver guard keeps repeated roll-over events
            // from restarting this, and the stored pointer position lets UpdateVideoPlayer detect
            // later movement.
            if (!MobileMode)
            {
                playerCom.onRollOver.Add(() =>
                {
                    if (!isRollOver)
                    {
                        isRollOver = true;
                        lastTouchPosition = Stage.inst.touchPosition;
                        hideControllerTime = 3f;
                        if (mState.selectedIndex == StateNormal)
                        {
                            mState.selectedIndex = StatePause;
                            HideTopbar(false);
                        }
                    }
                });

                // Leaving only clears the flag; the bar itself hides when the countdown in
                // UpdateVideoPlayer runs out.
                playerCom.onRollOut.Add(() => { isRollOver = false; });
            }

            videoController = playerCom.GetChild("controlBar").asCom;
            isPlayingCtrl = videoController.GetController("isPlaying");
            isPopupCtrl = playerCom.GetController("isWindowed");
            isPopupCtrl2 = videoController.GetController("isPopup");

            // The seek label is optional in the UI package; ShowSeekLabel and UpdateSeekLabel
            // check for null before touching it.
            var seekLabelObj = videoController.GetChild("seekLabel");
            if (seekLabelObj != null)
            {
                seekLabel = seekLabelObj.asCom;
                seekCurLen = seekLabel.GetChild("seekLen").asTextField;
                seekTotalLen = seekLabel.GetChild("totalLen").asTextField;
            }

            var pauseButton = videoController.GetChild("pause");
            // Mobile layout: a tap first closes an open volume slider or menu, a double tap pauses
            // or resumes, and a single tap while playing toggles between Normal (bar hidden) and
            // Pause (bar shown with a 3-second countdown).
            if (MobileMode)
            {
                pauseButton.onClick.Add(context =>
                {
                    if (mState.selectedIndex == StatePause && (volume.visible || showMenu.selectedIndex > 0))
                    {
                        volume.visible = false;
                        showMenu.selectedIndex = 0;
                        HideTopbar(false);
                    }

                    if (context.inputEvent.isDoubleClick)
                    {
                        PauseOrResume();
                        return;
                    }

                    if (isPlaying)
                    {
                        if (mState.selectedIndex == StateNormal)
                        {
                            hideControllerTime = 3f;
                            mState.selectedIndex = StatePause;
                            HideTopbar(false);
                        }
                        else if (mState.selectedIndex == StatePause)
                        {
                            mState.selectedIndex = StateNormal;
                            HideTopbar(true);
                        }
                    }
                });
                
                mView.onClick.Add(context =>
                {
                    if (context.inputEvent.isDoubleClick)
                    {
                        PauseOrResume();
                        return;
                    }

                    if (isPlaying)
                    {
                        if (mState.selectedIndex == StateNormal)
                        {
                            hideControllerTime = 3f;
                            mState.selectedIndex = StatePause;
                            HideTopbar(false);
                        }
                        else if (mState.selectedIndex == StatePause)
                        {
                            mState.selectedIndex = StateNormal;
                            HideTopbar(true);
                        }
                    }
                });

                // The pause button and video surface also feed the swipe-to-seek handlers, which
                // only take over after a horizontal move of more than 10 px, so short taps still
                // reach the click handlers.
                pauseButton.onTouchBegin.Add(OnSeekTouchBegin);
                pauseButton.onTouchMove.Add(OnSeekTouchMove);
                pauseButton.onTouchEnd.Add(OnSeekTouchEnd);

                mView.onTouchBegin.Add(OnSeekTouchBegin);
                mView.onTouchMove.Add(OnSeekTouchMove);
                mView.onTouchEnd.Add(OnSeekTouchEnd);

                var overlap = playerCom.GetChild("overlap2");
                overlap.onClick.Add(() =>
                {
                    if (isPlaying)
                    {
                        if (mState.selectedIndex == StateNormal)
                        {
                            hideControllerTime = 3f;
                            mState.selectedIndex = StatePause;
                            HideTopbar(false);
                        }
                        else if (mState.selectedIndex == StatePause)
                        {
                            mState.selectedIndex = StateNormal;
                            HideTopbar(true);
                        }
                    }
                });
            }
            else
            {
                // Desktop layout: with the bar shown and the volume slider or a menu open, a click
                // only closes them; otherwise it toggles playback. A click on the video surface
                // always toggles playback.
                pauseButton.onClick.Add(() =>
                {
                    if (mState.selectedIndex == StatePause && (volume.visible || showMenu.selectedIndex > 0))
                    {
                        volume.visible = false;
                        showMenu.selectedIndex = 0;
                    }
                    else
                    {
                        PauseOrResume();
                    }
                });
                mView.onClick.Add(PauseOrResume);
            }

            videoController.GetChild("btnPlay").asButton.onClick.Add(PauseOrResume);

            var playButton = videoController.GetChild("btnPlayPad");
            if (playButton != null) playButton.asButton.onClick.Add(PauseOrResume);

            // Large centre play button; its visibility is recomputed every frame in
            // UpdateVideoPlayer.
            btnPlay = playerCom.GetChild("btnPlay").asButton;
            if (MobileMode)
            {
                btnPlay.touchable = true;
                btnPlay.onClick.Add(PauseOrResume);
            }

            progressText = videoController.GetChild("progressText").asTextField;
            videoProgress = videoController.GetChild("videoProgress").asSlider;
            // Drag start maps the pointer x to a percent of the slider width: width 400 and x 100
            // give 25, and with totalLen 240 that is 60 s, shown as "01:00/04:00". The start time
            // is kept as whole seconds for tracking, and the touch is captured so move and end
            // events arrive even outside the slider. The player is not seeked until release.
            videoProgress.onTouchBegin.Add(context =>
            {
                fromTemp = (int)mPlayer.time;
                isDraging = true;
                var inputEvent = context.inputEvent;
                var pt = videoProgress.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                var len = videoProgress.width;
                var percent = Mathf.Clamp01((float)(pt.x / len));
                videoProgress.value = (double)(percent * 100f);
                context.CaptureTouch();
                ShowSeekLabel(true);
                if (totalLen > 0f)
                {
                    var curLen = totalLen * videoProgress.value * 0.01f;
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", new object[]
                    {
                        (int)curLen / 60,
                        (int)curLen % 60,
                        (int)totalLen / 60,
                        (int)totalLen % 60
                    });
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", new object[]
                    {
                        (int)curLen / 60,
                        (int)curLen % 60
                    });
                    UpdateSeekLabel((float)curLen, totalLen);
                }
            });
            // Repeats the same pointer-to-percent mapping while dragging, updating only the bar
            // and labels.
            videoProgress.onTouchMove.Add(context =>
            {
                var inputEvent = context.inputEvent;
                var pt = videoProgress.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                var len = videoProgress.width;
                var percent = Mathf.Clamp01((float)(pt.x / len));
                videoProgress.value = (double)(percent * 100f);
                if (totalLen > 0f)
                {
                    var curLen = totalLen * videoProgress.value * 0.01f;
                   
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", new object[]
                    {
                        (int)curLen / 60,
                        (int)curLen % 60,
                        (int)totalLen / 60,
                        (int)totalLen % 60
                    });
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", new object[]
                    {
                        (int)curLen / 60,
                        (int)curLen % 60
                    });
                    UpdateSeekLabel((float)curLen, totalLen);
                }
            });
            // On release the target is computed from mPlayer.length, for example value 25 of 240 s
            // gives 60 s. isSeeking is raised before setting the time so the update loop does not
            // pull the bar back, and a video_adjust event records the jump from fromTemp to the
            // new time.
            videoProgress.onTouchEnd.Add(context =>
            {
                isDraging = false;
                ShowSeekLabel(false);
                if (mPlayer != null && totalLen > 0f)
                {
                    float allLen = mPlayer.length;
                    float lastLen = mPlayer.time;
                    var curLen = allLen * (float)videoProgress.value * 0.01f;
                    isSeeking = true;
                    HotLog.Info("VideoPlayer Seek by progress bar");
                    mPlayer.time = curLen;
                    var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
                    jsonData["diy_type"] = "progress";
                    jsonData["from"] = (int)fromTemp;
                    jsonData["to"] = (int)mPlayer.time;
                    mainProxy.TrackLearningContent("video_adjust", jsonData);
                }
            });
            videoProgressHover = videoProgress.GetController("hover");
            videoProgressCursor = videoProgress.GetChild("cursor").asCom;
            videoProgressCursorLabel = videoProgressCursor.GetChild("label").asTextField;
            var progress = videoProgress.GetChild("p").asCom;
            videoProgressLabel = progress.GetChild("label").asTextField;
            videoProgressShowLabel = progress.GetController("showLabel");
            // Hovering shows a cursor with the time under the pointer; UpdateVideoPlayer keeps
            // moving it while isVideoProgressHover is true.
            videoProgress.onRollOver.Add(() =>
            {
                videoProgressHover.SetSelectedIndex(1);
                videoProgressShowLabel.SetSelectedIndex(1);
                isVideoProgressHover = true;
                lastVideoProgressHoverPos = videoProgress.GlobalToLocal(Stage.inst.touchPosition);
                videoProgressCursor.SetPosition(lastVideoProgressHoverPos.x, 0f, 0f);
                if (totalLen > 0f)
                {
                    var len = videoProgress.width;
                    var percent = Mathf.Clamp01((float)(lastVideoProgressHoverPos.x / (double)len));
                    var curLen = totalLen * percent;
                    videoProgressCursorLabel.text = string.Format("{0:d2}:{1:d2}", (int)curLen / 60, (int)curLen % 60);
                }
            });
            videoProgress.onRollOut.Add(() =>
            {
                videoProgressHover.SetSelectedIndex(0);
                videoProgressShowLabel.SetSelectedIndex(0);
                isVideoProgressHover = false;
            });

            // Restores the saved volume; any value below 0.5 counts as mute for the speaker icon.
            isSoundOff = videoController.GetChild("volumeController").asCom.GetController("volume");
            volume = videoController.GetChildByPath("volumeController.volumeBar").asSlider;
            volume.value = LastVolume;
            isSoundOff.selectedIndex = volume.value < 0.5f ? (int)VolumeState.Mute : (int)VolumeState.Soud;

            // Vertical slider with 16 px of padding at each end and loud at the top: with height
            // 132, len is 100, so pt.y 16 gives 100, pt.y 66 gives 50 and pt.y 116 or lower gives
            // 0. The player gets value / 100, and fromTemp keeps the previous player volume for
            // tracking.
            volume.onTouchBegin.Add(context =>
            {
                var inputEvent = context.inputEvent;
                var pt = volume.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                var len = volume.height - 32f;
                var percent = Mathf.Clamp01((float)((len - pt.y + 16f) / len));
                volume.value = (double)(percent * 100f);
                isSoundOff.selectedIndex = volume.value < 0.5f ? (int)VolumeState.Mute : (int)VolumeState.Soud;
                context.CaptureTouch();
                if (mPlayer != null)
                {
                    fromTemp = mPlayer.volume;
                    mPlayer.volume = (float)volume.value / 100f;
                }
            });
            volume.onTouchMove.Add(context =>
            {
                var inputEvent = context.inputEvent;
                var pt = volume.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                var len = volume.height - 32f;
                var percent = Mathf.Clamp01((float)((len - pt.y + 16f) / len));
                volume.value = (double)(percent * 100f);
                isSoundOff.selectedIndex = volume.value < 0.5f ? (int)VolumeState.Mute : (int)VolumeState.Soud;
                if (mPlayer != null)
                {
                    mPlayer.volume = (float)volume.value / 100f;
                }
            });
            // On release a value below 0.5 snaps to 0, the value is saved truncated to an int
            // (73.6 becomes 73), and a video_adjust event reports the old and new player volume
            // times 100.
            volume.onTouchEnd.Add(() =>
            {
                if (volume.value < 0.5f)
                {
                    volume.value = 0d;
                    isSoundOff.selectedIndex = volume.value < 0.5f
                        ? (int)VolumeState.Mute
                        : (int)VolumeState.Soud;
                }
                LastVolume = (int)volume.value;
                if (mPlayer != null)
                {
                    mPlayer.volume = (float)volume.value / 100f;
                }
                var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
                jsonData["diy_type"] = "volume";
                jsonData["from"] = (int)(fromTemp * 100);
                jsonData["to"] = (int)(mPlayer.volume * 100);
                mainProxy.TrackLearningContent("video_adjust", jsonData);
            });

            var volumeButton = videoController.GetChildByPath("volumeController.btnVolume");
            // Toggles the volume slider; opening it also closes the quality or rate menu.
            volumeButton.onClick.Add(() =>
            {
                if (volume.visible)
                {
                    volume.visible = false;
                }
                else
                {
                    showMenu.SetSelectedIndex(0);
                    volume.visible = true;
                }
                isSoundOff.selectedIndex = volume.value < 0.5f ? (int)VolumeState.Mute : (int)VolumeState.Soud;
            });

            btnBack10Seconds = videoController.GetChild("btnBack10Seconds").asButton;
            // Only works on a prepared player. The target is clamped at zero: 95 s gives 85 s, 7 s
            // gives 0 s. While paused the update loop does not sync the bar, so the bar and labels
            // are set here directly. The jump is tracked both as video_adjust and through
            // CourseProxy's learning proxy.
            btnBack10Seconds.onClick.Add(() =>
            {
                if (mPlayer != null && mPlayer.isPrepared)
                {
                    isSeeking = true;
                    HotLog.Info("VideoPlayer Seek by back 10 seconds");
                    var curVal = mPlayer.time - 10f;
                    var curLen = curVal > 0f ? curVal : 0f;
                    fromTemp = (int)mPlayer.time;
                    mPlayer.time = curLen;
                    if (!isPlaying)
                    {
                        videoProgress.value = (double)(curLen / totalLen * 100f);
                        progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", new object[]
                        {
                            (int)curLen / 60,
                            (int)curLen % 60,
                            (int)totalLen / 60,
                            (int)totalLen % 60
                        });
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", new object[]
                        {
                            (int)curLen / 60,
                            (int)curLen % 60
                        });
                    }
                    var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
                    jsonData["diy_type"] = "progress";
                    jsonData["from"] = fromTemp;
                    jsonData["to"] = (int)mPlayer.time;
                    mainProxy.TrackLearningContent("video_adjust", jsonData);
                    
                    // 埋点 点击后退10秒
                    CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                    if (courseProxy != null && courseProxy.LearningProxy != null)
                    {
                        courseProxy.LearningProxy.TrackClassVideoBack(fromTemp, mPlayer.time, (float)mPlayer.length);
                    }
                }
            });

            // Initial quality page is 0, or 1 on screens smaller than 1920x1080 and on low-memory
            // devices; InitVideoUrl later replaces it with the stored VideoQuality.
            showMenu = videoController.GetController("showMenu");
            curQuality = videoController.GetChild("qualityList").asCom.GetController("curQuality");
            curQuality.selectedIndex = 0;
            if (Screen.width < 1920 || Screen.height < 1080)
            {
                curQuality.selectedIndex = 1;
            }

            if (DeviceInfo.LowMemoryDevice) curQuality.selectedIndex = 1;

            curRate = videoController.GetChild("rateList").asCom.GetController("curRate");
            btnQuality = videoController.GetChild("btnQuality").asButton;
            if (DeviceInfo.LowMemoryDevice) btnQuality.enabled = false;
            // showMenu page 1 is the quality list, page 2 the rate list and page 0 closed; this
            // button toggles page 1, closes the volume slider, restarts the countdown and tracks
            // the click.
            btnQuality.onClick.Add(() =>
            {
                if (showMenu.selectedIndex != 1)
                {
                    showMenu.SetSelectedIndex(1);
                    volume.visible = false;
                    if (MobileMode)
                    {
                        HideTopbar(true);
                    }
                }
                else
                {
                    showMenu.SetSelectedIndex(0);
                }

                hideControllerTime = 3f;

                // 埋点 清晰度列表点击
                CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                if (courseProxy != null && courseProxy.LearningProxy != null)
                {
                    var curTime = (float)mPlayer.time;
                    courseProxy.LearningProxy.TrackClassVideoDefinitionClick(curTime, curTime, (float)mPlayer.length);
                }
            });
            // Closes the menu and asks the manager to switch quality; on failure the controller
            // goes back to the stored index. On success the time and length are taken before the
            // reload for tracking, the index is saved, the URL replaced and the player stopped and
            // prepared again. isQualityReload keeps startTime, and together with lastCurrentLen
            // makes the first playing frame seek back to where playback was.
            curQuality.onChanged.Add(() =>
            {
                showMenu.SetSelectedIndex(0);
                if (MobileMode)
                {
                    HideTopbar(false);
                }
                Debug.Log(curQuality.selectedIndex);
                Debug.Log("HT 修改播放清晰度，当前清晰度为" + curQuality.selectedPage);
                var videoSelectIndex = curQuality.selectedIndex;
                if (!videoQualityManage.ChangeVideoQuality(videoSelectIndex))
                {
                    curQuality.selectedIndex = VideoQuality;
                    Debug.Log("修改播放清晰度失败");
                    return;
                }

                // 埋点 清晰度选择埋点
                var curTime = (float)mPlayer.time;
                var allTime = (float)mPlayer.length;

                VideoQuality = curQuality.selectedIndex;
                fromTemp = curQuality.selectedIndex;
                btnQuality.title = curQuality.selectedPage;
                mPlayer.url = VideoUrl;
                mPlayer.Stop();
                isPrepared = false;
                isQualityReload = true;
                isPlaying = true;
                mPlayer.Prepare();
                btnPlay.visible = !isPlaying;
                isPlayingCtrl.selectedIndex = isPlaying
                    ? (int)PlayingState.Playing
                    : (int)PlayingState.Paused;
                hideControllerTime = 3f;
                
                var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
                jsonData["diy_type"] = "definition";
                jsonData["from"] = fromTemp;
                jsonData["to"] = curQuality.selectedIndex;
                mainProxy.TrackLearningContent("video_adjust", jsonData);

                // 埋点 清晰度选择
                CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                if (courseProxy != null && courseProxy.LearningProxy != null)
                {
                    courseProxy.LearningProxy.TrackClassVideoDefinitionSelect(curTime, allTime, btnQuality.title);
                }
            });
            // Toggles showMenu page 2, the playback rate list, and restarts the countdown.
            btnRate = videoController.GetChild("btnRate").asButton;
            btnRate.onClick.Add(() =>
            {
                if (showMenu.selectedIndex != 2)
                {
                    showMenu.SetSelectedIndex(2);
                    volume.visible = false;
                    if (MobileMode)
                    {
                        HideTopbar(true);
                    }
                }
                else
                {
                    showMenu.SetSelectedIndex(0);
                }

                hideControllerTime = 3f;
            });
            // Maps the rate page to a speed: 0 gives 2x, 1 gives 1.5x, 3 gives 0.75x and any other
            // page, including page 2 that Play selects, gives 1x. When paused on macOS or iOS,
            // Pause is called again after the speed change.
            curRate.onChanged.Add(() =>
            {
                showMenu.SetSelectedIndex(0);
                if (MobileMode)
                {
                    HideTopbar(false);
                }
                btnRate.title = curRate.selectedPage;
                if (curRate.selectedIndex == 0)
                {
                    mPlayer.playbackSpeed = 2f;
                }
                else if (curRate.selectedIndex == 1)
                {
                    mPlayer.playbackSpeed = 1.5f;                    
                }
                else if (curRate.selectedIndex == 3)
                {
                    mPlayer.playbackSpeed = 0.75f;
                }
                else
                {
                    mPlayer.playbackSpeed = 1.0f;
                }

                hideControllerTime = 3f;
                if (!isPlaying && (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer ||
                                   UnityEngine.Application.platform == RuntimePlatform.OSXEditor ||
                                   UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer))
                {
                    mPlayer.Pause();
                }
            });

            // Replay returns to Normal, reloads the current-quality URL and prepares again from 0
            // s.
            var btnReplay = playerCom.GetChild("btnReplay").asButton;
            btnReplay.onClick.Add(() =>
            {
                mState.selectedIndex = StateNormal;
                HideTopbar(true);
                mPlayer.url = VideoUrl;
                mPlayer.time = 0f;
                isPlaying = true;
                mPlayer.Prepare();
            });

            var exit = playerCom.GetChild("btnExit").asButton;
            exit.onClick.Add(() =>
            {
                OnComplete();
            });

            var openBrowser = playerCom.GetChild("btnBrowser").asButton;
            openBrowser.onClick.Add(() =>
            {
                PlayWithBrowser();
            });

            // Retry after an error: a failure within the first 0.5 s switches players through
            // AutoChangePlayer, otherwise the same URL is reloaded from 0 s.
            var btnRetry = playerCom.GetChild("btnRetry").asButton;
            btnRetry.onClick.Add(() =>
            {
                mState.selectedIndex = StateNormal;
                HideTopbar(true);
                if (mPlayer.time < 0.5f)
                {
                    AutoChangePlayer();
                }
                else
                {
                    mPlayer.url = VideoUrl;
                    mPlayer.time = 0f;
                    isPlaying = true;
                    mPlayer.Prepare();
                }
            });

            // Opening the task list pauses playback first, so the video is not running behind the
            // popup.
            if (view.GetChild("btnMenu") != null) view.GetChild("btnMenu").onClick.Add(() =>
            {
                if (isPlaying)
                {
                    PauseOrResume();
                }

                ShowAllTask();
            });
            if (view.GetChild("btnExit") != null)
                view.GetChild("btnExit").onClick.Add(ExitCourseAsync);
        }

        /// <summary>
        /// 退出课堂 结束埋点
        /// </summary>
        private async void ExitCourseAsync()
        {
            // Asks for confirmation; only on YES are the leave and exit events tracked, the exit
            // notification sent and the main scene loaded. NavigateBack and ClearResCache run only
            // after the scene change has completed.
            var ret = await UIModule.MsgBox(I18NEx.Str("ExitClassroom"), I18NEx.Str("ExitClassroomMsg"), MsgBoxType.YesNo, "quitCourse");
            if (ret == MsgBoxResult.YES)
            {
                mainProxy.TrackLeaveChapter();
                mainProxy.TrackExitClassRoom();
                VeryFacade.Instance.SendNotification("EXIT_SCRATCH_COURSE");
                await AppModule.ChangeSceneAsync("main");
                VeryFacade.Instance.NavigateBack();
                mainProxy.ClearResCache();
            }
        }

        #region 左右滑动快进快退

        /// <summary>
        /// Swipe-seek state: isTouchDown lasts from touch begin to end, isTouchSeeking starts after
        /// a horizontal move of more than 10 px, and seekStartX and seekStartTime anchor the
        /// mapping.
        /// </summary>
        private bool isTouchDown;
        private bool isTouchSeeking;
        private float touchDownX;
        private float seekStartX;
        private float seekStartTime;

        /// <summary>
        /// Capturing the touch keeps move and end events coming even when the finger leaves the
        /// control.
        /// </summary>
        private void OnSeekTouchBegin(EventContext context)
        {
            isTouchDown = true;
            touchDownX = context.inputEvent.position.x;
            isTouchSeeking = false;
            context.CaptureTouch();
        }

        /// <summary>
        /// Moves of 10 px or less leave the gesture as a tap; past that the seek begins and later
        /// moves update it.
        /// </summary>
        private void OnSeekTouchMove(EventContext context)
        {
            if (isTouchDown)
            {
                var x = context.inputEvent.position.x;
                if (!isTouchSeeking)
                {
                    if (Mathf.Abs(x - touchDownX) > 10)
                    {
                        BeginTouchSeek(x);
                    }
                }
                else
                {
                    UpdateTouchSeek(x);
                }
            }
        }

        private void OnSeekTouchEnd(EventContext context)
        {
            if (isTouchSeeking)
            {
                EndTouchSeek(context.inputEvent.position.x);
            }

            isTouchSeeking = false;
            isTouchDown = false;
        }

        /// <summary>
        /// Starts only with a player, a Normal or Pause state and a known length; it shows the
        /// control bar and seek label and sets isDraging so the update loop stops syncing the bar.
        /// </summary>
        private void BeginTouchSeek(float x)
        {
            if (mPlayer != null && mState.selectedIndex <= StatePause && totalLen > 0f)
            {
                seekStartX = x;
                seekStartTime = mPlayer.time;
                isTouchSeeking = true;
                ShowSeekLabel(true);
                mState.selectedIndex = StatePause;
                hideControllerTime = 3f;
                HideTopbar(false);
                isDraging = true;
                UpdateSeekLabel(seekStartTime, totalLen);
            }
        }

        /// <summary>
        /// The full screen width spans the whole video: with a 1920 px screen, 600 s of video and a
        /// start at 100 s, a 320 px drag gives 200 s. The result is clamped to 0..totalLen and only
        /// the UI changes here.
        /// </summary>
        private void UpdateTouchSeek(float x)
        {
            var dx = x - seekStartX;
            var seek = dx * totalLen / Screen.width + seekStartTime;
            seek = Mathf.Clamp(seek, 0, totalLen);

            UpdateSeekLabel(seek, totalLen);
            hideControllerTime = 3f;
            videoProgress.value = seek * 100 / totalLen;
        }

        /// <summary>
        /// Applies the same mapping as UpdateTouchSeek and then actually sets the player time;
        /// isSeeking stays up until the player's OnSeekEnd or the next frame's IsSeeking read.
        /// </summary>
        private void EndTouchSeek(float x)
        {
            var dx = x - seekStartX;
            var seek = dx * totalLen / Screen.width + seekStartTime;
            seek = Mathf.Clamp(seek, 0, totalLen);

            ShowSeekLabel(false);
            isDraging = false;
            isSeeking = true;
            videoProgress.value = seek * 100 / totalLen;
            mPlayer.time = seek;
            isTouchSeeking = false;
        }

        #endregion


        /// <summary>
        /// Tracks play_error with the player type and message, reporting it as the first load
        /// result or as a later error. After stopping, a failure within the first 0.5 s with no
        /// earlier automatic switch tries the other player; otherwise the error notification is
        /// sent and the error state is shown with the bar visible.
        /// </summary>
        private void OnErrorReceived(string message, bool switchPlayer)
        {
            var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
            jsonData["diy_type"] = mPlayer.Type + ": " + message;
            mainProxy.TrackLearningContent("play_error", jsonData);
            if (!loaded)
            {
                loaded = true;
                mainProxy.TrackTechKeyChapterLoad(20020, message, rawUrl); // 视频加载错误
            }
            else
            {
                mainProxy.TrackTechKeyPointChapterError(20020, message, rawUrl); // 关键技术点-视频加载错误
            }

            mPlayer.Stop();
            isPlaying = false;
            if (mPlayer.time < 0.5f && !_autoChanged)
            {
                AutoChangePlayer();
            }
            else
            {
                VeryFacade.Instance.SendNotification("VIDEO_PLAY_ERROR_WITHOUT_NTK", new object[]
                {
                    message
                });
                Debug.LogError("VideoPlayer OnErrorReceived, NTK is disable");                    
                mState.selectedIndex = StateError;
                HideTopbar(false);
            }
        }

        /// <summary>
        /// Disposes the current player, clears it and the quality manager, marks the switch,
        /// inverts mainProxy.UseAVPro and calls Play with the same rawUrl, which builds a new
        /// manager and player.
        /// </summary>
        public void AutoChangePlayer()
        {
            Debug.Log("[NewVideoPlayerElement]:AutoChangePlayer");
            mPlayer.Dispose();
            mPlayer = null;
            videoQualityManage = null;
            _autoChanged = true;
            mainProxy.UseAVPro = !mainProxy.UseAVPro;
            Play(rawUrl);
        }

        /// <summary>
        /// Called by the player when ready: hides the bar, resets the progress hover and starts
        /// playback. The first successful load is tracked with code 10000. isPrepared is left to
        /// the update loop.
        /// </summary>
        private void OnPlayPrepared()
        {
            mState.selectedIndex = StateNormal;
            HideTopbar(true);
            videoProgressHover.SetSelectedIndex(0);
            videoProgressShowLabel.SetSelectedIndex(0);
            isVideoProgressHover = false;
            mPlayer.Play();
            if (!loaded)
            {
                loaded = true;
                mainProxy.TrackTechKeyChapterLoad(10000, "", rawUrl);
            }
        }

        /// <summary>
        /// mIsFinish makes this run once per registration; OnRegister resets it. The exit button
        /// also calls it. watch_duration is milliseconds since startTime, for example 125.3 s gives
        /// 125300, and the chapter-complete command is sent last.
        /// </summary>
        private void OnComplete()
        {
            if (mIsFinish) return;
            isPlaying = false;
            mPlayer.Stop();
            mState.selectedIndex = StateWaiting;
            HideTopbar(false);
            mIsFinish = true;
            var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
            jsonData["diy_type"] = "normal";
            jsonData["watch_duration"] = (int)((Time.realtimeSinceStartup - startTime) * 1000);
            jsonData["waiting_nums"] = 0;
            jsonData["waiting_duration"] = 0;
            mainProxy.TrackLearningContent("video_end", jsonData);
            Facade.SendNotification("CMD_CHAPTER_COMPLETE");
        }

        /// <summary>
        /// The flag is true only when a player exists, the view is not windowed and playback is not
        /// running. OnRemove calls this after clearing the player, so a true flag is sent back as
        /// false.
        /// </summary>
        private void UpdateCheckNoInput()
        {
            var check = false;
            if (mPlayer != null)
            {
                if (!IsWindowed)
                {
                    check = !isPlaying;
                }
            }

            if (checkNoInput != check)
            {
                checkNoInput = check;
                VeryFacade.Instance.SendNotification("EVT_CHECK_NO_INPUT", checkNoInput);
            }
        }

        /// <summary>
        /// Called each late update through OnUpdate; it does nothing until Play has created a
        /// player.
        /// </summary>
        public void UpdateVideoPlayer()
        {
            if (mPlayer == null) return;
            if (isVideoProgressHover)
            {
                // The hover cursor only moves when the pointer has moved more than 1 px since the
                // last update.
                var pt = videoProgress.GlobalToLocal(Stage.inst.touchPosition);
                if (Vector2.Distance(pt, lastVideoProgressHoverPos) > 1f)
                {
                    lastVideoProgressHoverPos = pt;
                    videoProgressCursor.SetPosition(pt.x, 0f, 0f);
                    if (totalLen > 0f)
                    {
                        var len = videoProgress.width;
                        var percent = Mathf.Clamp01((float)(pt.x / (double)len));
                        var curLen = totalLen * percent;
                        videoProgressCursorLabel.text =
                            string.Format("{0:d2}:{1:d2}", (int)curLen / 60, (int)curLen % 60);
                    }
                }
            }

            // The first frame where the player is actually playing counts as "prepared". The
            // length is captured, the load wait is tracked, and the watch timer restarts unless
            // the stream was reloaded by a quality change.
            if (!isPrepared && mPlayer.IsPlaying)
            {
                isPrepared = true;
                totalLen = mPlayer.length;
                var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
                jsonData["waiting_duration"] = (int)((Time.realtimeSinceStartup - startTime) * 1000);
                mainProxy.TrackLearningContent("video_load", jsonData);
                if (!isQualityReload) startTime = Time.realtimeSinceStartup;
                isQualityReload = false;
                jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
                jsonData["diy_type"] = "auto";
                mainProxy.TrackLearningContent("video_play", jsonData);
                // A gap of at least 1 ms between the player time and lastCurrentLen, as after a
                // quality reload, is closed by seeking back; otherwise playback is marked as
                // running.
                if (Mathf.Abs((float)lastCurrentLen - (float)mPlayer.time) >= 0.001f)
                {
                    isSeeking = true;
                    HotLog.Info("VideoPlayer Seek by start");
                    mPlayer.time = lastCurrentLen;
                }
                else
                {
                    isPlaying = true;
                }
            }

            // The player's own seeking flag wins every frame, so isSeeking set by a handler only
            // lasts until the next update.
            isSeeking = mPlayer.IsSeeking;
            if (isPrepared && isPlaying)
            {
                float allLen = mPlayer.length;
                float curLen = mPlayer.time;
                // Syncs the bar only when not dragging or seeking: 95.4 s of 600 s gives value
                // 15.9 and "01:35/10:00", and lastCurrentLen keeps that position.
                if (!isDraging && !isSeeking)
                {
                    lastCurrentLen = curLen;
                    videoProgress.value = (double)(curLen / allLen * 100f);
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}",
                        (int)curLen / 60,
                        (int)curLen % 60,
                        (int)allLen / 60,
                        (int)allLen % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}",
                        (int)curLen / 60,
                        (int)curLen % 60);
                }
            }

            // On desktop any pointer move of more than 2 px while over the panel restarts the
            // countdown and shows the bar.
            if (isRollOver && !MobileMode)
            {
                var currentTouchPos = Stage.inst.touchPosition;
                var dist = Vector2.Distance(currentTouchPos, lastTouchPosition);
                if (dist > 2f)
                {
                    lastTouchPosition = Stage.inst.touchPosition;
                    hideControllerTime = 3f;
                    if (mState.selectedIndex == StateNormal)
                    {
                        mState.selectedIndex = StatePause;
                        HideTopbar(false);
                    }
                }
            }

            // The countdown only runs in Pause. A held mouse button or any touch keeps it at 3 s.
            // At zero the bar hides and the hover cursor, menu and volume slider close.
            if (mState.selectedIndex == StatePause && hideControllerTime > 0)
            {
                if (MobileMode && !isPlaying) hideControllerTime = 3f;
                if (MobileMode && showMenu.selectedIndex > 0) hideControllerTime = 3f;
                if (Input.GetMouseButton(0) || Input.touchCount > 0) hideControllerTime = 3f;
                hideControllerTime -= Time.deltaTime;
                if (hideControllerTime <= 0f)
                {
                    hideControllerTime = -1f;
                    mState.selectedIndex = StateNormal;
                    HideTopbar(true);
                    videoProgressHover.SetSelectedIndex(0);
                    videoProgressShowLabel.SetSelectedIndex(0);
                    isVideoProgressHover = false;
                    showMenu.selectedIndex = 0;
                    volume.visible = false;
                }
            }

            if (MobileMode && mState.selectedIndex == StateNormal && !isPlaying)
            {
                hideControllerTime = 3f;
                mState.selectedIndex = StatePause;
                HideTopbar(false);
            }

            // The centre button shows only when not playing in Normal or Pause; the waiting
            // animation shows while playing but not yet prepared or still seeking.
            btnPlay.visible = !isPlaying && !(mState.selectedIndex > StatePause);
            isPlayingCtrl.selectedIndex = isPlaying ? (int)PlayingState.Playing : (int)PlayingState.Paused;
            waitingAnim.selectedIndex = isPlaying && (!isPrepared || isSeeking) ? (int)WaitingState.Wait : (int)WaitingState.Idle;

            // After the UI sync the player's own Update runs, then the no-input flag is refreshed.
            mPlayer.Update();
            UpdateCheckNoInput();
        }

        /// <summary>
        /// Puts the stored quality into the controller and hands the raw URL and that index to the
        /// manager; Play calls this before reading VideoUrl.
        /// </summary>
        void InitVideoUrl()
        {
            var jsonVideoUrl = rawUrl;
            curQuality.selectedIndex = VideoQuality;
            videoQualityManage.SetVideoUrl(jsonVideoUrl, curQuality.selectedIndex);
        }

        /// <summary>
        /// Opens the raw URL outside the app, then after a one-second delay marks playback stopped
        /// and switches to the end state with the top bar shown.
        /// </summary>
        private async void PlayWithBrowser()
        {
            UnityEngine.Application.OpenURL(rawUrl);
            await VeryFS.Utilities.Async.FSTask.Delay(1000);
            isPlaying = false;
            mState.selectedIndex = StateEnd;
            HideTopbar(false);
        }


        /// <summary>
        /// Does nothing in the end, waiting or error states or before the player is prepared;
        /// pausing tracks video_pause and resuming tracks video_play with diy_type "click".
        /// </summary>
        private void PauseOrResume()
        {
            if (mState.selectedIndex > StatePause) return;
            if (mPlayer != null && mPlayer.isPrepared)
            {
                if (isPlaying)
                {
                    mPlayer.Pause();
                    isPlaying = false;
                    var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
                    mainProxy.TrackLearningContent("video_pause", jsonData);
                }
                else
                {
                    isPlaying = true;
                    mPlayer.Play();
                    var jsonData = mainProxy.FillVideoCommonParam(videoInfo, (int)mPlayer.length, (int)mPlayer.time);
                    jsonData["diy_type"] = "click";
                    mainProxy.TrackLearningContent("video_play", jsonData);
                }
            }
        }

        /// <summary>
        /// Page 1 of the host's hideTopBar controller hides the top bar and page 0 shows it.
        /// </summary>
        private void HideTopbar(bool hide)
        {
            this.hideTopBar.selectedIndex = hide ? 1 : 0;
        }


        private void ShowSeekLabel(bool show)
        {
            if (seekLabel != null)
            {
                seekLabel.visible = show;
            }
        }

        /// <summary>
        /// Formats both times as minutes:seconds without wrapping hours: 3725 s is shown as
        /// "62:05".
        /// </summary>
        private void UpdateSeekLabel(float seekLen, float totalLen)
        {
            if (seekCurLen != null && seekTotalLen != null)
            {
                seekCurLen.text = string.Format("{0:d2}:{1:d2}", (int)(seekLen) / 60, (int)(seekLen) % 60);
                seekTotalLen.text = string.Format("{0:d2}:{1:d2}", (int)(totalLen) / 60, (int)(totalLen) % 60);
            }
        }

        public void Stop()
        {
            if (mPlayer != null) mPlayer.Stop();
        }

        /// <summary>
        /// Disposes any earlier waiting animation before loading a new one into the 3D loader.
        /// </summary>
        private void LoadSpine()
        {
            if (waitingSpine != null)
            {
                waitingSpine.Dispose();
                waitingSpine = null;
            }

            waitingSpine = UISpineLoader.LoadSpine(waitingLoader, "prefab/eff_video_loading.prefab");
        }

        private void DestroySpine()
        {
            if (waitingSpine != null)
            {
                waitingSpine.Dispose();
                waitingSpine = null;
            }
        }

        /// <summary>
        /// Expects the chapter video info as args[0]. It resets the popup and finish state, shows a
        /// black texture until frames arrive, loads the waiting animation and subscribes OnUpdate
        /// to late update, which OnRemove undoes, then plays the info's aliUrl.
        /// </summary>
        public void OnRegister(object[] args)
        {
            videoInfo = null;
            if (args != null && args.Length != 0)
                videoInfo = args[0] as ChapterItemVideoInfo;
            popupBg.visible = false;
            isPopupCtrl.selectedIndex = 0;
            isPopupCtrl2.selectedIndex = 0;
            mIsFinish = false;
            mView.texture = new NTexture(Texture2D.blackTexture);
            LoadSpine();
            AppModule.onLateUpdate += OnUpdate;
            loaded = false;
            Play(videoInfo.aliUrl);
        }

        /// <summary>
        /// Resets the per-video state and startTime and creates a fresh quality manager on each
        /// call. With an empty URL no player is created. Callbacks are attached before Prepare so
        /// none are missed. isRollOver is set true so the next pointer move of more than 2 px
        /// brings up the bar, and the rate resets to page 2, which maps to 1x.
        /// </summary>
        private void Play(string url)
        {
            rawUrl = url;
            videoQualityManage = new VideoQualityManage();
            mState.selectedIndex = StateNormal;
            waitingAnim.selectedIndex = (int)WaitingState.Idle;
            HideTopbar(true);
            ShowSeekLabel(false);
            isRollOver = true;
            hideControllerTime = 3f;
            totalLen = -1f;
            isSeeking = false;
            isVideoProgressHover = false;
            isPrepared = false;
            isQualityReload = false;
            captureKeyDown = true;
            ViewComponent.RequestFocus();
            startTime = Time.realtimeSinceStartup;
            if (!string.IsNullOrEmpty(rawUrl))
            {
                InitVideoUrl();                
                lastCurrentLen = 0f;
                mPlayer = VideoPlayerType.GetPlayer(mView, false, VideoPlayers.Default);
                if (mPlayer != null)
                {
                    mPlayer.url = VideoUrl;
                    videoProgress.value = 0d;
                    progressText.text = "";
                    videoProgressLabel.text = "";
                    videoProgressCursorLabel.text = "";
                    mPlayer.OnComplete = OnComplete;
                    mPlayer.OnErrorReceived = OnErrorReceived;
                    mPlayer.OnSeekEnd = () => { isSeeking = false; };
                    mPlayer.OnPlayPrepared = OnPlayPrepared;
                    isPlaying = true;
                    mPlayer.Prepare();
                    btnPlay.visible = false;
                    if (MobileMode) mPlayer.volume = 1f;
                    else mPlayer.volume = (float)volume.value / 100f;
                    isPlayingCtrl.selectedIndex = isPlaying
                        ? (int)PlayingState.Playing
                        : (int)PlayingState.Paused;
                }

                curRate.SetSelectedIndex(2);
                btnQuality.title = curQuality.selectedPage;
                btnRate.title = curRate.selectedPage;
                showMenu.SetSelectedIndex(0);
                volume.visible = false;
            }
        }

        /// <summary>
        /// Reverses OnRegister: unsubscribes the update, frees the waiting animation and player,
        /// clears the manager and sends a final no-input state.
        /// </summary>
        public void OnRemove()
        {
            AppModule.onLateUpdate -= OnUpdate;
            DestroySpine();
            if (mPlayer != null)
            {
                mPlayer.Dispose();
                mPlayer = null;
            }
            videoQualityManage = null;
            UpdateCheckNoInput();
        }

        private void OnUpdate()
        {
            UpdateVideoPlayer();
        }

        /// <summary>
        /// Waits for the task popup to return a chapter id and starts the matching chapter; with no
        /// match nothing is started. Focus returns to the player afterwards and the list click is
        /// tracked.
        /// </summary>
        private async void ShowAllTask()
        {
            captureKeyDown = false;
            var chapterId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
            var scratch2DProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
            ChaptersData chapterData = scratch2DProxy.ChaptersData;
            foreach (var chapter in chapterData.chapters)
            {
                if (chapterId == chapter.id)
                {
                    Facade.SendNotification("CMD_START_CHAPTER", chapter);
                    break;
                }
            }

            captureKeyDown = true;
            ViewComponent.RequestFocus();

            // 埋点
            mainProxy.TrackLearningContent("click_task_list");
        }

        /// <summary>
        /// An application pause pauses a running video through PauseOrResume; resume does nothing,
        /// so playback stays paused until the user resumes it.
        /// </summary>
        public void HandleNotification(INotification notification)
        {
            var name = notification.Name;
            switch (name)
            {
                case "APP_PAUSE":
                    if (isPlaying)
                    {
                        PauseOrResume();
                    }
                    break;
                case "APP_RESUME":
                    break;
                default:
                    break;
            }
        }
    }
}
