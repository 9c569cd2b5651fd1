namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NotifyID
    {
        public const string CMD_IDE_EDITEREVALUATE = "CMD_IDE_EDITEREVALUATE";
    }
}
