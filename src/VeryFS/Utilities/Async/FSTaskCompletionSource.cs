using System;

namespace VeryFS.Utilities.Async
{
    /// <summary>Makes an <see cref="FSTask"/> that the holder completes (a second completion is ignored).</summary>
    public class FSTaskCompletionSource
    {
        private readonly FSTask _task = new FSTask();

        public FSTask Task
        {
            get { return _task; }
        }

        public void SetResult()
        {
            _task.TrySetResult();
        }

        public bool TrySetResult()
        {
            return _task.TrySetResult();
        }
    }
}
