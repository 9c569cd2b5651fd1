/*
 * Sends a list of compiled bin files to the hardware and keeps the user informed through
 * EVT_ONLINE_COMPILE_STYLE notifications. ExecTask sorts the files by name, rejects a user.bin
 * over 8192 bytes, sums the byte total and hands the list to HardwareManager.DownloadBinFiles.
 * While the download runs, OnUpdate is hooked to AppModule.onUpdate to add frame time to useTime.
 * The progress callback turns the reported percent into a byte count, and GetTransformTime and
 * GetTipStr turn these values into the time estimate shown in the tip. The download is also given
 * a delegate that returns this.stop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using VeryFS.Utilities;
using Scripts.Application;

namespace Scripts.Hotfix
{
    public class ChannelTransferBinTask : ChannelTask
    {
        /// <summary>
        /// total starts at 1 and is replaced by the summed file size in ExecTask; transferCount and
        /// useTime feed the rate estimate.
        /// </summary>
        public long total = 1;
        public long transferCount = 0;
        public float useTime = 0f;

        public ChannelTransferBinTask(System.Action<int> t) : base(t)
        {

        }

        /// <summary>
        /// Subscribed only for the length of a transfer; each frame adds Time.deltaTime.
        /// </summary>
        void OnUpdate()
        {
            this.useTime += UnityEngine.Time.deltaTime;
        }

        /// <summary>
        /// Estimated seconds for the whole transfer, computed as total divided by the
        /// bytes-per-second seen so far; 180 is returned while no time or no progress has been
        /// measured.
        /// </summary>
        public float GetTransformTime()
        {
            if (this.total == 0) return 0f;
            if(this.useTime == 0f) return 180f;
            // Example: 4200 bytes in 2 s gives 2100 bytes/s, so a total of 8500 gives about 4.05
            // s.
            var avg = this.transferCount / this.useTime;
            if (avg == 0) return 180f;
            var time = this.total / avg;
            return time;
        }

        public string GetTipStr()
        {
            List<HardwareBinFileInfo> binFiles = inObject as List<HardwareBinFileInfo>;
            // More than one file gets the estimate in minutes, rounded up (200 s gives 4); a
            // single file gets seconds, rounded up.
            if(binFiles.Count > 1)
            {
                return $"说明：正在更新硬件代码库，预计耗时{Mathf.CeilToInt(GetTransformTime()/60)}分钟,请耐心等待。";
            }
            else
            {
                return $"说明：下载代码预计需要{Mathf.CeilToInt(GetTransformTime())}秒，完成前请勿操作硬件。";
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name; returns null when no file matches.
        /// </summary>
        HardwareBinFileInfo FindFile(List<HardwareBinFileInfo> binFiles, string name)
        {
            foreach (var file in binFiles)
            {
                if(file.FileName == name)
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts ascending in place using string.CompareTo, which is culture-sensitive; equal names
        /// keep their order.
        /// </summary>
        void BubbleSort(List<HardwareBinFileInfo> list)
        {
            var len = list.Count;
            for (var i = 0; i < len-1; i++)
            {
                for (var j = 0; j < len - 1 - i; j++)
                {
                    if (list[j].FileName.CompareTo(list[j + 1].FileName) > 0)
                    {
                        (list[j + 1], list[j]) = (list[j], list[j + 1]);
                    }
                }
            }
        }

        protected override async FSTask<bool> ExecTask()
        {
            // Hooked first, so every later return must unhook it, as the too-large branch and the
            // line after the download do.
            VeryFS.Framework.App.AppModule.onUpdate += OnUpdate;

            var binFiles = inObject as List<HardwareBinFileInfo>;
            // The sort reorders the caller's list, since inObject refers to the same list object.
            BubbleSort(binFiles);
            var userBin = FindFile(binFiles, "user.bin");
            // Only user.bin is size-checked; the other files have no limit here.
            if(userBin != null && userBin.FileData.Length > 8192)
            {
                VeryFS.Framework.App.AppModule.onUpdate -= OnUpdate;
                LitJson.JsonData notification1 = new LitJson.JsonData();
                notification1["style"] = (short)LiteTransferStyle.FileTooLarge;
                notification1["desc"] = "代码文件过大，请调整代码内容后重新尝试下载";
                notification1["title"] = "下载失败";
                notification1["tip"] = "";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", notification1);
                this.isError = true;
                await base.ExecTask();
                return false;
            }
            // Reset before summing; an empty list leaves total at 0, and GetTransformTime then
            // returns 0.
            this.total = 0;
            this.transferCount = 0;
            this.useTime = 0f;
            foreach (var file in binFiles)
            {
                this.total += file.FileData.Length;
            }
            LitJson.JsonData notification = new LitJson.JsonData();
            notification["style"] = (short)LiteTransferStyle.Transfering;
            notification["progress"] = (short)0;
            // The argument is the constant 0, so the text always starts at 0%.
            notification["desc"] = $"文件传输中...{0}%";
            notification["tip"] = this.GetTipStr();
            VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", notification);

            var success = await HardwareManager.Instance.DownloadBinFiles(binFiles, (int process) => { 
                // The reported percent is mapped to bytes by treating 5–90 as the transfer span,
                // (process − 5) × total / 85 in long arithmetic. Process 47 with a total of 8500
                // gives 4200, and values below 5 give 0.
                this.transferCount = Mathf.Max(process - 5, 0)* this.total / 85;
                this.onProgress?.Invoke(process); }, () => { return this.stop; });

            VeryFS.Framework.App.AppModule.onUpdate -= OnUpdate;
            if (!success)
            {
                LitJson.JsonData notification1 = new LitJson.JsonData();
                // Code 101 gets the error style and a title, and any other failure gets the failed
                // style. A positive code is looked up in AppProxy.LiteProtoErrDesc, while zero or
                // less falls back to a generic message.
                notification1["style"] = HardwareManager.Instance.AckErrorCode == 101 ? (short)LiteTransferStyle.TransferError : (short)LiteTransferStyle.TransferFailed;
                notification1["desc"] = HardwareManager.Instance.AckErrorCode > 0 ? AppProxy.LiteProtoErrDesc[(LiteProtoErr)HardwareManager.Instance.AckErrorCode] : "文件传输失败";
                notification1["title"] = HardwareManager.Instance.AckErrorCode == 101 ? "提示" : "";
                notification1["tip"] = "";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", notification1);
                this.isError = true;
                await base.ExecTask();
                return false;
            }

            return await base.ExecTask();
        }
    }
}
