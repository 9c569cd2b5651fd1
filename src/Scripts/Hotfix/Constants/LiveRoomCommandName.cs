namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class LiveRoomCommandName
    {
        public const string GOT_GIFT_INFO = "GOT_GIFT_INFO";
        public const string REQUEST_QUESTION_DETAIL = "REQUEST_QUESTION_DETAIL";
        public const string UPDATE_DIRECTOR_COMMAND_UI = "UPDATE_DIRECTOR_COMMAND_UI";
    }
}
