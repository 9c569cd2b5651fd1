namespace ScratchIDE.Proxy
{
    /// <summary>
    /// Whether a committed answer is right; the number is what the answer builder's SetIsRight
    /// takes (1 right, 0 wrong).
    /// </summary>
    public enum CommitResultType
    {
        Error = 0,
        Right = 1,
    }
}
