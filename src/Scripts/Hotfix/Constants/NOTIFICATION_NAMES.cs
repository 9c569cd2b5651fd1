/*
 * Gathers notification names as string constants, most taken directly from HotEvents, HotEventsEx,
 * Scratch2DEvents or MultiWindowMainEventDef and a few written as literals. Because every entry is
 * a const, the compiler copies the string into each place that uses it, so a change to a value in
 * a source class reaches users of this class only when they are rebuilt. The class holds no state
 * and needs no order of use; it only gives a second name to strings that must match exactly
 * wherever they are posted or observed.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this older name; each constant is the same string as the one in
    /// HotEvents, Scratch2DEvents or the const.define classes where those hold it, so senders and
    /// listeners using either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NOTIFICATION_NAMES
    {
        /// <summary>
        /// Entries follow ordinal order of name rather than being grouped by source class, so a new
        /// alias goes where its name sorts, and its source must be read from its right-hand side.
        /// </summary>
        public const string ANSWER_INPUT_FIELD_FOCUS_UPDATE = Scratch2DEvents.ANSWER_INPUT_FIELD_FOCUS_UPDATE;
        /// <summary>
        /// A literal rather than an alias, so this class itself fixes the string; a sender that
        /// spells it any other way, case included, will not reach listeners that use this constant.
        /// </summary>
        public const string APP_RESUME = "APP_RESUME";
        public const string CMD_IDE_READY = HotEvents.CMD_IDE_READY;
        public const string CMD_IMG_TXT_MIXED_POPUP = HotEvents.CMD_IMG_TXT_MIXED_POPUP;
        public const string CMD_LOCK_SCREEN = HotEvents.CMD_LOCK_SCREEN;
        public const string CMD_SHOW_MISSION_WEB = HotEvents.CMD_SHOW_MISSION_WEB;
        public const string ESCAPEKEYDOWN = "ESCAPEKEYDOWN";
        /// <summary>
        /// Taken from HotEventsEx, a separate class from HotEvents, so that is where its value is
        /// defined.
        /// </summary>
        public const string EVENT_BEGIN_CONNECTMICROPHONE = HotEventsEx.EVENT_BEGIN_CONNECTMICROPHONE;
        /// <summary>
        /// This literal and the two question literals below equal their own names, yet other EVENT_
        /// entries are aliases, so the prefix alone does not show whether a name is defined here.
        /// </summary>
        public const string EVENT_COMMIT_HOMEWORK = "EVENT_COMMIT_HOMEWORK";
        public const string EVENT_ENTER_QUESTION = "EVENT_ENTER_QUESTION";
        public const string EVENT_FREE_CREATION_REUPLOAD = HotEvents.EVENT_FREE_CREATION_REUPLOAD;
        public const string EVENT_LEAVE_QUESTION = "EVENT_LEAVE_QUESTION";
        /// <summary>
        /// This entry and EVT_BROADCAST_AUDIO are separate constants from HotEvents; whether their
        /// strings differ is decided there, not here.
        /// </summary>
        public const string EVT_ADDBROADCAST_AUDIO = HotEvents.EVT_ADDBROADCAST_AUDIO;
        public const string EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE = Scratch2DEvents.EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE;
        public const string EVT_AUDIO_PLAYED = HotEvents.EVT_AUDIO_PLAYED;
        public const string EVT_AUDIO_STOPPED = HotEvents.EVT_AUDIO_STOPPED;
        public const string EVT_BROADCAST_AUDIO = HotEvents.EVT_BROADCAST_AUDIO;
        public const string EVT_CHANGE_KEYBOARD_SETTING = HotEvents.EVT_CHANGE_KEYBOARD_SETTING;
        public const string EVT_DELETE_FILE = Scratch2DEvents.EVT_DELETE_FILE;
        public const string EVT_EXIT_CLASSROOM = HotEvents.EVT_EXIT_CLASSROOM;
        public const string EVT_FILE_TREE_ITEM_DOUBLE_CLICKED = Scratch2DEvents.EVT_FILE_TREE_ITEM_DOUBLE_CLICKED;
        public const string EVT_HIDE_POPUP_LOADING = HotEvents.EVT_HIDE_POPUP_LOADING;
        public const string EVT_HIDE_SCRATCH_MORTON_POPUP = Scratch2DEvents.EVT_HIDE_SCRATCH_MORTON_POPUP;
        public const string EVT_HISTORYVIDEO_HIDE = HotEvents.EVT_HISTORYVIDEO_HIDE;
        public const string EVT_IDE_ENTERED = Scratch2DEvents.EVT_IDE_ENTERED;
        /// <summary>
        /// The _LATER and _PRE report names are relayed as a pair from HotEvents; this class sets
        /// no order between them.
        /// </summary>
        public const string EVT_IDE_IDE_REPORT_LATER = HotEvents.EVT_IDE_IDE_REPORT_LATER;
        public const string EVT_IDE_IDE_REPORT_PRE = HotEvents.EVT_IDE_IDE_REPORT_PRE;
        /// <summary>
        /// The top and bottom layer names are separate literals, so a listener for one never
        /// receives the other.
        /// </summary>
        public const string EVT_IDE_LAYER_BOTTOM = "EVT_IDE_LAYER_BOTTOM";
        public const string EVT_IDE_LAYER_TOP = "EVT_IDE_LAYER_TOP";
        public const string EVT_IDE_TASK_TARETWEB_SIZE = HotEvents.EVT_IDE_TASK_TARETWEB_SIZE;
        public const string EVT_IM_POPUPVIEW_CLOSED = HotEvents.EVT_IM_POPUPVIEW_CLOSED;
        public const string EVT_IM_POPUPVIEW_OPEN = HotEvents.EVT_IM_POPUPVIEW_OPEN;
        public const string EVT_IM_RECORD_BEGIN = HotEvents.EVT_IM_RECORD_BEGIN;
        public const string EVT_IM_RECORD_END = HotEvents.EVT_IM_RECORD_END;
        public const string EVT_JS_ERROR_LOG = HotEvents.EVT_JS_ERROR_LOG;
        public const string EVT_JS_POST_UNITY_FUNC = HotEvents.EVT_JS_POST_UNITY_FUNC;
        /// <summary>
        /// Live-course entries mix sources: the scene jump, the save before quitting and the two
        /// preview names come from MultiWindowMainEventDef, while the quiz-end quit and the quiz
        /// state change come from HotEvents.
        /// </summary>
        public const string EVT_LIVE_COURSE_JUMP_TO_SCENE = MultiWindowMainEventDef.EVT_LIVE_COURSE_JUMP_TO_SCENE;
        public const string EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END = HotEvents.EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END;
        public const string EVT_LIVE_COURSE_QUIZ_STATE_CHANGE = HotEvents.EVT_LIVE_COURSE_QUIZ_STATE_CHANGE;
        public const string EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT = MultiWindowMainEventDef.EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT;
        public const string EVT_LIVE_COURSE_START_PREVIEW = MultiWindowMainEventDef.EVT_LIVE_COURSE_START_PREVIEW;
        public const string EVT_LIVE_COURSE_STOP_PREVIEW = MultiWindowMainEventDef.EVT_LIVE_COURSE_STOP_PREVIEW;
        public const string EVT_MAGIC_PYTHON_NOTICE_RESULT = Scratch2DEvents.EVT_MAGIC_PYTHON_NOTICE_RESULT;
        public const string EVT_ON_IM_AUDIO_PLAY = HotEvents.EVT_ON_IM_AUDIO_PLAY;
        public const string EVT_ON_JUMP_SCENE_CLOSE = HotEvents.EVT_ON_JUMP_SCENE_CLOSE;
        public const string EVT_ON_JUMP_SCENE_OPEN = HotEvents.EVT_ON_JUMP_SCENE_OPEN;
        public const string EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN = HotEvents.EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN;
        public const string EVT_ON_POPUP_TASK_CLOSE = HotEvents.EVT_ON_POPUP_TASK_CLOSE;
        /// <summary>
        /// Open and close names come from HotEvents as matched pairs, for example
        /// EVT_POPUP_MSGBOX_OPEN with EVT_POPUP_MSGBOX_CLOSE; each half is its own constant and has
        /// to be observed separately.
        /// </summary>
        public const string EVT_POPUP_MSGBOX_CLOSE = HotEvents.EVT_POPUP_MSGBOX_CLOSE;
        public const string EVT_POPUP_MSGBOX_OPEN = HotEvents.EVT_POPUP_MSGBOX_OPEN;
        public const string EVT_POPUP_VIDEO_VIEW_CLOSED = HotEvents.EVT_POPUP_VIDEO_VIEW_CLOSED;
        public const string EVT_POPUP_VIDEO_VIEW_OPEN = HotEvents.EVT_POPUP_VIDEO_VIEW_OPEN;
        public const string EVT_POPUP_WINDOW_HIDE = HotEvents.EVT_POPUP_WINDOW_HIDE;
        public const string EVT_POPUP_WINDOW_SHOW = HotEvents.EVT_POPUP_WINDOW_SHOW;
        public const string EVT_PROMPT_AUDIO_VIEW_CLOSED = HotEvents.EVT_PROMPT_AUDIO_VIEW_CLOSED;
        public const string EVT_PROMPT_IMAGE_VIEW_CLOSED = HotEvents.EVT_PROMPT_IMAGE_VIEW_CLOSED;
        public const string EVT_PROMPT_TIP_COUNT = HotEvents.EVT_PROMPT_TIP_COUNT;
        public const string EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK = HotEvents.EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK;
        public const string EVT_PYTHON_FOLDER_STATE_CHANGE = HotEvents.EVT_PYTHON_FOLDER_STATE_CHANGE;
        public const string EVT_PYTHON_GUTTER_WIDTH = HotEvents.EVT_PYTHON_GUTTER_WIDTH;
        /// <summary>
        /// Focus and no-focus are two separate names rather than one name with a flag, so tracking
        /// focus state means listening to both.
        /// </summary>
        public const string EVT_PYTHON_IDE_FOCUS = HotEvents.EVT_PYTHON_IDE_FOCUS;
        public const string EVT_PYTHON_IDE_GET_VARIABLE = HotEvents.EVT_PYTHON_IDE_GET_VARIABLE;
        public const string EVT_PYTHON_IDE_NO_FOCUS = HotEvents.EVT_PYTHON_IDE_NO_FOCUS;
        public const string EVT_PYTHON_IDE_RENAME_START = HotEvents.EVT_PYTHON_IDE_RENAME_START;
        public const string EVT_PYTHON_QUICK_INPUT_VIEW_SHOW = HotEvents.EVT_PYTHON_QUICK_INPUT_VIEW_SHOW;
        public const string EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE = HotEvents.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE;
        public const string EVT_PYTHON_SOFT_CLASSVIEW_INITED = HotEvents.EVT_PYTHON_SOFT_CLASSVIEW_INITED;
        public const string EVT_PYTHON_SOFT_CLOSE_RESTART_MSG = HotEvents.EVT_PYTHON_SOFT_CLOSE_RESTART_MSG;
        public const string EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD = HotEvents.EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD;
        public const string EVT_PYTHON_SOFT_IDE_WEB_LOADED = HotEvents.EVT_PYTHON_SOFT_IDE_WEB_LOADED;
        public const string EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE = HotEvents.EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE;
        public const string EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW = HotEvents.EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW;
        public const string EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION = HotEvents.EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION;
        public const string EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK = HotEvents.EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK;
        public const string EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD = HotEvents.EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD;
        public const string EVT_PYTHON_SOFT_STOP_RUN = HotEvents.EVT_PYTHON_SOFT_STOP_RUN;
        public const string EVT_PYTHON_SOFT_TUTORIAL_END = HotEvents.EVT_PYTHON_SOFT_TUTORIAL_END;
        public const string EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT = HotEvents.EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT;
        public const string EVT_RENAME_FILE_END = Scratch2DEvents.EVT_RENAME_FILE_END;
        public const string EVT_SHOW_DRAVILIX_KEYBOARD_TIP = HotEvents.EVT_SHOW_DRAVILIX_KEYBOARD_TIP;
        public const string EVT_SHOW_HISTORYVIDEO = HotEvents.EVT_SHOW_HISTORYVIDEO;
        public const string EVT_UPDATE_KEYBOARD_STATE = Scratch2DEvents.EVT_UPDATE_KEYBOARD_STATE;
        public const string EVT_UPDATE_KEYBOARD_TYPE = Scratch2DEvents.EVT_UPDATE_KEYBOARD_TYPE;
        public const string EVT_UPDATE_SOFT_THEME = Scratch2DEvents.EVT_UPDATE_SOFT_THEME;
        public const string EVT_UPDATE_TERMINAL_KEYBOARD_INPUT = HotEvents.EVT_UPDATE_TERMINAL_KEYBOARD_INPUT;
        public const string EVT_VIDEO_PLAYED = HotEvents.EVT_VIDEO_PLAYED;
        public const string EVT_VIDEO_TIPS_CHANGED = Scratch2DEvents.EVT_VIDEO_TIPS_CHANGED;
        public const string EVT_WEB_CAPTURE_FINISH = HotEvents.EVT_WEB_CAPTURE_FINISH;
        public const string EVT_WEB_IDE_SHOW_HINT = HotEvents.EVT_WEB_IDE_SHOW_HINT;
        public const string EVT_WEB_SERVER_CHANGE_PORT = HotEvents.EVT_WEB_SERVER_CHANGE_PORT;
        /// <summary>
        /// The IDE_ block comes entirely from Scratch2DEvents; IDE_RESULT and
        /// IDE_RESULT_WITHOUT_INCENTIVE are distinct constants, even though one name extends the
        /// other.
        /// </summary>
        public const string IDE_PROJECT_LOAD_FINISH = Scratch2DEvents.IDE_PROJECT_LOAD_FINISH;
        public const string IDE_QUIT = Scratch2DEvents.IDE_QUIT;
        public const string IDE_QUIT_FREECREATION = Scratch2DEvents.IDE_QUIT_FREECREATION;
        public const string IDE_RESULT = Scratch2DEvents.IDE_RESULT;
        public const string IDE_RESULT_WITHOUT_INCENTIVE = Scratch2DEvents.IDE_RESULT_WITHOUT_INCENTIVE;
        public const string IDE_SAVE = Scratch2DEvents.IDE_SAVE;
        public const string IDE_TIPS_UPDATE = Scratch2DEvents.IDE_TIPS_UPDATE;
        public const string IDE_TOP_CONTAINER_STATUS = Scratch2DEvents.IDE_TOP_CONTAINER_STATUS;
        public const string NOTIFY_HARDWARE_DOWNLOAD_SUCCESS = Scratch2DEvents.NOTIFY_HARDWARE_DOWNLOAD_SUCCESS;
        public const string PROJECT_PROMPT_REQUESTED = Scratch2DEvents.PROJECT_PROMPT_REQUESTED;
        /// <summary>
        /// Apart from the live-course entries, this is the only name drawn from
        /// MultiWindowMainEventDef.
        /// </summary>
        public const string PYTHON_IDE_DESTROY = MultiWindowMainEventDef.PYTHON_IDE_DESTROY;
        /// <summary>
        /// A literal, and a different constant from EVT_WEB_IDE_SHOW_HINT, which comes from
        /// HotEvents; the two meet only if HotEvents defines the same text.
        /// </summary>
        public const string SHOW_HINT = "SHOW_HINT";
        public const string STAGE_INPUT_FIELD_FOCUS_UPDATE = Scratch2DEvents.STAGE_INPUT_FIELD_FOCUS_UPDATE;
        /// <summary>
        /// The only lower-case name, kept as it stands; it sorts last because in ordinal order
        /// lower-case letters come after upper-case ones, and it matches only this exact mixed-case
        /// text.
        /// </summary>
        public const string over_broadAudio = "over_broadAudio";
    }
}
