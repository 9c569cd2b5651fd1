namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class GameEvent
    {
        public const string CPP_OJ_JUDGE_COMPLETE = HotEvents.EVT_CPP_OJ_JUDGE_COMPLETE;
        public const string EVENT_LIVE_REPLAY_LOADING = HotEvents.EVENT_LIVE_REPLAY_LOADING;
        public const string EVENT_LIVE_REPLAY_REINIT = HotEvents.EVENT_LIVE_REPLAY_REINIT;
        public const string EVENT_LIVE_REPLAY_VIDEO_LOAD_COMPLETE = HotEvents.EVENT_LIVE_REPLAY_VIDEO_LOAD_COMPLETE;
        public const string EVENT_LIVE_REPLAY_VIDEO_PAUSE = HotEvents.EVENT_LIVE_REPLAY_VIDEO_PAUSE;
        public const string EVENT_LIVE_REPLAY_VIDEO_PLAY_COMPLETE = HotEvents.EVENT_LIVE_REPLAY_VIDEO_PLAY_COMPLETE;
        public const string EVENT_LIVE_REPLAY_VIDEO_POS_CHANGE = HotEvents.EVENT_LIVE_REPLAY_VIDEO_POS_CHANGE;
        public const string EVENT_LIVE_REPLAY_VIDEO_STOP = HotEvents.EVENT_LIVE_REPLAY_VIDEO_STOP;
        public const string EVENT_LIVE_ROOM_QUIT = HotEvents.EVENT_LIVE_ROOM_QUIT;
        public const string EVENT_LIVE_ROOM_UPDATE_CHATLIST = HotEvents.EVENT_LIVE_ROOM_UPDATE_CHATLIST;
        public const string EVT_VOTE_STOP = HotEvents.EVT_VOTE_STOP;
    }
}
