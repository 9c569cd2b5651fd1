/*
 * Mirrors the pause command: clears the paused state in TimeUtil, then reports a foreground change
 * through the shared tracking helper.
 */
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class TimeUtilRecordResumeCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            TimeUtil.OnApplicationPaused(false);
            AppForegroundTrackHelper.Track("foreground");
        }
    }
}
