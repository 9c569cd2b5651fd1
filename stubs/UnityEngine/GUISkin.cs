// Stand-in for Unity's UnityEngine.GUISkin (the engine is not here): the styles of the immediate-mode GUI.
namespace UnityEngine
{
    /// <summary>A set of GUI styles.</summary>
    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }
}
