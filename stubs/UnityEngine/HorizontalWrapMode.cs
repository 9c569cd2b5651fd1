// Stand-in for Unity's UnityEngine.HorizontalWrapMode (the engine is not here): text at the horizontal edge of its box.
namespace UnityEngine
{
    /// <summary>What text does at the horizontal edge of its box.</summary>
    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }
}
