namespace Scripts.Hotfix
{
    /// <summary>Which works view an edit was started from.</summary>
    public enum MyWorkMasterType
    {
        /// <summary>Not said (the edit context is dropped when the works are reloaded).</summary>
        None = 0,

        /// <summary>A work's detail view (the edit context is kept).</summary>
        Detail = 1,
    }
}
