// Stand-in for Unity's UnityEngine.Touch (the engine is not here): one finger on a touch screen.
namespace UnityEngine
{
    /// <summary>A finger touching the screen.</summary>
    public struct Touch
    {
    }
}
