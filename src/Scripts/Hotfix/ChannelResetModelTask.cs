/*
 * Drives the hardware into the run mode given as the integer input, using the same reset-and-poll
 * flow as device initialization. When the current mode already matches, it only sets and checks
 * the MTU. Otherwise it resets the MCU toward that mode and polls for up to five seconds until the
 * mode matches. Each failure sends a UI notification and sets isError; success returns the base
 * task's ExecTask result.
 */
using LitJson;
using VeryFS.Utilities.Async;
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class ChannelResetModelTask : ChannelTask
    {
        public ChannelResetModelTask(System.Action<int> t) : base(t)
        {
        }

        protected override async FSTask<bool> ExecTask()
        {
            Debug.Log("[zt]Start Reset Model");
            // inObject must hold a boxed int, or the unboxing cast throws. The value serves both
            // as the target mode and, cast to byte, as the first ResetMcu argument.
            int find = (int)this.inObject;

            HardwareManager.Instance.SetFakeDisconnect(true, 5);
            await HardwareManager.Instance.RefreshRunMode(5);
            int runMode = HardwareManager.Instance.GetRunMode();
            Debug.Log("[zt]Start Init Device:" + runMode.ToString());
            // No reset is done when the hardware already reports the target mode.
            if(runMode != find)
            {
                HardwareManager.Instance.SetFakeDisconnect(true, 5);
                JsonData orderData = new JsonData();
                orderData["style"] = 0;
                orderData["progress"] = 0;
                orderData["desc"] = "硬件正在初始化...";
                // The tip text depends only on IsUseCable.
                orderData["tip"] = HardwareManager.Instance.IsUseCable ? "说明：下载过程硬件会初始化，预计需要10秒，完成前请勿操作硬件。" : "说明：下载过程硬件会初始化，预计需要5秒，完成前请勿操作硬件。";
                VeryFacade.Instance.SendNotificationImmediately(HardwareManager.EVT_ONLINE_COMPILE_STYLE, orderData);
                HardwareManager.Instance.ResetMcu((byte)(find), 1);
                await FSTask.Delay(1000);
                HardwareManager.Instance.RefreshRunMode(1);
                runMode = HardwareManager.Instance.GetRunMode();
                Debug.Log("[zt]Get Run Mode1:" + runMode.ToString());
                bool isOk = false;
                var time = Time.realtimeSinceStartup;
                // Polls for at most five seconds and stops early if stop is set. Each pass
                // refreshes and reads the mode, then waits 500 ms.
                while (Time.realtimeSinceStartup - time < 5 && !stop)
                {
                    if(runMode == find)
                    {
                        isOk = true;
                        break;
                    }
                    // Progress rises from 0 toward 100 with elapsed time: at 1 s, (int)(100.0) / 5
                    // = 20.
                    this.onProgress?.Invoke((int)((Time.realtimeSinceStartup - time) * 100) / 5);
                    await HardwareManager.Instance.RefreshRunMode(1);
                    runMode = HardwareManager.Instance.GetRunMode();
                    await FSTask.Delay(500);
                    Debug.Log("[zt]Get Run Mode:" + runMode.ToString());
                }
                // A mode still different from the target closes the hardware and reports a
                // connection failure. This is checked before isOk, so it wins when both apply.
                if (runMode != find)//无法连接到硬件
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
                // Here the mode matches, but the loop ended by timeout or stop right after the
                // last refresh, so isOk was never set.
                if (!isOk)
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
                // The MTU is set and then read back; a false result aborts with an error
                // notification.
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
                // The no-reset path runs only the MTU step, with the same failure handling.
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
            // Reached only after the MTU check passed, with progress already reported as 100.
            return await base.ExecTask();
        }

    }
}
