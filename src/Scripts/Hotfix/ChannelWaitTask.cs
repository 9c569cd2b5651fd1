/*
 * Waits the given seconds, kept in the inherited inObject, then finishes as a ChannelTask.
 */
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class ChannelWaitTask : ChannelTask
    {
        public ChannelWaitTask(float sec, Action<int> t = null) : base(t)
        {
            inObject = sec;
        }

        protected override async FSTask<bool> ExecTask()
        {
            // inObject must still hold a boxed float here; the wait truncates to whole
            // milliseconds, so 1.5 s waits 1500 ms.
            float sec = (float)inObject;
            await FSTask.Delay((int)(sec * 1000));
            return await base.ExecTask();
        }
    }
}
