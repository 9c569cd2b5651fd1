/*
 * Puts one shared VLCMediaPlayer behind the IVideoPlayer interface and shows its texture in a
 * FairyGUI loader. The shared player is created on first use, at 1280x720 on low-memory devices
 * and 1920x1080 otherwise. The constructor hooks the player's events to private handlers that
 * raise this object's callbacks, and Dispose unhooks them and stops playback. Volume from the app
 * passes through a piecewise-linear correction table before it reaches VLC. Pause remembers the
 * current time so Play can seek back to it when speed is above 1, and each pause is reported to
 * the course learning proxy when one is registered.
 */
using System;
using System.IO;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using UnityEngine;
using UnityEngine.Rendering;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    // VLC 专用视频播放器
    public class VLCVideoPlayer : IVideoPlayer
    {
        private const string TAG = "[VLCVideoPlayer]";

        private const string TAG_COST = "[VLCProfiler]";

        #region 静态音量补偿配置 (映射: 应用音量 -> VLC 实际输出)
        
        /// <summary>
        /// One point on the volume correction curve. The value entries must stay in descending
        /// order, because GetErrorConfig scans the table from its last element upward.
        /// </summary>
        [Serializable]
        private class VolumeErrorConfig
        {
            public float value; // Key: 应用音量 (0~1)
            public float error; // 校正增益 (增加或减少)
        }

        // 显性配置表，修改此处即可校准音量曲线
        private static readonly VolumeErrorConfig[] VOLUME_ERRORS = 
        {
            new VolumeErrorConfig { value = 1.0f, error = 0.0f },
            new VolumeErrorConfig { value = 0.9f, error = 0.0f },
            new VolumeErrorConfig { value = 0.8f, error = 0.0f },
            new VolumeErrorConfig { value = 0.7f, error = 0.0f },
            new VolumeErrorConfig { value = 0.6f, error = 0.0f },
            new VolumeErrorConfig { value = 0.5f, error = 0.35f },
            new VolumeErrorConfig { value = 0.4f, error = 0.35f },
            new VolumeErrorConfig { value = 0.3f, error = 0.35f },
            new VolumeErrorConfig { value = 0.2f, error = 0.35f },
            new VolumeErrorConfig { value = 0.1f, error = 0.35f },
            new VolumeErrorConfig { value = 0.0f, error = 0.0f }
        };
        #endregion

        public string Type => "VLCVideoPlayer";

        public float time
        {
            get => _videoPlayer != null ? _videoPlayer.time : 0f;
            // Setting a position clears the remembered pause time, so a later Play at high speed
            // does not jump back to the old pause point.
            set { if (_videoPlayer != null) { _videoPlayer.time = value; _pauseTime = -1; } }
        }

        public float length => _videoPlayer != null ? _videoPlayer.length : 0f;

        public float volume
        {
            // Returns the uncorrected app value, not the corrected value sent to VLC.
            get => _appvolume;
            set
            {
                _appvolume = value;
                if (_videoPlayer != null)
                    _videoPlayer.volume = AppVolume2VLC(_appvolume);
            }
        }

        public bool isPrepared => _videoPlayer != null && _videoPlayer.isPrepared;

        public string url
        {
            get => _url;
            set
            {
                // With no player, the assignment is dropped and _url keeps its old value.
                if (_videoPlayer != null)
                {
                    _url = value;
                    string rurl = VideoPlayerType.ConvertHttpsToHttp(value);
                    // An existing local path takes priority over the converted web address and
                    // gets the file protocol prefix.
                    if (File.Exists(value))
                        rurl = ResourceModule.FileProtocol + value;
                    _videoPlayer.url = rurl;
                }
            }
        }

        public float playbackSpeed
        {
            get => _videoPlayer != null ? (float)_videoPlayer.rate : 0f;
            set { if (_videoPlayer != null) _videoPlayer.rate = value; }
        }

        public UnityEngine.Texture targetTexture => _videoPlayer != null ? _videoPlayer.texture : null;

        public bool IsPlaying => _videoPlayer != null && _videoPlayer.isPlaying;
        public bool IsPaused => _videoPlayer != null && _videoPlayer.isPaused;

        public bool IsLooping
        {
            get => _videoPlayer != null && _videoPlayer.isLooping;
            set { if (_videoPlayer != null) _videoPlayer.isLooping = value; }
        }

        public bool IsSeeking => _videoPlayer != null && _videoPlayer.isSeeking;

        public Action OnStarted { get; set; }
        public Action OnPlayPrepared { get; set; }
        public Action OnComplete { get; set; }
        public Action<string, bool> OnErrorReceived { get; set; }
        public Action OnSeekEnd { get; set; }

        private static VLCMediaPlayer _inst;

        /// <summary>
        /// Every VLCVideoPlayer gets this same instance, so position, rate, looping and texture are
        /// shared between them.
        /// </summary>
        private static VLCMediaPlayer inst
        {
            get
            {
                if (_inst == null)
                {
                    if (DeviceInfo.LowMemoryDevice)
                    {
                        _inst = new VLCMediaPlayer(1280, 720);
                    }
                    else
                    {
                        _inst = new VLCMediaPlayer(1920, 1080);
                    }
                }
                return _inst;
            }
        }

        private GLoader _panel;
        private VLCMediaPlayer _videoPlayer;
        private float _pauseTime;
        private float _appvolume;
        private string _url;

        #region 事件处理
        private void HandleCompleted()
        {
            OnComplete?.Invoke();
        }

        private void HandlePrepared()
        {
            OnPlayPrepared?.Invoke();
        }

        private void HandleStarted()
        {
            OnStarted?.Invoke();
        }

        private void HandleErrorReceived(VLCMediaPlayer s, string error)
        {
            OnErrorReceived?.Invoke(error, false);
        }
        private void HandleSeekCompleted()
        {
            OnSeekEnd?.Invoke();
        }
        #endregion

        /// <summary>
        /// If any step throws, _videoPlayer is set to null, and every member then does nothing or
        /// returns defaults. Handlers added to the shared player stay attached until Dispose
        /// removes them.
        /// </summary>
        public VLCVideoPlayer(GLoader loader)
        {
            try
            {
                HotLog.LogTrack(TAG, $"VLCVideoPlayer constructor");
                _panel = loader;
                _videoPlayer = inst;
                _videoPlayer.rate = 1f;
                _videoPlayer.isLooping = false;
                // 绑定事件
                _videoPlayer.completed += HandleCompleted;
                _videoPlayer.prepareCompleted += HandlePrepared;
                _videoPlayer.started += HandleStarted;
                _videoPlayer.errorReceived += HandleErrorReceived;
                _videoPlayer.seekCompleted += HandleSeekCompleted;
                volume = 1f;

                _panel.texture = new NTexture(_videoPlayer.texture);
                // The texture belongs to the VLC player, so the loader must not destroy it.
                _panel.texture.destroyMethod = DestroyMethod.None;

                loader.SetPivot(0.5f, 0.5f);
                // Pivot (0.5, 0.5) makes the negative Y scale flip the image in place instead of
                // moving it off its anchor.
                loader.SetScale(1f, _videoPlayer.RequiresFlipY() ? -1f : 1f);
            }
            catch (Exception ex)
            {
                _videoPlayer = null;
                Debug.LogError("[VLCVideoPlayer]VLCVideoPlayer error=" + ex);
            }
            // Subscribed even when construction failed, so Quit always runs Dispose.
            UnityEngine.Application.quitting += Quit;
        }

        void Quit()
        {
            // Clears the shared instance first, so any player requested afterwards is newly
            // created.
            _inst = null;
            Dispose();
        }

        public void Pause()
        {
            if (VeryFacade.Instance.RetrieveProxy("CourseProxy") is CourseProxy proxy && proxy.LearningProxy != null)
            {
                proxy.LearningProxy.TrackClassVideoPause((float)time, (float)playbackSpeed, (float)length, url, false);
            }
            if (_videoPlayer != null)
            {
                // Play reads this value back when resuming at a speed above 1.
                _pauseTime = _videoPlayer.time;
                _videoPlayer.Pause();
            }
        }

        public void Pause(bool isAuto)
        {
            if (VeryFacade.Instance.RetrieveProxy("CourseProxy") is CourseProxy proxy && proxy.LearningProxy != null)
            {
                proxy.LearningProxy.TrackClassVideoPause((float)time, (float)playbackSpeed, (float)length, url, isAuto);
            }
            if (_videoPlayer != null)
            {
                _pauseTime = _videoPlayer.time;
                _videoPlayer.Pause();
            }
        }

        public void Play()
        {
            if (_videoPlayer != null)
            {
                _videoPlayer.Play();
                // 倍播情况下，Resume无法通过 time 赋值来继续
                if (playbackSpeed > 1 && _pauseTime > 0)
                {
                    _videoPlayer.time = _pauseTime;
                    _pauseTime = -1;
                }
            }
            // This becomes the current player even when _videoPlayer is null.
            IVideoPlayer.CurrentVideoPlayer = this;
        }

        public void Prepare()
        {
            _videoPlayer?.Prepare();
        }

        public void Stop()
        {
            _videoPlayer?.Stop();
        }

        public void Update()
        {
            _videoPlayer?.Update();
        }

        public void Dispose()
        {
            UnityEngine.Application.quitting -= Quit;
            
            if (_videoPlayer != null)
            {
                // 清理事件
                _videoPlayer.completed -= HandleCompleted;
                _videoPlayer.prepareCompleted -= HandlePrepared;
                _videoPlayer.started -= HandleStarted;
                _videoPlayer.errorReceived -= HandleErrorReceived;
                _videoPlayer.seekCompleted -= HandleSeekCompleted;

                // This stops the shared player, which also halts any other instance that uses it.
                _videoPlayer.Stop();
                _videoPlayer = null;
            }
        }

        /// <summary>
        /// Adds a linearly interpolated error between the two table points around volume. For 0.55,
        /// the points are 0.5 (error 0.35) and 0.6 (error 0). sample = 0.5, errorVal = 0.175, and
        /// the result is 0.725. For 0.05, the result is 0.05 + 0.175 = 0.225.
        /// </summary>
        private float AppVolume2VLC(float volume)
        {
            var (low, high) = GetErrorConfig(volume);
            float reserve = high.value - low.value;
            float result = volume;

            // Zero width means volume is at or below 0, or above 1, where both points are the same
            // entry. The volume is then returned unchanged, so 0 stays silent.
            if (!Mathf.Approximately(reserve, 0f))
            {
                float sample = (volume - low.value) / (high.value - low.value);
                float errorVal = low.error + sample * (high.error - low.error);
                result = volume + errorVal;
            }
            return result;
        }

        /// <summary>
        /// Walks the table from its smallest value (0.0) upward and stops at the first entry not
        /// less than volume. That entry is high and the one before it is low. An exact match such
        /// as 0.3 gives low 0.2 and high 0.3, so the result is 0.3 + 0.35 = 0.65.
        /// </summary>
        private (VolumeErrorConfig low, VolumeErrorConfig high) GetErrorConfig(float volume)
        {
            VolumeErrorConfig low = VOLUME_ERRORS[VOLUME_ERRORS.Length - 1];
            VolumeErrorConfig high = VOLUME_ERRORS[VOLUME_ERRORS.Length - 1];
            for (var i = VOLUME_ERRORS.Length - 1; i >= 0; i--)
            {
                high = VOLUME_ERRORS[i];
                if (volume <= high.value) break;
                low = high;
            }
            return (low, high);
        }
    }
}
