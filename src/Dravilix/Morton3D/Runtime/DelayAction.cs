/*
 * Behaviour-tree leaf that returns Running until the given seconds of Time.time have passed since
 * its first tick, and then returns Success. Exit and reset both put the start stamp back to -1, so
 * the wait starts over on the next run.
 */
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class DelayAction : ActionNode
    {
        private float _time;
        private readonly float _seconds;

        public DelayAction(float seconds)
        {
            _seconds = seconds;
            name = "Delay " + _seconds + "s";
            _time = -1f;
        }


        protected override void OnExit()
        {
            _time = -1;
        }

        protected override BTNodeStatus OnExecute()
        {
            // The first tick only records the start time, so even a zero-second delay succeeds one
            // tick later.
            if (_time < 0)
            {
                _time = Time.time;
            }
            else if (Time.time - _time >= _seconds)
            {
                return BTNodeStatus.Success;
            }

            return BTNodeStatus.Running;
        }


        protected override void OnReset()
        {
            _time = -1;
        }
    }
}
