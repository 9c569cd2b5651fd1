// Stand-in for Unity's UnityEngine.VerticalWrapMode (the engine is not here): text at the vertical edge of its box.
namespace UnityEngine
{
    /// <summary>What text does at the vertical edge of its box.</summary>
    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }
}
