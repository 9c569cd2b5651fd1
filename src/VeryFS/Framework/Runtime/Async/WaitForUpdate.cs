/*
 * A coroutine yield that keeps waiting while the frame count still equals the frame in which the
 * instance was made, so it ends on the next frame.
 */
using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Waits until the next frame's update.</summary>
    public class WaitForUpdate : CustomYieldInstruction
    {
        private readonly int _frame = Time.frameCount;

        public override bool keepWaiting
        {
            get { return Time.frameCount == _frame; }
        }
    }
}
