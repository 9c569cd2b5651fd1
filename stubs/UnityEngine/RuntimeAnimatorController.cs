// Stand-in for Unity's UnityEngine.RuntimeAnimatorController (the engine is not here): an Animator's controller asset.
namespace UnityEngine
{
    /// <summary>The controller asset of an Animator.</summary>
    public class RuntimeAnimatorController : Object
    {
    }
}
