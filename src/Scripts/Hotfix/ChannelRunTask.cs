/*
 * Polls a hardware device for a fixed set of register values about every 100 ms until the task is
 * stopped or the device reports an error. The constructor packs the register list once into a byte
 * request, and every poll reuses that request. ExecTask loops on RequestAllStatus and checks the
 * run mode after each poll. The stop, isError and errMsg fields come from ChannelTask, and when
 * either flag ends the loop, control passes to the base ExecTask.
 */
using Scripts.Application;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class ChannelRunTask : ChannelTask
    {
        /// <summary>
        /// Request payload with three bytes per register, in the same order as addresses.
        /// </summary>
        private List<byte> data;
        private List<CPPRegisterAddress> addresses;

        public ChannelRunTask(Action<int> t) : base(t) 
        {
            data = new List<byte>();
            addresses = new List<CPPRegisterAddress>();
            addresses.Add(CppRegisterAddressDefine.VersionAddress);
            addresses.Add(CppRegisterAddressDefine.DownLoadCountAddress);
            addresses.Add(CppRegisterAddressDefine.RunStateAddress);
            addresses.Add(CppRegisterAddressDefine.ElectricityAddress);

            // Each register adds a leading 0, then its address, then its byte width. With the four
            // registers above, the payload is 12 bytes and the count sent with it is 4.
            for (int i = 0; i < addresses.Count; i++)
            {
                data.Add(0);
                data.Add(addresses[i].address);
                data.Add(addresses[i].byteWidth);
            }
        }

        async FSTask<bool> RequestAllStatus()
        {
            // The count and the triples come from the same list, so addresses must not change
            // after construction or data would no longer match it.
            bool result = await HardwareManager.Instance.RequestAllStatus(data.ToArray(), (byte)addresses.Count);

            return result;
        }

        protected override async FSTask<bool> ExecTask()
        {
            // isError is set inside the loop, so an error ends polling at once, without a further
            // delay.
            while (!stop && !isError)
            {
                bool requestSuccess = await RequestAllStatus();
                // Run modes 1 and 2 are both handled as a runtime error: an error event is raised
                // with a message and a hint, the task is marked failed, and errMsg keeps the
                // message.
                if (HardwareManager.Instance.GetRunMode() == 1)
                {
                    HardwareManager.Instance.TriggerRunTimeErrorEvent("硬件运行过程中出错，请检查并修改代码后重新运行", "提示：硬件报错后需要进行初始化并自动重新连接，预计10秒内完成");
                    isError = true;
                    errMsg = "硬件运行过程中出错，请检查并修改代码后重新运行";
                }
                else if (HardwareManager.Instance.GetRunMode() == 2)
                {
                    HardwareManager.Instance.TriggerRunTimeErrorEvent("硬件运行过程中出错，请检查并修改代码后重新运行", "提示：硬件报错后需要进行初始化并自动重新连接，预计10秒内完成");
                    isError = true;
                    errMsg = "硬件运行过程中出错，请检查并修改代码后重新运行";
                }
                else
                {
                    // Any other run mode lets polling go on after a 100 ms pause.
                    await FSTask.Delay(100);
                }

            }

            // Reached only after stop or an error; the base class then finishes the task.
            return await base.ExecTask();
        }
    }
}
