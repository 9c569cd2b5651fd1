using System.Collections.Generic;

namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// Ticks every unfinished child on each tick, in order, and stays Running while any child is
    /// still working. Its result once all have finished depends on <see cref="Mode"/>.
    /// </summary>
    public class ParallelNode : ParentNode
    {
        /// <summary>How a parallel node turns its children's results into its own.</summary>
        public enum BehaviorMode
        {
            /// <summary>Waits for every child; succeeds only if every child succeeded.</summary>
            RequireAll,

            /// <summary>Pending while any child is busy; succeeds once every child has finished.</summary>
            PendingOnEveryBusy,
        }

        private readonly HashSet<BTNode> _finished = new HashSet<BTNode>();
        private bool _anyFailed;

        public ParallelNode() : this(null)
        {
        }

        public ParallelNode(string name, BehaviorMode mode = BehaviorMode.RequireAll) : base(name)
        {
            Mode = mode;
        }

        public BehaviorMode Mode { get; }

        protected override void OnEnter()
        {
            _finished.Clear();
            _anyFailed = false;
        }

        protected override void OnReset()
        {
            _finished.Clear();
            _anyFailed = false;
        }

        protected override BTNodeStatus OnExecute()
        {
            bool busy = false;
            // A copy, so a child that adds or removes siblings does not upset this tick.
            var current = children.ToArray();
            foreach (var child in current)
            {
                if (_finished.Contains(child))
                {
                    continue;
                }

                var status = child.Tick(Runner);
                if (IsFinished(status))
                {
                    _finished.Add(child);
                    if (status == BTNodeStatus.Failure)
                    {
                        _anyFailed = true;
                    }
                }
                else
                {
                    busy = true;
                }
            }

            if (busy)
            {
                return BTNodeStatus.Running;
            }

            if (Mode == BehaviorMode.RequireAll && _anyFailed)
            {
                return BTNodeStatus.Failure;
            }

            return BTNodeStatus.Success;
        }
    }
}
