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

    /// <summary>What text does at the horizontal edge of its box.</summary>
    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    /// <summary>What text does at the vertical edge of its box.</summary>
    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }
}
