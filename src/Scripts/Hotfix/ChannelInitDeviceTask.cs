/*
 * Prepares the connected hardware before bin files are sent. The incoming bin file list is passed
 * on unchanged as the output. Whether the MCU is reset first depends on the run mode read from
 * HardwareManager and on whether the list has an entry named "lib.bin". On the reset path it polls
 * the run mode for up to five seconds, reports progress, and sends a UI notification on each
 * failure. Both paths then set and check the MTU before handing off to the base task's ExecTask.
 */
using System.Collections.Generic;
using LitJson;
using VeryFS.Utilities.Async;
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class ChannelInitDeviceTask : ChannelTask
    {
        public ChannelInitDeviceTask(System.Action<int> t) : base(t)
        {
        }

        /// <summary>
        /// Linear scan that returns the first entry whose FileName equals name exactly (ordinal,
        /// case-sensitive string equality), or null when nothing matches.
        /// </summary>
        private HardwareBinFileInfo FindFile(List<HardwareBinFileInfo> binFiles, string name)
        {
            foreach(HardwareBinFileInfo hardwareBinFileInfo in binFiles)
            {
                if (hardwareBinFileInfo.FileName == name)
                    return hardwareBinFileInfo;
            }
            return null;
        }

        protected override async FSTask<bool> ExecTask()
        {
            Debug.Log("Start Init Device");
            // The same list is stored as outObject, so whatever runs after this task receives the
            // bin files this task was given.
            List<HardwareBinFileInfo> binFiles = this.inObject as List<HardwareBinFileInfo>;
            HardwareBinFileInfo mcu = FindFile(binFiles, "lib.bin");
            this.outObject = binFiles;
            bool find = mcu != null ? true : false;

            HardwareManager.Instance.SetFakeDisconnect(true, 5);
            await HardwareManager.Instance.RefreshRunMode(5);
            int runMode = HardwareManager.Instance.GetRunMode();
            Debug.Log("Start Init Device:" + runMode.ToString());
            // A reset is needed when the run mode is 0, or when lib.bin is present and the mode is
            // 1. The polling loop below succeeds on the exact negation of this condition.
            if (runMode == 0 || (find && runMode == 1))
            {
                HardwareManager.Instance.SetFakeDisconnect(true, 5);
                JsonData orderData = new JsonData();
                orderData["style"] = 0;
                orderData["progress"] = 0;
                orderData["desc"] = "硬件正在初始化...";
                // The tip text shown to the user differs only by whether IsUseCable is true.
                orderData["tip"] = HardwareManager.Instance.IsUseCable ? "说明：下载过程硬件会初始化，预计需要10秒，完成前请勿操作硬件。" : "说明：下载过程硬件会初始化，预计需要5秒，完成前请勿操作硬件。";
                VeryFacade.Instance.SendNotificationImmediately(HardwareManager.EVT_ONLINE_COMPILE_STYLE, orderData);
                HardwareManager.Instance.ResetMcu(3, 1);
                await FSTask.Delay(1000);
                HardwareManager.Instance.RefreshRunMode(1);
                runMode = HardwareManager.Instance.GetRunMode();
                Debug.Log("Get Run Mode1:" + runMode.ToString());
                bool isOk = false;
                var time = Time.realtimeSinceStartup;
                // Polls for at most five seconds of real time and ends early when stop is set.
                // Each pass checks the last read mode, reports progress, refreshes and reads the
                // mode, then waits 500 ms.
                while (Time.realtimeSinceStartup - time < 5 && !stop)
                {
                    if (runMode != 0 && (!find || runMode != 1))
                    {
                        isOk = true;
                        break;
                    }
                    // Elapsed seconds are scaled to 0–100, with the cast applied before the
                    // integer division: after 2.5 s, (int)(250.0) / 5 = 50.
                    this.onProgress?.Invoke((int)((Time.realtimeSinceStartup - time) * 100) / 5);
                    await HardwareManager.Instance.RefreshRunMode(1);
                    runMode = HardwareManager.Instance.GetRunMode();
                    await FSTask.Delay(500);
                    Debug.Log("Get Run Mode:" + runMode.ToString());
                }
                // A mode of 0 after the wait closes the hardware and shows a connection notice.
                // This check comes before isOk, so it takes priority over the generic
                // initialization failure.
                if (runMode == 0)//无法连接到硬件
                {
                    HardwareManager.Instance.Close(true);
                    JsonData orderData1 = new JsonData();
                    orderData1["style"] = 7;
                    orderData1["desc"] = "无法连接到硬件，请检查硬件连接状态后重新尝试下载";
                    orderData1["title"] = "提示";
                    orderData1["tip"] = "";
                    VeryFacade.Instance.SendNotificationImmediately(HardwareManager.EVT_ONLINE_COMPILE_STYLE, orderData1);
                    this.isError = true;
                    return false;
                }
                // Reached when the loop ended by timeout or stop before the check at the top of a
                // pass saw an acceptable mode.
                if(!isOk)
                {
                    JsonData data = new JsonData();
                    data["style"] = 2;
                    data["desc"] = "硬件设备初始化失败";
                    data["title"] = "";
                    data["tip"] = "";
                    VeryFacade.Instance.SendNotificationImmediately(HardwareManager.EVT_ONLINE_COMPILE_STYLE, data);
                    this.isError = true;
                    return false;
                }
                // SetMtu is awaited before GetMtu reads back the result. A false result aborts
                // with an error notification and sets isError, the same as in the no-reset branch.
                await HardwareManager.Instance.SetMtu();
                var mut = await HardwareManager.Instance.GetMtu();
                if (!mut)
                {
                    JsonData data = new JsonData();
                    data["style"] = 2;
                    data["desc"] = "硬件OTA升级失败";
                    data["title"] = "";
                    data["tip"] = "";
                    VeryFacade.Instance.SendNotificationImmediately(HardwareManager.EVT_ONLINE_COMPILE_STYLE, data);
                    this.isError = true;
                    return false;
                }
                this.onProgress?.Invoke(100);
            }
            else
            {
                await HardwareManager.Instance.SetMtu();
                var mut = await HardwareManager.Instance.GetMtu();
                if (!mut)
                {
                    JsonData data = new JsonData();
                    data["style"] = 2;
                    data["desc"] = "硬件OTA升级失败";
                    data["title"] = "";
                    data["tip"] = "";
                    VeryFacade.Instance.SendNotificationImmediately(HardwareManager.EVT_ONLINE_COMPILE_STYLE, data);
                    this.isError = true;
                    return false;
                }
                this.onProgress?.Invoke(100);
            }
            // Only reached after the MTU check passed; the base implementation's result becomes
            // this task's result.
            return await base.ExecTask();
        }
    }
}
