namespace Scripts.Hotfix
{
    /// <summary>
    /// The live mode that AppProxy.EnterLiveMode holds: 0 when not in a live class; the live
    /// pages set 1 (big class), 2 (group class), 3 (group class with rich text) or 4 (rich text).
    /// </summary>
    public enum LiveMode
    {
        /// <summary>Not in a live class.</summary>
        None = 0,
    }
}
