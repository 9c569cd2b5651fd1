/*
 * Same reset step as the polling variant but without a polling loop: it flags an expected
 * disconnect, tells the UI the new code is being applied, awaits the reset, then treats a positive
 * AckErrorCode as a runtime error. Otherwise it reports that the transfer is complete and returns
 * the base task's result.
 */
namespace Scripts.Hotfix
{
    using LitJson;
    using Scripts.Application;
    using UnityEngine;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities;
    using VeryFS.Utilities.Async;

    public class ChannelWaitRestMcuTask : ChannelTask
    {
        public ChannelWaitRestMcuTask(System.Action<int> t) : base(t)
        {
        }

        protected override async FSTask<bool> ExecTask()
        {
            Debug.Log($"Start Mcu1");

            string text = this.inObject as string;
            
            Singleton<HardwareManager>.Instance.SetFakeDisconnect(true, 5);
            
            JsonData json = new JsonData();
            json["style"] = 0;
            json["progress"] = 100;
            json["desc"] = "正在应用新代码...";
            json["tip"] = Singleton<HardwareManager>.Instance.IsUseCable ? "说明：下载完成,正在应用新代码，预计需要10秒，出现见重连是正常现象。" : "说明：下载完成,正在应用新代码，预计需要5秒，完成前请勿操作硬件";
            VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json, null);

            // The reset is awaited directly, and its second argument is 5 here instead of 1.
            await Singleton<HardwareManager>.Instance.ResetMcu(0, 5);

            // Read right after the reset completes; zero or a negative value counts as success.
            if (Singleton<HardwareManager>.Instance.AckErrorCode > 0)
            {
                JsonData json2 = new JsonData();
                json2["style"] = 4;
                json2["desc"] = "请检查并修改代码后重新运行";
                json2["title"] = "硬件运行过程中出错";
                json2["tip"] = "提示：硬件报错后需要进行初始化并自动重新连接，预计10秒内完成";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json2, null);
                this.isError = true;
                return false;
            }

            {
                // Success notification is sent before handing over to the base task.
                JsonData json2 = new JsonData();
                json2["style"] = 0;
                json2["progress"] = 100;
                json2["desc"] = "文件传输完成";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json2, null);
                json2 = null;
            }

            return await base.ExecTask();
        }
    }
}
