// Stand-in for Unity's UnityEngine.GUILayoutOption (the engine is not here): an option of a GUILayout call.
namespace UnityEngine
{
    /// <summary>A layout option for GUILayout calls.</summary>
    public sealed class GUILayoutOption
    {
    }
}
