namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// A node of a behaviour tree. Each tick runs <see cref="OnExecute"/>; the first tick of a run
    /// calls <see cref="OnEnter"/> before it, and the tick that ends with Success or Failure calls
    /// <see cref="OnExit"/> after it. Any other result (Running, Ready, Suspended) keeps the node
    /// working, and it is ticked again on the next frame. <see cref="Reset"/> puts the node back
    /// to the start of a run and calls <see cref="OnReset"/>; a runner resets a tree each time it
    /// starts it.
    /// </summary>
    public abstract class BTNode
    {
        /// <summary>The name shown in traces and tree dumps; the type name unless a node sets one.</summary>
        public string name;

        private bool _active;

        protected BTNode()
        {
            name = GetType().Name;
        }

        /// <summary>The last status the node reported; Ready before its first tick.</summary>
        public BTNodeStatus Status { get; private set; }

        /// <summary>The composite that holds this node, or null for a root.</summary>
        public ParentNode parent { get; internal set; }

        /// <summary>True for a node with no children.</summary>
        public virtual bool IsLeaf => true;

        /// <summary>The runner that ticks the node at present; null outside a tick.</summary>
        protected BehaviorTreeRunner Runner { get; private set; }

        /// <summary>
        /// When true, a Failure of this node ends the sequence that holds it. Steps written as
        /// functions and conditions are checks, so their Failure stops the sequence; the result of
        /// an action object or of a composite does not, and the sequence goes on with its next
        /// child (the app's learning steps always end with Failure, and its question nodes report
        /// Failure on a normal finish, and the course goes on after both).
        /// </summary>
        protected internal virtual bool StopsSequenceOnFailure => false;

        protected virtual void OnEnter()
        {
        }

        protected virtual void OnExit()
        {
        }

        protected virtual void OnReset()
        {
        }

        protected abstract BTNodeStatus OnExecute();

        /// <summary>Back to the start of a run: status Ready, OnReset called (children too).</summary>
        public virtual void Reset()
        {
            _active = false;
            Status = BTNodeStatus.Ready;
            OnReset();
        }

        /// <summary>True for Success and Failure, the two results that end a node's run.</summary>
        internal static bool IsFinished(BTNodeStatus status)
        {
            return status == BTNodeStatus.Success || status == BTNodeStatus.Failure;
        }

        /// <summary>Runs one tick of this node for <paramref name="runner"/> (which may be null).</summary>
        public BTNodeStatus Tick(BehaviorTreeRunner runner)
        {
            var previous = Runner;
            Runner = runner;
            try
            {
                if (!_active)
                {
                    _active = true;
                    Status = BTNodeStatus.Running;
                    runner?.NotifyPush(this);
                    OnEnter();
                }

                var result = OnExecute();
                Status = result;
                runner?.NotifyExecuted(this);
                if (IsFinished(result))
                {
                    _active = false;
                    OnExit();
                    runner?.NotifyPop(this);
                }

                return result;
            }
            finally
            {
                Runner = previous;
            }
        }
    }
}
