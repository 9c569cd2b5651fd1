namespace Scripts.Hotfix
{
    /// <summary>
    /// Kinds of a course unit's resource files. The server's numbers are not known here, so the
    /// members take their natural order.
    /// </summary>
    public enum ResourceType
    {
        MortonPack,
    }
}
