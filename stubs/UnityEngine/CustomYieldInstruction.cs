// Stand-in for Unity's UnityEngine.CustomYieldInstruction (the engine is not here): a wait that
// lasts while keepWaiting is true, checked once a frame.
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base class of custom waits: the coroutine waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }
}
