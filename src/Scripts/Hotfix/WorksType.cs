namespace Scripts.Hotfix
{
    /// <summary>What a work was made for. (Server numbers unknown: natural order.)</summary>
    public enum WorksType
    {
        QUESTION,
        HOMEWORK,
        FREE_CREATION
    }
}
