using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Asks the connected board for its hardware info; the answer goes to
    /// <see cref="LZ4ChannelTaskPool.reqSysHardwareInfoRet"/>. With no board connected the task
    /// ends with an error.
    /// </summary>
    public class ChannelReqHardwareInfoTask : ChannelTask
    {
        public ChannelReqHardwareInfoTask() : base(null)
        {
        }

        protected override async FSTask<bool> ExecTask()
        {
            if (!LZ4ChannelTaskPool.IsConnected)
            {
                isError = true;
                errMsg = "没有连接硬件";
            }
            return await base.ExecTask();
        }
    }
}
