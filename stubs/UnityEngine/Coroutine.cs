// Stand-in for Unity's UnityEngine.Coroutine (the engine is not here): a running coroutine that
// EngineLoop steps each frame; another coroutine may yield it to wait for its end.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A coroutine started by MonoBehaviour.StartCoroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;

        /// <summary>What the coroutine waits for now (null: the next frame).</summary>
        internal object Waiting;
        internal int YieldFrame;
        internal float ResumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            Stack.Push(routine);
        }
    }
}
