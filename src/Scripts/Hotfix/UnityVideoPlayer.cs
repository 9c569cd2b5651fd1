/*
 * Implements IVideoPlayer on top of Unity's VideoPlayer component, rendering into a RenderTexture
 * that this class creates and shows in a FairyGUI GLoader. The constructor creates a fresh
 * component through GetVideoPlayer and maps its events onto the interface callbacks. The render
 * texture is built lazily by InitRenderTexture: from frame-ready events, from Update while no
 * target texture exists, and from HandleSizeChanged when the loader grows well beyond it. Dispose
 * returns the component to VideoPlayerManager and frees the render texture.
 */
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Framework.App;
using FairyGUI;
using System;
using UnityEngine;
using UnityEngine.Video;

namespace Scripts.Hotfix
{
    public class UnityVideoPlayer : IVideoPlayer
    {
        public string Type => "UnityVideoPlayer";

        private string _url;

        private VideoPlayer videoPlayer = null;

        private bool useLoaderSize;

        GLoader loader;
        /// <summary>
        /// Owned by this class: created in InitRenderTexture, and released and destroyed there on
        /// rebuild and in Dispose.
        /// </summary>
        RenderTexture renderTexture;
        #region 属性方法

        /// <summary>
        /// Set when time is assigned and cleared when the seek completes or the next frame is
        /// ready.
        /// </summary>
        private bool isSeeking = false;
        public bool IsSeeking => isSeeking;

        public float time
        {
            get
            {
                return videoPlayer != null ? (float)videoPlayer.time : 0;
            }
            set
            {
                if (videoPlayer != null)
                {
                    isSeeking = true;
                    videoPlayer.time = value;
                }
            }
        }

        public float length
        {
            get
            {
                return videoPlayer != null ? (float)videoPlayer.length : 0;
            }
        }

        public float volume
        {
            get
            {
                // Volume of audio track 0 only, through the direct audio output; 1 when there is
                // no player.
                return videoPlayer != null ? videoPlayer.GetDirectAudioVolume(0) : 1;
            }
            set
            {
                if (videoPlayer != null)
                {
                    videoPlayer.SetDirectAudioVolume(0, value);
                }
            }
        }

        /// <summary>
        /// Read straight from the component rather than kept in a field here.
        /// </summary>
        public bool isPrepared
        {
            get
            {
                return videoPlayer != null ? videoPlayer.isPrepared : false;
            }
        }

        public string url
        {
            get
            {
                return _url;
            }
            set
            {
                // Without a player the assignment is ignored and _url keeps its previous value.
                if (videoPlayer != null)
                {
                    _url = value;
                    videoPlayer.url = value;
                }
            }
        }

        /// <summary>
        /// Switches the component from the URL source set in GetVideoPlayer to playing a VideoClip
        /// asset.
        /// </summary>
        public void SetSource(VideoClip videoClip)
        {
            if (videoPlayer != null)
            {
                videoPlayer.source = VideoSource.VideoClip;
                videoPlayer.clip = videoClip;
            }
        }

        public float playbackSpeed
        {
            get
            {
                return videoPlayer != null ? (float)videoPlayer.playbackSpeed : 1;
            }
            set
            {
                if (videoPlayer != null)
                {
                    videoPlayer.playbackSpeed = value;
                }
            }
        }

        /// <summary>
        /// The render texture assigned to the component; while it is null, InitRenderTexture builds
        /// one.
        /// </summary>
        public Texture targetTexture
        {
            get
            {
                return videoPlayer != null ? videoPlayer.targetTexture : null;
            }
        }


        public Action OnStarted { get; set; }

        public Action OnPlayPrepared { get; set; }

        public Action OnComplete { get; set; }

        public Action<string, bool> OnErrorReceived { get; set; }

        public Action OnSeekEnd { get; set; }

        public bool IsPlaying => videoPlayer != null ? videoPlayer.isPlaying : false;

        public bool IsPaused => videoPlayer != null ? videoPlayer.isPaused : false;

        public bool IsLooping { get => videoPlayer != null ? videoPlayer.isLooping : false; set { if (videoPlayer != null) videoPlayer.isLooping = value; } }

        #endregion

        public UnityVideoPlayer(GLoader loader,bool useLoaderSize = false)
        {
            this.useLoaderSize = useLoaderSize;
            this.loader = loader;
            this.loader.onSizeChanged.Remove(HandleSizeChanged);
            this.loader.onSizeChanged.Add(HandleSizeChanged);
            videoPlayer = GetVideoPlayer();
            loader.SetPivot(0.5f, 0.5f);
            loader.SetScale(1, 1);
            loader.texture = new NTexture(Texture2D.blackTexture);

            // The component reports the loop point on every pass, so OnComplete is raised only
            // when looping is off.
            videoPlayer.loopPointReached += delegate (VideoPlayer s)
            {
                if (!IsLooping)
                {
                    OnComplete?.Invoke();
                }
            };

            videoPlayer.prepareCompleted += delegate (VideoPlayer s)
            {
                OnPlayPrepared?.Invoke();
            };

            videoPlayer.started += delegate (VideoPlayer s)
            {
                OnStarted?.Invoke();
            };

            videoPlayer.errorReceived += delegate (VideoPlayer s, string error)
            {
                OnErrorReceived?.Invoke(error, false);
            };

            videoPlayer.seekCompleted += delegate (VideoPlayer s)
            {
                isSeeking = false;
                OnSeekEnd?.Invoke();
            };

            // Frame-ready events have to be switched on for frameReady to fire; each one ends any
            // seek and tries to build the render texture, which returns at once when one already
            // exists.
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.frameReady += delegate (VideoPlayer s, long idx)
            {
                isSeeking = false;
                InitRenderTexture();
            };
        }

        /// <summary>
        /// Polls each frame until a render texture exists, so it is built even when the video size
        /// becomes known without a frame event.
        /// </summary>
        public void Update()
        {
            if (null == targetTexture && videoPlayer != null)
            {
                InitRenderTexture();
            }
        }

        public void Dispose()
        {
            HotLog.LogTrack("UnityVideoPlayer", "Dispose");
            loader?.onSizeChanged.Remove(HandleSizeChanged);
            if (videoPlayer != null)
            {
                // The component is handed back to the manager rather than destroyed; renderTexture
                // is released below.
                VideoPlayerManager.ReleaseVideoPlayer(videoPlayer);
                videoPlayer = null;
            }
            // Release frees the texture's GPU memory and Destroy removes the texture object.
            if (null != renderTexture)
            {
                renderTexture.Release();
                GameObject.Destroy(renderTexture);
                renderTexture = null;
            }
        }

        /// <summary>
        /// Starts preparation; if the component already reports prepared right after the call,
        /// OnPlayPrepared is raised directly here.
        /// </summary>
        public void Prepare()
        {
            if (videoPlayer != null)
            {
                videoPlayer.Prepare();
                if (videoPlayer.isPrepared)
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
                IVideoPlayer.CurrentVideoPlayer = this;
            }
        }

        /// <summary>
        /// Tracks the pause with the component's url before pausing; this overload marks it as not
        /// automatic.
        /// </summary>
        public void Pause()
        {
            if (videoPlayer != null)
            {
                var courseP = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseP != null && courseP.LearningProxy != null)
                {
                    courseP.LearningProxy.TrackClassVideoPause(time, playbackSpeed, length, videoPlayer.url, false);
                }
                videoPlayer.Pause();
            }
        }

        public void Pause(bool isAuto)
        {
            if (videoPlayer != null)
            {
                var courseP = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseP != null && courseP.LearningProxy != null)
                {
                    courseP.LearningProxy.TrackClassVideoPause(time, playbackSpeed, length, videoPlayer.url, isAuto);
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
        /// Creates a new GameObject under the manager's transform with a VideoPlayer that plays
        /// from a URL, renders into a RenderTexture and fits the picture inside it; it does not
        /// play on awake, waits for the first frame and skips frames when playback falls behind.
        /// </summary>
        public static VideoPlayer GetVideoPlayer()
        {
            GameObject videoObj = new GameObject("VideoPlayer");
            videoObj.transform.SetParent(VideoPlayerManager.Instance.transform);

            VideoPlayer player = videoObj.AddComponent<UnityEngine.Video.VideoPlayer>();
            player.source = UnityEngine.Video.VideoSource.Url;
            player.playOnAwake = false;
            player.waitForFirstFrame = true;
            player.isLooping = false;
            player.skipOnDrop = true;
            player.renderMode = UnityEngine.Video.VideoRenderMode.RenderTexture;
            player.aspectRatio = UnityEngine.Video.VideoAspectRatio.FitInside;
            return player;
        }

        /// <summary>
        /// When the loader becomes more than twice as tall as the render texture, clearing the
        /// target lets InitRenderTexture build a larger one, still capped by its maximum height.
        /// For a 720-high texture, a 1500-high loader gives 2.08 and triggers a rebuild; a
        /// 1400-high loader gives 1.94 and does not.
        /// </summary>
        void HandleSizeChanged()
        {
            if (!useLoaderSize)
                return;

            if (null != targetTexture && loader.height > 0 && targetTexture.height > 0)
            {
                if (loader.height / targetTexture.height > 2)
                {
                    videoPlayer.targetTexture = null;
                    InitRenderTexture();
                }
            }
            UpdateLoaderScaleType();
        }

        /// <summary>
        /// Same fill choice as in the AVPro player: ScaleMatchWidth when the video's
        /// width-to-height ratio exceeds the loader's, otherwise ScaleMatchHeight.
        /// </summary>
        void UpdateLoaderScaleType()
        {
            if (!useLoaderSize)
                return;
            if (targetTexture != null)
            {
                float video_bl = (float)targetTexture.width / targetTexture.height;
                float loader_bl = loader.width / loader.height;
                if (video_bl > loader_bl)
                {
                    loader.fill = FillType.ScaleMatchWidth;
                }
                else
                {
                    loader.fill = FillType.ScaleMatchHeight;
                }
            }
        }

        /// <summary>
        /// Returns early while a texture exists or while the video size is not yet known.
        /// </summary>
        void InitRenderTexture()
        {
            if (null != targetTexture)
                return;

            if (videoPlayer.width <= 0 || videoPlayer.height == 0)
                return;
            // Height is capped at 720 on screens shorter than 1080 pixels and at 1080 otherwise,
            // and it comes from the loader when useLoaderSize is set. Width keeps the video's
            // aspect ratio and is computed in long arithmetic before the cast. Example: on a
            // 900-pixel screen without useLoaderSize, height is min(1080, 720) = 720, and a
            // 1920x1080 video gives width 720*1920/1080 = 1280; a low-memory iPhone then halves
            // this to 640x360.
            var maxHeight = Screen.height < 1080 ? 720 : 1080;
            var height = 1080;
            if (useLoaderSize)
            {
                height = (int)loader.height;
            }

            height = Mathf.Min(height, maxHeight);
            int width = (int)(height * (long)videoPlayer.width / (long)videoPlayer.height);

            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && DeviceInfo.LowMemoryDevice)
            {
                width /= 2;
                height /= 2;
            }

            // Any earlier texture is freed before its replacement is made, as happens after
            // HandleSizeChanged clears the target.
            if (null != renderTexture)
            {
                renderTexture.Release();
                GameObject.Destroy(renderTexture);
                renderTexture = null;
            }

            renderTexture = new RenderTexture(width, height, 0);
            videoPlayer.targetTexture = renderTexture;
            // The loader now shows the new texture, which the component renders into.
            loader.texture = new NTexture(videoPlayer.targetTexture);

            UpdateLoaderScaleType();
        }
    }
}
