// Stand-in for Unity's UnityEngine.AsyncOperation (the engine is not here): an operation that
// finishes on some frame; EngineLoop polls it and then raises `completed` on the main thread.
using System;

namespace UnityEngine
{
    /// <summary>An asynchronous operation completed by the frame loop.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> completedHandlers;
        private bool finished;

        public bool isDone
        {
            get { return finished; }
        }

        public virtual float progress
        {
            get { return finished ? 1f : 0f; }
        }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>Raised on the frame loop when the operation is done (at once if it already is).</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (finished)
                {
                    value(this);
                }
                else
                {
                    completedHandlers += value;
                }
            }
            remove
            {
                completedHandlers -= value;
            }
        }

        /// <summary>An operation that is already done.</summary>
        internal static AsyncOperation Done()
        {
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }

        /// <summary>Returns true once the work behind the operation is over (checked each frame).</summary>
        internal virtual bool PollDone()
        {
            return true;
        }

        /// <summary>Registers the operation with the frame loop.</summary>
        internal void Begin()
        {
            EngineLoop.Track(this);
        }

        /// <summary>Marks the operation done and calls the `completed` handlers.</summary>
        internal void Finish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            if (handlers != null)
            {
                try
                {
                    handlers(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
