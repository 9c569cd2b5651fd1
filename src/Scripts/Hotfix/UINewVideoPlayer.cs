/*
 * Drives one FairyGUI video view: it binds the component's controls, creates an IVideoPlayer
 * through VideoPlayerType, and checks the source with HTTP HEAD requests before calling Prepare.
 * Play resolves the line and quality URLs and hands off to PlayInternal. The host must call
 * UpdateVideoPlayer every frame; it detects preparation, moves the progress bar, times buffering
 * and stalls, auto-hides the controls and rebuilds the player after type or line changes. Failures
 * go through OnErrorReceived, TrySwitchLine and the quality fallbacks, which restart PlayInternal.
 * AddToStage disposes any player, so it must come before Play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using FairyGUI;
using SensorsAnalytics;
using VeryFS.Framework.Utility;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds the UI bindings, playback flags and recovery logic for a single player view; the
    /// static Current points at the most recent instance that was built or started playing.
    /// </summary>
    public class UINewVideoPlayer
    {
        /// <summary>
        /// Multiplies every volume written to the player: the slider value 0–100 is divided by 100
        /// and then scaled, so a value of 50 with a factor of 0.8 gives 0.4. Being static, it
        /// applies to all instances at once.
        /// </summary>
        public static float volumeScaleFactory = 1f;
        private const string TAG = nameof(UINewVideoPlayer);
        /// <summary>
        /// Compared by exact string equality with the Content-Type header in RequestHeaders; any
        /// other value that is present, even one carrying extra parameters, makes the source count
        /// as not a video and starts a line switch.
        /// </summary>
        private const string VIDEO_TYPE = "video/mp4";//视频元数据类型 

        //回放状态
        private const int StateNormal = 0;
        /// <summary>
        /// Besides real pausing, this page serves as the "controls visible" page while the video
        /// keeps playing; rollover, taps and touch seeking select it, and the auto-hide countdown
        /// in UpdateVideoPlayer goes back to StateNormal. Whether playback is actually paused is
        /// held in isPlaying.
        /// </summary>
        private const int StatePause = 1;
        private const int StateEnd = 2;
        private const int StateFinished = 3;
        private const int StateError = 4;

        /// <summary>
        /// Pages of the player's "state" controller, for views that read it. BUFFERING has no page
        /// of its own (waiting shows over the playing page), so the controller never holds it.
        /// </summary>
        public enum State
        {
            PLAYING = StateNormal,
            PAUSED = StatePause,
            ENDED = StateEnd,
            FINISHED = StateFinished,
            ERROR = StateError,
            BUFFERING = 5,
        }

        /// <summary>
        /// Set by the constructor and again by PlayInternal each time a player is created.
        /// </summary>
        private static UINewVideoPlayer _ins;
        public static UINewVideoPlayer Current
        {
            get => _ins;
        }

        public IVideoPlayer mPlayer;

        public Action<string> OnCompleteAction;//当视频播放结束或播放器的位置已到达视频的界限，不可继续 放时产生
        public Action<string> OnErrorReceivedCallback;//当视频播放出现错误时产生

        /// <summary>
        /// When true, positions go through VideoPlayRecords: PlayInternal and Replay begin a
        /// record, UpdateVideoPlayer updates it each frame, OnPlayPrepared seeks back to the saved
        /// time, and completion, browser play, Stop and teardown end it.
        /// </summary>
        public bool enableExceptionRecover = false;
        public int scene;
        public object context;

        /// <summary>
        /// Raised by UpdateVideoPlayer on the first frame the player reports IsPlaying while
        /// isPrepared is still false, which is also when totalLen gets its value; so it fires once
        /// per prepare cycle.
        /// </summary>
        public Action OnPreparedFinished;

        /// <summary>
        /// Reflects isPlaying, which is cleared on pause, completion and error; compare IsPlaying
        /// further down, which only tells whether the player has been marked finished.
        /// </summary>
        public bool playing
        {
            get => isPlaying;
        }

        public float percent
        {
            // Turns the slider value into a percentage of its max: a value of 25 with max 100
            // gives 25, and the same value with max 50 gives 50.
            get => (float)(videoProgress.value * 100d / videoProgress.max);
        }

        //ntk
        protected AppProxy _appProxy;
        private CourseProxy _courseProxy;
        private VideoSession _videoSession;
        private VideoQualityFallbacks _videoFallbacks;
        private VideoIssueTips _issueTips;
        private VideoFastforwardBannedTips _fastforwardBannedTips;
        private VideoTroubleReporter _troubleReporter;

        //error
        private int _errorSwitchModeCount;
        /// <summary>
        /// Index into VideoPlayerType.Names of the player type offered on the error page, or -1
        /// when none is offered; _errorSwitchModeCount caps how many offers are made per Play.
        /// </summary>
        private int _nextSwitchMode;
        /// <summary>
        /// True only while the switch button assigns the new player type, so an OnVideoModeChanged
        /// call raised during that assignment keeps the error counters instead of resetting them.
        /// </summary>
        private bool _isErrorSwitch;
        private FairyGUI.Controller _errorTypeCtrl;
        private FairyGUI.GComponent _component;
        private readonly GLoader mView;
        private readonly Controller mState;//播放界面状态
        private Controller waitingAnim;//等待状态

        /// <summary>
        /// True while playback is wanted but the player is unprepared or seeking; the desktop
        /// rollover handler leaves the page alone while it is set so the waiting view stays
        /// visible.
        /// </summary>
        private bool mIsWaiting;

        private float mLastUpdateTime;//视频上次更新时间
        private bool mSeekMode;//是否使用快进播放模式
        private bool mIsSeeking;//是否快进
        private bool mNoQuality;//不需要视频选择方案
        private bool mIsFinish;
        /// <summary>
        /// Set by the player type and line change events; the next UpdateVideoPlayer disposes the
        /// player and restarts through PlayInternal with the current line applied.
        /// </summary>
        private bool mPlayerDirty;

        private GTextField mErrorTextField;

        private float mShowStatePauseTime = 0f;
        /// <summary>
        /// Drives the waiting icon (shown after 1 s, or 5 s while the stream cache fills), the
        /// buffer tracking, and the 25 s limit that becomes a "wait too long" error.
        /// </summary>
        private float mLoadingDuration = 0f;//视频缓冲已持续时间
        /// <summary>
        /// Countdown in seconds before the controls hide again; each interaction sets it to 3, and
        /// -1 means no countdown is running.
        /// </summary>
        private float hideControllerTime = -1.0f;

        private bool isRollOver = false;
        private bool isSeeking = false;
        private bool isVideoProgressHover = false;

        private bool isPrepared = false;
        private bool IsStayEnd = true;
        private bool IsWindowed = false;
        private bool _autoChanged = false;
        /// <summary>
        /// Seconds since the playback position last moved by more than one second; past 1.5 s the
        /// frame is treated as seeking so the waiting state shows.
        /// </summary>
        private float _noTimeAdvanceDuration = 0f;
        private bool isPlaying = false;
        private float lastCurrentLen = 0f;

        private float startTime;

        GButton btnPlay;
        GSlider videoProgress;
        GTextField progressText;
        GButton btnBack10Seconds;
        GSlider volume;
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
        /// <summary>
        /// Video length in seconds, -1 until the first playing frame after a prepare; drag, hover
        /// and touch seek only turn positions into times while it is positive.
        /// </summary>
        public float totalLen { get; set; } = -1.0f;
        private GComponent seekLabel;
        private GTextField seekCurLen;
        private GTextField seekTotalLen;
        private GLoader3D waitingLoader;
        private UISpineLoader waitingSpine;
        private Vector2 lastTouchPosition;
        private Vector2 lastVideoProgressHoverPos;

        private bool isPersonalizedByTeacher = false;
        private bool isDraging = false;

        private bool captureKeyDown = true;

        private int _lastFrameTime;
        private int _curTimeInt;
        /// <summary>
        /// Position at which the stall counters were last reset; it only changes once the position
        /// is more than one second away from it, in either direction.
        /// </summary>
        private float _lastTime;

        /// <summary>
        /// Accumulates like _noTimeAdvanceDuration but is reset after each stall event is sent, so
        /// a continuing stall sends at most one event every 1.5 s.
        /// </summary>
        private float _videoStallTrack;

        /// <summary>
        /// Line switches tried since the last Play; TrySwitchLine stops switching once it reaches
        /// two.
        /// </summary>
        private int switchLineCounter = 0;

        /// <summary>
        /// Target of a SeekTo issued before the player was prepared; -1 means none is waiting, and
        /// OnPlayPrepared consumes it.
        /// </summary>
        private float _pendingSeekTime = -1f;

        private GTextField _airTestUrlLabel;

        /// <summary>
        /// 复用视频播放器时调用，用于切换播放url的时候回退上一个视频状态
        /// </summary>
        public bool isErrorHandledInternally = false;

        /// <summary>
        /// 兜底资源相关 拿到资源后复用正常资源的功能 这里只控制初始化入口
        /// </summary>
        public bool hasUsedFallback = false;

        /// <summary>
        /// Passed to every Pause call on the player; in the mobile tap handler it also makes a
        /// single tap toggle playback.
        /// </summary>
        public bool isAutoPause = false;

        /// <summary>
        /// 兜底资源URL
        /// </summary>
        public string fallbackUrl;

        /// <summary>
        /// Consulted whenever a seek moves forward past fromFastforward; if it returns false the
        /// seek is pulled back and the banned tip is shown. Left null, all forward seeks are
        /// allowed.
        /// </summary>
        public Func<bool> canDragForwardFunc;

        /// <summary>
        /// The key given to Play with quality suffixes removed and no line applied; it names the
        /// recovery record and is the base ApplyVideoLine works from.
        /// </summary>
        private string rawUrl;

        /// <summary>
        /// rawUrl with the chosen line applied by VideoPlayerType.ApplyVideoLine; quality
        /// selection, retry, replay and browser play all start from this URL.
        /// </summary>
        private string activeRawUrl;

        /// <summary>
        /// The key exactly as passed to Play, before quality suffixes are removed; exposed through
        /// CurrentKey.
        /// </summary>
        private string _originalPlayKey;

        private VideoQualityManage videoQualityManage;

        /// <summary>
        /// URLs whose HEAD check passed; later prepares of the same URL skip the request unless
        /// quality fallbacks are active. Play clears the list.
        /// </summary>
        private List<string> _requestedHeaders = new List<string>();

        /// <summary>
        /// Scratch value written before tracking calls; depending on the caller it holds a time, a
        /// volume or a quality index, and only the back ten seconds handler reads it back.
        /// </summary>
        private float fromTemp;
        /// <summary>
        /// Position that TryBanFastForward measures forward seeks from; drag, touch seek and SeekTo
        /// capture it at their start, and a banned seek snaps back to it.
        /// </summary>
        private float fromFastforward;

        // 触摸滑动快进
        private float touchDownX;
        private bool isTouchDown;
        private bool isTouchSeeking;
        private float seekStartX;
        private float seekStartTime;

        private string VideoUrl
        {
            get
            {
                // Quality-resolved URL without streaming substitution; used for the played
                // notifications and the trouble reporter.
                string videoURL = videoQualityManage.getVideoUrl();
                return videoURL;
            }
        }
        private string FinalUrl
        {
            get
            {
                string videoURL = videoQualityManage.getVideoUrl();
                // The streaming helper may hand back a streamed URL for this player and context;
                // when it does, that URL replaces the quality URL, otherwise the quality URL is
                // used unchanged.
                string m3u8URL = _courseProxy?.Player?.VideoPlayerStreaming?.Take(this, context);
                return !string.IsNullOrEmpty(m3u8URL) ? m3u8URL : videoURL;
            }
        }

        private int LastVolume
        {
            get
            {
                // Stored as a whole number 0–100 under one PlayerPrefs key; with nothing saved the
                // volume starts at 100.
                if (PlayerPrefs.HasKey("VIDEO_PLAYER_VOLUME"))
                {
                    return PlayerPrefs.GetInt("VIDEO_PLAYER_VOLUME", 100);
                }
                return 100;
            }
            set
            {
                PlayerPrefs.SetInt("VIDEO_PLAYER_VOLUME", value);
            }
        }

        public static bool MobileMode
        {
            get
            {
                // Always false, so every MobileMode branch in this class is skipped and the
                // desktop handlers are the ones bound.
                return false;
            }
        }

        public static string FixResName(string name)
        {
            // With MobileMode false this returns the name unchanged; in mobile mode "Pad" would be
            // appended.
            return name + (MobileMode ? "Pad" : "");
        }

        public GObject pause;

        /// <summary>
        /// Binds every control of the component and registers its handlers. The proxies are looked
        /// up at the very end, so handlers that use _appProxy or _courseProxy only work once
        /// construction has finished. Except seekLabel, btnPlayPad and issueTips, which are null
        /// checked, each child looked up here must exist.
        /// </summary>
        public UINewVideoPlayer(GComponent component, bool noQuality = false, bool enableQualityFallback = false)
        {
            // Set first so Current is already valid while the rest of the constructor runs.
            _ins = this;
            _component = component;
            _videoSession = new VideoSession();
            mNoQuality = noQuality;
            _videoFallbacks = new VideoQualityFallbacks(enableQualityFallback);
            mState = component.GetController("state");
            mState.selectedIndex = StateNormal;
            waitingAnim = component.GetController("waiting");
            waitingLoader = component.GetChild("loadingAnim").asLoader3D;
            _issueTips = new VideoIssueTips(component.GetChild("issueTips")?.asCom);
            _issueTips.SetVisible(false);
            _issueTips.OnInteraction = () =>
            {
                _troubleReporter?.Apply();
            };
            mView = component.GetChild("view").asLoader;
            popupBg = component.GetChild("popupBg");
            mErrorTextField = component.GetChildByPath("error.txtError").asTextField;
            _errorTypeCtrl = component.GetChild("error").asCom.GetController("type");
            _errorTypeCtrl.selectedIndex = 0;
            if (!MobileMode)
            {
                // Desktop rollover shows the controls for three seconds, but only from the normal
                // page; while waiting the page is left alone, though the top bar is still shown.
                component.onRollOver.Add(() =>
                {
                    if (!isRollOver)
                    {
                        isRollOver = true;
                        lastTouchPosition = Stage.inst.touchPosition;
                        hideControllerTime = 3.0f;
                        if (mState.selectedIndex == StateNormal)
                        {
                            if (!mIsWaiting) mState.selectedIndex = StatePause;
                            HideTopbar(false);
                        }
                    }
                });
                component.onRollOut.Add(() =>
                {
                    isRollOver = false;
                });
            }

            videoController = component.GetChild("controlBar").asCom;
            isPlayingCtrl = videoController.GetController("isPlaying");
            isPopupCtrl = component.GetController("isWindowed");
            isPopupCtrl2 = videoController.GetController("isPopup");
            GObject seekLabelObj = videoController.GetChild("seekLabel");
            if (seekLabelObj != null)
            {
                seekLabel = seekLabelObj.asCom;
                seekCurLen = seekLabel.GetChild("seekLen").asTextField;
                seekTotalLen = seekLabel.GetChild("totalLen").asTextField;
            }

            pause = videoController.GetChild("pause");
            pause.visible = string.IsNullOrEmpty(fallbackUrl);
            if (MobileMode)
            {
                pause.onClick.Add((EventContext evt) =>
                {
                    if (!string.IsNullOrEmpty(fallbackUrl))
                    {
                        return;
                    }
                    // With the volume bar or a menu open on the controls page, a tap first closes
                    // them and shows the top bar.
                    if (mState.selectedIndex == StatePause && (volume.visible || showMenu.selectedIndex > 0))
                    {
                        volume.visible = false;
                        showMenu.selectedIndex = 0;
                        HideTopbar(false);
                    }
                    if (isAutoPause)
                    {
                        PauseOrResume();
                    }
                    // A double tap toggles playback; a single tap only flips between the normal
                    // and controls pages, and only while playing.
                    if (evt.inputEvent.isDoubleClick)
                    {
                        PauseOrResume();
                    }
                    else if (isPlaying)
                    {
                        if (mState.selectedIndex == StateNormal)
                        {
                            hideControllerTime = 3.0f;
                            if (!mIsWaiting) mState.selectedIndex = StatePause;
                            HideTopbar(false);
                        }
                        else if (mState.selectedIndex == StatePause)
                        {
                            mState.selectedIndex = StateNormal;
                            HideTopbar(true);
                        }
                    }
                });
                mView.onClick.Add((EventContext evt) =>
                {
                    if (evt.inputEvent.isDoubleClick)
                    {
                        PauseOrResume();
                    }
                    else if (isPlaying)
                    {
                        if (mState.selectedIndex == StateNormal)
                        {
                            hideControllerTime = 3.0f;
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
                // The same three handlers serve both the pause overlay and the view, so a
                // horizontal drag on either one seeks.
                pause.onTouchBegin.Add(OnSeekTouchBegin);
                pause.onTouchMove.Add(OnSeekTouchMove);
                pause.onTouchEnd.Add(OnSeekTouchEnd);
                mView.onTouchBegin.Add(OnSeekTouchBegin);
                mView.onTouchMove.Add(OnSeekTouchMove);
                mView.onTouchEnd.Add(OnSeekTouchEnd);
                GObject overlap = component.GetChild("overlap2");
                overlap.onClick.Add(() =>
                {
                    if (isPlaying)
                    {
                        if (mState.selectedIndex == StateNormal)
                        {
                            hideControllerTime = 3.0f;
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
                pause.onClick.Add(() =>
                {
                    if (!string.IsNullOrEmpty(fallbackUrl))
                    {
                        return;
                    }
                    // With the volume bar or a menu open, the first click only closes them; with
                    // nothing open, the click toggles playback.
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
            GObject btnPlayPad = videoController.GetChild("btnPlayPad");
            if (btnPlayPad != null)
            {
                btnPlayPad.asButton.onClick.Add(PauseOrResume);
            }
            btnPlay = component.GetChild("btnPlay").asButton;
            if (MobileMode)
            {
                btnPlay.touchable = true;
                btnPlay.onClick.Add(PauseOrResume);
            }

            progressText = videoController.GetChild("progressText").asTextField;
            videoProgress = videoController.GetChild("videoProgress").asSlider;
            // Pressing the bar jumps the thumb to the pressed point and captures the touch so move
            // and end events keep arriving when the finger leaves the bar; the seek itself waits
            // for touch end. Example: pressing 300 px into a 600 px bar gives 0.5, a value of 50,
            // and on a 600 s video the label 05:00.
            videoProgress.onTouchBegin.Add((EventContext evt) =>
            {
                // Position before the drag; forward targets are measured against it, and a banned
                // target puts the thumb back there.
                fromFastforward = (float)mPlayer.time;
                fromTemp = (int)mPlayer.time;
                isDraging = true;
                InputEvent inputEvent = evt.inputEvent;
                Vector2 pos = videoProgress.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                var maxWidth = videoProgress.width - 0f;
                var per = Mathf.Clamp01(pos.x / maxWidth);
                if (TryBanFastForward(totalLen * per))
                {
                    per = fromFastforward / totalLen;
                }
                videoProgress.value = per * 100f;
                evt.CaptureTouch();
                ShowSeekLabel(true);
                if (totalLen > 0f)
                {
                    double seekLen = totalLen * videoProgress.value * 0.01f;
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)seekLen / 60, (int)seekLen % 60,
                        (int)totalLen / 60, (int)totalLen % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)seekLen / 60, (int)seekLen % 60);
                    UpdateSeekLabel((float)seekLen, totalLen);
                }
            });
            videoProgress.onTouchMove.Add((EventContext evt) =>
            {
                InputEvent inputEvent = evt.inputEvent;
                Vector2 pos = videoProgress.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                var maxWidth = videoProgress.width - 0f;
                var per = Mathf.Clamp01(pos.x / maxWidth);
                if (TryBanFastForward(totalLen * per))
                {
                    per = fromFastforward / totalLen;
                }
                videoProgress.value = per * 100f;
                if (totalLen > 0f)
                {
                    double seekLen = totalLen * videoProgress.value * 0.01f;
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)seekLen / 60, (int)seekLen % 60,
                        (int)totalLen / 60, (int)totalLen % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)seekLen / 60, (int)seekLen % 60);
                    UpdateSeekLabel((float)seekLen, totalLen);
                }
            });
            // On release the time comes from the slider value: a value of 25 on a 600 s video
            // seeks to 150 s, while a banned target seeks back to the drag start. isSeeking is
            // raised here, and UpdateVideoPlayer replaces it with the player's own IsSeeking on
            // the next frame.
            videoProgress.onTouchEnd.Add((EventContext evt) =>
            {
                isDraging = false;
                ShowSeekLabel(false);
                if (mPlayer != null && totalLen > 0f)
                {
                    float len = (float)mPlayer.length;
                    float targetTime = len * (float)videoProgress.value * 0.01f;
                    isSeeking = true;
                    if (TryBanFastForward(targetTime))
                    {
                        isSeeking = false;
                        targetTime = fromFastforward;
                    }
                    if (_courseProxy != null && _courseProxy.LearningProxy != null)
                    {
                        _courseProxy.LearningProxy.VideoProgressDragEvent(mPlayer.time, targetTime, len, mPlayer.url);
                    }
                    HotLog.Info("VideoPlayer Seek by progress bar， old=" + mPlayer.time.ToString() + ", new=" + targetTime.ToString());
                    _courseProxy?.Player?.VideoPlayerStreaming?.RecordSeekStart();
                    mPlayer.time = targetTime;
                }
            });
            videoProgressHover = videoProgress.GetController("hover");
            videoProgressCursor = videoProgress.GetChild("cursor").asCom;
            videoProgressCursorLabel = videoProgressCursor.GetChild("label").asTextField;
            GComponent progressBar = videoProgress.GetChild("p").asCom;
            videoProgressLabel = progressBar.GetChild("label").asTextField;
            videoProgressShowLabel = progressBar.GetController("showLabel");
            // Hovering shows a cursor at the pointer with the time under it; UpdateVideoPlayer
            // keeps moving it while the pointer moves.
            videoProgress.onRollOver.Add(() =>
            {
                videoProgressHover.SetSelectedIndex(1);
                videoProgressShowLabel.SetSelectedIndex(1);
                isVideoProgressHover = true;
                lastVideoProgressHoverPos = videoProgress.GlobalToLocal(Stage.inst.touchPosition);
                videoProgressCursor.SetPosition(lastVideoProgressHoverPos.x, 0f, 0f);
                if (totalLen > 0f)
                {
                    var maxWidth = videoProgress.width - 0f;
                    var clampPer = Mathf.Clamp01(lastVideoProgressHoverPos.x / maxWidth);
                    var clampTime = totalLen * clampPer;
                    videoProgressCursorLabel.text = string.Format("{0:d2}:{1:d2}", (int)clampTime / 60, (int)clampTime % 60);
                }
            });
            videoProgress.onRollOut.Add(() =>
            {
                videoProgressHover.SetSelectedIndex(0);
                videoProgressShowLabel.SetSelectedIndex(0);
                isVideoProgressHover = false;
            });
            _fastforwardBannedTips = new VideoFastforwardBannedTips(videoProgress.GetChild("ffbtips").asCom);
            _fastforwardBannedTips.Hide(true);

            isSoundOff = videoController.GetChild("volumeController").asCom.GetController("volume");
            volume = videoController.GetChildByPath("volumeController.volumeBar").asSlider;
            // The saved level is restored; any value below 0.5 shows the mute page of the volume
            // button.
            volume.value = LastVolume;
            isSoundOff.selectedIndex = volume.value < 0.5 ? 1 : 0;
            volume.onTouchBegin.Add((EventContext evt) =>
            {
                InputEvent inputEvent = evt.inputEvent;
                Vector2 pos = volume.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                // The bar is vertical, with 16 px of padding at each end and the top loudest.
                // Example: a height of 132 gives a 100 px track; y = 16 gives (100 - 16 + 16) /
                // 100 = 1, so 100, and y = 116 gives 0.
                float barHeight = volume.height - 32f;
                float per = Mathf.Clamp01((barHeight - pos.y + 16f) / barHeight);
                volume.value = per * 100f;
                isSoundOff.selectedIndex = volume.value < 0.5 ? 1 : 0;
                evt.CaptureTouch();
                if (mPlayer != null)
                {
                    fromTemp = mPlayer.volume;
                    mPlayer.volume = ((float)volume.value / 100f) * volumeScaleFactory;
                }
            });
            volume.onTouchMove.Add((EventContext evt) =>
            {
                InputEvent inputEvent = evt.inputEvent;
                Vector2 pos = volume.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                float barHeight = volume.height - 32f;
                float per = Mathf.Clamp01((barHeight - pos.y + 16f) / barHeight);
                volume.value = per * 100f;
                isSoundOff.selectedIndex = volume.value < 0.5 ? 1 : 0;
                if (mPlayer != null)
                {
                    mPlayer.volume = ((float)volume.value / 100f) * volumeScaleFactory;
                }
            });
            volume.onTouchEnd.Add(() =>
            {
                // Releasing below 0.5 snaps the volume to exactly 0 before saving; the saved
                // integer truncates, so 49.9 is stored as 49.
                if (volume.value < 0.5)
                {
                    volume.value = 0;
                    isSoundOff.selectedIndex = volume.value < 0.5 ? 1 : 0;
                }
                LastVolume = (int)volume.value;
                if (mPlayer != null)
                {
                    mPlayer.volume = ((float)volume.value / 100f) * volumeScaleFactory;
                }
            });
            GObject btnVolume = videoController.GetChildByPath("volumeController.btnVolume");
            btnVolume.onClick.Add(() =>
            {
                if (volume.visible)
                {
                    volume.visible = false;
                }
                else
                {
                    showMenu.selectedIndex = 0;
                    volume.visible = true;
                }
                isSoundOff.selectedIndex = volume.value < 0.5 ? 1 : 0;
            });

            btnBack10Seconds = videoController.GetChild("btnBack10Seconds").asButton;
            btnBack10Seconds.onClick.Add(() =>
            {
                if (mPlayer != null && mPlayer.isPrepared)
                {
                    isSeeking = true;
                    HotLog.Info("VideoPlayer Seek by back 10 seconds");
                    // Steps back ten seconds but never before zero: at 7 s the target is 0, at 65
                    // s it is 55.
                    float targetTime = mPlayer.time - 10f > 0f ? (float)mPlayer.time - 10f : 0f;
                    fromTemp = (int)mPlayer.time;
                    mPlayer.time = targetTime;
                    // While paused the frame loop does not move the thumb, so the bar and labels
                    // are set here instead.
                    if (!isPlaying)
                    {
                        videoProgress.value = targetTime / totalLen * 100f;
                        progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)targetTime / 60, (int)targetTime % 60,
                            (int)totalLen / 60, (int)totalLen % 60);
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)targetTime / 60, (int)targetTime % 60);
                    }
                    var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                    if (courseProxy != null && courseProxy.LearningProxy != null)
                    {
                        courseProxy.LearningProxy.TrackClassVideoBack(fromTemp, targetTime, mPlayer.length);
                    }
                    courseProxy?.Player?.VideoPlayerStreaming?.RecordSeekStart();
                }
            });

            showMenu = videoController.GetController("showMenu");
            curQuality = videoController.GetChild("qualityList").asCom.GetController("curQuality");
            curQuality.selectedIndex = 0;
            // The default quality page is 0, or 1 on screens smaller than 1920×1080 in either
            // dimension; InitVideoUrl later replaces it with the saved
            // VideoPlayerType.VideoQuality.
            if (Screen.width < 1920 || Screen.height < 1080)
            {
                curQuality.selectedIndex = 1;
            }
            curRate = videoController.GetChild("rateList").asCom.GetController("curRate");
            btnQuality = videoController.GetChild("btnQuality").asButton;
            btnQuality.onClick.Add(() =>
            {
                if (showMenu.selectedIndex != 1)
                {
                    showMenu.selectedIndex = 1;
                    volume.visible = false;
                    if (MobileMode)
                    {
                        HideTopbar(true);
                    }
                }
                else
                {
                    showMenu.selectedIndex = 0;
                }
                hideControllerTime = 3.0f;
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseProxy != null && courseProxy.LearningProxy != null)
                {
                    float curTime = (float)mPlayer.time;
                    courseProxy.LearningProxy.TrackClassVideoDefinitionClick(curTime, curTime, (float)mPlayer.length);
                }
            });
            // Changing quality stops the player, points it at the new quality URL, re-checks the
            // source headers and prepares again. If the quality manager rejects the page, the
            // controller goes back to the saved quality and nothing else happens.
            curQuality.onChanged.Add(async () =>
            {
                showMenu.selectedIndex = 0;
                if (MobileMode)
                {
                    HideTopbar(false);
                }
                Debug.Log("Player 修改播放清晰度，当前清晰度为" + curQuality.selectedPage);
                if (!videoQualityManage.ChangeVideoQuality(curQuality.selectedIndex))
                {
                    curQuality.selectedIndex = VideoPlayerType.VideoQuality;
                    Debug.Log("修改播放清晰度失败");
                    return;
                }
                // Position and length are read before Stop so the tracking call after the awaited
                // check still has them.
                float fromTempTmp = (float)mPlayer.time;
                float totalLenTmp = (float)mPlayer.length;
                VideoPlayerType.VideoQuality = curQuality.selectedIndex;
                fromTemp = curQuality.selectedIndex;
                btnQuality.title = curQuality.selectedPage;
                _videoFallbacks.Reset(VideoPlayerType.VideoQuality);
                SetVideoUrl(FinalUrl);
                mPlayer.Stop();
                isPrepared = false;
                isPlaying = true;
                btnPlay.visible = !isPlaying;
                isPlayingCtrl.selectedIndex = isPlaying ? 0 : 1;
                hideControllerTime = 3.0f;
                if (mState.selectedPage == "error")
                {
                    mState.SetSelectedPage("normal");
                }
                var result = await RequestHeaders();
                if (!result.success)
                {
                    OnErrorReceived("request headers failed", false, result.processError);
                    return;
                }
                // The player can be disposed while the header request is awaited, for example by
                // RemoveFromStage, so it is checked again before Prepare.
                if (mPlayer == null)
                {
                    return;
                }
                mPlayer.Prepare();
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseProxy != null && courseProxy.LearningProxy != null)
                {
                    courseProxy.LearningProxy.TrackClassVideoDefinitionSelect(fromTempTmp, totalLenTmp, btnQuality.title);
                }
            });
            btnRate = videoController.GetChild("btnRate").asButton;
            btnRate.onClick.Add(() =>
            {
                if (showMenu.selectedIndex != 2)
                {
                    showMenu.selectedIndex = 2;
                    volume.visible = false;
                    if (MobileMode)
                    {
                        HideTopbar(true);
                    }
                    if (_courseProxy != null && _courseProxy.LearningProxy != null)
                    {
                        _courseProxy.LearningProxy.VideoProgressVideoSpeedClickEvent(mPlayer.time, mPlayer.length, mPlayer.url);
                    }
                }
                else
                {
                    showMenu.selectedIndex = 0;
                }
                hideControllerTime = 3.0f;
            });
            curRate.onChanged.Add(() =>
            {
                showMenu.selectedIndex = 0;
                if (MobileMode)
                {
                    HideTopbar(false);
                }
                btnRate.title = curRate.selectedPage;
                // Rate pages map to speeds as 0 → 2x, 1 → 1.5x, 3 → 0.75x, and any other index,
                // including the default 2 that PlayInternal selects, → 1x.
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
                    mPlayer.playbackSpeed = 1f;
                }
                if (_courseProxy != null && _courseProxy.LearningProxy != null)
                {
                    _courseProxy.LearningProxy.VideoProgressVideoSpeedSelectEvent(mPlayer.time, mPlayer.playbackSpeed, mPlayer.length, mPlayer.url);
                }
                hideControllerTime = 3.0f;
                var platform = UnityEngine.Application.platform;
                // When paused on a macOS or iOS player, Pause is called again after the speed
                // change.
                if (!isPlaying && (platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.IPhonePlayer))
                {
                    mPlayer.Pause(isAutoPause);
                }
            });

            GButton btnReplay = component.GetChild("btnReplay").asButton;
            btnReplay.onClick.Add(() =>
            {
                HotLog.LogTrack(TAG, "btnReplay clicked!");
                Replay();
            });
            GButton btnExit = component.GetChild("btnExit").asButton;
            btnExit.onClick.Add(() =>
            {
                HotLog.LogTrack(TAG, "btnExit clicked!");
                // Marking finished makes IsPlaying false before the host's completion callback
                // runs.
                mIsFinish = true;
                OnCompleteAction?.Invoke(mPlayer.url);
            });

            GComponent errorCom = component.GetChild("error").asCom;
            GButton btnBrowser = errorCom.GetChild("btnBrowser").asButton;
            btnBrowser.onClick.Add(() =>
            {
                HotLog.LogTrack(TAG, "ClickBrowser");
                WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_video_click_browser", ""));
                PlayWithBrowser();
            });
            GButton btnRetry = errorCom.GetChild("btnRetry").asButton;
            // Retry returns to the normal page and either starts over when there is no player or
            // re-prepares the existing one from time 0 at the current quality URL; the latter path
            // skips the header check that PlayInternal makes.
            btnRetry.onClick.Add(() =>
            {
                HotLog.LogTrack(TAG, "ClickRetry");
                WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_video_click_retry", ""));
                mState.selectedIndex = StateNormal;
                HideTopbar(true);
                if (mPlayer == null)
                {
                    PlayInternal(activeRawUrl, false);
                }
                else
                {
                    SetVideoUrl(FinalUrl);
                    mPlayer.time = 0f;
                    isPlaying = true;
                    isPrepared = false;
                    mPlayer.Prepare();
                }
                VeryFacade.Instance.SendNotification("VIDEO_PLAY_RETRY", null);
            });
            GButton btnSwitch = errorCom.GetChild("btnSwitch").asButton;
            btnSwitch.onClick.Add(() =>
            {
                // Applies the offered player type and clears the offer; _isErrorSwitch brackets
                // the assignment so the counters survive if the change event fires during it.
                HotLog.LogTrack(TAG, "SwitchMode");
                _isErrorSwitch = true;
                VideoPlayerType.VideoPlayer = (VideoPlayers)_nextSwitchMode;
                _nextSwitchMode = -1;
                _isErrorSwitch = false;
            });

            Debug.Log("UINewVideoPlayer constructor");
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
        }

        /// <summary>
        /// A touch only arms seeking; OnSeekTouchMove starts it once the finger has moved more than
        /// 10 px sideways, so short taps still act as clicks.
        /// </summary>
        private void OnSeekTouchBegin(EventContext context)
        {
            isTouchDown = true;
            touchDownX = context.inputEvent.position.x;
            isTouchSeeking = false;
            fromFastforward = mPlayer != null ? (float)mPlayer.time : 0f;
            context.CaptureTouch();

        }
        /// <summary>
        /// Hiding the controls also sets isPersonalizedByTeacher, which keeps UpdateVideoPlayer
        /// from showing the big play button and OnErrorReceived from switching to the error page or
        /// the switch offer.
        /// </summary>
        public void SetVedioControllerIsShow(bool isShow){
            isPersonalizedByTeacher=!isShow;
           
            if(videoController != null){
                 videoController.visible = isShow;
            }
            _component.GetChild("btnReplay").visible= isShow;
            _component.GetChild("btnExit").visible = isShow;
            _component.GetChild("btnPlay").visible= isShow;
        }
        private void OnSeekTouchMove(EventContext context)
        {
            if (isTouchDown)
            {
                float x = context.inputEvent.position.x;
                if (!isTouchSeeking)
                {
                    if (Mathf.Abs(x - touchDownX) > 10f)
                    { // 增加阈值避免误触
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
        /// Touch seeking starts only on the normal or controls page with a known length; it records
        /// the start point and time, shows the controls and seek label, and sets isDraging so the
        /// frame loop leaves the bar alone.
        /// </summary>
        private void BeginTouchSeek(float x)
        {
            if (mPlayer != null && mState.selectedIndex <= StatePause && totalLen > 0f)
            {
                seekStartX = x;
                seekStartTime = (float)mPlayer.time;
                fromFastforward = seekStartTime;
                isTouchSeeking = true;
                ShowSeekLabel(true);
                mState.selectedIndex = StatePause;
                hideControllerTime = 3.0f;
                HideTopbar(false);
                //进度条拖拽开始
                isDraging = true;
                UpdateSeekLabel(seekStartTime, totalLen);//首次跳转不播放视频，直接更新视频进度
            }
        }

        private void UpdateTouchSeek(float x)
        {
            float deltaPixels = x - seekStartX;
            // One full screen width maps to the whole video. Example: on a 1920 px screen with a
            // 600 s video, a 320 px drag to the right moves 100 s forward; the result is then
            // clamped to 0..totalLen.
            float deltaSeconds = (deltaPixels * totalLen) / Screen.width;
            float targetTime = seekStartTime + deltaSeconds;
            targetTime = Mathf.Clamp(targetTime, 0f, totalLen);
            if (TryBanFastForward(targetTime))
            {
                targetTime = fromFastforward;
            }
            UpdateSeekLabel(targetTime, totalLen);
            hideControllerTime = 3.0f;
            videoProgress.value = (targetTime * 100f) / totalLen; //显示进度条

        }

        /// <summary>
        /// Recomputes the target from the release point; a banned forward target leaves the
        /// position unchanged, otherwise the bar and player time jump to it. isSeeking is raised in
        /// both cases.
        /// </summary>
        private void EndTouchSeek(float x)
        {
            float deltaPixels = x - seekStartX;
            float deltaSeconds = (deltaPixels * totalLen) / Screen.width;
            float targetTime = seekStartTime + deltaSeconds;
            targetTime = Mathf.Clamp(targetTime, 0f, totalLen);
            bool isBan = false;
            if (TryBanFastForward(targetTime))
            {
                isBan = true;
            }
            ShowSeekLabel(false);
            isDraging = false;
            isSeeking = true;
            //不播放视频时，直接跳转视频
            if (!isBan)
            {
                videoProgress.value = (targetTime * 100f) / totalLen; //显示进度条 
                if (mPlayer != null)
                {
                    mPlayer.time = targetTime; //直接设置视频时间，不经过播放控制

                }
            }

            isTouchSeeking = false;
            _courseProxy?.Player?.VideoPlayerStreaming?.RecordSeekStart();
        }

        /// <summary>
        /// Up to Names.Length - 1 times per Play, a player error picks the next type in Names,
        /// wrapping around, as the offer. Example: with three names and the current one at index 2,
        /// index 0 is offered; after two offers the player's own switchPlayer flag is passed
        /// through.
        /// </summary>
        private void OnPlayerErrorReceived(string message, bool switchPlayer)
        {
            if (_errorSwitchModeCount < VideoPlayerType.Names.Length - 1)
            {
                _errorSwitchModeCount++;
                var curIndex = Array.IndexOf(VideoPlayerType.Names, VideoPlayerType.CurrentName);
                _nextSwitchMode = (curIndex + 1) % VideoPlayerType.Names.Length;
                OnErrorReceived(message, true);
            }
            else
            {
                OnErrorReceived(message, switchPlayer);
            }
        }

        private void OnErrorReceived(string message, bool switchPlayer)
        {
            OnErrorReceived(message, switchPlayer, true);
        }

        /// <summary>
        /// RequestHeaders returns processError false when it has already restarted playback on a
        /// fallback quality, and that value arrives here as handleError so no error is shown for
        /// that attempt.
        /// </summary>
        private void OnErrorReceived(string message, bool switchPlayer, bool handleError)
        {
            if (!handleError)
            {
                return;
            }

            // With a fallback URL the host callback is asked first; if it sets
            // isErrorHandledInternally during the call, the error page is skipped. The flag is
            // cleared before and after so an old value cannot carry over.
            if (!string.IsNullOrEmpty(fallbackUrl))
            {
                isErrorHandledInternally = false;
                OnErrorReceivedCallback?.Invoke("error=" + message);
                if (isErrorHandledInternally)
                {
                    isErrorHandledInternally = false;
                    return;
                }
            }

            HotLog.LogTrack(TAG, $"{nameof(OnErrorReceived)}", message);
            string currentUrl = mPlayer != null ? mPlayer.url : "NullPlayer";
            message = "url=" + currentUrl + ",error=" + message;
            // Read before Stop so the callback reports where playback failed.
            float? playerCurTime = mPlayer?.time;
            mPlayer?.Stop();
            isPlaying = false;
            // The switch offer appears only when the player error path picked a next type and
            // asked for a switch; the notification's third value is true when no alternative is
            // offered.
            bool hasNextPlayer = _nextSwitchMode >= 0 && switchPlayer;
            VeryFacade.Instance.SendNotification("VIDEO_PLAY_ERROR_WITHOUT_NTK", new object[] { message, currentUrl, !hasNextPlayer });
            Debug.LogFormat("VideoPlayer OnErrorReceived, player now is {0}, error={1}", VideoPlayerType.VideoPlayer, message);
            if (!isPersonalizedByTeacher)
            {
                mState.selectedIndex = StateError;
            }
            _errorTypeCtrl.selectedIndex = 0;
            HideTopbar(false);
            mErrorTextField.text = BuildErrorInfo(VideoPlayerType.VideoPlayer, message);
            if (hasNextPlayer && !isPersonalizedByTeacher)
            {
                _errorTypeCtrl.selectedIndex = 1;
                mErrorTextField.text = $"播放失败了，试试切换 [color=#FF7D1F]{VideoPlayerType.Names[_nextSwitchMode]}[/color]";
            }
            OnErrorReceivedCallback?.Invoke($"time={playerCurTime},error={message}");
        }

        /// <summary>
        /// A player type change made outside the error switch restarts the offer budget; either way
        /// the player is rebuilt on the next frame.
        /// </summary>
        private void OnVideoModeChanged()
        {
            if (!_isErrorSwitch)
            {
                _errorSwitchModeCount = 0;
                _nextSwitchMode = -1;
            }
            mPlayerDirty = true;
        }

        private void OnVideoLineChanged()
        {
            // While the stream for this context is cached, line changes are ignored and the
            // current player is kept.
            if (_courseProxy != null && _courseProxy.Player != null && _courseProxy.Player.VideoPlayerStreaming != null && _courseProxy.Player.VideoPlayerStreaming.HasCache(this.context))
            {
                // cached 不能换线
                return;
            }
            mPlayerDirty = true;
        }

        /// <summary>
        /// Runs when the player finishes preparing: it turns quality fallbacks off, resets the
        /// page, applies a pending seek or else a saved recovery position, then starts playback.
        /// </summary>
        private void OnPlayPrepared()
        {
            HotLog.LogTrack(TAG, nameof(OnPlayPrepared));
            _videoFallbacks.SetEnabled(false);
            mState.selectedIndex = 0;
            HideTopbar(true);
            videoProgressHover.SetSelectedIndex(StateNormal);
            videoProgressShowLabel.SetSelectedIndex(StateNormal);
            isVideoProgressHover = false;
            // 检查是否有等待的Seek操作（来自 Recover 或 代码调用）
            if (_pendingSeekTime >= 0f)
            {
                float seekTimeToExecute = _pendingSeekTime;
                _pendingSeekTime = -1f; // 执行后清空

                // 执行Seek
                isSeeking = true;
                // The target is capped at the length and moved back 0.1 s: a pending 30 on a 600 s
                // video seeks to 29.9, a pending 700 seeks to 599.9.
                mPlayer.time = Mathf.Min(seekTimeToExecute, (float)mPlayer.length) - 0.1f; // 微调一下避免到末尾
                _courseProxy?.Player?.VideoPlayerStreaming?.RecordSeekStart();
                HotLog.Info($"VideoPlayer Prepared! Executing pending seek to: {seekTimeToExecute}");
            }
            else if (enableExceptionRecover)
            {
                if (VideoPlayRecords.inst.Current != null && VideoPlayRecords.inst.Current.time > 0f)
                {
                    lastCurrentLen = VideoPlayRecords.inst.Current.time;
                    // Recovery seeks only when the saved time is at least 1 ms ahead of the
                    // current position, so it never moves backwards.
                    if ((float)lastCurrentLen - (float)mPlayer.time >= 0.001f)
                    {
                        isSeeking = true;
                        mPlayer.time = (float)lastCurrentLen;
                        _courseProxy?.Player?.VideoPlayerStreaming?.RecordSeekStart();
                    }
                }
            }
            mPlayer.Play();
            VeryFacade.Instance.SendNotification("EVT_VIDEO_PLAYED", VideoUrl);
            _videoSession.OnPreparedPlay();
        }

        /// <summary>
        /// Stops the player, shows the end page and reports completion; when the host did not ask
        /// to stay on the end page, it then moves to the finished page and marks the player
        /// finished.
        /// </summary>
        private void OnComplete()
        {
            if (enableExceptionRecover)
            {
                VideoPlayRecords.inst.EndRecord(rawUrl);
            }
            isPlaying = false;
            mPlayer?.Stop();
            mState.selectedIndex = StateEnd;
            HideTopbar(false);
            OnCompleteAction?.Invoke(mPlayer.url);
            var usedTime = string.Format("{0}_{1}", VideoPlayerType.VideoPlayer, mPlayer.url);
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_video_completed", usedTime));
            if (!IsStayEnd)
            {
                mIsFinish = true;
                mState.selectedIndex = StateFinished;
            }
        }

        /// <summary>
        /// Resets per-showing state and subscribes to the static player type and line events; any
        /// existing player is disposed, so Play has to follow this call. Each call needs a matching
        /// RemoveFromStage or Dispose, or the static events keep referencing this instance.
        /// </summary>
        public void AddToStage()
        {
            mLoadingDuration = 0f;
            mIsFinish = false;
            mPlayerDirty = false;
            // A black texture fills the view until the new player draws.
            mView.texture = new NTexture(Texture2D.blackTexture);
            VideoPlayerType.OnPlayerTypeChanged += OnVideoModeChanged;
            VideoPlayerType.OnLineChanged += OnVideoLineChanged;
            if (mPlayer != null) //这里增加当前显示初始化 不用进到update去拿url 再初始化显示，可能存在和opend里调用的重复问题 移除时记得置空
            {
                mPlayer.Dispose();
                mPlayer = null;
            }

            LoadSpine();
        }

        /// <summary>
        /// Tears down the reporter, waiting animation, event handlers and player; the recovery
        /// record is ended only while _stopClearRecord allows it.
        /// </summary>
        public void RemoveFromStage()
        {
            _troubleReporter?.Dispose();
            DestroySpine();
            VideoPlayerType.OnPlayerTypeChanged -= OnVideoModeChanged;
            VideoPlayerType.OnLineChanged -= OnVideoLineChanged;
            if (mPlayer != null)
            {
                mPlayer.Dispose();
                mPlayer = null;
            }

            videoQualityManage = null;

            if (enableExceptionRecover && _stopClearRecord)
            {
                VideoPlayRecords.inst.EndRecord(rawUrl);
            }
        }

        /// <summary>
        /// Same teardown as RemoveFromStage, without the animation cleanup, plus restoring the
        /// controls hidden by SetVedioControllerIsShow.
        /// </summary>
        public void Dispose()
        {
            _troubleReporter?.Dispose();
            VideoPlayerType.OnPlayerTypeChanged -= OnVideoModeChanged;
            VideoPlayerType.OnLineChanged -= OnVideoLineChanged;
            if (mPlayer != null)
            {
                mPlayer.Dispose();
                mPlayer = null;
            }

            videoQualityManage = null;

            if (enableExceptionRecover && _stopClearRecord)
            {
                VideoPlayRecords.inst.EndRecord(rawUrl);
            }
            SetVedioControllerIsShow(true);
        }

        /// <summary>
        /// Must run every frame. A dirty flag rebuilds the player; with no player only the waiting
        /// page is set; otherwise it updates hover, preparation, progress, stall and buffering
        /// detection, auto-hide and the play button, then ticks the player, the trouble reporter
        /// and the record, in that order.
        /// </summary>
        public void UpdateVideoPlayer()
        {
            if (mPlayerDirty)
            {
                mPlayerDirty = false;
                mPlayer?.Dispose();
                mPlayer = null;
                videoQualityManage = null;

                _videoFallbacks.Reset(VideoPlayerType.VideoQuality);

                // The line is reapplied to rawUrl here, so a line change event takes effect on
                // this frame.
                activeRawUrl = VideoPlayerType.ApplyVideoLine(rawUrl);
                PlayInternal(activeRawUrl, false);
            }
            else if (mPlayer == null)
            {
                btnPlay.visible = false;
                // Without a player the waiting animation shows only on the normal page.
                waitingAnim.selectedIndex = mState.selectedIndex != StateNormal ? 0 : 1;
            }
            else
            {
                if (isVideoProgressHover)
                {
                    Vector2 ret = videoProgress.GlobalToLocal(Stage.inst.touchPosition);
                    if (Vector2.Distance(ret, lastVideoProgressHoverPos) > 1f)
                    {
                        lastVideoProgressHoverPos = ret;
                        videoProgressCursor.SetPosition(ret.x, 0f, 0f);
                        if (totalLen > 0f)
                        {
                            var maxWidth = videoProgress.width - 0f;
                            var clampPer = Mathf.Clamp01((float)ret.x / maxWidth);
                            var clampTime = totalLen * clampPer;
                            videoProgressCursorLabel.text = string.Format("{0:d2}:{1:d2}", (int)clampTime / 60, (int)clampTime % 60);
                        }
                    }
                }

                // The first frame the player reports IsPlaying after a prepare counts as the
                // prepared moment; the length is read here because every position mapping uses it.
                if (!isPrepared && mPlayer.IsPlaying)
                {
                    isPrepared = true;
                    totalLen = (float)mPlayer.length;
                    isPlaying = true;
                    OnPreparedFinished?.Invoke();
                }
                // Overwrites isSeeking every frame from the player, so flags set by seek handlers
                // only last until the next frame; the stall check below may raise it again for
                // this frame.
                isSeeking = mPlayer.IsSeeking;
                if (isPrepared && isPlaying)
                {
                    float len = (float)mPlayer.length; //获取视频总时长
                    float curLen = (float)mPlayer.time; //curLen + 获取当前进度条进度
                    _curTimeInt = (int)curLen;
                    // While the user drags or a seek runs, the bar is left alone so it keeps
                    // showing the drag target.
                    if (!isDraging && !isSeeking)
                    {
                        lastCurrentLen = curLen;
                        // Example: 150 s of a 600 s video gives a value of 25 and the text
                        // 02:30/10:00.
                        videoProgress.value = (curLen * 100f) / len; //控制进度条显示
                        progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", _curTimeInt / 60, _curTimeInt % 60,
                            (int)len / 60, (int)len % 60);
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", _curTimeInt / 60, _curTimeInt % 60);
                        // At normal speed the position passes the one-second mark in about a
                        // second of real time, so the counter resets before reaching 1.5 s; a
                        // frozen position keeps growing it until waiting shows and a stall event
                        // is tracked.
                        if (Mathf.Abs(_lastTime - curLen) > 1f)
                        {
                            this._lastTime = curLen;
                            this._noTimeAdvanceDuration = 0f;
                            this._videoStallTrack = 0f;
                        }
                        else
                        {
                            this._noTimeAdvanceDuration += Time.deltaTime;
                            this._videoStallTrack += Time.deltaTime;
                            if (this._noTimeAdvanceDuration > 1.5f)
                            {
                                isSeeking = true;
                                if (this._videoStallTrack > 1.5f)
                                {
                                    var platformName = UnityEngine.Application.platform.ToString();
                                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_video_stall", platformName));
                                    this._videoStallTrack = 0f;
                                }
                            }
                        }

                    }
                }

                // On desktop, moving the pointer more than 2 px over the player shows the controls
                // and restarts the hide countdown.
                if (isRollOver && !MobileMode)
                {
                    Vector2 now = Stage.inst.touchPosition;
                    float delta = Vector2.Distance(now, lastTouchPosition);
                    if (delta > 2)
                    {
                        lastTouchPosition = Stage.inst.touchPosition;
                        hideControllerTime = 3.0f;
                        if (mState.selectedIndex == StateNormal)
                        {
                            mState.selectedIndex = StatePause;
                            HideTopbar(false);
                        }
                    }
                }

                // While the controls are shown, holding the mouse, touching the screen or hovering
                // the mode switch keeps them up; otherwise after three seconds they hide, and the
                // hover cursor, menus and volume bar close with them.
                if (mState.selectedIndex == StatePause && hideControllerTime > 0f)
                {
                    if (MobileMode && !isPlaying)
                    {
                        hideControllerTime = 3.0f;
                    }

                    if (MobileMode && showMenu.selectedIndex > 0)
                    {
                        hideControllerTime = 3.0f;
                    }

                    if (Input.GetMouseButton(0) || Input.touchCount > 0 || VideoModeSwitch.IsRollOver)
                    {
                        hideControllerTime = 3.0f;
                    }

                    hideControllerTime -= Time.deltaTime;

                    if (hideControllerTime <= 0f)
                    {
                        hideControllerTime = -1f;
                        mState.selectedIndex = StateNormal; //隐藏底部播放进度条
                        HideTopbar(true);
                        videoProgressHover.SetSelectedIndex(StateNormal);
                        videoProgressShowLabel.SetSelectedIndex(StateNormal);
                        isVideoProgressHover = false;
                        showMenu.selectedIndex = 0;
                        volume.visible = false;
                    }
                }

                if (MobileMode && mState.selectedIndex == StateNormal && !isPlaying)
                {
                    hideControllerTime = 3.0f;
                    mState.selectedIndex = StatePause;
                    HideTopbar(false);
                }

                // The big play button shows only when paused on the normal or controls page,
                // without the personalized flag, and outside the two guide types named here.
                btnPlay.visible = !isPlaying && mState.selectedIndex <= StatePause && !isPersonalizedByTeacher &&
                                  _appProxy.curGuideType != GeneGuideType.IM &&
                                  _appProxy.curGuideType != GeneGuideType.LowAgeIM;
                isPlayingCtrl.selectedIndex = isPlaying ? 0 : 1;

                // A cached stream never counts as seeking for the waiting view; a cache still
                // filling raises the waiting icon threshold to 5 s.
                var acIsSeeking = isSeeking;
                if (_courseProxy != null && _courseProxy.Player != null && _courseProxy.Player.VideoPlayerStreaming != null && _courseProxy.Player.VideoPlayerStreaming.HasCache(context))
                {
                    acIsSeeking = false;
                }

                var acIsCaching = false;
                if (_courseProxy != null && _courseProxy.Player != null && _courseProxy.Player.VideoPlayerStreaming != null && _courseProxy.Player.VideoPlayerStreaming.IsCacheInProgress(context))
                {
                    acIsCaching = true;
                }

                // Waiting means playback is wanted but the player is unprepared or seeking.
                // Example: after 0.5 s no icon shows; at 1 s it shows (5 s while caching); past 25
                // s a buffer event is sent and the error page appears with "wait too long".
                mIsWaiting = isPlaying && (!isPrepared || acIsSeeking);
                if (mIsWaiting)
                {
                    mLoadingDuration += Time.deltaTime;
                    var targetTime = acIsCaching ? 5f : 1f;
                    waitingAnim.selectedIndex = mLoadingDuration >= targetTime ? 1 : 0; //根据加载时间，确认脚标是否要显示
                    if (mLoadingDuration > 25f)
                    {
                        //播放视频时视频出现卡顿则展示异常页面
                        TrackVideoBuff();
                        mLoadingDuration = 0f;
                        OnErrorReceived("wait too long", false);
                    }
                }
                else
                {
                    // A waiting spell longer than one second is reported when it ends; shorter
                    // ones are not reported.
                    if (mLoadingDuration > 1f)
                    {
                        TrackVideoBuff();
                    }
                    mLoadingDuration = 0f;
                    waitingAnim.selectedIndex = 0;
                }

                mPlayer.Update();

                if (isPlaying && !isDraging)
                {
                    _troubleReporter?.Update(mPlayer, Time.deltaTime);
                }

                if (isPrepared && isPlaying && !isSeeking)
                {
                    // The record stores the time and its fraction of the length, for example 150 s
                    // of 600 s as 0.25.
                    VideoPlayRecords.inst.UpdateRecord(mPlayer.time, (float)mPlayer.time / (float)mPlayer.length, false);
                }
            }
        }

        /// <summary>
        /// Sends the waiting duration in whole seconds with a level: over 25 s is error, 5 s or
        /// more is warn, anything shorter carries no level. Example: 7.8 s is sent as 7 with warn.
        /// </summary>
        private void TrackVideoBuff()
        {
            var properties = _appProxy.BuildCommonTrackProperties(true);
            if (mLoadingDuration > 25f)
            {
                properties["elevel"] = "error";
            }
            else if (mLoadingDuration >= 5f)
            {
                properties["elevel"] = "warn";
            }
            properties["detail_value"] = (int)mLoadingDuration;
            SensorsDataAPI.Track("u3d_video_buffer", properties);
        }

        /// <summary>
        /// Loads the current line URL into the fresh quality manager at the saved quality, then
        /// points the session at the resolved final URL.
        /// </summary>
        private void InitVideoUrl()
        {
            string videoURL = activeRawUrl;
            HotLog.LogTrack("NewVideoPlayerElement ", "Final Play use player : " + VideoPlayerType.VideoPlayer.ToString(), activeRawUrl);
            curQuality.selectedIndex = VideoPlayerType.VideoQuality;
            videoQualityManage.SetVideoUrl(videoURL, curQuality.selectedIndex);

            _videoSession.ChangeUrl(FinalUrl);
        }

        /// <summary>
        /// Opens the current line URL externally and, a second later, ends the record and shows the
        /// end page as if playback had completed, including the completion callback.
        /// </summary>
        private async void PlayWithBrowser()
        {
            UtilityHelper.OpenURL(activeRawUrl);
            await FSTask.Delay(1000);
            if (enableExceptionRecover)
            {
                VideoPlayRecords.inst.EndRecord(rawUrl);
            }
            isPlaying = false;
            mState.selectedIndex = StateEnd;
            HideTopbar(false);
            OnCompleteAction?.Invoke(mPlayer.url);
        }

        /// <summary>
        /// Same progress update the frame loop performs, usable while the loop skips it (paused,
        /// dragging or seeking); it requires a player.
        /// </summary>
        public void RefreshProgress()
        {
            float len = (float)mPlayer.length; //获取视频总时长
            float curLen = (float)mPlayer.time; //curLen + 获取当前进度条进度
            _curTimeInt = (int)curLen;
            lastCurrentLen = curLen;
            videoProgress.value = (curLen * 100f) / len; //控制进度条显示
            progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", _curTimeInt / 60, _curTimeInt % 60,
                (int)len / 60, (int)len % 60);
            videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", _curTimeInt / 60, _curTimeInt % 60);
        }

        /// <summary>
        /// Windowed mode masks the component with popupBg and switches both isWindowed controllers;
        /// it also stops HideTopbar from sending its notification. isStayEnd decides whether
        /// completion stays on the end page.
        /// </summary>
        public void Setup(bool isStayEnd = true, bool isWindowed = false)
        {
            IsStayEnd = isStayEnd;
            IsWindowed = isWindowed;
            if (isWindowed)
            {
                popupBg.visible = true;
                _component.mask = popupBg.displayObject;
                isPopupCtrl.selectedIndex = 1;
                isPopupCtrl2.selectedIndex = 1;
            }
            else
            {
                popupBg.visible = false;
                _component.mask = null;
                isPopupCtrl.selectedIndex = 0;
                isPopupCtrl2.selectedIndex = 0;
            }
        }

        public void DisableEndButtons()
        {
            _component.GetChild("btnExit").visible = false;
            _component.GetChild("btnReplay").visible = false;
        }

        /// <summary>
        /// Restarts from zero; like retry it re-prepares without a header check, and with a player
        /// it begins a new recovery record.
        /// </summary>
        public void Replay()
        {
            mState.selectedIndex = StateNormal; //改为重置播放界面状态，不影响播放进度。
            HideTopbar(true);
            if (mPlayer == null)
            {
                PlayInternal(activeRawUrl, false);
            }
            else
            {
                SetVideoUrl(FinalUrl);
                mPlayer.time = 0f;
                isPlaying = true;
                mPlayer.Prepare();

                if (enableExceptionRecover)
                {
                    VideoPlayRecords.inst.BeginRecord(rawUrl);
                }
            }
        }

        /// <summary>
        /// Only one field matters per outcome: headers on success, otherwise errorCode with the
        /// last HTTP status, or 404 when an exception message mentions it.
        /// </summary>
        struct RequestResult
        {
            public long errorCode; // request failed, caused by http error code
            public Dictionary<string, string> headers; // request success, receive headers
        }

        /// <summary>
        /// Tries a HEAD request up to three times per round; a connection error or any status other
        /// than 200 counts as failure. After a failed round, requestCount sets how many more rounds
        /// run: 1 gives two rounds, six requests at most; 0 gives one round; -1 repeats until one
        /// succeeds.
        /// </summary>
        private async FSTask<RequestResult> RequestHeaders(string url, int requestCount)
        {
            var errorCode = 0L;
            var retryCount = 3;
            var result = new RequestResult();
            while (retryCount > 0)
            {
                try
                {
                    // VideoPlayerType converts the scheme before each attempt.
                    var targetUrl = VideoPlayerType.ConvertHttpsToHttp(url);
                    using var request = UnityWebRequest.Head(targetUrl);
                    request.certificateHandler = new AppWebRequestCert();
                    await request.SendWebRequest();

                    if (request.result == UnityWebRequest.Result.ConnectionError ||
                        request.responseCode != 200)
                    {
                        result.errorCode = request.responseCode;
                        retryCount--;
                    }
                    else
                    {
                        result.headers = request.GetResponseHeaders();
                        return result;
                    }
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("404"))
                    {
                        result.errorCode = 404;
                    }
                    Debug.LogFormat("RequestHeaders url: {0}, error={1}", url, e);
                    retryCount--;
                }
            }

            if (requestCount <= 0 && requestCount != -1)
            {
                return result;
            }

            // The next round starts with a fresh result, so its error code replaces the earlier
            // one.
            var newResult = await RequestHeaders(url, requestCount > 0 ? requestCount - 1 : requestCount);
            return newResult;
        }

        /// <summary>
        /// With an unused fallback URL, line switching is skipped and the error is shown at once.
        /// Otherwise two switches are tried: with the counter at 0 or 1 the line changes and
        /// playback restarts, and at 2 errorIf is shown in a message box, the original line is
        /// restored and the error page appears.
        /// </summary>
        private async FSTask TrySwitchLine(string errorIf)
        {
            if (!hasUsedFallback && !string.IsNullOrEmpty(fallbackUrl))
            {
                switchLineCounter = 0;
                OnErrorReceived("switch line skipped for fallback", false);
                return;
            }

            if (switchLineCounter == 2)
            {
                if (!string.IsNullOrEmpty(errorIf))
                {
                    await UIModule.MsgBox("提示", errorIf);
                }
                switchLineCounter = 0;
                _videoFallbacks.Reset(VideoPlayerType.VideoQuality);
                VideoPlayerType.RestoreLine();
                activeRawUrl = VideoPlayerType.ApplyVideoLine(rawUrl);
                OnErrorReceived("swith line failed", false);
            }
            else
            {
                _videoFallbacks.Reset(VideoPlayerType.VideoQuality);
                VideoPlayerType.ChangeLine(1);
                activeRawUrl = VideoPlayerType.ApplyVideoLine(rawUrl);
                // The counter is tracked before it is incremented, so the first switch reports 0.
                TrackSwitchLineEvent(switchLineCounter++);
                PlayInternal(activeRawUrl, false);
            }
        }

        /// <summary>
        /// Reports the URL in use, plus a copy with one host name replaced by another as the
        /// source; nothing is sent without the app proxy.
        /// </summary>
        private void TrackSwitchLineEvent(int counter)
        {
            if (_appProxy != null)
            {
                var url = videoQualityManage.getVideoUrl();
                var data = new LitJson.JsonData();
                data["type"] = "switch_line";
                data["counter"] = counter;
                data["source"] = url.Replace("origin.video.example", "cdn.video.example");
                data["switchedUrl"] = url;
                WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_tech_video_error", data));
            }
        }

        /// <summary>
        /// Checks the current source before Prepare. Local or missing sources pass, and a URL
        /// already checked passes unless quality fallbacks are active. A failed request steps down
        /// the quality on 404 and otherwise switches lines; a reachable source must also be typed
        /// video/mp4 when that header is present, and have a positive Content-Length.
        /// </summary>
        private async FSTask<RequestHeaderResult> RequestHeaders()
        {
            var videoSource = videoQualityManage.GetVideoSource();
            if (videoSource == null || videoSource.IsLocal())
            {
                return new RequestHeaderResult(success: true);
            }
            var url = videoSource.GetUrl();
            if (_requestedHeaders.Contains(url) && !_videoFallbacks.isEnabled)
            {
                return new RequestHeaderResult(success: true);
            }

            var result = await RequestHeaders(url, requestCount: 1);
            if (result.headers == null)
            {
                // 兜底资源 视频请求失败 不切换线路 回退到兜底资源
                if (!hasUsedFallback && !string.IsNullOrEmpty(fallbackUrl))
                {
                    return new RequestHeaderResult(success: false);
                }

                // A 404 enables fallbacks and moves to the next one; while fallbacks remain,
                // playback restarts at once and processError false keeps the caller from showing
                // an error for this attempt. Once they run out, a line switch is tried.
                if (result.errorCode == 404)
                {
                    // 回退资源
                    _videoFallbacks.SetEnabled(true);
                    _videoFallbacks.Next();
                    if (!_videoFallbacks.IsEnd())
                    {
                        PlayInternal(activeRawUrl, false); // 特殊处理：构造中就加载，外部无法next out处理。
                        return new RequestHeaderResult(success: false, processError: false);
                    }
                    await TrySwitchLine(errorIf: "未找到文件!");
                    return new RequestHeaderResult(success: false);
                }
                await TrySwitchLine(errorIf: "请求网络失败！");
                return new RequestHeaderResult(success: false);
            }
            else
            {
                // 视频类型不是 mp4
                if (result.headers.TryGetValue("Content-Type", out var value) && value != VIDEO_TYPE)
                {
                    await TrySwitchLine(errorIf: "源地址不是视频！");
                    return new RequestHeaderResult(success: false);
                }

                // Content-Length 值为 0
                if (result.headers.TryGetValue("Content-Length", out var contentLengthStr) && long.Parse(contentLengthStr) <= 0)
                {
                    await TrySwitchLine(errorIf: "视频大小错误！");
                    return new RequestHeaderResult(success: false);
                }
            }

            // Only passed checks are cached, so a failed URL is requested again next time.
            if (!_requestedHeaders.Contains(url)) //只记录成功的
            {
                _requestedHeaders.Add(url);
            }
            return new RequestHeaderResult(success: true);
        }

        /// <summary>
        /// Resets the view and flags, rebuilds the quality manager and the player from
        /// activeRawUrl, wires the player callbacks, checks headers and only then prepares. key is
        /// only logged, so callers set activeRawUrl first; with an empty activeRawUrl the state is
        /// reset but no player is created.
        /// </summary>
        private async void PlayInternal(string key, bool loop)
        {
            HotLog.LogTrack("NewVideoPlayerElement ", "Play use player : " + VideoPlayerType.VideoPlayer.ToString(), key);
            if (enableExceptionRecover)
            {
                VideoPlayRecords.inst.BeginRecord(rawUrl);
            }
            // Active fallbacks pin the saved quality to the fallback's quality, unless the
            // fallback ignores quality, in which case the manager is told to skip quality choice.
            if (_videoFallbacks.isEnabled && !_videoFallbacks.ignoreQuality)
            {
                VideoPlayerType.VideoQuality = _videoFallbacks.quality;
            }
            videoQualityManage = new VideoQualityManage();
            videoQualityManage.SetNoQuality(mNoQuality || (_videoFallbacks.isEnabled && _videoFallbacks.ignoreQuality));
            mState.selectedIndex = StateNormal; //回放播放界面状态初始化至正常模式
            waitingAnim.selectedIndex = 0;
            mIsWaiting = false;
            HideTopbar(true);
            ShowSeekLabel(false);
            // Controls show for three seconds when playback starts, as if the pointer had just
            // entered.
            isRollOver = true;
            lastTouchPosition = Stage.inst.touchPosition;
            hideControllerTime = 3.0f;
            totalLen = -1.0f;
            isSeeking = false;
            isVideoProgressHover = false;
            isPrepared = false;
            captureKeyDown = true;
            _component.RequestFocus();
            startTime = Time.realtimeSinceStartup;
            if (!string.IsNullOrEmpty(activeRawUrl))
            {
                InitVideoUrl();
                lastCurrentLen = 0;
                // A new player is created on every call, since a player from an earlier URL is
                // disposed first.
                if (mPlayer != null)//换视频重新初始化播放器
                {
                    mPlayer.Dispose();
                    mPlayer = null;
                }
                if (mPlayer == null)
                {
                    mPlayer = VideoPlayerType.GetPlayer(mView);
                }
                if (mPlayer != null)
                {
                    _ins = this;
                    SetVideoUrl(FinalUrl);
                    videoProgress.value = 0;
                    progressText.text = "";
                    videoProgressLabel.text = "";
                    videoProgressCursorLabel.text = "";
                    mPlayer.OnComplete = OnComplete;
                    mPlayer.OnErrorReceived = OnPlayerErrorReceived;
                    mPlayer.OnSeekEnd = () =>
                    {
                        isSeeking = false;
                        _courseProxy?.Player?.VideoPlayerStreaming?.RecordSeekEnd();
                    };
                    mPlayer.OnPlayPrepared = OnPlayPrepared;
                    isPrepared = false;
                    isPlaying = true;
                    btnPlay.visible = false;
                    if (MobileMode)
                    {
                        mPlayer.volume = 1f * volumeScaleFactory;
                    }
                    else
                    {
                        mPlayer.volume = ((float)volume.value / 100f) * volumeScaleFactory;
                    }
                    isPlayingCtrl.selectedIndex = isPlaying ? 0 : 1;
                }
                // SetSelectedIndex moves the rate page to 1x without raising onChanged, so the
                // speed handler does not run here.
                curRate.SetSelectedIndex(2);
                btnQuality.title = curQuality.selectedPage;
                btnRate.title = curRate.selectedPage;
                showMenu.selectedIndex = 0;
                volume.visible = false;
                var result = await RequestHeaders();
                Debug.Log($"Request header result={result.success},{result.processError}");
                if (!result.success)
                {
                    OnErrorReceived("request headers failed", false, result.processError);
                    return;
                }

                // The player can be disposed while the header check is awaited, so it is checked
                // again before Prepare.
                if (mPlayer == null)
                {
                    return;
                }
                mPlayer.Prepare();
            }
        }

        /// <summary>
        /// After a 100 ms delay it points rawUrl, activeRawUrl, the quality manager and the
        /// existing player at the fallback and prepares from time 0; no header check or player
        /// rebuild takes place. An empty URL does nothing.
        /// </summary>
        public async void SwitchToFallbackSource(string fallbackUrl)
        {
            if (string.IsNullOrEmpty(fallbackUrl)) return;

            HotLog.Info($"[UINewVideoPlayer] 启动兜底机制复用播放器: {fallbackUrl}");

            await FSTask.Delay(100);

            rawUrl = fallbackUrl;
            activeRawUrl = fallbackUrl;

            // 复用现有的播放器
            if (videoQualityManage != null)
            {
                videoQualityManage.SetVideoUrl(fallbackUrl, 0);
            }

            if (mPlayer != null)
            {
                mPlayer.OnErrorReceived = OnPlayerErrorReceived;
                mPlayer.OnComplete = OnComplete;
                // 直接修改 Player 的 URL
                mPlayer.url = fallbackUrl;
                mPlayer.time = 0f;
                isPlaying = true;
                isPrepared = false;

                // 声请播放
                mPlayer.Prepare();
            }
        }

        /// <summary>
        /// Public entry point. The -SD., -LD. and -HD. suffixes are removed so rawUrl names the
        /// video apart from quality: "lesson-HD.mp4" becomes "lesson.mp4". It then resets line,
        /// error and header state, starts a new trouble reporter and session, and shows the key in
        /// the URL label before PlayInternal.
        /// </summary>
        public async void Play(string key, bool loop)
        {
            _originalPlayKey = key;
            key = key.Replace("-SD.", ".");
            key = key.Replace("-LD.", ".");
            key = key.Replace("-HD.", ".");
            switchLineCounter = 0;
            rawUrl = key;
            //视频播放器索引重置回初始播放器
            _errorSwitchModeCount = 0;
            _nextSwitchMode = -1;
            _errorTypeCtrl.selectedIndex = 0;
            VideoPlayerType.SetVideoLines(rawUrl);

            _troubleReporter?.Dispose();
            _troubleReporter = new VideoTroubleReporter(scene);
            _troubleReporter.Tooltip.SetView(_issueTips);

            // 使用 主线 域名 还是 子线 域名
            activeRawUrl = VideoPlayerType.ApplyVideoLine(key);

            _requestedHeaders.Clear();
            _videoSession.Begin(key);
            _videoFallbacks.Reset(VideoPlayerType.VideoQuality);

            _fastforwardBannedTips.Hide(true);

            if (MobileMode)
            {
                _airTestUrlLabel = _component.GetChild("urlPad").asTextField;
            }
            else
            {
                _airTestUrlLabel = _component.GetChild("urlPC").asTextField;
            }
            _airTestUrlLabel.text = key;

            PlayInternal(key, loop);
        }



        /// <summary>
        /// On the end, finished or error page Paused reads false and setting it does nothing;
        /// otherwise it needs a prepared player. Setting true pauses only when playing; setting
        /// false always plays and sends the played notification.
        /// </summary>
        public bool Paused
        {
            get
            {
                if (mState.selectedIndex > StatePause) return false; // end or finished
                return mPlayer != null ? mPlayer.IsPaused : false;
            }
            set
            {
                if (mState.selectedIndex > StatePause) return; // end or finished
                if (mPlayer != null && mPlayer.isPrepared)
                {
                    if (value)
                    {
                        if (isPlaying)
                        {
                            mPlayer.Pause(isAutoPause);
                            isPlaying = false;
                        }
                    }
                    else
                    {
                        isPlaying = true;
                        mPlayer.Play();
                        VeryFacade.Instance.SendNotification("EVT_VIDEO_PLAYED", VideoUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Same toggle as the Paused setter, but ignored entirely while a fallback URL is set.
        /// </summary>
        private void PauseOrResume()
        {
            if (!string.IsNullOrEmpty(fallbackUrl))
            {
                return;
            }

            if (mState.selectedIndex > StatePause) return; // end or finished
            if (mPlayer != null && mPlayer.isPrepared)
            {
                if (isPlaying)
                {
                    mPlayer.Pause(isAutoPause);
                    isPlaying = false;
                }
                else
                {
                    isPlaying = true;
                    mPlayer.Play();
                    VeryFacade.Instance.SendNotification("EVT_VIDEO_PLAYED", VideoUrl);
                }
            }
        }

        /// <summary>
        /// Windowed players leave the top bar alone.
        /// </summary>
        private void HideTopbar(bool hide)
        {
            if (!this.IsWindowed)
            {
                VeryFacade.Instance.SendNotification("EVT_MORTON_HIDE_TOP_BAR", hide);
            }
        }

        private void ShowSeekLabel(bool show)
        {
            if (seekLabel != null)
            {
                seekLabel.visible = show;
            }
        }

        /// <summary>
        /// Labels use mm:ss with minutes not wrapped into hours: 3725 s shows as 62:05.
        /// </summary>
        private void UpdateSeekLabel(float seekLen, float totalLen)
        {
            if (seekCurLen != null && seekTotalLen != null)
            {
                seekCurLen.text = $"{(int)seekLen / 60:d2}:{(int)seekLen % 60:d2}";
                seekTotalLen.text = $"{(int)totalLen / 60:d2}:{(int)totalLen % 60:d2}";
            }
        }

        /// <summary>
        /// Hides the streaming info, ends the recovery record when _stopClearRecord allows it, and
        /// stops the player without disposing it.
        /// </summary>
        public void Stop()
        {
            _courseProxy?.Player?.VideoPlayerStreaming?.HidePlayingInfo();
            if (enableExceptionRecover && _stopClearRecord)
            {
                VideoPlayRecords.inst.EndRecord(rawUrl);
            }
            if (mPlayer != null) mPlayer.Stop();
        }

        /// <summary>
        /// When false, Stop, RemoveFromStage and Dispose keep the recovery record so the position
        /// can be restored later.
        /// </summary>
        private bool _stopClearRecord = true;
        public void SetStopClearRecord(bool stop)
        {
            _stopClearRecord = stop;
        }

        /// <summary>
        /// Replaces any earlier waiting animation, so repeated AddToStage calls do not stack
        /// animations.
        /// </summary>
        private void LoadSpine()
        {
            if (waitingSpine != null)
            {
                waitingSpine.Dispose();
                waitingSpine = null;
            }

            waitingSpine = UISpineLoader.LoadSpine(waitingLoader, "prefab/eff_video_loading.prefab", 1, null, true, false);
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
        /// True until the player is finished by the exit button or a completion that does not stay
        /// on the end page; pausing does not change it.
        /// </summary>
        public bool IsPlaying => !mIsFinish;
        public string CurrentKey => _originalPlayKey;
        public bool IsLoop => mPlayer != null ? mPlayer.IsLooping : false;

        public bool IsPrepared => mPlayer != null ? mPlayer.isPrepared : false;

        public float TimeNow => mPlayer != null ? (float)mPlayer.time : 0f;

        /// <summary>
        /// SetVideoUrl函数用于设置视频播放器的URL，并在设置后把当前视频链接通知给问题上报器。
        /// 如果播放器对象不为空，则将其URL设置为传入的url参数。
        /// </summary>
        /// <param name="url">要设置的视频URL字符串。</param>
        private void SetVideoUrl(string url)
        {
            // The trouble reporter receives VideoUrl, the quality URL, even when url is a streamed
            // one.
            if (mPlayer != null)
            {
                mPlayer.url = url;
                _troubleReporter?.ChangeUrl(VideoUrl);
            }
        }

        /// <summary>
        /// Builds a short code from a player letter (U for Unity, V for VLC, A otherwise) and a
        /// digit for the message: "swith line failed" 0, "request headers failed" 1, "wait too
        /// long" 2, anything else 3. Example: VLC with "wait too long" gives V2, or V2/0 when the
        /// clock offset is out of range.
        /// </summary>
        private string BuildErrorInfo(VideoPlayers type, string message)
        {
            var playerType = "A";
            switch (type)
            {
                case VideoPlayers.Unity:
                    playerType = "U";
                    break;
                case VideoPlayers.VLC:
                    playerType = "V";
                    break;
            }

            var errorCode = "3";
            if (message.Equals("swith line failed"))
            {
                errorCode = "0";
            }
            else if (message.Equals("request headers failed"))
            {
                errorCode = "1";
            }
            else if (message.Equals("wait too long"))
            {
                errorCode = "2";
            }

            var result = $"{playerType}{errorCode}";
            if (TimeUtil.IsClockOffsetOutOfRange())
            {
                result += "/0";
            }

            return $"视频加载失败,请检查网络\r\n点击重试，或使用浏览器播放({result})";
        }

        // 进度拖拽快进限制
        private bool TryBanFastForward(float targetTime)
        {
            // Non-student users in a live course are never limited. Otherwise a target beyond
            // fromFastforward is banned when canDragForwardFunc returns false; the tip is placed
            // and the event tracked only when the tip is not already showing, while Show runs on
            // every banned call.
            if (_appProxy.isInLiveCourse && !_appProxy.isStudent)
            {
                return false;
            }
            else if (targetTime > fromFastforward && canDragForwardFunc != null && !canDragForwardFunc.Invoke())
            {
                if (!_fastforwardBannedTips.IsShowing)
                {
                    var progress = videoProgress.GetChild("p").asCom;
                    var max = videoProgress.width - _fastforwardBannedTips.component.width;
                    // The tip sits half a bar-fill width left of the fill's x, but never past the
                    // right end of the bar. Example: bar 600, tip 120, fill x 590 and width 20
                    // gives min(480, 580) = 480.
                    _fastforwardBannedTips.component.x = Mathf.Min(max, progress.x - progress.width / 2);
                    _courseProxy?.LearningProxy?.VideoProgressForwardBannedEvent(fromFastforward, totalLen);
                }
                _fastforwardBannedTips.Show();
                return true;
            }
            return false;
        }

        /// <summary>
        /// -1 when no seek is waiting for preparation.
        /// </summary>
        public float pendingSeekTime => _pendingSeekTime;

        /// <summary>
        /// 跳转指定到某个时刻
        /// </summary>
        /// <param name="targetTimeInSeconds">目标时间（秒）</param>
        public void SeekTo(float targetTimeInSeconds)
        {
            // 1. 前置安全检查：只有当播放器已经准备好时才执行 Seek
            if (mPlayer != null && mPlayer.isPrepared)
            {
                // 2. 边界检查：防止设置超过视频总长度的时间
                float length = (float)mPlayer.length;
                // A target of 700 on a 600 s video becomes 600; negative targets become 0.
                targetTimeInSeconds = Mathf.Clamp(targetTimeInSeconds, 0f, length);
                // Captured after clamping and before the ban check, so forward is measured from
                // the current position.
                fromFastforward = (float)mPlayer.time;

                // 3. 快进获取禁止检查
                if (TryBanFastForward(targetTimeInSeconds))
                {
                    targetTimeInSeconds = fromFastforward;
                }

                // 4. 执行 Seek
                isSeeking = true; // 标记正在进行 Seek 操作（用于驱动 UI loading 状态）
                fromTemp = (int)mPlayer.time; // 记录跳转前的时间（可用于埋点）
                if (_courseProxy != null && _courseProxy.LearningProxy != null)
                {
                    _courseProxy.LearningProxy.VideoProgressDragEvent(mPlayer.time, targetTimeInSeconds, length, mPlayer.url);//记录前后进度埋点
                }
                HotLog.Info($"VideoPlayer Seek via code, old={mPlayer.time}, new={targetTimeInSeconds}");
                _courseProxy?.Player?.VideoPlayerStreaming?.RecordSeekStart();
                mPlayer.time = targetTimeInSeconds;

                // 清除 Pending Seek
                _pendingSeekTime = -1f;

                // 5. (可选) 更新 UI 进度条（与 SampleDragEnd 保持一致）
                if (!isPlaying) // 如果此时是暂停状态，可能需要立刻手动刷新 UI 的进度条
                {
                    videoProgress.value = (targetTimeInSeconds * 100f) / length;
                    progressText.text = $"{(int)targetTimeInSeconds / 60:d2}:{(int)targetTimeInSeconds % 60:d2}/{(int)length / 60:d2}:{(int)length % 60:d2}";
                    videoProgressLabel.text = $"{(int)targetTimeInSeconds / 60:d2}:{(int)targetTimeInSeconds % 60:d2}";
                }
            }
            else
            {
                // 如果视频还没准备好，记录一下 Pending 状态，等 OnPlayPrepared 再执行
                _pendingSeekTime = targetTimeInSeconds;
                // A later SeekTo before preparation overwrites this target; only the last one
                // runs.
                HotLog.Info($"VideoPlayer not prepared yet. Pending seek to: {_pendingSeekTime}");
            }
        }


    }
}
