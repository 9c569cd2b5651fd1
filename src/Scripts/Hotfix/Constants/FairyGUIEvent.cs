namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class FairyGUIEvent
    {
        public const string CHANGE_IDE_SCREEN = "CHANGE_IDE_SCREEN";
        public const string EVENT_LEAVE_QUESTION = "EVENT_LEAVE_QUESTION";
        public const string EVT_ON_JUMP_SCENE_CLOSE = HotEvents.EVT_ON_JUMP_SCENE_CLOSE;
        public const string EVT_ON_JUMP_SCENE_OPEN = HotEvents.EVT_ON_JUMP_SCENE_OPEN;
        public const string EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN = HotEvents.EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN;
        public const string EVT_ON_POPUP_TASK_CLOSE = HotEvents.EVT_ON_POPUP_TASK_CLOSE;
    }
}
