namespace Scripts.Hotfix
{
    /// <summary>The result shown in the answer result popup. Values follow the natural order.</summary>
    public enum SubmitResult
    {
        Right,
        Wrong,
    }
}
