namespace Scripts.Hotfix
{
    /// <summary>
    /// Where a save of the IDE's work comes from, as SaveAsync's event type takes it.
    /// </summary>
    public static class COMM_SAVE_SOURCE
    {
        /// <summary>A save the IDE makes by itself (before a run, on leaving).</summary>
        public const string AutoSave = "AutoSave";
    }
}
