using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A behaviour that only hosts coroutines, for code that is not a behaviour itself; reach it
    /// as <c>MonoSingleton&lt;AsyncCoroutineRunner&gt;.Instance</c>.
    /// </summary>
    public class AsyncCoroutineRunner : MonoSingleton<AsyncCoroutineRunner>
    {
    }
}
