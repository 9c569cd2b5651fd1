/*
 * Embeds a video player inside a FairyGUI rich text field as an HTML object. The constructor
 * builds a root component holding a packaged player view and registers the instance in a static
 * list. Create sizes the root from the element, builds the nested VideoPlayerImpl and subscribes
 * to player-type changes, which rebuild the player. The static list and _activateVideo keep one
 * video playing: when a player activates, every other playing instance is paused, and PauseVideos
 * pauses them all. Dispose removes the instance from this shared state and destroys its views,
 * while Release only detaches the player so a later Create can reuse it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 代码创建富文本视频
    /// </summary>
    public class HtmlVideo : IHtmlObject
    {
        /// <summary>
        /// Prefix for the log lines written by the nested player.
        /// </summary>
        public const string TAG = "[HtmlVideo]";
        /// <summary>
        /// Used in Create to derive a default height from the owner's width.
        /// </summary>
        public const float Ratio = 16f / 9f;

        public float width { get { return _root.width; } }
        public float height { get { return _root.height; } }

        public DisplayObject displayObject { get { return _root.displayObject; } }
        public HtmlElement element { get { return _element; } }
        /// <summary>
        /// False until Create has built the player.
        /// </summary>
        public bool isPlaying { get { return (_videoPlayer != null && _videoPlayer.IsPlaying); } }

        private GComponent _root;

        private HtmlElement _element;
        private RichTextField _owner;
        private GComponent _video;
        private VideoPlayerImpl _videoPlayer;

        /// <summary>
        /// The instance whose player last activated. It is shared across instances, read by
        /// BeginPlay and ProcessModeSwitch, and cleared by PauseVideos and Dispose.
        /// </summary>
        private static HtmlVideo _activateVideo;
        /// <summary>
        /// Holds every constructed instance until Dispose. Release does not remove an instance, so
        /// a released one is still visited when others are paused.
        /// </summary>
        private static List<HtmlVideo> _videos = new List<HtmlVideo>();

        public HtmlVideo()
        {
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            // Placeholder size only; Create overwrites the width and height from the element.
            _root.SetSize(320, 180);

            _video = UIPackage.CreateObject("Morton", "HtmlVideoPlayer").asCom;
            _video.size = _root.size;
            // The size relation makes the player view follow the root when Create changes the
            // root's width and height.
            _video.AddRelation(_root, RelationType.Size);
            _root.AddChild(_video);

            // Registration happens at construction, before Create. An instance without a player is
            // harmless in the pause loops because isPlaying is false for it.
            _videos.Add(this);
        }

        public void Add()
        {
            // Relies on Create having set _owner.
            _owner.AddChild(_root.displayObject);
        }

        public void Create(RichTextField owner, HtmlElement element)
        {
            _owner = owner;
            _element = element;

            // Attributes "widthxxx" and "heightxxx" override the defaults. For an owner 640 wide,
            // the defaults are 640 × 360, since 640 / (16/9) = 360.
            int w = element.GetInt("widthxxx", (int)owner.width);
            int h = element.GetInt("heightxxx", (int)(owner.width / Ratio));
            _root.width = w;
            _root.height = h;

            // Must run after _element is set, because CreateVideoPlayer reads "src" and "poster"
            // from it.
            CreateVideoPlayer();

            // Release and Dispose both unsubscribe, so reusing the instance through Create again
            // does not stack handlers.
            VideoPlayerType.OnPlayerTypeChanged += HandlePlayerTypeChanged;
        }

        public void Dispose()
        {
            if (_activateVideo == this)
            {
                _activateVideo = null;
            }
            _videos.Remove(this);

            VideoPlayerType.OnPlayerTypeChanged -= HandlePlayerTypeChanged;

            // The null check covers an instance disposed before Create ran.
            _videoPlayer?.Dispose();
            _videoPlayer = null;

            if (_root != null)
            {
                _root.Dispose();
                _root = null;
            }
        }

        public void Release()
        {
            VideoPlayerType.OnPlayerTypeChanged -= HandlePlayerTypeChanged;

            // The player object is kept after Release, so the next CreateVideoPlayer reuses it
            // through its Create method instead of constructing a new one.
            _videoPlayer?.Release();
            _owner = null;
            _element = null;
        }

        public void Remove()
        {
            // Removal happens only while the root is attached to a parent.
            if (_root.displayObject.parent != null)
                _owner.RemoveChild(_root.displayObject);
        }

        public void SetPosition(float x, float y)
        {
            _root.SetXY(x, y);
        }

        public NewlineOutput ProcessNewLines(NewlineContext context)
        {
            return null;
        }

        public void Recreate(RichTextField owner, HtmlElement element)
        {
        }

        /// <summary>
        /// Called when a player view leaves the stage. Only players that are playing and have an
        /// underlying VideoPlayer are paused.
        /// </summary>
        public static void PauseVideos()
        {
            _activateVideo = null;

            foreach (var video in _videos)
            {
                if (video.isPlaying && video._videoPlayer?.VideoPlayer != null)
                {
                    video._videoPlayer?.Pause();
                }
            }
        }

        /// <summary>
        /// The first call constructs the player. Later calls, after a Release, reinitialise the
        /// same object with the current "src". The cover and OnActivate are reassigned on every
        /// call.
        /// </summary>
        private void CreateVideoPlayer(bool autoPlay = false)
        {
            if (_videoPlayer == null)
            {
                _videoPlayer = new VideoPlayerImpl(_video, element.GetString("src"), VideoPlayers.Default);
            }
            else
            {
                _videoPlayer.Create(element.GetString("src"), VideoPlayers.Default);
            }

            _videoPlayer.SetCover(element.GetString("poster"), element.GetString("src"));
            // Activation makes this instance the active one and pauses every other playing
            // instance, so at most one plays after any activation.
            _videoPlayer.OnActivate = delegate ()
            {
                _activateVideo = this;

                foreach (var video in _videos)
                {
                    if (video != this && video.isPlaying)
                    {
                        video._videoPlayer?.Pause();
                    }
                }
            };

            // autoPlay is true only from HandlePlayerTypeChanged, and only when this instance was
            // the active one.
            if (autoPlay)
            {
                _videoPlayer.StartPlay();
            }
        }

        private void HandlePlayerTypeChanged()
        {
            // Releases the current player, then rebuilds it with the newly selected player type.
            // The active video restarts playback, and the others return to their cover.
            _videoPlayer?.Release();
            CreateVideoPlayer(_activateVideo == this);
        }

        // 填充富文本布局空间的视频
        private class VideoPlayerImpl : VideoPlayerControl
        {
            /// <summary>
            /// Assigned by the outer CreateVideoPlayer. It is invoked on an unpausing play click,
            /// on retry, on maximize and on touching the mode switch.
            /// </summary>
            public Action OnActivate;
            private GLoader _cover;

            // 放大播放
            private VideoMaxFrame _maxFrame;
            /// <summary>
            /// Shown only when _videoLoader is visible, per UpdateProgressLayout.
            /// </summary>
            private GObject _btnMax;
            /// <summary>
            /// The parent the view had at construction, which is the outer root. OnMaxClosed
            /// reattaches the view here.
            /// </summary>
            private GComponent _minParent;
            private GGroup _controllBarGroup;
            /// <summary>
            /// Index 0 is the inline bar layout and index 1 the maximized one.
            /// </summary>
            private Controller _controllbarBarTypeCtrl;
            private VideoModeSwitch _videoModeSwitch;
            /// <summary>
            /// Set while the view is being reparented, so the removed-from-stage event does not
            /// pause all videos.
            /// </summary>
            private bool _ignoreRemove;
            /// <summary>
            /// Last cover source size the fill mode was computed for; zero forces a recompute.
            /// </summary>
            private Vector2I _contentSize;

            public VideoPlayerImpl(GComponent view, string url, VideoPlayers playerType = VideoPlayers.Default) : base(view, url, false, playerType)
            {
                HotLog.Debug($"{TAG}Ctor id={view.id} url={_url}");
                _settingsHideTime = 2f;
                _settingsLoadingTime = 10f;
                _settingsLagTime = 5;
                _autoPause = true;

                _minParent = view.parent;
                _maxFrame = new VideoMaxFrame();
                _maxFrame.OnClose = OnMaxClosed;

                _videoModeSwitch = new VideoModeSwitch(view.GetChild("comboSwitchVP").asComboBox, false);
                _videoModeSwitch.Init(false);
                
                _videoModeSwitch.SetTouchBeginCallback(()=>
                {
                    OnActivate?.Invoke();
                });
                
                // Uses a "cover" child if the package provides one. Otherwise it builds a
                // non-touchable loader that fills the view, placed just above the "loading" child.
                _cover = view.GetChild("cover")?.asLoader;
                if (_cover == null)
                {
                    _cover = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
                    _cover.SetSize(view.width, view.height);
                    _cover.AddRelation(view, RelationType.Size);
                    _cover.align = AlignType.Center;
                    _cover.verticalAlign = VertAlignType.Middle;
                    _cover.touchable = false;
                    _cover.name = "cover";
                    _cover.onSizeChanged.Add(HandleCoverSizeChanged);
                    view.AddChildAt(_cover, view.GetChildIndex(view.GetChild("loading")) + 1);
                }
                _cover.visible = true;

                // 初始化封面
                _contentSize = Vector2I.zero;
                _cover.fill = FillType.ScaleMatchWidth;

                GComponent controlBarView = view.GetChild("videoController").asCom;
                _controllbarBarTypeCtrl = controlBarView.GetController("type");
                // Starts in the inline layout.
                _controllbarBarTypeCtrl.selectedIndex = 0;
                _controllBarGroup = _videoProgress.group;

                _btnMax = controlBarView.GetChild("btnMax");
                _btnMax.onClick.Add(OnMaxButtonClicked);

                UpdateProgressLayout();

                // Leaving the stage pauses every video unless _ignoreRemove marks a reparent.
                _viewCom.onRemovedFromStage.Add(OnRemoveFromStage);
            }

            /// <summary>
            /// Until playback is prepared, the control bar is hidden and the big play button shown.
            /// OnPlayPrepared reverses this and hides the cover.
            /// </summary>
            public override void Init(VideoPlayers playerType)
            {
                base.Init(playerType);

                _videoController.visible = false;
                _bigPlayController.SetSelectedPage("true");
            }

            protected override void BeginPlay()
            {
                base.BeginPlay();
                _bigPlayController.SetSelectedPage("false");
                
                // When this is not yet the active video, it runs the play-click path, so that an
                // unpaused result activates it and pauses the others.
                if (_activateVideo == null || _activateVideo._videoPlayer != this)
                {
                    OnClickBtnPlay();
                }
            }

            protected override void OnPlayPrepared()
            {
                base.OnPlayPrepared();

                _videoController.visible = true;
                _cover.visible = false;
            }

            protected override void OnClickBtnPlay()
            {
                base.OnClickBtnPlay();
                // Activation only when the click left the player running, so pausing one video
                // never pauses the others.
                if (_paused == false)
                {
                    OnActivate?.Invoke();
                }
            }

            protected override void OnClickRetry()
            {
                base.OnClickRetry();
                OnActivate?.Invoke();
            }

            protected override void OnVideoFinish()
            {
                base.OnVideoFinish();
                _bigPlayController.SetSelectedPage("true");
            }

            /// <summary>
            /// While the pointer is over the mode switch, the hide timer is reset and the
            /// controller forced visible, so the bar stays up during selection. The mode-switch
            /// state and the cover fit are then refreshed every frame.
            /// </summary>
            protected override void Update()
            {
                if (VideoModeSwitch.IsRollOver)
                {
                    _hideControllerTime = _settingsHideTime;

                    if (_showController.selectedPage == "false")
                    {
                        _showController.SetSelectedPage("true");
                    }
                }
                base.Update();
                ProcessModeSwitch();
                UpdateCoverContent();
            }

            /// <summary>
            /// Unregisters handlers and destroys the maximize frame before the base teardown.
            /// </summary>
            public override void Dispose()
            {
                HotLog.Debug($"{TAG}Dispose id={_viewCom.id} url={_url}");

                _videoModeSwitch.Uninit();
                _viewCom.onRemovedFromStage.Remove(OnRemoveFromStage);
                _maxFrame?.Dispose();
                _maxFrame = null;
                _cover.url = string.Empty;
                _btnMax.onClick.Remove(OnMaxButtonClicked);

                base.Dispose();
            }
            
            protected override void CreateVideoPlayer(bool autoPlay, VideoPlayers playerType)
            {
                // 简化后VLC的实现也是走AVPro
                playerType = GetVideoPlayerType(playerType);
                
                base.CreateVideoPlayer(autoPlay, playerType);
            }

            protected override void OnVideoPrepareTooLong()
            {
                HotLog.Debug($"{TAG}OnVideoPrepareTooLong, time={_loadingTimer}");
            }

            /// <summary>
            /// Does not call the base. It resets loading state, stops the player and shows the
            /// "failed" page.
            /// </summary>
            protected override void OnVideoError(string message, bool switchPlayer)
            {
                HotLog.Debug($"{TAG}OnVideoError, time={_loadingTimer}, type={_videoPlayer.Type}");
                _loadingTimer = 0f;
                _isPlaying = false;
                _videoPlayer?.Stop();
                _loadingCtl.SetSelectedPage("failed");
            }

            #region Public
            /// <summary>
            /// Reinitialises this object after Release: it resets the URL and timers, shows the
            /// cover again and reruns Init with the given type.
            /// </summary>
            public void Create(string url, VideoPlayers playerType)
            {
                HotLog.Debug($"{TAG}Create id={_viewCom.id} url={url}");

                _url = url;
                _lagTime = 0;
                _loadingTimer = 0;
                _lastFrameTime1 = _lastFrameTime2;
                _cover.visible = true;

                Init(playerType);

                UpdateProgressLayout();
            }

            /// <summary>
            /// Calls base.Dispose but not this class's Dispose. The mode switch, maximize frame and
            /// click and stage handlers therefore survive for reuse by Create.
            /// </summary>
            public void Release()
            {
                HotLog.Debug($"{TAG}Release id={_viewCom.id} url={_url}");

                _cover.url = string.Empty;
                _isPlaying = false;
                base.Dispose();
            }

            public void SetCover(string coverUrl, string videoUrl)
            {
                // With no poster, the cover URL becomes the video URL plus a snapshot query. The
                // separator depends on the URL: "a.mp4" gets "?", while "a.mp4?k=1" gets "&".
                if (string.IsNullOrEmpty(coverUrl))
                {
                    var split = videoUrl.Contains("?") ? "&" : "?";
                    coverUrl = $"{videoUrl}{split}x-oss-process=video/snapshot,t_0,w_0,h_0";
                }
                _cover.url = coverUrl;
            }

            public void StartPlay()
            {
                OnClickBtnPlay();
            }
                        
            /// <summary>
            /// Default becomes VLC when the global setting is VLC, and VLC is then mapped to AVPro.
            /// For example, Default with a global VLC setting yields AVPro, and Default with any
            /// other setting stays Default.
            /// </summary>
            public static VideoPlayers GetVideoPlayerType(VideoPlayers type)
            {
                var videoPlayerType = VideoPlayerType.VideoPlayer;
                if (type == VideoPlayers.Default)
                {
                    if (videoPlayerType == VideoPlayers.VLC)
                    {
                        type = VideoPlayers.VLC;
                    }
                }
                if (type == VideoPlayers.VLC)
                {
                    type = VideoPlayers.AVPro;
                }
                return type;
            }
            #endregion Public

            #region Handler
            private void OnMaxButtonClicked()
            {
                // Guards the removed-from-stage event that Attach triggers by reparenting the
                // view.
                _ignoreRemove = true;
                _maxFrame.Attach(ViewCom);
                _ignoreRemove = false;
                _controllbarBarTypeCtrl.selectedIndex = 1;

                UpdateTimeLabel();
                UpdateProgressLayout();
                OnActivate?.Invoke();
            }

            private void OnMaxClosed()
            {
                _ignoreRemove = true;
                _minParent.AddChild(_viewCom);
                _ignoreRemove = false;
                // Restores the inline size and position, since Attach had moved the view to the
                // frame's anchor rect.
                _viewCom.size = _minParent.size;
                _viewCom.xy = Vector2.zero;
                _controllbarBarTypeCtrl.selectedIndex = 0;

                UpdateTimeLabel();
                UpdateProgressLayout();
            }

            /// <summary>
            /// Inline layout: a view 640 wide gives a progress width of 640 − 240 = 400. Maximized
            /// layout: a view 1920 wide gives 1243 + 320 = 1563.
            /// </summary>
            private void UpdateProgressLayout()
            {
                var format = _labTime.textFormat;
                _btnMax.visible = _videoLoader.visible;
                if (_controllbarBarTypeCtrl.selectedIndex == 0)
                {
                    _videoProgress.width = _viewCom.width - 240;
                    _btnPlay.size = new Vector2(24, 24);
                    format.size = 20;
                    _controllBarGroup.columnGap = 16;
                }
                else
                {
                    _videoProgress.width = 1243 + (_viewCom.width - 1600);
                    _btnPlay.size = new Vector2(30, 30);
                    format.size = 22;
                    _controllBarGroup.columnGap = 40;
                }
                _labTime.textFormat = format;
            }

            private void OnRemoveFromStage()
            {
                if (_ignoreRemove)
                    return;

                PauseVideos();
            }

            private void ProcessModeSwitch()
            {
                // The switch shows only while the controller page is index 1, and only if either
                // the loading page is index 2 or this is the active, playing video with its
                // control bar visible.
                var visiable = _showController.selectedIndex == 1
                    && (_loadingCtl.selectedIndex == 2
                        || (_videoController.visible && _activateVideo != null && _activateVideo._videoPlayer == this && IsPlaying));
                _videoModeSwitch.SetVisible(visiable);

                // Closes an open dropdown whose combo box GameObject is missing or inactive, so
                // the popup is not left on screen without its owner.
                if (_videoModeSwitch.root.dropdown.parent != null
                    && (_videoModeSwitch.root.displayObject == null
                        || _videoModeSwitch.root.displayObject.gameObject == null
                        || _videoModeSwitch.root.displayObject.gameObject.activeInHierarchy == false))
                {
                    _videoModeSwitch.HidePopup();
                }
            }

            private void UpdateCoverContent()
            {
                // Skipping the refresh while off stage means a cover size change is picked up once
                // the cover is back on stage.
                if (_cover == null || !_cover.onStage)
                {
                    // cover不在屏幕内，不用刷新了，减少消耗
                    return;
                }
                // cover存在，但是URL可能有了变动，刷新下填充方式
                if (_contentSize.x != _cover.sourceWidth || _contentSize.y != _cover.sourceHeight)
                {
                    _contentSize = new Vector2I(_cover.sourceWidth, _cover.sourceHeight);
                    float targetContentAspect = (float)_contentSize.x / _contentSize.y;
                    float curViewAspect = _cover.width / _cover.height;
                    // Example: a 320 × 180 cover (aspect 1.78) with a 400 × 400 source (aspect
                    // 1.0) matches height. A 300 × 300 cover with a 1920 × 1080 source matches
                    // width.
                    if (curViewAspect > targetContentAspect)
                    {
                        _cover.fill = FillType.ScaleMatchHeight;
                    }
                    else
                    {
                        _cover.fill = FillType.ScaleMatchWidth;
                    }
                }
            }
            
            private void HandleCoverSizeChanged()
            {
                // Zeroing the cached size forces the fill mode to be recomputed for the new cover
                // size.
                _contentSize = Vector2I.zero;
                UpdateCoverContent();
            }

            #endregion Handler
        }

        // 放大播放窗口
        private class VideoMaxFrame
        {
            public Action OnClose;
            private GComponent component;
            private GObject anchor;

            public VideoMaxFrame()
            {
                component = UIPackage.CreateObject("Morton", "RQMaxVideoFrame").asCom;
                anchor = component.GetChild("anchor");
                component.GetChild("btnClose").onClick.Add(OnCloseButtonClicked);
            }

            /// <summary>
            /// Reparents the view into the frame and shows the frame full screen on GRoot. The
            /// anchor is read after MakeFullScreen, so the view takes the anchor's rect in the
            /// full-screen layout.
            /// </summary>
            public void Attach(GComponent view)
            {
                component.AddChild(view);
                GRoot.inst.AddChild(component);
                component.MakeFullScreen();

                view.xy = anchor.xy;
                view.size = anchor.size;
            }

            public void Dispose()
            {
                component?.Dispose();
                component = null;
            }

            private void OnCloseButtonClicked()
            {
                // OnClose runs first, so the view is moved back to its inline parent before the
                // frame leaves GRoot.
                OnClose?.Invoke();
                component.RemoveFromParent();
            }
        }
    }
}
