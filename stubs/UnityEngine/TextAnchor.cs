// Stand-in for Unity's UnityEngine.TextAnchor (the engine is not here): where text sits in its box.
namespace UnityEngine
{
    /// <summary>Anchor of text within its rectangle.</summary>
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }
}
