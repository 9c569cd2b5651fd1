namespace Scripts.Hotfix
{
    /// <summary>Where the saving of a homework work stands.</summary>
    public enum WorkStatus
    {
        NONE,
        SAVING,
        COMPLETED
    }
}
