// Stand-in for Unity's UnityEngine.WaitWhile (the engine is not here): waits while a condition holds.
using System;

namespace UnityEngine
{
    /// <summary>Suspends a coroutine while the predicate returns true.</summary>
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }
}
