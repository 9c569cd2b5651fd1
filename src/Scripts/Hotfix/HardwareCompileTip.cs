using System;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The hardware IDEs' "compiling" popup: it opens at 0 %, and its answer steers the IDE's
    /// compile queue: 2 tries the queue again, 3 stops it, waits up to 60 s for the running task
    /// to end, and records the cancel for the stage it stopped in (compile, bin download or
    /// transfer to the board).
    /// </summary>
    public static class HardwareCompileTip
    {
        public const string ViewName = "PopupHardwareCompileTip.Hardware";

        /// <param name="queue">Reads the IDE's queue as it is when the popup answers.</param>
        public static async void Show(VeryFacade facade, Func<CannelTaskQuene> queue, CourseProxy courseProxy)
        {
            int r = await facade.ShowWindowAsync(ViewName, new object[] { 0, 0, "正在编译代码...0%", "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件" });
            if (r == 2)
            {
                queue()?.TryAgain();
            }
            else if (r == 3)
            {
                queue()?.Stop();
                var curTask = queue()?.GetCurrentTask();
                if (curTask == null)
                    return;
                var deadline = Time.realtimeSinceStartup + 60;
                await FSTask.When(() => curTask.isFinish || Time.realtimeSinceStartup > deadline);
                var current = queue();
                var task = current?.GetCurrentTask();
                if (task is ChannelOnlineCompileTask || task is ChannelDownloadBinTask)
                {
                    courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent((int)(current.GetCostTime() * 1000));
                }
                else if (task is ChannelTransferBinTask)
                {
                    courseProxy?.LearningProxy?.TrackHardwareDownloadCancelEvent((int)(task.GetCostTime() * 1000));
                }
            }
        }
    }
}
