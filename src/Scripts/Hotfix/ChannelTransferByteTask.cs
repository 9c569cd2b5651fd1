/*
 * Sends one block of text to the hardware as UTF-8 bytes through
 * HardwareManager.DownloadByteBuffer. It uses the same progress panel, time estimate and failure
 * handling as the bin-file transfer. The text comes from inObject, which is either set by the
 * caller or built from a ReqBurningModified request by the second constructor; that constructor
 * also records the request's filePath in FilePath.
 */
using System.Text;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using VeryFS.Utilities;
using Scripts.Application;

namespace Scripts.Hotfix
{
    public class ChannelTransferByteTask : ChannelTask
    {
        private long total = 1;
        private long transferCount = 0;
        private float useTime = 0f;

        public ChannelTransferByteTask(System.Action<int> t) : base(t)
        {

        }

        /// <summary>A transfer of <paramref name="req"/>'s bytes (as UTF-8 text) to its file on the board.</summary>
        public ChannelTransferByteTask(ReqBurningModified req) : base(null)
        {
            FilePath = req?.filePath;
            // A null request or null data1 gives empty text rather than null.
            inObject = req?.data1 != null ? Encoding.UTF8.GetString(req.data1) : "";
        }

        /// <summary>The file on the board the bytes go to (null: the default file).</summary>
        public string FilePath { get; }

        /// <summary>
        /// Runs only while subscribed during ExecTask, adding each frame's time.
        /// </summary>
        void OnUpdate()
        {
            this.useTime += UnityEngine.Time.deltaTime;
        }

        public float GetTransformTime()
        {
            // Same estimate as the bin transfer: total 8500 bytes with 4200 sent in 2 s gives
            // about 4.05 s, shown as 5.
            if (this.total == 0) return 0f;
            if(this.useTime == 0f) return 180f;
            var avg = this.transferCount / this.useTime;
            if (avg == 0) return 180f;
            var time = this.total / avg;
            return time;
        }

        public string GetTipStr()
        {
            // Always in seconds, rounded up.
            return $"说明：下载代码预计需要{Mathf.CeilToInt(GetTransformTime())}秒，完成前请勿操作硬件。";
        }

        protected override async FSTask<bool> ExecTask()
        {
            string code = inObject as string;

            // Logs the full text being sent.
            UnityEngine.Debug.Log("[zt]开始传输代码：" + code);
            var bytes = Encoding.UTF8.GetBytes(code);

            VeryFS.Framework.App.AppModule.onUpdate += OnUpdate;
            // total is the byte count, not the character count, so multi-byte characters make it
            // larger than the text length.
            this.total = bytes.Length;
            this.transferCount = 0;
            this.useTime = 0f;
            LitJson.JsonData notification = new LitJson.JsonData();
            notification["style"] = (short)LiteTransferStyle.Transfering;
            notification["progress"] = (short)0;
            notification["desc"] = $"文件传输中...{0}%";
            notification["tip"] = this.GetTipStr();
            VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", notification);
            // Percent 5–90 maps to bytes as (process − 5) × total / 85, and below 5 gives 0.
            var success = await HardwareManager.Instance.DownloadByteBuffer(bytes, (int process) => {
                this.transferCount = Mathf.Max(process - 5, 0) * this.total / 85;
                this.onProgress?.Invoke(process); }, () => { return this.stop; });
            // Unhooked before the result is checked, so the timer stops on both success and
            // failure.
            VeryFS.Framework.App.AppModule.onUpdate -= OnUpdate;
            if (!success)
            {
                LitJson.JsonData notification1 = new LitJson.JsonData();
                // Code 101 gets the error style and a title; other codes get the failed style,
                // with the LiteProtoErrDesc text for positive codes.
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
