using System;

namespace VeryFS.Utilities.Async
{
    /// <summary>Makes an <see cref="FSTask{T}"/> that the holder completes with a result (a second
    /// completion is ignored).</summary>
    public class FSTaskCompletionSource<T>
    {
        private readonly FSTask<T> _task = new FSTask<T>();

        public FSTask<T> Task
        {
            get { return _task; }
        }

        public void SetResult(T result)
        {
            _task.TrySetResult(result);
        }

        public bool TrySetResult(T result)
        {
            return _task.TrySetResult(result);
        }

        public bool TrySetException(Exception exception)
        {
            return _task.TrySetException(exception);
        }
    }
}
