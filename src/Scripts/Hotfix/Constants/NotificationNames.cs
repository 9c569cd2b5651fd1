/*
 * Gives notification names as compile-time constants, so each value is copied into every caller
 * when it is built; if a source constant in another class changes, code using these names only
 * sees the new string after it is rebuilt. Sender and listener must use exactly the same string to
 * meet.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this older name; each constant is the same string as the one in
    /// HotEvents, Scratch2DEvents or the const.define classes where those hold it, so senders and
    /// listeners using either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NotificationNames
    {
        /// <summary>
        /// A literal, so nothing ties it to another class; any sender or listener writing the
        /// string by hand must match this exact spelling.
        /// </summary>
        public const string APP_PAUSE = "APP_PAUSE";
        public const string CLOSE_IM_VIEW = HotEvents.CLOSE_IM_VIEW;
        public const string CMD_LOCK_SCREEN = HotEvents.CMD_LOCK_SCREEN;
        /// <summary>
        /// Both microphone names come from HotEventsEx rather than HotEvents, so a change there
        /// changes what they match.
        /// </summary>
        public const string EVENT_BEGIN_CONNECTMICROPHONE = HotEventsEx.EVENT_BEGIN_CONNECTMICROPHONE;
        public const string EVENT_END_CONNECTMICROPHONE = HotEventsEx.EVENT_END_CONNECTMICROPHONE;
        public const string EVENT_EXIT_RECORDCLASS = HotEvents.EVENT_EXIT_RECORDCLASS;
        /// <summary>
        /// A literal with no source constant; it stays the same even if a like-named constant
        /// elsewhere changes.
        /// </summary>
        public const string EVENT_LEAVE_QUESTION = "EVENT_LEAVE_QUESTION";
        public const string EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE = HotEvents.EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE;
        public const string EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME = HotEvents.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME;
        public const string EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE = HotEvents.EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE;
        public const string EVENT_LIVE_ROOM_MIC_ERROR = HotEvents.EVENT_LIVE_ROOM_MIC_ERROR;
        public const string EVENT_LIVE_ROOM_TEACHER_LEAVE = HotEvents.EVENT_LIVE_ROOM_TEACHER_LEAVE;
        public const string EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE = HotEvents.EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE;
        public const string EVENT_LIVE_ROOM_VIDEO_ERROR = HotEvents.EVENT_LIVE_ROOM_VIDEO_ERROR;
        /// <summary>
        /// A literal kept exactly as written; code that types the string by hand must repeat this
        /// spelling.
        /// </summary>
        public const string EVENT_MORTONG_SHUT_DOWN = "EVENT_MORTONG_SHUT_DOWN";
        public const string EVENT_RECORD_STATE_CHANGE = HotEvents.EVENT_RECORD_STATE_CHANGE;
        public const string EVENT_UPLOAD_END = HotEvents.EVENT_UPLOAD_END;
        public const string EVT_AUDIO_PLAYED = HotEvents.EVT_AUDIO_PLAYED;
        public const string EVT_AUDIO_STOPPED = HotEvents.EVT_AUDIO_STOPPED;
        public const string EVT_CHECK_NO_INPUT = HotEvents.EVT_CHECK_NO_INPUT;
        public const string EVT_EXIT_CLASSROOM = HotEvents.EVT_EXIT_CLASSROOM;
        public const string EVT_POPUP_VIDEO_VIEW_CLOSED = HotEvents.EVT_POPUP_VIDEO_VIEW_CLOSED;
        public const string EVT_SKIP_QUESTION = HotEvents.EVT_SKIP_QUESTION;
        public const string EVT_VIDEO_PLAYED = HotEvents.EVT_VIDEO_PLAYED;
        /// <summary>
        /// Scratch course exit and chapter switching come from Scratch2DEvents, so they meet
        /// listeners of that class.
        /// </summary>
        public const string EXIT_SCRATCH_COURSE = Scratch2DEvents.EXIT_SCRATCH_COURSE;
        /// <summary>
        /// Takes its value and spelling from HotEvents, so the name must be written as it stands.
        /// </summary>
        public const string ON_CACULATE_BOARD_SUM_SCORE = HotEvents.ON_CACULATE_BOARD_SUM_SCORE;
        public const string SWITCH_CHAPTER = Scratch2DEvents.SWITCH_CHAPTER;
    }
}
