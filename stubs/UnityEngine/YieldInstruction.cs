// Stand-in for Unity's UnityEngine.YieldInstruction (the engine is not here): the base of the
// values a coroutine yields to wait; EngineLoop reads them.
namespace UnityEngine
{
    /// <summary>Base class of the wait instructions a coroutine can yield.</summary>
    public class YieldInstruction
    {
    }
}
