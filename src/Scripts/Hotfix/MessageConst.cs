namespace Scripts.Hotfix
{
    /// <summary>Names of the app messages sent through MessageManager.</summary>
    public static class MessageConst
    {
        public static class Task
        {
            /// <summary>Saving a creation work to the server failed (args: reason).</summary>
            public const string MSG_SAVING_CREATION = "MSG_SAVING_CREATION";
        }
    }
}
