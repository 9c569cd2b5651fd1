using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>A value promised for later: resolved with it or rejected with an error; awaitable as a task.</summary>
    public class Promise<T>
    {
        private readonly FSTaskCompletionSource<T> _source = new FSTaskCompletionSource<T>();

        public FSTask<T> Task => _source.Task;

        public void Reject(Exception error)
        {
            _source.TrySetException(error);
        }

        public static implicit operator FSTask(Promise<T> promise)
        {
            return promise.Task;
        }
    }

    /// <summary>An error with the server's code.</summary>
    public class Error : Exception
    {
        public int Code { get; }

        public Error(int code, string message) : base(string.IsNullOrEmpty(message) ? "Error " + code : message)
        {
            Code = code;
        }
    }
}
