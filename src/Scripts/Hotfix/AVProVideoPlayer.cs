/*
 * Wraps a pooled AVPro MediaPlayer behind the IVideoPlayer interface and shows its frames in a
 * FairyGUI GLoader. The constructor takes a player from VideoPlayerManager and configures it so
 * nothing opens or starts on its own. One listener routes the player's events into OnPlayPrepared,
 * OnStarted, OnSeekEnd, OnComplete and OnErrorReceived. Callers set url, call Prepare to open the
 * media, then Play. Update must run each frame so the loader keeps showing the player's current
 * output texture and orientation. Dispose hands the player back to the manager; afterwards the
 * members that check for a null player return neutral values or do nothing.
 */
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using System;
using FairyGUI;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    public class AVProVideoPlayer : IVideoPlayer
    {
        public string Type => "AVProVideoPlayer";

        /// <summary>
        /// Built from url in the setter; Prepare opens this path, and both Pause overloads report
        /// its Path to the learning tracker.
        /// </summary>
        private MediaPath mediaPath;
        private string _url;
        private MediaPlayer videoPlayer = null;

        /// <summary>
        /// The loader that displays the video; its texture, fill mode and vertical scale are
        /// rewritten as frames and size changes arrive.
        /// </summary>
        private GLoader panel;

        /// <summary>
        /// When true, UpdateLoaderScaleType picks the fill mode from the aspect ratios of the video
        /// and the loader; when false the loader's own fill setting is left alone.
        /// </summary>
        private bool useLoaderSize;
        #region 属性方法

        public float time
        {
            // Reads the position in seconds from the player's control, narrowed to float; 0 once
            // the player is released or has no control.
            get
            {
                return videoPlayer != null && videoPlayer.Control != null ? (float)videoPlayer.Control.GetCurrentTime() : 0;
            }
            set
            {
                if (videoPlayer != null && videoPlayer.Control != null)
                {
                    // With streaming enabled the fast seek variant is used, otherwise the regular
                    // Seek; in both cases the end of the seek is reported later through the
                    // FinishedSeeking event as OnSeekEnd.
                    if (!MortonPlayer.EnableVideoStreaming)
                    {
                        videoPlayer.Control.Seek(value);
                    }
                    else
                    {
                        videoPlayer.Control.SeekFast(value);
                    }
                }
            }
        }

        public float length
        {
            get
            {
                // Duration from the media info, 0 while there is no player or no info.
                return videoPlayer != null && videoPlayer.Info != null ? (float)videoPlayer.Info.GetDuration() : 0;
            }
        }

        public float volume
        {
            get
            {
                // Defaults to full volume (1) when no player is attached.
                return videoPlayer != null ? videoPlayer.AudioVolume : 1;
            }
            set
            {
                if (videoPlayer != null)
                {
                    videoPlayer.AudioVolume = value;
                }
            }
        }

        /// <summary>
        /// Set by the event listener on MetaDataReady, Started or FirstFrameReady and cleared by
        /// the url setter; Prepare and Update both branch on it.
        /// </summary>
        public bool isPrepared { get; private set; }

        public string url
        {
            get
            {
                return _url;
            }
            set
            {
                // Changing the url marks the player unprepared and stops current playback, so the
                // next Prepare opens the new path instead of reporting the old media as ready.
                _url = value;
                mediaPath = new MediaPath(value, MediaPathType.AbsolutePathOrURL);
                isPrepared = false;
                if (videoPlayer != null)
                {
                    videoPlayer.Stop();
                }
            }
        }

        public float playbackSpeed
        {
            get
            {
                return videoPlayer != null ? videoPlayer.PlaybackRate : 1;
            }
            set
            {
                if (videoPlayer != null)
                {
                    videoPlayer.PlaybackRate = value;
                }
            }
        }

        /// <summary>
        /// The texture currently shown in the loader, taken from the resampler output or the
        /// texture producer; null until a frame texture has been picked up.
        /// </summary>
        public Texture targetTexture { get; private set; }

        public Action OnStarted { get; set; }

        public Action OnPlayPrepared { get; set; }

        public Action OnComplete { get; set; }

        public Action OnSeekEnd { get; set; }

        public Action<string, bool> OnErrorReceived { get; set; }

        public bool IsPlaying => videoPlayer != null && videoPlayer.Control != null ? videoPlayer.Control.IsPlaying() : false;

        public bool IsPaused => videoPlayer != null && videoPlayer.Control != null ? videoPlayer.Control.IsPaused() : false;

        public bool IsLooping { get => videoPlayer != null ? videoPlayer.Loop : false; set { if (videoPlayer != null) videoPlayer.Loop = value; } }

        public bool IsSeeking => videoPlayer != null && videoPlayer.Control != null ? videoPlayer.Control.IsSeeking() : false;

        #endregion

        /// <summary>
        /// Mirrors the loader vertically when the player says its texture needs flipping; because
        /// the constructor puts the pivot at the centre, the -1 scale flips the image in place
        /// rather than around the loader's top edge.
        /// </summary>
        private bool FlipY
        {
            set
            {
                if (value)
                {
                    panel.SetScale(1, -1);
                }
                else
                {
                    panel.SetScale(1, 1);
                }
            }
        }

        /// <summary>
        /// Chooses whether the loader fits the video by width or by height. A 1920x1080 video
        /// (ratio 1.78) in an 800x600 loader (1.33) is relatively wider, so ScaleMatchWidth is
        /// chosen; in a 2000x800 loader (2.5) ScaleMatchHeight is chosen.
        /// </summary>
        void UpdateLoaderScaleType()
        {
            if (!useLoaderSize)
                return;
            if (targetTexture != null)
            {
                float video_bl = (float)targetTexture.width / targetTexture.height;
                float loader_bl = panel.width / panel.height;
                if (video_bl > loader_bl)
                {
                    panel.fill = FillType.ScaleMatchWidth;
                }
                else
                {
                    panel.fill = FillType.ScaleMatchHeight;
                }
            }
        }

        public AVProVideoPlayer(GLoader loader,bool useLoaderSize = false)
        {
            panel = loader;
            // Removing before adding keeps the handler registered only once on this loader.
            this.panel.onSizeChanged.Remove(OnPanelSizeChanged);
            this.panel.onSizeChanged.Add(OnPanelSizeChanged);
            this.useLoaderSize = useLoaderSize;
            // The player comes from VideoPlayerManager and is returned there in Dispose.
            videoPlayer = VideoPlayerManager.GetAVProPlayer();
            videoPlayer.PlatformOptionsWindows.useHardwareDecoding = false;
            // Shows black until a real video texture is assigned.
            loader.texture = new NTexture(Texture2D.blackTexture);

            // On low-memory iPhones the player is limited to at most 480p.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && DeviceInfo.LowMemoryDevice)
            {
                videoPlayer.PlatformOptionsIOS.preferredMaximumResolution = MediaPlayer.OptionsApple.Resolution._480p;
            }

            // Nothing opens or plays until Prepare and Play are called, and backgrounding the app
            // neither pauses nor resumes the media automatically.
            videoPlayer.AutoOpen = false;
            videoPlayer.AutoStart = false;
            videoPlayer.PauseMediaOnAppPause = false;
            videoPlayer.PlayMediaOnAppUnpause = false;

            // One listener translates the AVPro events into this class's callbacks; event types
            // not handled below are only logged.
            UnityEngine.Events.UnityAction<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> listener = delegate (MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode errCode)
            {
                // The log stamp is UTC shifted forward by eight hours.
                var utc = System.DateTime.UtcNow;
                utc = utc.AddHours(8);
                UnityEngine.Debug.Log($"{utc.ToString("[HH:mm:ss]")} AVProEvent {eventType.ToString()}");
                switch (eventType)
                {
                    // Metadata is the usual prepared signal; Started and FirstFrameReady below
                    // raise OnPlayPrepared only if no earlier event has already set isPrepared.
                    case MediaPlayerEvent.EventType.MetaDataReady:
                        isPrepared = true;
                        OnPlayPrepared?.Invoke();
                        break;
                    // Recovering from a stall is reported the same way as a finished seek.
                    case MediaPlayerEvent.EventType.Unstalled:
                    case MediaPlayerEvent.EventType.FinishedSeeking:
                        OnSeekEnd?.Invoke();
                        break;
                    case MediaPlayerEvent.EventType.FinishedPlaying:
                        OnComplete?.Invoke();
                        break;
                    case MediaPlayerEvent.EventType.Started:
                        if (!isPrepared)
                        {
                            isPrepared = true;
                            OnPlayPrepared?.Invoke();
                        }
                        OnStarted?.Invoke();
                        break;
                    case MediaPlayerEvent.EventType.FirstFrameReady:
                        if (!isPrepared)
                        {
                            isPrepared = true;
                            OnPlayPrepared?.Invoke();
                        }
                        // Uses the resampler's first output texture when resampling is on, else
                        // the producer's texture; a new NTexture is made only when the texture
                        // object changed, and the fill mode is then recomputed for its size.
                        Texture textureM = videoPlayer.FrameResampler != null && videoPlayer.FrameResampler.OutputTexture != null ? videoPlayer.FrameResampler.OutputTexture[0] : null;
                        var tempTexture = videoPlayer.UseResampler ? textureM : videoPlayer.TextureProducer.GetTexture();
                        if (tempTexture != null && targetTexture != tempTexture)
                        {
                            targetTexture = tempTexture;
                            loader.texture = new NTexture(targetTexture);
                            UpdateLoaderScaleType();
                        }

                        FlipY = videoPlayer.TextureProducer.RequiresVerticalFlip();
                        break;
                    case MediaPlayerEvent.EventType.Error:
                        // Starts from the generic localized play-error text and switches to a more
                        // specific one for decode or load failures; the bool passed along is false
                        // in this handler.
                        string errStr = (string)I18NEx.Str("VideoPlayError");
                        if (errCode == ErrorCode.DecodeFailed)
                        {
                            errStr = (string)I18NEx.Str("VideoDecodeError");
                        }
                        else if (errCode == ErrorCode.LoadFailed)
                        {
                            errStr = (string)I18NEx.Str("VideoLoadError");
                        }
                        OnErrorReceived?.Invoke(errStr, false);
                        break;
                }
            };
            // The centre pivot is what lets FlipY mirror the image in place.
            loader.SetPivot(0.5f, 0.5f);
            videoPlayer.Events.AddListener(listener);
        }

        /// <summary>
        /// Must be called by the owner each frame. Once prepared, it re-reads the output texture
        /// because the player may hand out a different one, and also reassigns it when the loader's
        /// texture no longer wraps it; the flip is re-applied every frame.
        /// </summary>
        public void Update()
        {
            if (videoPlayer != null)
            {
                if (isPrepared)
                {
                    Texture textureM = videoPlayer.FrameResampler != null && videoPlayer.FrameResampler.OutputTexture != null ? videoPlayer.FrameResampler.OutputTexture[0] : null;
                    var tempTexture = videoPlayer.UseResampler ? textureM : videoPlayer.TextureProducer.GetTexture();
                    if (tempTexture != null && (targetTexture != tempTexture || (panel.texture != null && panel.texture.nativeTexture != tempTexture)))
                    {
                        targetTexture = tempTexture;
                        panel.texture = new NTexture(targetTexture);
                        UpdateLoaderScaleType();
                    }

                    FlipY = videoPlayer.TextureProducer.RequiresVerticalFlip();
                }
            }
        }

        /// <summary>
        /// Unhooks the size handler and returns the player to the manager; with videoPlayer null,
        /// the guarded members become inert.
        /// </summary>
        public void Dispose()
        {
            panel?.onSizeChanged.Remove(OnPanelSizeChanged);
            HotLog.LogTrack("AVProVideoPlayer", "Dispose");
            if (videoPlayer != null)
            {
                VideoPlayerManager.ReleaseAVProPlayer(videoPlayer);
                videoPlayer = null;
            }
        }

        /// <summary>
        /// Does nothing without a player or a url. When not prepared it opens the media and
        /// readiness arrives later through the listener, while a false return from OpenMedia is
        /// reported at once as the generic play error. When already prepared it raises
        /// OnPlayPrepared directly, so callers get the same callback either way.
        /// </summary>
        public void Prepare()
        {
            if (videoPlayer != null && mediaPath != null)
            {
                if (!isPrepared)
                {
                    var plsh = videoPlayer.OpenMedia(mediaPath, true);
                    if (!plsh)
                    {
                        OnErrorReceived?.Invoke((string)I18NEx.Str("VideoPlayError"), false);
                    }
                }
                else
                {
                    OnPlayPrepared?.Invoke();
                }
            }
        }

        public void Play()
        {
            if (videoPlayer != null)
            {
                videoPlayer.Play();
                // Records this instance as the shared current player.
                IVideoPlayer.CurrentVideoPlayer = this;
            }
        }

        /// <summary>
        /// Reports position, speed, duration and path to the learning tracker before pausing, so
        /// the recorded time is the pause position; this overload marks the pause as not automatic.
        /// </summary>
        public void Pause()
        {
            if (videoPlayer != null)
            {
                var courseP = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseP != null && courseP.LearningProxy != null)
                {
                    courseP.LearningProxy.TrackClassVideoPause(time, playbackSpeed, length, mediaPath.Path, false);
                }

                videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Same as Pause() but lets the caller flag the pause as automatic.
        /// </summary>
        public void Pause(bool isAuto)
        {
            if (videoPlayer != null)
            {
                var courseP = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseP != null && courseP.LearningProxy != null)
                {
                    courseP.LearningProxy.TrackClassVideoPause(time, playbackSpeed, length, mediaPath.Path, isAuto);
                }

                videoPlayer.Pause();
            }
        }

        public void Stop()
        {
            if (videoPlayer != null)
            {
                videoPlayer.Stop();
            }
        }

        /// <summary>
        /// Pauses with tracking, then turns AutoStart off on the player.
        /// </summary>
        public void PauseEx()
        {
            Pause();
            videoPlayer.AutoStart = false;
        }

        /// <summary>
        /// Any loader resize re-evaluates the fill mode.
        /// </summary>
        private void OnPanelSizeChanged()
        {
            UpdateLoaderScaleType();
        }
    }
}
