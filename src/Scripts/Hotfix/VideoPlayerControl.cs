/*
 * Binds a FairyGUI view to an IVideoPlayer, so that the view's play button, seek slider, time
 * label and its "loading", "show" and "bigPlay" controllers follow playback. The constructors look
 * up named children and hook UI events. Init then resets the UI, builds the player through
 * CreateVideoPlayer and subscribes Update to AppModule.onUpdate, and Dispose undoes that
 * subscription and releases the player. Each frame, Update drives the loading timeout, a
 * once-per-second stall check, the slider position, auto-hiding of the controls and optional
 * auto-pause. The player's prepared, finish and error callbacks feed back into the same flags, and
 * the static Current points at the control that most recently started playing.
 */
using System;
using FairyGUI;
using UnityEngine;
using UnityEngine.Video;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{

    public class VideoPlayerControl
    {
        protected GLoader _videoLoader;
        protected GComponent _videoController;
        protected IVideoPlayer _videoPlayer;
        protected GSlider _videoProgress;
        protected Controller _loadingCtl;
        protected Controller _showController;
        protected Controller _bigPlayController;
        protected GTextField _labTime;
        protected GButton _btnPlay;
        protected bool _isPlaying;
        protected int _minutes;
        protected int _seconds;
        protected bool _paused;
        protected Vector2 _lastTouchPosition;
        protected GComponent _viewCom;
        protected string _url;
        protected VideoClip _videoClip;
        protected float _loadingTimer;
        /// <summary>
        /// Whole-second playback time seen at the previous one-second tick, compared with
        /// _lastFrameTime2 to tell whether playback advanced.
        /// </summary>
        protected int _lastFrameTime1;
        protected int _lastFrameTime2;
        /// <summary>
        /// Count of one-second ticks in a row with no progress, used by Update to bring back the
        /// loading page.
        /// </summary>
        protected int _lagTime;
        protected bool _autoPause;
        private IVideoPlayer _volumeScaledPlayer;

        public Action OnComplete;

        public bool IsPlaying { get { return _isPlaying; } }
        public IVideoPlayer VideoPlayer { get { return _videoPlayer; } }
        public string Url { get { return this._url; } }
        public GComponent ViewCom { get { return _viewCom; } }

        public Controller LoadingCtrl { get => _loadingCtl; }

        private static string TAG = "VideoPlayerControl";

        public static VideoPlayerControl Current = null;
        /// <summary>
        /// Static, so it is shared by every instance. ScaleVolumeOnce multiplies it into a player's
        /// volume the first time that player plays.
        /// </summary>
        public static float VolumeScaleFactory = 1.0f;//音量控制因数

        protected float _oneSecond = 0;

        protected bool _isDraging = false;
        protected bool _isRollOver = false;
        /// <summary>
        /// -1 means the auto-hide countdown is off. A positive value is the seconds left before the
        /// controls hide.
        /// </summary>
        protected float _hideControllerTime = -1;
        protected bool _autoChanged = false;
        protected bool _autoPlay = true;
        /// <summary>
        /// Length cached when a slider touch begins. UpdateVideoTime uses the larger of this and
        /// the player's current length.
        /// </summary>
        protected float _videoLength = 0;

        /// <summary>
        /// Looks up the named children and controllers, hooks the buttons and events, and then
        /// calls Init last, because Init and CreateVideoPlayer need the looked-up parts and the
        /// stored url.
        /// </summary>
        public VideoPlayerControl(GComponent view, string url, bool autoPlay = true, VideoPlayers playerType = VideoPlayers.Default)
        {
            _viewCom = view;
            _videoLoader = _viewCom.GetChild("videoLoader").asLoader;
            _videoController = _viewCom.GetChild("videoController").asCom;
            _videoProgress = _videoController.GetChild("slider").asSlider;
            _loadingCtl = view.GetController("loading");
            _labTime = _videoController.GetChild("labTime").asTextField;
            _btnPlay = _videoController.GetChild("btnPlay").asButton;
            _showController = view.GetController("show");
            _btnPlay.onClick.Set(OnClickBtnPlay);
            _bigPlayController = _viewCom.GetController("bigPlay");

            // The retry and browser buttons are optional in the view, so the null-conditional
            // skips hooking them when they are absent.
            _viewCom.GetChild("btn_retry")?.onClick.Set(OnClickRetry);
            _viewCom.GetChild("btn_browser")?.onClick.Set(OnClickBrowser);

            InitPlayerComEvent();
            InitVideoProgressEvent();

            _url = url;
            _videoClip = null;
            this._autoPlay = autoPlay;

            Init(playerType);
        }

        /// <summary>
        /// Same setup as the url constructor, but the source is a VideoClip. Init is called with
        /// the default player type, and CreateVideoPlayer then builds a UnityVideoPlayer for the
        /// clip. _autoPlay keeps its field default of true.
        /// </summary>
        public VideoPlayerControl(GComponent view, VideoClip video)
        {
            _viewCom = view;
            _videoLoader = _viewCom.GetChild("videoLoader").asLoader;
            _videoController = _viewCom.GetChild("videoController").asCom;
            _videoProgress = _videoController.GetChild("slider").asSlider;
            _loadingCtl = view.GetController("loading");
            _labTime = _videoController.GetChild("labTime").asTextField;
            _btnPlay = _videoController.GetChild("btnPlay").asButton;

            _showController = view.GetController("show");
            _btnPlay.onClick.Set(OnClickBtnPlay);
            _bigPlayController = _viewCom.GetController("bigPlay");

            _viewCom.GetChild("btn_retry")?.onClick.Set(OnClickRetry);
            _viewCom.GetChild("btn_browser")?.onClick.Set(OnClickBrowser);

            InitPlayerComEvent();
            InitVideoProgressEvent();

            _url = null;
            _videoClip = video;

            Init(VideoPlayers.Default);
        }

        /// <summary>
        /// Leaves every view reference null. Init and Update dereference them, so a caller must
        /// assign them before either one runs.
        /// </summary>
        public VideoPlayerControl()
        {

        }


        /// <summary>
        /// Resets the flags and UI to a stopped state before creating the player. Each call adds
        /// one Update subscription to AppModule.onUpdate, and Dispose removes one.
        /// </summary>
        public virtual void Init(VideoPlayers playerType)
        {
            _isPlaying = false;
            _paused = false;
            _isDraging = false;

            this._videoProgress.value = 0;
            this._labTime.text = "00:00/00:00";

            _loadingCtl.SetSelectedPage("false");
            _showController.SetSelectedPage("true");
            _bigPlayController.SetSelectedPage("false");

            CreateVideoPlayer(this._autoPlay, playerType);

            AppModule.onUpdate += Update;
        }

        /// <summary>
        /// A url source goes through the VideoPlayerType.GetPlayer factory for the requested type,
        /// while a clip always gets a UnityVideoPlayer. With autoPlay, it shows loading, hides the
        /// controls and starts Prepare, and OnPlayPrepared then calls BeginPlay. Without autoPlay,
        /// nothing plays until the play button or the video area is clicked.
        /// </summary>
        protected virtual void CreateVideoPlayer(bool autoPlay, VideoPlayers playerType)
        {
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (_videoClip == null)
            {

                _videoPlayer = VideoPlayerType.GetPlayer(_videoLoader, true, playerType);
            }
            else
            {
                _videoPlayer = new UnityVideoPlayer(_videoLoader, true);


            }
            if (_videoPlayer != null)
            {

                if (_videoClip == null)
                {
                    _videoPlayer.url = _url;
                }
                else
                {
                    (this._videoPlayer as UnityVideoPlayer)?.SetSource(this._videoClip);
                }


                _videoPlayer.OnComplete = OnVideoFinish;
                _videoPlayer.OnErrorReceived = OnVideoError;
                _videoPlayer.OnSeekEnd = () =>
                {
                    Debug.Log(TAG + " OnSeekEnd");
                };
                _videoPlayer.OnPlayPrepared = OnPlayPrepared;
                if (autoPlay)
                {
                    _loadingCtl.SetSelectedPage("true");
                    _showController.SetSelectedPage("false");
                    _videoPlayer.Prepare();
                }
            }

        }

        /// <summary>
        /// Stops before disposing and then nulls the field, so the null-checked paths in Update and
        /// ScaleVolumeOnce skip the released player.
        /// </summary>
        protected virtual void DisposePlayer()
        {
            if (_videoPlayer != null)
            {
                _videoPlayer.Stop();
                _videoPlayer.Dispose();
                _videoPlayer = null;
            }
        }

        public virtual void Dispose()
        {
            // Clears the static Current only when it still refers to this instance, so disposing
            // an older control does not drop a newer one.
            if (Current == this) Current = null;
            AppModule.onUpdate -= Update;
            DisposePlayer();
        }

        /// <summary>
        /// Splits whole seconds into minutes and seconds. For example, a time of 125.7 and a length
        /// of 3600 give "02:05/60:00", because minutes are not capped at 59.
        /// </summary>
        protected virtual void UpdateTimeLabel()
        {
            this._minutes = (int)(_videoPlayer.time) / 60;
            this._seconds = (int)(_videoPlayer.time) % 60;
            _labTime.text = string.Format("{0:00}:{1:00}/{2:00}:{3:00}", this._minutes, this._seconds, (int)(_videoPlayer.length) / 60, (int)(_videoPlayer.length) % 60);

        }

        protected virtual void UpdateVideoTime()
        {
            if (_videoPlayer != null)
            {

                // Maps the slider's 0–100 value onto the length. For example, 50 on a 200 s video
                // gives 100 s. The target is capped at 0.1 s before the end, so dragging fully
                // right does not seek exactly to the end.
                var videoLength = Mathf.Max(_videoPlayer.length, this._videoLength);
                float time = videoLength * (float)this._videoProgress.value * 0.01f;
                time = Mathf.Min(time, videoLength - 0.1f);

                _videoPlayer.time = time;
                UpdateTimeLabel();

            }
        }
        protected virtual void Update()
        {
            _videoPlayer?.Update();
            // Update treats loading page index 0 as "still loading", and the timer grows only
            // while not dragging. After _settingsLoadingTime seconds (5 by default), the hook
            // runs, playback stops and the "failed" page is shown.
            if (this._loadingCtl.selectedIndex == 0 && !_isDraging)
            {
                this._loadingTimer += Time.deltaTime;
                if (this._loadingTimer > this._settingsLoadingTime)//等待过久
                {
                    OnVideoPrepareTooLong();
                    this._loadingTimer = 0;
                    this._isPlaying = false;
                    this._videoPlayer?.Stop();
                    this._loadingCtl.SetSelectedPage("failed");
                }
            }
            else
            {
                this._loadingTimer = 0;
            }

            if (this._videoPlayer != null)
            {
                if (this._isPlaying && this._videoPlayer.isPrepared)
                {
                    // Subtracting 1 below, rather than zeroing, keeps the leftover fraction, so
                    // the ticks average one per second.
                    this._oneSecond += Time.deltaTime;
                    // While dragging or while the player seeks, the slider is left to the touch
                    // handlers so that it does not jump back to the old position.
                    if (!this._isDraging && !_videoPlayer.IsSeeking)
                        this._videoProgress.value = this._videoPlayer.time / this._videoPlayer.length * 100;
                    if (this._oneSecond >= 1)
                    {
                        --this._oneSecond;
                        UpdateTimeLabel();

                        this._lastFrameTime2 = (int)(this._videoPlayer.time);
                        // If the loading page is up but the whole-second time moved since the last
                        // tick, playback has resumed, so the loading page is hidden and the lag
                        // count is cleared.
                        if (this._loadingCtl.selectedIndex == 0)
                        {
                            if (this._lastFrameTime1 != this._lastFrameTime2)
                            {
                                this._loadingCtl.SetSelectedPage("false");
                                this._lagTime = 0;
                            }
                        }
                        // Stall detection. For example, if time stays at 12 for three ticks,
                        // _lagTime goes 1, 2, 3, and 3 > _settingsLagTime (2) brings back loading
                        // and restarts the timeout countdown.
                        if (this._loadingCtl.selectedIndex == 1 && this._lastFrameTime1 == this._lastFrameTime2)
                        {
                            this._lagTime++;
                            if (this._lagTime > _settingsLagTime)
                            {
                                this._loadingTimer = 0;
                                this._loadingCtl.SetSelectedPage("true");
                            }
                        }
                        if (this._lastFrameTime1 != this._lastFrameTime2)
                        {
                            this._lastFrameTime1 = this._lastFrameTime2;
                        }
                    }
                }
            }
            // While the pointer is over the view during playback, a move of more than 1 pixel
            // shows the controls and restarts a fixed 2-second hide countdown.
            if (this._isRollOver && this._isPlaying)
            {
                Vector2 touchPosition = Stage.inst.touchPosition;
                if (Vector2.Distance(touchPosition, this._lastTouchPosition) > 1f)
                {
                    this._lastTouchPosition = Stage.inst.touchPosition;
                    this._hideControllerTime = 2;
                    if (this._showController.selectedPage == "false")
                        this._showController.SetSelectedPage("true");
                }
            }

            // The countdown only runs while playing, so paused video keeps its controls visible.
            if (this._hideControllerTime > 0 && this._isPlaying)
            {
                this._hideControllerTime -= Time.deltaTime;
                if (this._hideControllerTime <= 0)
                {
                    this._hideControllerTime = -1;
                    this._showController.SetSelectedPage("false");
                }
            }

            // When _autoPause is set, a player that is playing on its own while this control
            // considers itself stopped is paused again.
            if (this._autoPause && this._videoPlayer != null && this._videoPlayer.isPrepared && !this._isPlaying && this._videoPlayer.IsPlaying)
            {
                this._videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Toggles playback and passes isAuto to the player's Pause. The EVT_VIDEO_PLAYED
        /// notification is sent on both play and pause once the player is prepared. An unprepared
        /// player shows loading and prepares, and BeginPlay then sets _isPlaying to true regardless
        /// of this toggle.
        /// </summary>
        public void OnClickBtnPlay(bool isAuto)
        {
            this._isPlaying = !this._isPlaying;
            _paused = !_isPlaying;
            this._btnPlay.selected = this._isPlaying;
            if (this._isPlaying)
                this._videoPlayer.Play();
            else this._videoPlayer.Pause(isAuto);
            if (this._videoPlayer.isPrepared)
            {
                this._loadingCtl.SetSelectedPage("false");
                this._bigPlayController.SetSelectedPage(_paused ? "true" : "false");

                this._hideControllerTime = _settingsHideTime;
                this._showController.SetSelectedPage("true");
                VeryFacade.Instance.SendNotification("EVT_VIDEO_PLAYED", _url);
            }
            else
            {
                this._loadingCtl.SetSelectedPage("true");
                this._videoPlayer.Prepare();
            }
        }

        /// <summary>
        /// Parameterless form used by the play button and the video-area click. It matches the
        /// overload above except that Pause gets no argument.
        /// </summary>
        protected virtual void OnClickBtnPlay()
        {
            this._isPlaying = !this._isPlaying;
            _paused = !_isPlaying;
            this._btnPlay.selected = this._isPlaying;
            if (this._isPlaying)
                this._videoPlayer.Play();
            else this._videoPlayer.Pause();
            if (this._videoPlayer.isPrepared)
            {
                this._loadingCtl.SetSelectedPage("false");
                this._bigPlayController.SetSelectedPage(_paused ? "true" : "false");

                this._hideControllerTime = _settingsHideTime;
                this._showController.SetSelectedPage("true");
                VeryFacade.Instance.SendNotification("EVT_VIDEO_PLAYED", _url);
            }
            else
            {
                this._loadingCtl.SetSelectedPage("true");
                this._videoPlayer.Prepare();
            }
        }

        /// <summary>
        /// Rewinds to 0 and pauses, and the label shows the length on both sides. For example, a
        /// 200 s video shows "03:20/03:20". Setting _isTouchCompleted makes slider moves ignored
        /// until the next touch begins. OnComplete runs last, after the UI has been reset.
        /// </summary>
        protected virtual void OnVideoFinish()
        {


            this._isPlaying = false;
            this._videoPlayer.time = 0;
            this._videoPlayer.Pause();
            this._btnPlay.selected = false;
            this._minutes = (int)(this._videoPlayer.length) / 60;
            this._seconds = (int)(this._videoPlayer.length) % 60;

            this._labTime.text = string.Format("{0:00}:{1:00}/{2:00}:{3:00}", this._minutes, this._seconds, this._minutes, this._seconds);
            this._showController.SetSelectedPage("true");

            this._isTouchCompleted = true;
            _videoProgress.value = 0;
            _loadingCtl.SetSelectedPage("false");



            if (this.OnComplete != null)
            {
                this.OnComplete();
            }
        }

        protected virtual void OnVideoError(string message, bool switchPlayer)
        {
            // Only an error whose message contains this text stops the player. Every error shows
            // the loading page.
            if (message.Contains("VideoPlayer cannot play url"))
            {
                _videoPlayer.Stop();

            }

            this._loadingCtl.SetSelectedPage("true");
            // Restarting the timer and syncing the frame times gives the player a full timeout
            // period and a clean stall baseline before Update acts again.
            this._loadingTimer = 0;
            this._lastFrameTime1 = this._lastFrameTime2;
        }


        protected virtual void OnPlayPrepared()
        {
            BeginPlay();


        }

        /// <summary>
        /// Runs when preparation finishes. It starts playback, applies the volume factor once,
        /// shows the controls with the hide countdown, and claims Current.
        /// </summary>
        protected virtual void BeginPlay()
        {
            this._isPlaying = true;
            this._videoPlayer.Play();
            ScaleVolumeOnce();
            this._loadingCtl.SetSelectedPage("false");
            this._btnPlay.selected = true;
            this._hideControllerTime = _settingsHideTime;
            _showController.SetSelectedPage("true");
            Current = this;
            VeryFacade.Instance.SendNotification("EVT_VIDEO_PLAYED", _url);
        }

        protected virtual void InitPlayerComEvent()
        {
            this._viewCom.onRollOver.Set(() =>
            {
                // Roll-over is ignored until the player is prepared, so the controls are not
                // forced visible while loading.
                if (_videoPlayer.isPrepared)
                {
                    this._isRollOver = true;
                    this._lastTouchPosition = Stage.inst.touchPosition;
                    this._hideControllerTime = _settingsHideTime;
                    if (this._showController.selectedPage == "false")
                        this._showController.SetSelectedPage("true");
                }
            });
            this._viewCom.onRollOut.Set(() =>
            {
                this._isRollOver = false;
            });
            // Clicking the video area toggles playback, the same as the play button.
            this._viewCom.GetChild("videoLoader").onClick.Set(OnClickBtnPlay);
        }

        protected virtual void InitVideoProgressEvent()
        {

            // Converts the touch x into a fraction of the slider width, scaled to 0–100. For
            // example, x = 150 on a 300-wide slider gives 50. CaptureTouch keeps move and end
            // events coming even when the finger leaves the slider.
            _videoProgress.onTouchBegin.Set((EventContext context) =>
            {
                _isDraging = true;
                _isTouchCompleted = false;
                InputEvent event_ = context.inputEvent;
                Vector2 posLocal = this._videoProgress.GlobalToLocal(new Vector2(event_.x, event_.y));
                float width = this._videoProgress.width;
                float value = Mathf.Clamp01((float)(posLocal.x / width));
                _videoProgress.value = (double)(value * 100);

                context.CaptureTouch();

                _videoLength = _videoPlayer.length;
                UpdateVideoTime();
            });
            _videoProgress.onTouchMove.Set((EventContext context) =>
            {
                // Skipped after the video finishes, until a new touch begins, so that a drag still
                // in progress does not seek the rewound video.
                if (!this._isTouchCompleted)
                {
                    InputEvent event_ = context.inputEvent;
                    Vector2 posLocal = this._videoProgress.GlobalToLocal(new Vector2(event_.x, event_.y));
                    float width = this._videoProgress.width;
                    float value = Mathf.Clamp01((float)(posLocal.x / width));
                    _videoProgress.value = (double)(value * 100);
                    Debug.Log("_Progress value=" + _videoProgress.value);
                    UpdateVideoTime();
                }

            });
            // Clearing the drag flag lets Update drive the slider from playback time again and
            // restart the loading timer.
            _videoProgress.onTouchEnd.Set((EventContext context) =>
            {
                _isDraging = false;
                Debug.Log(TAG + "  onTouchEnd");
            });
        }

        /// <summary>
        /// Ignored until the player is prepared. The big play button page is shown so that the
        /// paused state is visible.
        /// </summary>
        public virtual void Pause()
        {
            if (!_videoPlayer.isPrepared)
                return;
            this._isPlaying = false;
            _paused = true;
            this._btnPlay.selected = false;
            this._bigPlayController.SetSelectedPage("true");
            this._videoPlayer.Pause();
        }

        /// <summary>
        /// Unlike Pause, this does not check preparation, and it tolerates a null player.
        /// </summary>
        public void Play()
        {
            _isPlaying = true;
            _paused = false;
            this._btnPlay.selected = true;
            this._bigPlayController.SetSelectedPage("false");
            this._videoPlayer?.Play();
            ScaleVolumeOnce();
            Current = this;
        }

        /// <summary>
        /// Scales the player's volume by VolumeScaleFactory once per player instance.
        /// </summary>
        private void ScaleVolumeOnce()
        {
            // Tracking which player instance was scaled keeps repeated Play calls from
            // compounding. For example, a factor of 0.5 applied twice would give 0.25. A new
            // player created later is scaled once again.
            if (this._videoPlayer != null && this._volumeScaledPlayer != this._videoPlayer)
            {
                this._videoPlayer.volume = this._videoPlayer.volume * VolumeScaleFactory;
                this._volumeScaledPlayer = this._videoPlayer;
            }
        }

        /// <summary>
        /// Records the retry click, shows loading, and then either prepares again or resumes an
        /// already prepared player.
        /// </summary>
        protected virtual void OnClickRetry()
        {
            HotLog.LogTrack("VideoPlayerControl", "OnClickRetry", _url);
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            WebAPI.Instance.TrackU3D(appProxy.BuildTrackU3DData("u3d_video_click_retry", "", 0));
            _loadingCtl.SetSelectedPage("true");
            if (!_videoPlayer.isPrepared)
                _videoPlayer.Prepare();
            else
                Play();
        }

        /// <summary>
        /// Opens _url outside the app. For a control built from a VideoClip, _url is null.
        /// </summary>
        protected virtual void OnClickBrowser()
        {
            HotLog.LogTrack("VideoPlayerControl", "OnClickBrowser", _url);
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            WebAPI.Instance.TrackU3D(appProxy.BuildTrackU3DData("u3d_video_click_browser", "", 0));
            UtilityHelper.OpenURL(_url);
        }

        /// <summary>
        /// Seconds before the controls auto-hide, seconds of loading before the "failed" page, and
        /// stalled one-second ticks tolerated before loading is shown again.
        /// </summary>
        protected float _settingsHideTime = 3;
        protected float _settingsLoadingTime = 5;
        protected float _settingsLagTime = 2;
        protected bool _isTouchCompleted = false;

        /// <summary>
        /// Override hook called by Update just before the loading timeout stops playback and shows
        /// "failed".
        /// </summary>
        protected virtual void OnVideoPrepareTooLong()
        {
        }

        /// <summary>
        /// Switches the url on the existing player and prepares it. Playback then starts through
        /// OnPlayPrepared and BeginPlay. The flags and UI are not reset here.
        /// </summary>
        public void PlayUrl(string url)
        {
            _url = url;
            _videoPlayer.url = url;
            _videoPlayer.Prepare();
        }

        /// <summary>
        /// Only a UnityVideoPlayer takes the clip. Any other player type just prepares its current
        /// source again.
        /// </summary>
        public void PlayVideo(VideoClip video)
        {
            (this._videoPlayer as UnityVideoPlayer)?.SetSource(video);
            _videoPlayer.Prepare();
        }
        /// <summary>
        /// Reads 0 when there is no player, and setting it without a player is ignored.
        /// </summary>
        public float time
        {
            get
            {
                return _videoPlayer != null ? _videoPlayer.time : 0;
            }
            set
            {
                if (_videoPlayer != null)
                {
                    _videoPlayer.time = value;
                }
            }
        }
    }
}
