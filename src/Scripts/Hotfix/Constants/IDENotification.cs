namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this older name; each constant is the same string as the one in
    /// HotEvents, Scratch2DEvents or the const.define classes where those hold it, so senders and
    /// listeners using either name meet. The rest are their own names as strings.
    /// </summary>
    public static class IDENotification
    {
        public const string EVENT_LEAVE_QUESTION = "EVENT_LEAVE_QUESTION";
        public const string EVT_DELETE_FILE = Scratch2DEvents.EVT_DELETE_FILE;
        public const string EVT_FILE_SYSTEM_TREE_UPDATE_SELECTED = HotEvents.EVT_FILE_SYSTEM_TREE_UPDATE_SELECTED;
        public const string EVT_FILE_TREE_ITEM_DOUBLE_CLICKED = Scratch2DEvents.EVT_FILE_TREE_ITEM_DOUBLE_CLICKED;
        public const string EVT_IDE_NO_OPEN_CODE_FILE = HotEvents.EVT_IDE_NO_OPEN_CODE_FILE;
        public const string EVT_PYTHON_EXPAND_FOLDER = HotEvents.EVT_PYTHON_EXPAND_FOLDER;
        public const string EVT_PYTHON_FOLDER_STATE_CHANGE = HotEvents.EVT_PYTHON_FOLDER_STATE_CHANGE;
        public const string EVT_PYTHON_HIDE_FILESYSTEM_TREE = HotEvents.EVT_PYTHON_HIDE_FILESYSTEM_TREE;
        public const string EVT_PYTHON_IDE_FOCUS = HotEvents.EVT_PYTHON_IDE_FOCUS;
        public const string EVT_PYTHON_IDE_RENAME_START = HotEvents.EVT_PYTHON_IDE_RENAME_START;
        public const string EVT_PYTHON_QUICK_INPUT_VIEW_SHOW = HotEvents.EVT_PYTHON_QUICK_INPUT_VIEW_SHOW;
        public const string EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE = HotEvents.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE;
        public const string EVT_PYTHON_SOFT_START_RUN = HotEvents.EVT_PYTHON_SOFT_START_RUN;
        public const string EVT_PYTHON_SOFT_STOP_RUN = HotEvents.EVT_PYTHON_SOFT_STOP_RUN;
        public const string EVT_PYTHON_SOFT_UPDATE_DIR = HotEvents.EVT_PYTHON_SOFT_UPDATE_DIR;
        public const string EVT_RENAME_FILE_END = Scratch2DEvents.EVT_RENAME_FILE_END;
        public const string EVT_UPDATE_SOFT_THEME = Scratch2DEvents.EVT_UPDATE_SOFT_THEME;
        public const string IDE_QUIT = Scratch2DEvents.IDE_QUIT;
    }
}
