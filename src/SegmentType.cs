/// <summary>
/// Two segment kinds: Normal is 0 and BgWrapped is 1.
/// </summary>
public enum SegmentType
{
    Normal = 0,
    BgWrapped = 1
}
