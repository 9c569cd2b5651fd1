/*
 * Measures one video's startup for analytics. Begin stores the raw url and fetches the app proxy,
 * and ChangeUrl records the url actually played and starts a millisecond timer. OnPreparedPlay
 * then sends a first-frame event at most once per Begin and a start-duration event at most once
 * per ChangeUrl.
 */
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class VideoSession
    {
        public string url;
        public string actualUrl;

        /// <summary>
        /// Cleared by Begin and set only when the first-frame event is actually sent, so a missing
        /// proxy leaves it false for a later call.
        /// </summary>
        public bool firstFrameTracked;
        long startTime;

        AppProxy _appProxy;
        public void Begin(string rawUrl)
        {
            url = rawUrl;

            firstFrameTracked = false;

            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        }

        public void ChangeUrl(string url)
        {
            actualUrl = url;
            // Restarting the timer here gives each url change its own duration measurement.
            startTime = TimeUtil.GetTimestampMillisecond();
        }

        public void OnPreparedPlay()
        {
            if (!firstFrameTracked)
            {
                if(_appProxy != null)
                {
                    firstFrameTracked = true;
                    string eventValue = string.Format("{0}_{1}", VideoPlayerType.VideoPlayer, actualUrl);
                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_video_firstframe", eventValue, 0));
                } 
            }

            if (startTime > 0 && _appProxy != null)
            {
                // Only measured while _appProxy is present; otherwise the timer is kept.
                var attributes = _appProxy.BuildCommonTrackProperties(true);
                var duration = TimeUtil.GetTimestampMillisecond() - startTime;
                attributes["detail_value"] = duration;
                attributes["elevel"] = "info";
                // Startups longer than five seconds are reported at warn level: 6200 ms gives
                // warn, 3000 ms stays info.
                if(duration > 5000)
                {
                    attributes["elevel"] = "warn";
                }
                // Zeroing the timer stops further prepared callbacks from reporting a duration
                // until ChangeUrl runs again.
                startTime = 0;
                SensorsAnalytics.SensorsDataAPI.Track("u3d_video_start", attributes);
            }
        }
    }
}
