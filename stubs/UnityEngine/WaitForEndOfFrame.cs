// Stand-in for Unity's UnityEngine.WaitForEndOfFrame (the engine is not here): makes a coroutine
// resume at the end of the current frame, after LateUpdate.
namespace UnityEngine
{
    /// <summary>Resumes a coroutine at the end of the frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
