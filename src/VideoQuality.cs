/// <summary>
/// Four quality levels, 0 to 3, in the order OD, HD, SD, LD.
/// </summary>
public enum VideoQuality
{
    OD = 0,
    HD = 1,
    SD = 2,
    LD = 3
}
