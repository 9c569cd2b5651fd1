namespace Scripts.Hotfix
{
    /// <summary>The kind of IDE window an AI controller info is for (natural order).</summary>
    public enum WindowType
    {
        Task,
        Creative,
    }
}
