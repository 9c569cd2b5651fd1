using System.Runtime.CompilerServices;

namespace VeryFS.Utilities.Async
{
    /// <summary>Holds the one boxed copy of an async method's state machine and resumes it.</summary>
    internal sealed class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;

        public void Run()
        {
            StateMachine.MoveNext();
        }
    }
}
