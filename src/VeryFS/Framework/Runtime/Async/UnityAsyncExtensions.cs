using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Awaits the engine's waits (WaitForEndOfFrame, WaitForSeconds, custom waits, async
    /// operations such as web requests), as tasks or directly: each runs as a coroutine of the
    /// engine and the task completes when the coroutine passes it.
    /// </summary>
    public static class UnityAsyncExtensions
    {
        /// <summary>The behaviour the coroutines run on.</summary>
        private sealed class Runner : MonoBehaviour
        {
        }

        private static Runner _runner;

        public static FSTask AsTask(this YieldInstruction instruction)
        {
            return Wait(instruction);
        }

        public static FSTask AsTask(this CustomYieldInstruction instruction)
        {
            return Wait(instruction);
        }

        public static FSTask AsTask(this AsyncOperation operation)
        {
            return Wait(operation);
        }

        /// <summary>
        /// Awaits a web request, calling <paramref name="onUpdate"/> with the request once a frame
        /// while it runs (to report progress or abort it); a null callback only waits.
        /// </summary>
        public static FSTask AsTask(this UnityWebRequestAsyncOperation operation, System.Action<UnityWebRequest> onUpdate)
        {
            if (onUpdate == null)
            {
                return Wait(operation);
            }
            return Wait(Watch(operation, onUpdate));
        }

        /// <summary>Lets an engine wait be awaited directly (<c>await new WaitForEndOfFrame()</c>).</summary>
        public static FSTask.Awaiter GetAwaiter(this YieldInstruction instruction)
        {
            return Wait(instruction).GetAwaiter();
        }

        public static FSTask.Awaiter GetAwaiter(this AsyncOperation operation)
        {
            return Wait(operation).GetAwaiter();
        }

        private static FSTask Wait(object instruction)
        {
            FSTaskCompletionSource source = new FSTaskCompletionSource();
            if (_runner == null)
            {
                GameObject holder = new GameObject("UnityAsyncExtensions");
                Object.DontDestroyOnLoad(holder);
                _runner = holder.AddComponent<Runner>();
            }
            _runner.StartCoroutine(Routine(instruction, source));
            return source.Task;
        }

        private static IEnumerator Watch(UnityWebRequestAsyncOperation operation, System.Action<UnityWebRequest> onUpdate)
        {
            while (!operation.isDone)
            {
                onUpdate(operation.webRequest);
                yield return null;
            }
        }

        private static IEnumerator Routine(object instruction, FSTaskCompletionSource source)
        {
            yield return instruction;
            source.TrySetResult();
        }
    }
}
