namespace Scripts.Hotfix
{
    /// <summary>
    /// Whether the code of the open file was changed since it was last cached.
    /// </summary>
    public enum eCodeState
    {
        changed,
        saved,
    }
}
