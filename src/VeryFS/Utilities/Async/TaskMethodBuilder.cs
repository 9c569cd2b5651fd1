/*
 * Lets methods declared async FSTask run and complete an FSTask. The compiler calls Create and
 * then Start, which runs the body on the caller's thread up to its first pending await, and reads
 * Task afterwards. The task is made lazily, and a method that finishes without waiting gets the
 * shared completed task, so nothing new is allocated. At the first pending await, the state
 * machine is copied once into a runner, and that runner's Run serves as the continuation for every
 * later await.
 */
using System;
using System.Runtime.CompilerServices;

namespace VeryFS.Utilities.Async
{
    /// <summary>The async method builder of <see cref="FSTask"/> (used by the compiler for
    /// <c>async FSTask</c> methods).</summary>
    public struct TaskMethodBuilder
    {
        private FSTask _task;
        private Action _moveNext;

        public static TaskMethodBuilder Create()
        {
            return default(TaskMethodBuilder);
        }

        public FSTask Task
        {
            get
            {
                // Read after Start returns; if the method is still pending, MoveNextAction has
                // already made this task, so the caller and the runner share one object.
                if (_task == null)
                {
                    _task = new FSTask();
                }
                return _task;
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            // No execution context is captured or restored around this first step.
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            if (_task == null)
            {
                // Finished before anything awaited: the shared completed task stands for it.
                _task = FSTask.CompletedTask;
            }
            else
            {
                _task.TrySetResult();
            }
        }

        public void SetException(Exception exception)
        {
            // Goes through Task so that a method which throws before any await still hands back a
            // faulted task.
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
                _task = new FSTask();
            }
            // The runner and its delegate are made once per call; each later await reuses them.
            if (_moveNext == null)
            {
                // Both are set before the machine is copied into the runner, so the copy has them.
                var runner = new StateMachineRunner<TStateMachine>();
                _moveNext = runner.Run;
                runner.StateMachine = stateMachine;
            }
            return _moveNext;
        }
    }
}
