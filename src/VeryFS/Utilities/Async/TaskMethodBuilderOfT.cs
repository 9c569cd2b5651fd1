/*
 * Does for methods declared async FSTask<T> what the non-generic builder does, with one
 * difference: SetResult always goes through Task. A method that finishes without waiting therefore
 * gets its own new task holding the value, not a shared one. Start still runs the body
 * synchronously up to its first pending await.
 */
using System;
using System.Runtime.CompilerServices;

namespace VeryFS.Utilities.Async
{
    /// <summary>The async method builder of <see cref="FSTask{T}"/> (used by the compiler for
    /// <c>async FSTask&lt;T&gt;</c> methods).</summary>
    public struct TaskMethodBuilder<T>
    {
        private FSTask<T> _task;
        private Action _moveNext;

        public static TaskMethodBuilder<T> Create()
        {
            return default(TaskMethodBuilder<T>);
        }

        public FSTask<T> Task
        {
            get
            {
                if (_task == null)
                {
                    _task = new FSTask<T>();
                }
                return _task;
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            // The body runs here on the caller's thread, so code before the first await, such as
            // SendAsync's early returns, finishes before the caller gets the task.
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            // Creates the task if the method ended before any pending await, then completes it
            // with the value; SendAsync's return for an empty URL takes this path.
            Task.TrySetResult(result);
        }

        public void SetException(Exception exception)
        {
            Task.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(MoveNextAction(ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(MoveNextAction(ref stateMachine));
        }

        private Action MoveNextAction<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (_task == null)
            {
                // The caller reads Task only after Start returns, so the task must exist by the
                // first pending await for both sides to see the same object.
                _task = new FSTask<T>();
            }
            if (_moveNext == null)
            {
                // Both are set before the machine is copied into the runner, so the copy has them.
                var runner = new StateMachineRunner<TStateMachine>();
                // Cached so that every later await in this call resumes through the same runner.
                _moveNext = runner.Run;
                runner.StateMachine = stateMachine;
            }
            return _moveNext;
        }
    }
}
