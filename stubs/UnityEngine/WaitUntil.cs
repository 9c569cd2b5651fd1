// Stand-in for Unity's UnityEngine.WaitUntil (the engine is not here): waits until a condition holds.
using System;

namespace UnityEngine
{
    /// <summary>Suspends a coroutine until the predicate returns true.</summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }
}
