namespace Scripts.Hotfix
{
    /// <summary>
    /// How the IDE's origin project is to be updated on the next entry (members as the callers
    /// use them; numbers in natural order).
    /// </summary>
    public enum ScratchUpdateType
    {
        None,
        RefreshOriginProj,
    }
}
