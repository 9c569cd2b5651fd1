/*
 * Diagnoses video playback trouble from a set of detectors and reacts to it. Update runs every
 * detector each frame and clears the current event once its condition has gone. While no tooltip
 * is showing, it runs Execute every half second to classify trouble in priority order: no network,
 * black screen, then a low video rate, split by the current line's ping and the engine frame rate.
 * FireTroubleEvent reports each new event once, sending tracking data and showing a tooltip, and
 * Apply acts on the last event by switching the player or the line.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class VideoTroubleReporter
    {
        /// <summary>
        /// Shared by all instances; it gates the tooltip's view updates and Apply.
        /// </summary>
        public static bool EnableTips;
        private const string TAG = "[VideoTroubleReporter]";

        private const float INTERVAL_TIME = 0.5f;

        public const int VIDEO_FPS_THRESHOLD = 60;
        /// <summary>
        /// Average ping in milliseconds at or above which the current line counts as bad.
        /// </summary>
        private const int BAD_NET_THRESHOLD = 800;
        private const int RENDER_FPS_THRESHOLD = 20;

        private AppProxy _appProxy;
        private CourseProxy _courseProxy;

        //建议使用的VideoPlayer
        protected int _suggestPlayer;

        /// <summary>
        /// Set to None by Reset. FireTroubleEvent ignores a repeat of the same event, so each event
        /// is tracked and shown once until it changes.
        /// </summary>
        private TroubleEvent lastEvent;

        private BlackScreenDetector blackDetector;
        private VideoFpsDetector videoFpsDetector;
        private RenderFpsDetector renderFpsDetector;
        private LineDetector currentLineDetector;
        /// <summary>
        /// Set by Execute when the current line is slow, and read by Apply to switch lines.
        /// </summary>
        private LineDetector nextLineDetector;
        /// <summary>
        /// Holds every detector, including the line detectors, whose position in lineDetectors
        /// equals their line index.
        /// </summary>
        private List<VideoTroubleDetector> detectors = new List<VideoTroubleDetector>();
        private List<LineDetector> lineDetectors = new List<LineDetector>();

        private int scene;
        private string url;

        private Tooltip tooltip;

        private float elapsedTime;
        public Tooltip Tooltip => tooltip;

        public VideoTroubleReporter(int scene)
        {
            this.scene = scene;
            tooltip = new Tooltip();

            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

            detectors.Add(blackDetector = new BlackScreenDetector());
            detectors.Add(videoFpsDetector = new VideoFpsDetector());
            detectors.Add(renderFpsDetector = new RenderFpsDetector());
            for (int i = 0; i < VideoPlayerType.videoLines.Count; i++)
            {
                VideoPlayerType.VideoLine line = VideoPlayerType.videoLines[i];
                LineDetector detector = new LineDetector(i, line.name);
                detectors.Add(detector);
                lineDetectors.Add(detector);
            }

            // selectedLineIndex must index an existing line, or this lookup throws.
            currentLineDetector = lineDetectors[VideoPlayerType.selectedLineIndex];
        }

        public void ChangeUrl(string url)
        {
            this.url = url;
            for (int i = 0; i < lineDetectors.Count; i++)
            {
                lineDetectors[i].ChangeUrl(url);
            }

            // Resetting after a URL change drops pings and rates measured against the old address.
            Reset();
        }

        public void Dispose()
        {
            foreach (VideoTroubleDetector detector in detectors)
            {
                detector.Dispose();
            }

            detectors.Clear();
            // Reset looks up lineDetectors, so it throws if called after this.
            lineDetectors.Clear();
        }

        public void Reset()
        {
            if (lastEvent != TroubleEvent.None)
            {
                Debug.Log($"{TAG}Reset from {lastEvent}");
            }
            
            foreach (VideoTroubleDetector detector in detectors)
            {
                detector.Reset();
            }

            elapsedTime = 0.0f;
            lastEvent = TroubleEvent.None;
            tooltip.Hide();
            // Read again because Apply may have changed the selected line.
            currentLineDetector = lineDetectors[VideoPlayerType.selectedLineIndex];
        }

        //应用建议的方案
        public void Apply()
        {
            if (!EnableTips) return;
            Debug.Log($"{TAG}Apply from {lastEvent}");
            if (lastEvent == TroubleEvent.BlackScreen)
            {
                VideoPlayerType.VideoPlayer = (VideoPlayers) _suggestPlayer;
            }
            else if (lastEvent == TroubleEvent.CurrentNetBad)
            {
                if (nextLineDetector != null)
                {
                    VideoPlayerType.ChangeLine(nextLineDetector.line);
                }
            }
        }

        public void Update(IVideoPlayer player, float deltaTime)
        {
            foreach (VideoTroubleDetector detector in detectors)
            {
                detector.Detect(player, deltaTime);
            }

            //网络又连上了，自动恢复
            if (lastEvent == TroubleEvent.NetNotReachable)
            {
                if (UnityEngine.Application.internetReachability != NetworkReachability.NotReachable)
                {
                    Debug.Log($"{TAG}Auto recover from {lastEvent}, because UApplication.internetReachability=={UnityEngine.Application.internetReachability}");
                    Reset();
                }
            }
            //帧率恢复了，自动恢复
            else if (lastEvent >= TroubleEvent.CurrentNetBad && lastEvent <= TroubleEvent.UnknownVideoFPSLow)
            {
                if (videoFpsDetector.fps >= 95)
                {
                    Debug.Log($"{TAG}Auto recover from {lastEvent}, because videoFps recovered to {videoFpsDetector.fps}");
                    Reset();
                }
            }
            else if (lastEvent == TroubleEvent.BlackScreen)
            {
                if (!blackDetector.Result)
                {
                    Debug.Log($"{TAG}Auto recover from {lastEvent}, because black screen is disappeared");
                    Reset();
                }
            }

            tooltip.Update(deltaTime);
            // New trouble is evaluated only while no tooltip is showing, so an open hint holds the
            // current event in place.
            if (!tooltip.isShowing)
            {
                if (lastEvent == TroubleEvent.CurrentNetBad)
                {
                    // Once the CurrentNetBad countdown ends or the hint is hidden, playback
                    // switches to the suggested line without user action, provided EnableTips is
                    // on.
                    Apply();
                }

                elapsedTime += deltaTime;
                if (elapsedTime >= INTERVAL_TIME)
                {
                    elapsedTime = 0.0f;

                    Execute();
                }
            }
        }

        private void Execute()
        {
            // Checks run in priority order and fire at most one event; when no condition holds,
            // nothing fires and the last event stays.
            if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
            {
                FireTroubleEvent(TroubleEvent.NetNotReachable, "网络无法访问，请检查网络", "");
            }
            else if (blackDetector.Result)
            {
                _suggestPlayer = SuggestVideoPlayer((int) VideoPlayerType.VideoPlayer);
                string name = VideoPlayerType.Names[this._suggestPlayer];
                FireTroubleEvent(TroubleEvent.BlackScreen, "播放出现黑屏？尝试切换到", name);
            }
            else if (videoFpsDetector.LowFPS)
            {
                // An average of 0 means no probe has completed yet, and it is treated as bad, just
                // like 800 ms or more.
                if (currentLineDetector.avgPing == 0 || currentLineDetector.avgPing >= BAD_NET_THRESHOLD)
                {
                    nextLineDetector = ChooseLine(currentLineDetector);
                    if (null == nextLineDetector)
                    {
                        FireTroubleEvent(TroubleEvent.AllNetBad, "检查到网络卡顿，请检查网络！", "");
                    }
                    else
                    {
                        FireTroubleEvent(TroubleEvent.CurrentNetBad, "网络卡顿，试试切换到", nextLineDetector.name);
                    }
                }
                else
                {
                    // The video is lagging while the network looks fine: 20 or fewer engine frames
                    // per second points at the device, otherwise the cause is unknown.
                    if (renderFpsDetector.fps <= RENDER_FPS_THRESHOLD)
                    {
                        FireTroubleEvent(TroubleEvent.RenderFPSLow, "当前播放帧率有点慢，请看下是否系统资源不足");
                    }
                    else
                    {
                        // Empty tips mean no tooltip appears; the event is only tracked and
                        // remembered.
                        FireTroubleEvent(TroubleEvent.UnknownVideoFPSLow, "");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the line with the lowest non-zero average ping, starting from the current one,
        /// or null when the current line stays fastest or no other line has been measured. Example:
        /// current 900 ms, others 300 ms and 0 gives the 300 ms line. A tie keeps the earlier
        /// candidate.
        /// </summary>
        private LineDetector ChooseLine(LineDetector currentDetector)
        {
            LineDetector fastest = currentDetector;
            for (int i = 0; i < lineDetectors.Count; i++)
            {
                LineDetector detector = lineDetectors[i];
                if (null == detector)
                {
                    continue;
                }

                if (detector.avgPing == 0)
                {
                    continue;
                }

                if (fastest.avgPing == 0 && detector.avgPing > 0)
                {
                    fastest = detector;
                }
                else if (detector.avgPing < fastest.avgPing)
                {
                    fastest = detector;
                }
            }

            if (fastest != currentDetector)
            {
                return fastest;
            }

            return null;
        }

        //选择最佳的VideoPlayer用来播放
        protected int SuggestVideoPlayer(int source)
        {
            int suggest = source;
            suggest = (int)VideoPlayerType.VideoPlayer;
            if (DeviceInfo.IsCompatibleStarup && suggest == (int)VideoPlayers.AVPro)
            {
                suggest = (int)VideoPlayers.Unity;
            }
            if (suggest == source)
            {
                suggest = (source + 1) % VideoPlayerType.Names.Length;
            }

            return Mathf.Clamp(suggest, 0, VideoPlayerType.Names.Length - 1);
        }

        private void FireTroubleEvent(TroubleEvent reason, string tips, string interactionMessage = "")
        {
            // Repeats are ignored, so tracking and tooltips happen once per change of event.
            if (lastEvent == reason)
            {
                return;
            }
            
            Debug.Log($"{TAG}FireTroubleEvent last={lastEvent}, target={reason}");
            
            if (_appProxy != null)
            {
                // Sends one tracking record per event, with device data, memory (the bridge value
                // divided by 1024 twice), network state, event code, line pings and both frame
                // scores; chapter and node IDs are null when unavailable.
                var data = _appProxy.BuildTrackU3DData("video_strategy_activated",
                    new JsonData
                    {
                        ["device_info"] = _appProxy.BuildTrackU3DDeviceCommon(),
                        ["memory"] = (int) (_appProxy.PlatformBridge.GetBridge().GetAvaiableMemorySize() / 1024f / 1024f),
                        ["networkReachability"] = (int) UnityEngine.Application.internetReachability,
                        ["errorCode"] = (int) reason,
                        ["VideoPlayLine"] = VideoPlayerType.selectedLineIndex,
                        ["VideoPing"] = BuildVideoPings(),
                        ["VideoAVGPing"] = BuildVideoPings(true),
                        ["VideoPlayMode"] = (int) VideoPlayerType.VideoPlayer,
                        ["video_fps"] = videoFpsDetector.fps,
                        ["fps"] = renderFpsDetector.fps,
                        ["url"] = !string.IsNullOrEmpty(url) ? url : string.Empty,
                        ["unitID"] = _appProxy.GetLearningUnitId(),
                        ["chapterID"] = _courseProxy != null ? (JsonData) _courseProxy.CurChapterId : null,
                        ["nodeID"] = _courseProxy?.LearningProxy?.CurrentNodeId is int nodeId ? (JsonData) nodeId : null,
                        ["scene"] = scene

                    }, 0);
                Debug.Log("[VideoTroubleReporter]FireTroubleEvent detail information="+data.ToJson());
                WebAPI.Instance.TrackU3D(data);
            }

            if (!string.IsNullOrEmpty(tips))
            {
                switch (reason)
                {
                    case TroubleEvent.NetNotReachable:
                    case TroubleEvent.AllNetBad:
                        // The no-network and all-lines-bad hints have no countdown and stay up
                        // until Reset hides them.
                        tooltip.Show(tips, interactionMessage, float.MaxValue, false);
                        break;
                    default:
                        // Other hints last 10 seconds, with a visible countdown only for the
                        // line-switch suggestion.
                        tooltip.Show(tips, interactionMessage, 10, reason == TroubleEvent.CurrentNetBad);
                        break;
                }
            }

            // Stored after reporting, so the duplicate check above sees it on the next call.
            lastEvent = reason;
        }

        /// <summary>
        /// Builds a JSON array in line index order holding each line's last ping or, with avg set,
        /// its average.
        /// </summary>
        private JsonData BuildVideoPings(bool avg=false)
        {
            JsonData json = new JsonData();
            json.SetJsonType(JsonType.Array);
            for (int i = 0; i < lineDetectors.Count; i++)
            {
                if (avg)
                {
                    json.Add(lineDetectors[i].avgPing);
                }
                else
                {
                    json.Add(lineDetectors[i].Ping);
                }
            }

            return json;
        }
    }
}
