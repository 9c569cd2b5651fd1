/*
 * Handles the choice made in the hardware compile progress popup. A retry choice reopens the
 * compile tip and restarts the online compile queue. A cancel choice stops the queue, waits for
 * its running task to finish and reports a cancellation event. The kind of event depends on
 * whether that task was compiling, downloading or transferring the binary.
 */
using Cysharp.Threading.Tasks;
using FairyGUI;
using Newtonsoft.Json.Linq;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using System;
using DG.Tweening;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ZXing;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        private enum VirtualRunCallbackState
        {
            None = 0,
            Active = 1,
            Closing = 2,
        }

        async void OnHardwareGiveUp()
        {
            // The popup's returned index picks the branch below, and index 1 leaves everything as
            // it is.
            int i = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware", new object[] { 0, 0, "正在编译代码...0%", "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件" }, true);

            if (i == 1)
            {
            }
            else if (i == 2)
            {
                ShowCompileTipPop();
                onlineCompileTaskQuene?.TryAgain();
            }
            else if (i == 3)
            {
                // 首先停止编译任务
                onlineCompileTaskQuene?.Stop();
                var currentTask = onlineCompileTaskQuene?.GetCurrentTask();
                if ( currentTask != null )
                {
                    // 1.下载任务中点击
                    // 2.编译任务中点击
                    // 3.上传任务中点击

                    var curTask = onlineCompileTaskQuene.GetCurrentTask();
                    // Waits until the task captured after Stop reports isFinish, then reads the
                    // queue's current task again to choose which event to report.
                    await FSTask.When(() => curTask.isFinish);
                    if ( onlineCompileTaskQuene?.GetCurrentTask() is ChannelOnlineCompileTask )
                    {
                        // Cost time is multiplied by 1000 and truncated to an int, so 2.5 becomes
                        // 2500. The compile and download stages both report the queue's total time
                        // under the compilation-cancel event.
                        _courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent((int)(onlineCompileTaskQuene.GetCostTime() * 1000));
                    }
                    else if ( onlineCompileTaskQuene?.GetCurrentTask() is ChannelDownloadBinTask )
                    {
                        _courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent((int)(onlineCompileTaskQuene.GetCostTime() * 1000));
                    }
                    else if ( onlineCompileTaskQuene?.GetCurrentTask() is ChannelTransferBinTask )
                    {
                        // The transfer stage reports the task's own cost rather than the queue's,
                        // under the hardware-download cancel event.
                        var task = onlineCompileTaskQuene?.GetCurrentTask();
                        _courseProxy?.LearningProxy?.TrackHardwareDownloadCancelEvent((int)(task?.GetCostTime() * 1000));
                    }
                }
            }
        }
    }
}
