namespace Scripts.Hotfix
{
    /// <summary>
    /// The kind of app a work is made in, sent with homework drafts. Only the normal app is
    /// named by the callers; its number is the enum's natural first value.
    /// </summary>
    public enum AppType
    {
        Normal = 0,
    }
}
