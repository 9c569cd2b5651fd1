namespace Scripts.Hotfix
{
    /// <summary>
    /// The kind of a result printed to the IDE's terminal (the natural order; no server numbers
    /// are known).
    /// </summary>
    public enum PregResultTypes
    {
        Normal = 0,
        Error = 1,
    }
}
