/*
 * Frame-count counterpart of the seconds delay: it stays Running until the given number of frames
 * have passed since its first tick, then succeeds, and exit or reset rearm it.
 */
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class DelayFrameAction : ActionNode
    {
        private int frame;
        private readonly int frames;

        public DelayFrameAction(int frames)
        {
            this.frames = frames;
            frame = -1;
            name = $"Delay {frames} frame";
        }

        protected override void OnExit()
        {
            frame = -1;
        }

        protected override BTNodeStatus OnExecute()
        {
            // For example, with frames = 2 started at frame 100, the tick at 101 returns Running
            // and the tick at 102 returns Success.
            if (frame < 0)
            {
                frame = Time.frameCount;
            }
            else if (Time.frameCount - frame >= frames)
            {
                return BTNodeStatus.Success;
            }

            return BTNodeStatus.Running;
        }

        protected override void OnReset()
        {
            frame = -1;
        }
    }
}
