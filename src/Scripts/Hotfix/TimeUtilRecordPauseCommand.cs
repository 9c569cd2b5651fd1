/*
 * Marks the app as paused in TimeUtil and then reports a background event. The helper below builds
 * the analytics event for both this pause command and the resume command.
 */
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class TimeUtilRecordPauseCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            TimeUtil.OnApplicationPaused(true);
            AppForegroundTrackHelper.Track("background");
        }
    }

    /// <summary>
    /// 上报应用前后台切换埋点。
    /// </summary>
    internal static class AppForegroundTrackHelper
    {
        internal static void Track(string toState)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // If no AppProxy is registered, no event is sent.
            if (appProxy == null) return;

            var properties = appProxy.BuildCommonTrackProperties(false);
            // to_state holds whatever the caller passes, "background" on pause and "foreground" on
            // resume.
            properties["to_state"] = toState;
            SensorsAnalytics.SensorsDataAPI.Track("u3d_app_foreground_change", properties);
        }
    }
}
