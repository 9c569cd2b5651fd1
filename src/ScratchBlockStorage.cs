/// <summary>
/// What the C++ hardware IDE reads of the block storage's definitions: the save kinds it sends
/// with an answer.
/// </summary>
public static class ScratchBlockStorage
{
    /// <summary>
    /// The save_type of a committed answer; the numbers are the ones the C++ IDE sends for the same
    /// saves (a save with the wait window 2, a background save 1).
    /// </summary>
    public enum SaveType
    {
        ST_AutoSave = 1,
        ST_Save = 2,
    }
}
