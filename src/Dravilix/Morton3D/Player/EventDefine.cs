namespace Dravilix.Morton3D.Player
{
    /// <summary>Notification names and event values the course player's exam actions use.</summary>
    public static class EventDefine
    {
        public const string EVT_HIDE_POPUP_LOADING = "EVT_HIDE_POPUP_LOADING";
        public const string EVT_UPDATE_UI_LOADING_DATA = "EVT_UPDATE_UI_LOADING_DATA";

        /// <summary>The state a learning event's snapshot is taken with, by why it is reported.</summary>
        public static class BehaviorReason
        {
            /// <summary>Saved automatically while answering.</summary>
            public const int AutoSave = 2;

            /// <summary>Handed in for review.</summary>
            public const int ReviewSubmit = 3;
        }
    }
}
