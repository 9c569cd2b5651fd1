// Stand-in for Unity's UnityEngine.WaitForFixedUpdate (the engine is not here): the stand-in has
// no separate physics step, so the coroutine resumes on the next frame.
namespace UnityEngine
{
    /// <summary>Resumes a coroutine on the next (physics) step.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
