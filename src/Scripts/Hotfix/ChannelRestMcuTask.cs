/*
 * Restarts the microcontroller after new code is downloaded, and reports each stage to the UI as
 * an EVT_ONLINE_COMPILE_STYLE notification whose JSON carries style, desc, title, tip and
 * progress. It flags an expected disconnect, requests a reset, then polls the run mode about every
 * half second for up to 5 seconds while reporting progress. The last run mode read decides the
 * outcome: 3 closes the hardware link, 1 or 2 is a runtime error, and not seeing 0 inside the loop
 * is a reset failure. After a good reset it negotiates the MTU and only then returns the base
 * task's result.
 */
namespace Scripts.Hotfix
{
    using LitJson;
    using Scripts.Application;
    using UnityEngine;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities;
    using VeryFS.Utilities.Async;

    public class ChannelRestMcuTask : ChannelTask
    {
        public ChannelRestMcuTask(System.Action<int> t) : base(t)
        {

        }

        protected override async FSTask<bool> ExecTask()
        {
            Debug.Log($"Start Mcu1");

            string text = this.inObject as string;
            
            // The drop in connection during the reset is marked as expected before the reset is
            // requested, with an argument of 5.
            Singleton<HardwareManager>.Instance.SetFakeDisconnect(true, 5);
            
            JsonData json = new JsonData();
            json["style"] = 0;
            json["progress"] = 100;
            json["desc"] = "正在应用新代码...";
            // A cable connection gets the tip with the longer estimate and the note that
            // reconnecting is normal; otherwise the shorter estimate is shown.
            json["tip"] = Singleton<HardwareManager>.Instance.IsUseCable ? "说明：下载完成,正在应用新代码，预计需要10秒，出现见重连是正常现象。" : "说明：下载完成,正在应用新代码，预计需要5秒，完成前请勿操作硬件";
            VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json, null);

            Singleton<HardwareManager>.Instance.ResetMcu(0, 1);

            await FSTask.Delay(1000);
            Singleton<HardwareManager>.Instance.RefreshRunMode(1); //数据同步下位机 
            
            // The first run mode is read before the loop, so a device already in mode 0 succeeds
            // on the first pass without waiting.
            var runMode = Singleton<HardwareManager>.Instance.GetRunMode();
            Debug.Log($"Start Mcu2:" + runMode);

            bool resetMcu_Ok = false;
            var timer = Time.realtimeSinceStartup;
            // Uses real time, not frame time, so the 5-second window holds when the game is paused
            // or slow; setting stop ends the wait early.
            while ((Time.realtimeSinceStartup - timer) < 5 && !(this.stop))
            {
                if (runMode == 0)
                {
                    resetMcu_Ok = true;
                    break;
                }
                
                // Maps elapsed seconds onto 0 to about 99: for 2.5 s, (int)(250) / 5 gives 50.
                this.onProgress?.Invoke((int)((Time.realtimeSinceStartup - timer) * 100) / 5);
                await Singleton<HardwareManager>.Instance.RefreshRunMode(1);

                //数据同步下位机
                runMode = Singleton<HardwareManager>.Instance.GetRunMode();
                // A mode read here is only checked on the next pass, so a 0 read just before the 5
                // seconds run out is not counted as success.
                await FSTask.Delay(500);
                Debug.Log($"Start Mcu4:" + runMode);
            }

            
            // Mode 3 is checked before the success flag, so it always ends with the link closed.
            if (runMode == 3)
            {
                //断开硬件连接
                Singleton<HardwareManager>.Instance.Close(true);
                
                JsonData json2 = new JsonData();
                json2["style"] = 7;
                json2["desc"] = "无法连接到硬件，请检查硬件连接状态后重新尝试下载";
                json2["title"] = "提示";
                
                json2["tip"] = "";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json2, null);
                this.isError = true;
                return false;
            }
            
            if (runMode == 2 || runMode == 1)
            {
                JsonData json2 = new JsonData();
                json2["style"] = 4;
                json2["desc"] = "请检查并修改代码后重新运行";
                json2["title"] = "硬件运行过程中出错";
                json2["tip"] = "提示：硬件报错后需要进行初始化并自动重新连接，预计10秒内完成";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json2, null);
                this.isError = true;
                
                // Stores the failing run mode (1 or 2) under this key so later code can see the
                // last download error.
                PlayerPrefs.SetInt("LastCppDownloadError", runMode);
                return false;
            }
            
            // Reached when the loop timed out or was stopped without seeing mode 0 and the mode is
            // not 1, 2 or 3.
            if (resetMcu_Ok == false)
            {
                JsonData json2 = new JsonData();
                json2["style"] = 2;
                json2["desc"] = "重置设备失败";
                json2["title"] = "";
                json2["tip"] = "";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json2, null);
                this.isError = true;
                return false;
            }
            
            // Only the GetMtu result decides failure here.
            bool set = await Singleton<HardwareManager>.Instance.SetMtu();
            bool get = await Singleton<HardwareManager>.Instance.GetMtu();
            if (!get)
            {
                JsonData json2 = new JsonData();
                json2["style"] = 2;
                json2["desc"] = "硬件OTA升级失败";
                json2["title"] = "";
                json2["tip"] = "";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json2, null);
                this.isError = true;
                return false;
            }
            
            {
                JsonData json2 = new JsonData();
                json2["style"] = 0;
                json2["progress"] = 100;
                json2["desc"] = "文件传输完成";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", json2, null);
                json2 = null;
            }
            // The base task's own result becomes this task's result.
            return await base.ExecTask();
        }
    }
}
