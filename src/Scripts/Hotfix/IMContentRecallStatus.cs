namespace Scripts.Hotfix
{
    /// <summary>Whether an IM message was taken back (the value of a message's recallStatus; -1 when it was not).</summary>
    public enum IMContentRecallStatus
    {
        /// <summary>The message was recalled (MsgRecallCommand sets this).</summary>
        Recall = 1,
    }
}
