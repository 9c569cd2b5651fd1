/*
 * Chooses, persists and builds the video player backend, and rewrites stream URLs onto a chosen
 * delivery line. The backend, quality and line index live in player preferences, and changing them
 * fires static Action callbacks. Until SetVideoLines fills videoLines from an incoming URL,
 * ApplyVideoLine returns URLs unchanged; after that it rewrites only URLs whose scheme-and-host
 * prefix matches a listed line. GetPlayer resolves the backend from the stored setting and records
 * the created player in IVideoPlayer.CurrentVideoPlayer.
 */
using System;
using System.Text.RegularExpressions;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class VideoPlayerType
    {
        public const string UnityVideoPlayer = "UnityVideoPlayer";
        public const string AVProVideoPlayer = "AVProVideoPlayer";
        public const string VLCVideoPlayer = "VLCVideoPlayer";

        public const string VideoPlayerKey = "VideoPlayer1";

        public static bool ReplaceHttpsWithHttp = false;

        public static string ConvertHttpsToHttp(string url)
        {
            if (ReplaceHttpsWithHttp)
            {
                return url.Replace("https://", "http://");
            }
            return url;
        }

        /// <summary>
        /// 显示名称，仅供展示
        /// </summary>
        public static readonly string[] Names = new string[]
        {
            "播放模式1",
            "播放模式2",
            "播放模式3"
        };

        /// <summary>
        /// 当前播放模式显示名称
        /// </summary>
        public static string CurrentName => Names[Math.Clamp((int)VideoPlayer, 0, Names.Length - 1)];

        /// <summary>
        /// 当前播放模式
        /// </summary>
        public static VideoPlayers VideoPlayer
        {
            // With no stored key the default is VLC. A stored int is clamped to 0..2 before the
            // cast, so out-of-range values land on the nearest end. Under compatible startup AVPro
            // is reported as Unity, but the stored value stays AVPro.
            get
            {
                VideoPlayers videoPlayer = VideoPlayers.AVPro;
                if (!PlayerPrefs.HasKey(VideoPlayerKey))
                {
                    videoPlayer = VideoPlayers.VLC;
                }
                else
                {
                    var value = PlayerPrefs.GetInt(VideoPlayerKey, -1);
                    videoPlayer = (VideoPlayers)Mathf.Clamp(value, 0, 2);
                }

                //兼容性启动时AVPro强制改为Unity
                if (VeryFS.Framework.App.DeviceInfo.IsCompatibleStarup && videoPlayer == VideoPlayers.AVPro)
                {
                    videoPlayer = VideoPlayers.Unity;
                }

                return videoPlayer;
            }

            set
            {
                // Old and new are both read through the getter, so the comparison is between
                // effective players. For example, under compatible startup, going from Unity to a
                // stored AVPro reads Unity both times and fires no callback or tracking.
                var oldPlayer = VideoPlayer;
                PlayerPrefs.SetInt(VideoPlayerKey, (int)value);
                PlayerPrefs.Save();
                if (oldPlayer != VideoPlayer)
                {
                    OnPlayerTypeChanged?.Invoke();
                    var proxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    if (proxy != null)
                    {
                        // The remark uses the requested value, which can differ from the effective
                        // player read back above.
                        var remark = $"{oldPlayer}_to_{value}";
                        WebAPI.Instance.TrackU3D(proxy.BuildTrackU3DData("u3d_video_changetype", remark, 0));
                    }
                }
            }
        }


        #region 视频清晰度

        public static System.Action OnQualityChanged;

        public static int VideoQuality
        {
            get
            {
                // The default is 1, or 2 on low-memory devices. A stored value wins only when it
                // is within 0..2; a stored 5 becomes 1, even on a low-memory device.
                int quality = 1;
                if (VeryFS.Framework.App.DeviceInfo.LowMemoryDevice) quality = 2;
                if (VeryFS.Framework.Utility.UtilityHelper.HasKey("VideoQuality"))
                {
                    quality = VeryFS.Framework.Utility.UtilityHelper.GetInt("VideoQuality");
                    if (quality > 2 || quality < 0)
                        quality = 1;
                }
                return quality;
            }
            set
            {
                // The value is stored without a range check; the getter maps out-of-range values
                // to 1. Listeners fire on every set, even when the value is unchanged.
                VeryFS.Framework.Utility.UtilityHelper.SetInt("VideoQuality", value);
                OnQualityChanged?.Invoke();
            }
        }
        #endregion

        #region 推流线路

        public static System.Action OnLineChanged;
        public const string VideoLineKey = "VideoLine";

        /// <summary>
        /// One selectable line. Its replace field holds the scheme-and-host prefix that Apply
        /// writes into a URL in place of the URL's own prefix.
        /// </summary>
        public class VideoLine
        {
            public int id;
            public string name;
            /// <summary>
            /// 要去掉的URL头部HOST(http(s)://......)
            /// </summary>
            public string replace;

            public string Apply(string raw)
            {
                if (string.IsNullOrEmpty(replace))
                {
                    return raw;
                }

                string pattern = @"^(?:[^:/?#]+://)?[^/?#]*";
                Match match = Regex.Match(raw, pattern);
                if (match.Success)
                {
                    return raw.Replace(match.Value, replace);
                }
                else
                {
                    return raw.Replace(defulatVideoLines[0].replace, replace);
                }
            }
        }

        /// <summary>
        /// This list is empty until SetVideoLines runs, so until then IsUrlInLineSelector returns
        /// false and ApplyVideoLine passes URLs through.
        /// </summary>
        public static System.Collections.Generic.List<VideoLine> videoLines = new System.Collections.Generic.List<VideoLine>();

        /// <summary>
        /// 默认线路
        /// </summary>
        public static System.Collections.Generic.List<VideoLine> defulatVideoLines = new System.Collections.Generic.List<VideoLine>()
        {
            new VideoLine(){id = 0, replace = "https://cdn-line-a.example", name = "线路1"},
            new VideoLine(){id = 1, replace = "https://cdn-line-b.example", name = "线路2"},
        };

        /// <summary>
        /// The index is persisted as is, with no bounds check. ApplyVideoLine and ChangeLine clamp
        /// it to the current list when they read it.
        /// </summary>
        public static int selectedLineIndex
        {
            get
            {
                return PlayerPrefs.GetInt(VideoLineKey, 0);
            }
            set
            {
                PlayerPrefs.SetInt(VideoLineKey, value);
            }
        }

        public static void SetVideoLines(string rawUrl)
        {
            // The list is reset to the two defaults first, and a dynamic list needs at least two
            // domains, so the list always ends with at least two entries.
            videoLines.Clear();
            videoLines.AddRange(defulatVideoLines);
            if (MultiCdnMgr.Instance.Enable)
            {
                // The URL is parsed only when multi-CDN is enabled. The Uri constructor throws on
                // a relative or malformed URL.
                var uri = new Uri(rawUrl);
                string raw_host = uri.Host;
                var config = MultiCdnMgr.Instance.CdnConfigs;
                foreach (var item in config)
                {
                    // The first config whose domains include this host and list at least two
                    // entries replaces the defaults with one https line per domain, named from 1
                    // upward. A matching config with a single domain is skipped, and the search
                    // goes on.
                    if (item.domains.Contains(raw_host))
                    {
                        if (item.domains.Count >= 2) //至少两条以上可选线路才用动态配置
                        {
                            videoLines.Clear();
                            for (int i = 0; i < item.domains.Count; i++)
                            {
                                VideoLine line = new VideoLine()
                                {
                                    id = i,
                                    name = $"线路{i + 1}",
                                    replace = Uri.UriSchemeHttps + "://" + item.domains[i]
                                };
                                videoLines.Add(line);
                            }
                            break;
                        }
                    }
                }
            }
        }

        public static void RestoreLine()
        {
            // Only the stored index is reset. The videoLines list is left as it is, and no
            // listeners are notified.
            selectedLineIndex = 0;
            Debug.Log("[VideoPlayerType]Restore video line!");
        }

        public static void ChangeLine(int lineIndex)
        {
            var oldIndex = selectedLineIndex;
            // The index is stored and listeners are notified before tracking, whether or not
            // multi-CDN is enabled.
            selectedLineIndex = lineIndex;
            OnLineChanged?.Invoke();
            if (MultiCdnMgr.Instance.Enable)
            {
                //跟踪线路切换，用作优化和线路可用性分析
                int newLineId = Mathf.Clamp(selectedLineIndex, 0, videoLines.Count - 1);
                int oldLineId = Mathf.Clamp(oldIndex, 0, videoLines.Count - 1);
                string newLine = videoLines[newLineId].replace;
                string oldLine = videoLines[oldLineId].replace;
                if (!string.IsNullOrEmpty(oldLine) && oldLine != newLine)
                {
                    MultiCdnMgr.Instance.TrackMultiCdn(true, string.Empty, oldLine, newLine);
                }
            }
            Debug.Log($"[VideoPlayerType]Change video line to {lineIndex}");
        }

        /// <summary>
        /// 应用线路
        /// </summary>
        /// <returns></returns>
        public static string ApplyVideoLine(string raw)
        {
            // A URL whose scheme-and-host prefix is not one of the current lines comes back
            // unchanged, so only streams already on a known line are redirected.
            if (!IsUrlInLineSelector(raw))
                return raw;

            int lineIndex = Mathf.Clamp(selectedLineIndex, 0, videoLines.Count - 1);
            var line = videoLines[lineIndex];
            return line.Apply(raw);
        }

        /// <summary>
        /// 应用线路
        /// </summary>
        /// <param name="line"></param>
        /// <param name="raw"></param>
        /// <returns></returns>
        public static string ApplyVideoLine(int line, string raw)
        {
            if (!IsUrlInLineSelector(raw))
                return raw;

            // Unlike the overload above, this one does not clamp the index: an out-of-range index
            // returns the URL unchanged.
            if (line >= 0 && line < videoLines.Count)
            {
                var target = videoLines[line];
                return target.Apply(raw);
            }
            return raw;
        }

        static bool IsUrlInLineSelector(string url)
        {
            // This uses the same prefix pattern as VideoLine.Apply. The comparison is exact, so an
            // http prefix never matches an https line.
            string pattern = @"^(?:[^:/?#]+://)?[^/?#]*";
            Match match = Regex.Match(url, pattern);
            if (match.Success)
            {
                foreach (var line in videoLines)
                {
                    if (line.replace == match.Value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        public static bool IsValidVideoPlayerType(string type)
        {
            // Only these two names pass; VLCVideoPlayer is not accepted here.
            return type == VideoPlayerType.UnityVideoPlayer
            || type == VideoPlayerType.AVProVideoPlayer;
        }

        public static System.Action OnPlayerTypeChanged;
        static IVideoPlayer GetPlayer(VideoPlayers type, GLoader _loader, bool useLoaderSize = false)
        {
            UnityEngine.Debug.Log($"GetPlayer type={type.ToString()}, loader fill={_loader.fill.ToString()}");
            IVideoPlayer player = null;
            // Every player built here gets a loader set to Scale fill. VLC fast seek follows the
            // streaming flag whichever backend is chosen.
            _loader.fill = FillType.Scale;
            VeryFS.Framework.App.VLCMediaPlayer.FastSeek = Dravilix.Morton3D.Player.MortonPlayer.EnableVideoStreaming;
            switch (type)
            {
                case VideoPlayers.AVPro:
                    {
                        //MacOS下AVPro播放报错找不到文件；增加本机版本过滤，保证小于10.14.4的情况下直接使用Unity播放器
                        if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer || UnityEngine.Application.platform == RuntimePlatform.OSXEditor)
                        {
                            var macxOS = SystemInfo.operatingSystem;
                            // The first nine characters of the OS string are dropped and the rest
                            // is split on dots. Only a three-part version is checked, so a
                            // two-part version goes straight to AVPro.
                            macxOS = macxOS.Substring(9);
                            var arr = macxOS.Split('.');
                            Debug.LogFormat("MacOX version = {0}", macxOS);
                            if (arr.Length == 3)
                            {
                                int major = 0;
                                int.TryParse(arr[0], out major);
                                int minor = 0;
                                int.TryParse(arr[1], out minor);
                                int patch = 0;
                                int.TryParse(arr[2], out patch);
                                if (major > 0)
                                {
                                    // The version is packed as major*1000000 + minor*1000 + patch.
                                    // For example, 10.13.6 gives 10013006, which is below
                                    // 10014014, so the Unity player is used with useLoaderSize
                                    // forced to false. 10.15.7 gives 10015007 and falls through to
                                    // AVPro.
                                    var diff = major * 1000000 + minor * 1000 + patch;
                                    if (diff < 10014014)
                                    {
                                        Debug.Log("MacOX version 低于10.14.4");
                                        player = new UnityVideoPlayer(_loader, false);
                                        return player;
                                    }
                                }
                            }
                        }
                        player = new AVProVideoPlayer(_loader, useLoaderSize);
                    }
                    break;

                case VideoPlayers.Unity:
                    player = new UnityVideoPlayer(_loader, useLoaderSize);
                    break;

                // VLC and any other value build the VLC player.
                default:
                    player = new VLCVideoPlayer(_loader);
                    break;
            }
            return player;
        }

        /// <summary>
        /// 获取视频播放对象
        /// </summary>
        /// <param name="_loader"></param>
        /// <param name="useLoaderSize"></param>
        /// <returns></returns>
        public static IVideoPlayer GetPlayer(GLoader _loader, bool useLoaderSize = false, VideoPlayers playerType = VideoPlayers.Default)
        {
            // Default means the stored setting, which already includes the compatible-startup swap
            // from AVPro to Unity.
            if (playerType == VideoPlayers.Default)
            {
                playerType = VideoPlayer;
            }

            //VLC库在线程中初始化的时候不会移除侧边栏选项 切换为兼容模式
            if (playerType == VideoPlayers.VLC && VeryFS.Framework.App.PluginVLC.onThreading)
            {
                UnityEngine.Debug.Log($"[PluginVLC]library is initializing on thread!");
                playerType = VideoPlayers.AVPro;
            }

            // The new player is also kept as the shared current player. The previous player is not
            // disposed here.
            IVideoPlayer.CurrentVideoPlayer = GetPlayer(playerType, _loader, useLoaderSize);
            return IVideoPlayer.CurrentVideoPlayer;
        }
    }

    /// <summary>
    /// This is the common surface of the Unity, AVPro and VLC player wrappers that GetPlayer
    /// returns. Callers drive it through Prepare, Play, Pause and Stop, and call Dispose when done.
    /// </summary>
    public interface IVideoPlayer
    {

        string Type { get; }

        float time { get; set; }

        float length { get; }

        float volume { get; set; }

        bool isPrepared { get; }

        string url { get; set; }

        float playbackSpeed { get; set; }

        Texture targetTexture { get; }
        
        System.Action OnStarted { get; set; }

        System.Action OnPlayPrepared { get; set; }

        System.Action OnComplete { get; set; }

        System.Action<string, bool> OnErrorReceived { get; set; }

        System.Action OnSeekEnd { get; set; }

        bool IsPlaying { get; }

        bool IsPaused { get; }

        bool IsLooping { get; set; }

        bool IsSeeking { get; }

        void Prepare();

        void Play();

        void Pause();

        void Pause(bool isAuto);

        void Stop();

        void Update();

        void Dispose();

        /// <summary>
        /// A static slot on the interface, which the public GetPlayer overwrites on every call.
        /// </summary>
        public static IVideoPlayer CurrentVideoPlayer { get; set; }
    }
}
