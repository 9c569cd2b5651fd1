/*
 * Defines the string names that code posts as notifications through the facade, and binds some of
 * those names to command classes. Most members are const strings, loosely grouped by feature:
 * lobby and chapters, live room, replay, IM, IDE, quizzes, gifts and local C++ compilation. A
 * sender and a receiver meet only when they use exactly the same string value, so the value, not
 * the field name, is the real key. RegisterCommands holds the file's only logic. It pairs 21 names
 * with factory lambdas on VeryFacade.Instance, and it has to run before any of those names is
 * posted for the matching command to be found.
 */
using Cysharp.Threading.Tasks;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Log;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A static holder, so it has no instance state. Every field is a compile-time constant, and C#
    /// copies the string into each assembly that references it at build time. If a value here is
    /// edited, every project that reads it must be rebuilt, or the two sides will post and listen
    /// on different strings.
    /// </summary>
    public static class HotEvents
    {
        /// <summary>
        /// RegisterCommands binds this name to EnterLobbyCommand. Posting it through the facade
        /// after registration builds and runs that command.
        /// </summary>
        public const string CMD_ENTER_LOBBY = "CMD_ENTER_LOBBY";

        /// <summary>
        /// RegisterCommands binds this name to StartMortonCommand. The value matches the field name
        /// letter for letter, and the same holds for most fields unless a comment below says
        /// otherwise.
        /// </summary>
        public const string CMD_START_MORTON = "CMD_START_MORTON";
        
        /// <summary>
        /// This name and the two after it (failure and retry) are not bound to a command in
        /// RegisterCommands. They act as plain notification names between whatever code posts them
        /// and whatever code listens for them.
        /// </summary>
        public const string CMD_CHAPTER_DOWNLOAD_PROGRESS = "CMD_CHAPTER_DOWNLOAD_PROGRESS";

        /// <summary>
        /// Matching is exact and case-sensitive. Code must reference this constant instead of
        /// retyping the text, because a string spelled any other way would match nothing.
        /// </summary>
        public const string CMD_CHAPTER_DOWNLOAD_FAILD = "CMD_CHAPTER_DOWNLOAD_FAILD";

        /// <summary>
        /// RegisterCommands gives this retry name no command, so retry handling depends entirely on
        /// code that observes this value.
        /// </summary>
        public const string CMD_CHAPTER_DOWNLOAD_RETRY = "CMD_CHAPTER_DOWNLOAD_RETRY";
        
        /// <summary>
        /// RegisterCommands does not bind this name, while the related CMD_CPP_LOCAL_COMPILATION is
        /// bound. Posting this one therefore runs no command from this file.
        /// </summary>
        public const string CMD_DOWNLOAD_MINGW = "CMD_DOWNLOAD_MINGW";
        
        /// <summary>
        /// RegisterCommands binds this name to CppLocalCompilationCommand. The
        /// EVT_CPP_LOCAL_COMPILATION_* names further down are separate strings, so listening for
        /// them does not catch this command name.
        /// </summary>
        public const string CMD_CPP_LOCAL_COMPILATION = "CMD_CPP_LOCAL_COMPILATION";

        /// <summary>
        /// The field name and the value differ: the value is "CMD_CHAPTER_NEWDOWNLOAD_INFO". Code
        /// that posts the literal text of the field name would reach no listener of this constant,
        /// so always use the field.
        /// </summary>
        public const string CMD_CHAPTER_UPDATE_DOWNLOAD_INFO = "CMD_CHAPTER_NEWDOWNLOAD_INFO";
        
        /// <summary>
        /// RegisterCommands binds this name to IDEReadyCommand.
        /// </summary>
        public const string CMD_IDE_READY = "CMD_IDE_READY";
        
        public const string CMD_MISSION_READY = "CMD_MISSION_READY";

        /// <summary>
        /// Not bound in RegisterCommands, so it is a plain notification name despite its CMD_
        /// prefix. The prefix alone does not tell whether a command runs.
        /// </summary>
        public const string CMD_SHOW_MISSION_WEB = "CMD_SHOW_MISSION_WEB";
        
        public const string CMD_ENTER_FREE_CREATION = "CMD_ENTER_FREE_CREATION";
        
        public const string CMD_ENTER_SOFT_CODE_TEACHER_MODE = "CMD_ENTER_SOFT_CODE_TEACHER_MODE";
        
        /// <summary>
        /// RegisterCommands binds this name to EnterMortonUnitCommand. The next field is bound to
        /// EnterMortonChaptersCommand. The two values differ only in their last word, so check
        /// which one a caller means.
        /// </summary>
        public const string CMD_ENTER_MORTON_UNIT = "CMD_ENTER_MORTON_UNIT";
        
        public const string CMD_ENTER_MORTON_CHAPTERS = "CMD_ENTER_MORTON_CHAPTERS";
        
        /// <summary>
        /// RegisterCommands binds this name to EnterLiveRelatedUnitCommand.
        /// </summary>
        public const string CMD_ENTER_LIVE_RELATED_UNIT = "CMD_ENTER_LIVE_RELATED_UNIT";
        
        /// <summary>
        /// RegisterCommands binds this name to DownloadCoursePackageCommand.
        /// </summary>
        public const string CMD_DOWNLOAD_COURSE_PACKAGE = "CMD_DOWNLOAD_COURSE_PACKAGE";
        
        public const string CLOSE_IM_VIEW = "CLOSE_IM_VIEW";
        
        public const string CLOSE_JUMP_WINDOW = "CLOSE_JUMP_WINDOW";
        
       /// <summary>
       /// RegisterCommands binds this name to LockScreenCommand.
       /// </summary>
       public const string CMD_LOCK_SCREEN = "CMD_LOCK_SCREEN";

       /// <summary>
       /// RegisterCommands binds this name to ImgTxtMixedPopupCommand.
       /// </summary>
       public const string CMD_IMG_TXT_MIXED_POPUP = "CMD_IMG_TXT_MIXED_POPUP";
       
       /// <summary>
       /// The field name and the value are the same string, including its exact letters. Code
       /// matching on text must copy it from here, not retype it.
       /// </summary>
       public const string EVENT_UPLOGSUSUCCESS = "EVENT_UPLOGSUSUCCESS";
       
       public const string EVENT_UPLOGFAIL = "EVENT_UPLOGFAIL";
       
       public const string EVENT_UPLOAD_END = "EVENT_UPLOAD_END";
       
       /// <summary>
       /// Not bound in RegisterCommands. The three EVT_QR_* names after it are distinct strings, so
       /// a listener has to subscribe to each one it needs.
       /// </summary>
       public const string CMD_QR_ROUTE = "CMD_QR_ROUTE";

       public const string EVT_QR_ROUTE_HANDLED = "EVT_QR_ROUTE_HANDLED";

       public const string EVT_QR_ROUTE_UNSUPPORTED = "EVT_QR_ROUTE_UNSUPPORTED";

       public const string EVT_QR_CLOSE_SCANNER = "EVT_QR_CLOSE_SCANNER";

       /// <summary>
       /// The field name starts with EVT_ but the value starts with EVENT_. A search for the
       /// literal "EVT_UNIT_LEARN_PROGRESS_CHAPTER" in sent strings would miss it.
       /// </summary>
       public const string EVT_UNIT_LEARN_PROGRESS_CHAPTER = "EVENT_UNIT_LEARN_PROGRESS_CHAPTER";
       
       public const string EVENT_FREE_CREATION_OTHER_LIST_UPDATE = "EVENT_FREE_CREATION_OTHER_LIST_UPDATE";
       
       public const string EVENT_FREE_CREATION_MINE_LIST_UPDATE = "EVENT_FREE_CREATION_MINE_LIST_UPDATE";
       
       public const string EVENT_FREE_CREATION_REUPLOAD = "EVENT_FREE_CREATION_REUPLOAD";

       public const string EVT_SKIP_QUESTION = "EVT_SKIP_QUESTION";
       
       /// <summary>
       /// The EVENT_LIVE_ROOM_* block that starts here shares one prefix. Each value is still
       /// compared whole, so a prefix alone never matches anything.
       /// </summary>
       public const string EVENT_LIVE_ROOM_TOGGLE_WINDOW = "EVENT_LIVE_ROOM_TOGGLE_WINDOW";

       public const string EVENT_LIVE_ROOM_ENTER = "EVENT_LIVE_ROOM_ENTER";

       public const string EVENT_LIVE_ROOM_LEAVE = "EVENT_LIVE_ROOM_LEAVE";

       public const string EVENT_LIVE_ROOM_TEACHER_STATE = "EVENT_LIVE_ROOM_TEACHER_STATE";
       public const string EVENT_LIVE_ROOM_MAIN_SCREEN = "EVENT_LIVE_ROOM_MAIN_SCREEN";
       public const string EVENT_LIVE_ROOM_CAMERA = "EVENT_LIVE_ROOM_CAMERA";
       public const string EVENT_LIVE_ROOM_NET_ERROR = "EVENT_LIVE_ROOM_NET_ERROR";
       public const string EVENT_LIVE_ROOM_NET_ERROR_REFRESH = "EVENT_LIVE_ROOM_NET_ERROR_REFRESH";
       public const string EVENT_LIVE_ROOM_BEGIN_RECONNECT = "EVENT_LIVE_ROOM_BEGIN_RECONNECT";
       public const string EVENT_LIVE_ROOM_RECONNECT_SUCCESS = "EVENT_LIVE_ROOM_RECONNECT_SUCCESS";
       /// <summary>
       /// This name and the next one are separate values. A listener that handles one does not
       /// receive the other.
       /// </summary>
       public const string EVENT_LIVE_ROOM_EMPTY = "EVENT_LIVE_ROOM_EMPTY";
       public const string EVENT_LIVE_ROOM_QUIT = "EVENT_LIVE_ROOM_QUIT";
       public const string EVENT_LIVE_ROOM_UPDATE_STUDENT = "EVENT_LIVE_ROOM_UPDATE_STUDENT";
       public const string EVENT_LIVE_ROOM_UPDATE_STATE = "EVENT_LIVE_ROOM_UPDATE_STATE";
       public const string EVENT_LIVE_ROOM_TIPS = "EVENT_LIVE_ROOM_TIPS";
       public const string EVENT_LIVE_ROOM_TOAST_TIPS = "EVENT_LIVE_ROOM_TOAST_TIPS";
       public const string EVENT_LIVE_ROOM_UPDATE_DEVICE = "EVENT_LIVE_ROOM_UPDATE_DEVICE";
       public const string EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE = "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE";
       /// <summary>
       /// The local, remote and teacher mic-volume names below are three distinct strings, each
       /// delivered only to listeners of that exact value.
       /// </summary>
       public const string EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME = "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME";
       public const string EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME = "EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME";
       public const string EVENT_LIVE_ROOM_TEACHER_MIC_VOLUME = "EVENT_LIVE_ROOM_TEACHER_MIC_VOLUME";
       public const string EVENT_LIVE_ROOM_TEACHER_MIC_STATE = "EVENT_LIVE_ROOM_TEACHER_MIC_STATE";
       public const string EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME = "EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME";
       public const string EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE = "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE";
       public const string EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE = "EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE";
       public const string EVENT_LIVE_ROOM_DEVICE_CHANGE = "EVENT_LIVE_ROOM_DEVICE_CHANGE";
       public const string EVENT_LIVE_ROOM_RTC_STATE = "EVENT_LIVE_ROOM_RTC_STATE";
       public const string EVENT_LIVE_ROOM_SEND_ERROR = "EVENT_LIVE_ROOM_SEND_ERROR";
       /// <summary>
       /// PPT0 and PPT1 are separate values that differ only in their last character. Mixing them
       /// up would route the notification to the wrong receiver without any error.
       /// </summary>
       public const string EVENT_LIVE_ROOM_OPEN_PPT0 = "EVENT_LIVE_ROOM_OPEN_PPT0";
       public const string EVENT_LIVE_ROOM_OPEN_PPT1 = "EVENT_LIVE_ROOM_OPEN_PPT1";
       /// <summary>
       /// Both the field name and the value contain "ClOSE" with a lowercase l. Because matching is
       /// case-sensitive, "CLOSE" typed in full capitals would not match.
       /// </summary>
       public const string EVENT_LIVE_ROOM_ClOSE_PPT = "EVENT_LIVE_ROOM_ClOSE_PPT";
       public const string EVENT_LIVE_ROOM_UPDATE_WHITEBOARD = "EVENT_LIVE_ROOM_UPDATE_WHITEBOARD";
       public const string EVENT_LIVE_ROOM_OPEN_QUESTION = "EVENT_LIVE_ROOM_OPEN_QUESTION";
       public const string EVENT_LIVE_ROOM_OPEN_REDENVELOPE = "EVENT_LIVE_ROOM_OPEN_REDENVELOPE";
       public const string EVENT_LIVE_ROOM_UPDATE_CHATLIST = "EVENT_LIVE_ROOM_UPDATE_CHATLIST";
       public const string EVENT_LIVE_ROOM_UPDATE_CHATSILENCE = "EVENT_LIVE_ROOM_UPDATE_CHATSILENCE";
       public const string EVENT_LIVE_ROOM_UPDATE_CHATUSERS = "EVENT_LIVE_ROOM_UPDATE_CHATUSERS";
       /// <summary>
       /// This one reads LIVE_ROOT rather than LIVE_ROOM in both the field name and the value. A
       /// filter on the "EVENT_LIVE_ROOM_" prefix would skip it.
       /// </summary>
       public const string EVENT_LIVE_ROOT_CHAT_BANNED  = "EVENT_LIVE_ROOT_CHAT_BANNED";
       public const string EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST = "EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST";
       public const string EVENT_LIVE_ROOM_HIDEPOPUPCHAT = "EVENT_LIVE_ROOM_HIDEPOPUPCHAT";
       public const string EVENT_LIVE_ROOM_INIT_CHATLIST = "EVENT_LIVE_ROOM_INIT_CHATLIST";
       public const string EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS = "EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS";
       
       /// <summary>
       /// The teacher join and leave names are separate values. A view that shows teacher presence
       /// needs both.
       /// </summary>
       public const string EVENT_LIVE_ROOM_TEACHER_JOIN = "EVENT_LIVE_ROOM_TEACHER_JOIN";
       public const string EVENT_LIVE_ROOM_TEACHER_LEAVE = "EVENT_LIVE_ROOM_TEACHER_LEAVE";
       public const string EVENT_LIVE_ROOM_MORTON_COURSE_STATE = "EVENT_LIVE_ROOM_MORTON_COURSE_STATE";
       public const string EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE = "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE";
       public const string EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE = "EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE";
       public const string EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE = "EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE";
       public const string EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE = "EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE";
       public const string EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE = "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE";
       public const string EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_PLAY_END = "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_PLAY_END";
       public const string EVENT_LIVE_ROOM_MIC_ERROR = "EVENT_LIVE_ROOM_MIC_ERROR";
       public const string EVENT_LIVE_ROOM_VIDEO_ERROR = "EVENT_LIVE_ROOM_VIDEO_ERROR";
       /// <summary>
       /// The video and audio device-change names here are distinct from the general
       /// EVENT_LIVE_ROOM_DEVICE_CHANGE above. Subscribing to one does not deliver the others.
       /// </summary>
       public const string EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE = "EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE";
       public const string EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE = "EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE";
       public const string EVENT_LIVE_ROOM_DEVICE_SELECT = "EVENT_LIVE_ROOM_DEVICE_SELECT";
       public const string EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR = "EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR";
       public const string EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR = "EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR";
       public const string EVENT_STUDENT_CAMERA_PLAY = "EVENT_STUDENT_CAMERA_PLAY";
       public const string EVENT_STUDENT_CAMERA_STOP = "EVENT_STUDENT_CAMERA_STOP";
       /// <summary>
       /// The field name says BROADCASTER but the value reads
       /// "EVENT_LIVE_ROOM_BROCER_STUDENT_LEAVE". Only code that uses the constant, or that exact
       /// value, will match.
       /// </summary>
       public const string EVENT_LIVE_ROOM_BROADCASTER_STUDENT_LEAVE = "EVENT_LIVE_ROOM_BROCER_STUDENT_LEAVE";
       
       public const string EVENT_LIVE_ROOM_PRAISE_STUDENT = "EVENT_LIVE_ROOM_PRAISE_STUDENT";
       public const string EVENT_LIVE_ROOM_PRAISE_UPDATE = "EVENT_LIVE_ROOM_PRAISE_UPDATE";
       
       /// <summary>
       /// The sticker send, open, stop and resource-ready names are four separate values.
       /// </summary>
       public const string EVENT_LIVE_ROOM_STICKER_SEND = "EVENT_LIVE_ROOM_STICKER_SEND";
       public const string EVENT_LIVE_ROOM_STICKER_OPEN = "EVENT_LIVE_ROOM_STICKER_OPEN";
       public const string EVENT_LIVE_ROOM_STICKER_STOP = "EVENT_LIVE_ROOM_STICKER_STOP";
       public const string EVENT_LIVE_ROOM_STICKER_RES_OK = "EVENT_LIVE_ROOM_STICKER_RES_OK";
       
       public const string EVENT_LIVE_ROOM_FAKE_SPEECH_STATE = "EVENT_LIVE_ROOM_FAKE_SPEECH_STATE"; 
       public const string EVENT_LIVE_ROOM_MP4_OFFLINE = "EVENT_LIVE_ROOM_MP4_OFFLINE";
       public const string EVENT_RECORD_STATE_CHANGE = "EVENT_RECORD_STATE_CHANGE";
       public const string EVENT_EXIT_RECORDCLASS = "EVENT_EXIT_RECORDCLASS";
       
       /// <summary>
       /// RegisterCommands binds this name to TeacherShareScreenCommand.
       /// </summary>
       public const string CMD_TEACHER_SHARE_SCREEN = "CMD_TEACHER_SHARE_SCREEN";

       /// <summary>
       /// The IM popup hide and show names here use the EVENT_ prefix. EVT_IM_POPUPVIEW_OPEN and
       /// EVT_IM_POPUPVIEW_CLOSED further down are different strings.
       /// </summary>
       public const string EVENT_IM_HIDE_POPUPVIEW = "EVENT_IM_HIDE_POPUPVIEW";
       
       public const string EVENT_IM_SHOW_POPUPVIEW = "EVENT_IM_SHOW_POPUPVIEW";

       public const string EVT_FEEDBACK_BLANK_TIP = "EVT_FEEDBACK_BLANK_TIP";
       
       /// <summary>
       /// The EVENT_LIVE_REPLAY_* block holds seven separate values. None of them is bound to a
       /// command in RegisterCommands.
       /// </summary>
       public const string EVENT_LIVE_REPLAY_VIDEO_LOAD_COMPLETE = "EVENT_LIVE_REPLAY_VIDEO_LOAD_COMPLETE";
       public const string EVENT_LIVE_REPLAY_VIDEO_STOP = "EVENT_LIVE_REPLAY_VIDEO_STOP";
       public const string EVENT_LIVE_REPLAY_VIDEO_PAUSE = "EVENT_LIVE_REPLAY_VIDEO_PAUSE";
       public const string EVENT_LIVE_REPLAY_VIDEO_POS_CHANGE = "EVENT_LIVE_REPLAY_VIDEO_POS_CHANGE";
       public const string EVENT_LIVE_REPLAY_VIDEO_PLAY_COMPLETE = "EVENT_LIVE_REPLAY_VIDEO_PLAY_COMPLETE";
       public const string EVENT_LIVE_REPLAY_REINIT = "EVENT_LIVE_REPLAY_REINIT";
       public const string EVENT_LIVE_REPLAY_LOADING = "EVENT_LIVE_REPLAY_LOADING";
       
       public const string BEGIN_LOAD_FILE_FROM_DISK = "BEGIN_LOAD_FILE_FROM_DISK";

       public const string EVT_HOMEWORK_UPLOAD_PROGRESS = "EVT_HOMEWORK_UPLOAD_PROGRESS";
       
       /// <summary>
       /// EVENT_QUESTION_SHOW and EVENT_LIVE_QUESTION_SHOW on the next lines are different values,
       /// so a listener for one never receives the other.
       /// </summary>
       public const string EVENT_QUESTION_SHOW = "EVENT_QUESTION_SHOW";
       
       public const string EVENT_LIVE_QUESTION_SHOW = "EVENT_LIVE_QUESTION_SHOW";
       
       public const string EVENT_QUESTION_STATE = "EVENT_QUESTION_STATE";

       public const string EVENT_SHOW_SKIP = "EVENT_SHOW_SKIP";
       
       public const string EVENT_H5ELEMENT_SHOW = "EVENT_H5ELEMENT_SHOW";
       
       public const string EVENT_LIVE_CLASSES_UPDATED = "EVENT_LIVE_CLASSES_UPDATED";

       public const string EVT_LIVE_UNIT_LIST_UPDATED = "EVT_LIVE_UNIT_LIST_UPDATED";
       
       public const string EVT_CHAPTER_DOWNLOAD_END = "EVT_CHAPTER_DOWNLOAD_END";

       public const string EVT_RELATED_EXTENDED_LESSON_UPDATED = "EVT_RELATED_EXTENDED_LESSON_UPDATED";

       /// <summary>
       /// Show and hide are separate values for the popup window. They are matched independently,
       /// with no pairing enforced here.
       /// </summary>
       public const string EVT_POPUP_WINDOW_SHOW = "EVT_POPUP_WINDOW_SHOW";
       public const string EVT_POPUP_WINDOW_HIDE = "EVT_POPUP_WINDOW_HIDE";
       
       
       public const string EVT_PROMPT_TIP_COUNT = "EVT_PROMPT_TIP_COUNT";
       
       public const string EVT_BRING_INPUT_BOX_TO_VIEW = "EVT_BRING_INPUT_BOX_TO_VIEW";
       
       public const string EVT_PYTHON_SOFT_UPDATE_DIR = "EVT_PYTHON_SOFT_UPDATE_DIR";
       
       public const string EVT_PYTHON_EXPAND_FOLDER = "EVT_PYTHON_EXPAND_FOLDER";
       
       public const string EVT_PYTHON_FOLDER_STATE_CHANGE = "EVT_PYTHON_FOLDER_STATE_CHANGE";
       
       public const string EVT_PYTHON_HIDE_FILESYSTEM_TREE = "EVT_PYTHON_HIDE_FILESYSTEM_TREE";
       
       public const string EVT_FILE_SYSTEM_TREE_UPDATE_SELECTED = "EVT_FILE_SYSTEM_TREE_UPDATE_SELECTED";
       
       public const string EVT_PYTHON_IDE_LOAD_SUCCESS = "EVT_PYTHON_IDE_LOAD_SUCCESS";

       public const string EVT_ENTER_LIVE_ROOM_VIEW = "EVT_ENTER_LIVE_ROOM_VIEW";
       
       public const string EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE = "EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE";

       public const string EVT_IDE_NO_OPEN_CODE_FILE = "EVT_IDE_NO_OPEN_CODE_FILE";
       
       public const string EVT_IDE_LOAD_SUCCESS = "EVT_IDE_LOAD_SUCCESS";
       
       public const string EVENT_ON_EQUIP_BUY_SUCCESS = "EVENT_ON_EQUIP_BUY_SUCCESS";

       public const string EVT_IDE_TASK_TARETWEB_SIZE = "EVT_IDE_TASK_TARETWEB_SIZE";

       /// <summary>
       /// PRE and LATER are two distinct values that differ only in their final word.
       /// </summary>
       public const string EVT_IDE_IDE_REPORT_PRE = "EVT_IDE_IDE_REPORT_PRE";
       public const string EVT_IDE_IDE_REPORT_LATER = "EVT_IDE_IDE_REPORT_LATER";
       
       public const string CLOSE_POPUP_WEBVIEW = "CLOSE_POPUP_WEBVIEW";
       
       public const string EVT_COURSE_LEVEL_CHANGED = "EVT_COURSE_LEVEL_CHANGED";
       
       /// <summary>
       /// The IM message names from here on are all separate values, for example live arrival
       /// versus history arrival. A listener must register for each one it handles.
       /// </summary>
       public const string EVT_IM_MESSAGE_ARRIVED = "EVT_IM_MESSAGE_ARRIVED"; 
       
       public const string EVT_IM_HISTORY_MESSAGE_ARRIVED = "EVT_IM_HISTORY_MESSAGE_ARRIVED";
       
       public const string EVT_IM_HAVE_UNREAD_MESSAGE = "EVT_IM_HAVE_UNREAD_MESSAGE";
       
       public const string EVT_IM_MESSAGE_PULL_END = "EVT_IM_MESSAGE_PULL_END";
       
       public const string EVT_IM_POPUPVIEW_OPEN = "EVT_IM_POPUPVIEW_OPEN";
       
       public const string EVT_IM_POPUPVIEW_CLOSED = "EVT_IM_POPUPVIEW_CLOSED";
       
       public const string EVT_IM_SEND_SCREEN_CAPTURE = "EVT_IM_SEND_SCREEN_CAPTURE";
       
       public const string EVT_NATIVE_SEND_MSG_BODY = "EVT_NATIVE_SEND_MSG_BODY";
       
       public const string EVT_VIDEO_PLAYED = "EVT_VIDEO_PLAYED";
       
       public const string EVT_AUDIO_PLAYED = "EVT_AUDIO_PLAYED";
       
       public const string EVT_AUDIO_STOPPED = "EVT_AUDIO_STOPPED";
       
       public const string EVT_AUDIO_COMPLETED = "EVT_AUDIO_COMPLETED";
       
       public const string EVT_BROADCAST_AUDIO = "EVT_BROADCAST_AUDIO";

       /// <summary>
       /// The walkie-talkie play and stop names are separate values.
       /// </summary>
       public const string EVT_WALKIETALKIE_PLAY = "EVT_WALKIETALKIE_PLAY";
       public const string EVT_WALKIETALKIE_STOP = "EVT_WALKIETALKIE_STOP";
       
       public const string EVT_IM_GUIDE_COMPLETE = "EVT_IM_GUIDE_COMPLETE";
       
       public const string EVT_IM_GUIDE_START  = "EVT_IM_GUIDE_START";
       
       public const string EVT_TRIGGER_IM_ENTRY_VISIBLE = "EVT_TRIGGER_IM_ENTRY_VISIBLE";
       
       public const string EVT_ON_JUMP_SCENE_OPEN = "EVT_ON_JUMP_SCENE_OPEN";
       
       public const string EVT_ON_JUMP_SCENE_CLOSE = "EVT_ON_JUMP_SCENE_CLOSE";
       
       public const string EVT_ON_POPUP_TASK_CLOSE = "EVT_ON_POPUP_TASK_CLOSE";

       public const string EVT_ON_IM_AUDIO_PLAY = "EVT_ON_IM_AUDIO_PLAY";
       
       public const string EVT_ON_IM_AUDIO_PLAY_END = "EVT_ON_IM_AUDIO_PLAY_END";
       
       public const string EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN = "EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN";

       public const string EVT_ADDBROADCAST_AUDIO = "EVT_ADDBROADCAST_AUDIO";
       
       public const string EVT_PROMPT_IMAGE_VIEW_CLOSED = "EVT_PROMPT_IMAGE_VIEW_CLOSED";
       
       public const string EVT_PROMPT_AUDIO_VIEW_CLOSED = "EVT_PROMPT_AUDIO_VIEW_CLOSED";
       
       public const string EVT_POPUP_VIDEO_VIEW_CLOSED = "EVT_POPUP_VIDEO_VIEW_CLOSED";
       
       public const string EVT_POPUP_VIDEO_VIEW_OPEN = "EVT_POPUP_VIDEO_VIEW_OPEN";
       
       public const string EVT_POPUP_MSGBOX_OPEN = "EVT_POPUP_MSGBOX_OPEN";
       
       public const string EVT_IM_PREPARE_RECORD = "EVT_IM_PREPARE_RECORD";
       
       public const string EVT_IM_RECORD_BEGIN = "EVT_IM_RECORD_BEGIN";
       
       public const string EVT_IM_RECORD_END = "EVT_IM_RECORD_END";
       
       public const string EVT_POPUP_MSGBOX_CLOSE = "EVT_POPUP_MSGBOX_CLOSE";

       /// <summary>
       /// This field and the next two differ in how the name relates to the value. The next field's
       /// name has a doubled EVT_EVT_ prefix but its value has a single one.
       /// </summary>
       public const string EVT_OPEN_BUY_ROLE_PANEL = "EVT_OPEN_BUY_ROLE_PANEL";
       
       /// <summary>
       /// The field is named EVT_EVT_OPEN_UNLOCK_CHARACTER, but its value is
       /// "EVT_OPEN_UNLOCK_CHARACTER". Code that keys on the literal must use the single-prefix
       /// text.
       /// </summary>
       public const string EVT_EVT_OPEN_UNLOCK_CHARACTER = "EVT_OPEN_UNLOCK_CHARACTER";

       /// <summary>
       /// Unlike the field before it, the value here keeps the doubled "EVT_EVT_" prefix. Each of
       /// these two fields must be matched by its own exact value.
       /// </summary>
       public const string EVT_EVT_GET_TOTAL_COIN_AND_PRODUCTS = "EVT_EVT_GET_TOTAL_COIN_AND_PRODUCTS";

       public const string EVT_MATERIAL_GUIDE = "EVT_MATERIAL_GUIDE";
       
       public const string EVT_HIDE_PROMPT_VIEW = "EVT_HIDE_PROMPT_VIEW";

       public const string EVT_NETWORK_ERROR_VIEW_SHOW = "EVT_NETWORK_ERROR_VIEW_SHOW";
       
       public const string EVT_POPUP_LIVE_CLASS_CLOSED = "EVT_POPUP_LIVE_CLASS_CLOSED";
       
       /// <summary>
       /// EVT_EXIT_CLASSROOM and EVT_EXITED_CLASSROOM, two lines below, are different values. They
       /// differ only by "ED".
       /// </summary>
       public const string EVT_EXIT_CLASSROOM = "EVT_EXIT_CLASSROOM";
       
       public const string EVT_EXITED_CLASSROOM = "EVT_EXITED_CLASSROOM";
    
       public const string EVT_RED_DOT_SEARCH_MSG = "EVT_RED_DOT_SEARCH_MSG";
       
       public const string EVT_POPUP_LIVE_REPLAY_CLOSED = "EVT_POPUP_LIVE_REPLAY_CLOSED";
       
       public const string EVT_BRING_CLOUD_VIEW_TO_FRONT = "EVT_BRING_CLOUD_VIEW_TO_FRONT";
       
       public const string UI_CHECK_NEW_ACHIEVEMENT_UNLOCKED = "UI_CHECK_NEW_ACHIEVEMENT_UNLOCKED";

       public const string ON_CACULATE_BOARD_SUM_SCORE = "ON_CACULATE_BOARD_SUM_SCORE";
       
       /// <summary>
       /// The value is lower and mixed case, "over_broadAudio", unlike the upper-case field name.
       /// Case-sensitive matching means "OVER_BROADAUDIO" as text would not match.
       /// </summary>
       public const string OVER_BROADAUDIO = "over_broadAudio";
       
       
       /// <summary>
       /// This name and EVT_HIDE_POPUP_LOADING are separate values. Nothing here ties a "make top"
       /// to a later hide.
       /// </summary>
       public const string EVT_MAKE_POPUP_LOADING_TOP = "EVT_MAKE_POPUP_LOADING_TOP";
       
       public const string EVT_HIDE_POPUP_LOADING = "EVT_HIDE_POPUP_LOADING";
       
       public const string EVT_UPDATE_UI_LOADING_DATA = "EVT_UPDATE_UI_LOADING_DATA";
       
       public const string EVT_REFRESH_CHAPTER_LIST = "EVT_REFRESH_CHAPTER_LIST";

       public const string EVT_HIDE_CLOUD_POPUP_VIEW = "EVT_HIDE_CLOUD_POPUP_VIEW";

       public const string EVT_EYE_CARE_END = "EVT_EYE_CARE_END";

       public const string EVT_HIDE_EYE_CARE_VIEW = "EVT_HIDE_EYE_CARE_VIEW";

       public const string EVT_MORTON_HIDE_TOP_BAR = "EVT_MORTON_HIDE_TOP_BAR";

       public const string EVT_TRIGGER_PROMPT_TIP = "EVT_TRIGGER_PROMPT_TIP";
       
       public const string EVT_INIT_PROMPT = "EVT_INIT_PROMPT";

       public const string EVT_ENTER_VIDEOPLAYERELEMENT = "EVT_ENTER_VIDEOPLAYERELEMENT";

       public const string EVT_CHECK_NO_INPUT = "EVT_CHECK_NO_INPUT";
       
       public const string EVT_LESSON_LEVEL_DETAIL_DATA_ACK = "EVT_LESSON_LEVEL_DETAIL_DATA_ACK";
       
       /// <summary>
       /// The three history-video names are easy to confuse. EVT_SHOW_HISTORYVIDEO and
       /// EVT_HISTORYVIDEO_SHOW carry different values, so they reach different listeners.
       /// </summary>
       public const string EVT_SHOW_HISTORYVIDEO = "EVT_SHOW_HISTORYVIDEO";
       public const string EVT_HISTORYVIDEO_SHOW = "EVT_HISTORYVIDEO_SHOW";
       public const string EVT_HISTORYVIDEO_HIDE = "EVT_HISTORYVIDEO_HIDE";

       public const string EVT_VIP_ENTRY_DATA_MSG = "EVT_VIP_ENTRY_DATA_MSG";
       
       public const string EVT_PROFILE_DATA_MSG = "EVT_PROFILE_DATA_MSG";
       public const string EVT_MYWORKS_LEVEL_CHANGED = "EVT_MYWORKS_LEVEL_CHANGED";

       public const string EVT_MISTAKE_SHOW_NET_ERROR = "EVT_MISTAKE_SHOW_NET_ERROR";

       public const string EVT_FREECREATION_SHOW_NET_ERROR = "EVT_FREECREATION_SHOW_NET_ERROR";
       
       /// <summary>
       /// The IM message update, bubble removal and stop-audio-by-id names that start here are
       /// separate values.
       /// </summary>
       public const string EVT_IM_MESSAGE_UPDATE = "EVT_IM_MESSAGE_UPDATE";
       public const string EVT_IM_MESSAGE_REMOVE_BUBBLES =  "EVT_IM_MESSAGE_REMOVE_BUBBLES";
       public const string EVT_IM_MESSAGE_STOP_AUDIO_BY_MSGID = "EVT_IM_MESSAGE_STOP_AUDIO_BY_MSGID";
       
       public const string EVT_IM_MESSAGE_SHOW_IMAGE_RECALL_TIPS = "EVT_IM_MESSAGE_SHOW_IMAGE_RECALL_TIPS";
       public const string EVT_IM_MESSAGE_IMAGE_RECALL = "EVT_IM_MESSAGE_IMAGE_RECALL";
       
       public const string EVT_IDE_CLICK_BUTTON_RUN = "EVT_IDE_CLICK_BUTTON_RUN";

       public const string EVT_GOLD_REWARD_DATA_UPDATED = "EVT_GOLD_REWARD_DATA_UPDATED";
       public const string EVT_SCRATCH_BIND_IDEPLAYER = "EVT_SCRATCH_BIND_IDEPLAYER";
       
       public const string EVT_IM_SHOW_CHAT_VIEW = "EVT_IM_SHOW_CHAT_VIEW";
       
       
       public const string EVT_IM_SHOW_TOP_TIP = "EVT_IM_SHOW_TOP_TIP";

       #region IDE

       /// <summary>
       /// The constants in the IDE region share no value with those outside it. The region
       /// directive only groups lines in the editor and has no effect on matching.
       /// </summary>
       public const string EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW = "EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW";

       public const string EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE = "EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE";
       
       public const string EVT_PYTHON_SOFT_CLOSE_RESTART_MSG = "EVT_PYTHON_SOFT_CLOSE_RESTART_MSG";

       public const string EVT_PYTHON_SOFT_TUTORIAL_END = "EVT_PYTHON_SOFT_TUTORIAL_END";

       public const string EVT_PYTHON_QUICK_INPUT_VIEW_SHOW = "EVT_PYTHON_QUICK_INPUT_VIEW_SHOW";

       public const string EVT_PYTHON_QUICK_INPUT_INSERT_CODE = "EVT_PYTHON_QUICK_INPUT_INSERT_CODE";
       
       public const string EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION = "EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION";
       
       public const string EVT_PYTHON_SOFT_STOP_RUN = "EVT_PYTHON_SOFT_STOP_RUN";
       
       public const string EVT_PYTHON_SOFT_START_RUN = "EVT_PYTHON_SOFT_START_RUN";
       
       public const string EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK = "EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK";
       public const string EVT_PYTHON_SOFT_IDE_WEB_LOADED = "EVT_PYTHON_SOFT_IDE_WEB_LOADED";
       public const string EVT_PYTHON_SOFT_CLASSVIEW_INITED = "EVT_PYTHON_SOFT_CLASSVIEW_INITED";
       public const string EVT_PYTHON_GUTTER_WIDTH = "EVT_PYTHON_GUTTER_WIDTH";
       
       public const string EVT_PYTHON_IDE_FOCUS = "EVT_PYTHON_IDE_FOCUS";
       
       public const string EVT_PYTHON_IDE_NO_FOCUS = "EVT_PYTHON_IDE_NO_FOCUS";
       
       public const string EVT_PYTHON_IDE_HAS_INTERACTION = "EVT_PYTHON_IDE_HAS_INTERACTION";
       
       public const string EVT_PYTHON_IDE_RENAME_START = "EVT_PYTHON_IDE_RENAME_START";
       public const string EVT_WEB_CAPTURE_FINISH = "EVT_WEB_CAPTURE_FINISH";
       public const string EVT_PYTHON_IDE_GET_VARIABLE = "EVT_PYTHON_IDE_GET_VARIABLE";
       
       /// <summary>
       /// The open and close virtual-keyboard names are separate values. The rect-update name two
       /// lines down is a third one.
       /// </summary>
       public const string EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD = "EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD";
       
       public const string EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD = "EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD";

       public const string EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT = "EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT";

       public const string EVT_JS_POST_UNITY_FUNC = "EVT_JS_POST_UNITY_FUNC";

       public const string EVT_JS_ERROR_LOG = "EVT_JS_ERROR_LOG";

       public const string EVT_SHOW_DRAVILIX_KEYBOARD_TIP = "EVT_SHOW_DRAVILIX_KEYBOARD_TIP";
       
       public const string EVT_CHANGE_IDE_FRONT_SIZE = "EVT_CHANGE_IDE_FRONT_SIZE";
       
       public const string EVT_CHANGE_KEYBOARD_SETTING = "EVT_CHANGE_KEYBOARD_SETTING";
       
       public const string EVT_WEB_IDE_SHOW_HINT = "EVT_WEB_IDE_SHOW_HINT";
       
       /// <summary>
       /// This JS-to-Unity name for the C++ side is distinct from EVT_JS_POST_UNITY_FUNC above. The
       /// two routes do not overlap.
       /// </summary>
       public const string EVT_JS_CPP_POST_UNITY_FUNC = "EVT_JS_CPP_POST_UNITY_FUNC";

       public const string EVT_CPP_OJ_JUDGE_COMPLETE = "EVT_CPP_OJ_JUDGE_COMPLETE";

       public const string EVT_CPP_ERROR_TRANSLATE = "EVT_CPP_ERROR_TRANSLATE";

       public const string EVT_CPP_ERROR_EXPLAIN = "EVT_CPP_ERROR_EXPLAIN";

       public const string EVT_CPP_ERROR_TRANSLATE_OR_EXPLAIN_RESULT = "EVT_CPP_ERROR_TRANSLATE_OR_EXPLAIN_RESULT";

       public const string EVT_CODE_JS_EXECUTE_FINISH = "EVT_CODE_JS_EXECUTE_FINISH";

       public const string EVT_CPP_OJ_RUN_RETRY = "EVT_CPP_OJ_RUN_RETRY";

       public const string EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK = "EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK";

       public const string EVT_WEB_SIZE_CHANGE = "EVT_WEB_SIZE_CHANGE";
       
       public const string EVT_WEB_SIZE_CHANGE_TWEEN_END = "EVT_WEB_SIZE_CHANGE_TWEEN_END";

       public const string EVT_CPP_SCRATCH_RUN_RESULT = "EVT_CPP_SCRATCH_RUN_RESULT";

       public const string EVT_IDE_DRAG_MOBILE_END = "EVT_IDE_DRAG_MOBILE_END";
       
       public const string EVT_WEB_SERVER_CHANGE_PORT = "EVT_WEB_SERVER_CHANGE_PORT";
       
       public const string EVT_UPDATE_TERMINAL_KEYBOARD_INPUT = "EVT_UPDATE_TERMINAL_KEYBOARD_INPUT";
       
       public const string EVT_CLOSE_POPUP_DIY_KEY_BOARD = "EVT_CLOSE_POPUP_DIY_KEY_BOARD";

       public const string EVT_DIY_KEYBOARD_START_CUSTOMFOCUS = "EVT_DIY_KEYBOARD_START_CUSTOMFOCUS";
       
       public const string EVT_DIY_KEYBOARD_CLOSED = "EVT_DIY_KEYBOARD_CLOSED";
       
       #endregion
       
       #region window
       /// <summary>
       /// The vote names are five separate values: start, stop, commit, answer info and student
       /// answer.
       /// </summary>
       public const string EVT_VOTE_START = "EVT_VOTE_START";
       
       public const string EVT_VOTE_STOP = "EVT_VOTE_STOP";
       
       public const string EVT_VOTE_COMMIT_ANSWER = "EVT_VOTE_COMMIT_ANSWER";
       
       public const string EVT_VOTE_UPDATE_ANSWER_INFO = "EVT_VOTE_UPDATE_ANSWER_INFO";
       
       public const string EVT_VOTE_UPDATE_STUDENT_ANSWER = "EVT_VOTE_UPDATE_STUDENT_ANSWER";
       
       public const string EVT_SET_MORTON_H5_INPUT_ENABLE = "EVT_SET_MORTON_H5_INPUT_ENABLE";
       public const string EVT_SET_MORTON_AIGC_H5_BLUR = "EVT_SET_MORTON_AIGC_H5_BLUR";
       public const string EVT_SCROLL_INPUT_HEIGHT_CHANGED = "EVT_SCROLL_INPUT_HEIGHT_CHANGED";
       public const string EVT_IM_NATIVE_VIEW_MESSAGE_ARRIVED = "EVT_IM_NATIVE_VIEW_MESSAGE_ARRIVED";
       
       public const string EVT_TIPS_READ_STATUS_MESSAGE = "EVT_TIPS_READ_STATUS_MESSAGE";
       #endregion

       public const string EVT_LIVE_PopupLiveView = "EVT_LIVE_PopupLiveView";

       public const string EVT_CLOSE_LOCK_NODE_VIEW = "EVT_CLOSE_LOCK_NODE_VIEW";

       /// <summary>
       /// The gene-guide names from here down are separate values, so completing a step and moving
       /// to the next step are delivered independently.
       /// </summary>
       public const string EVT_GENE_GUIDE_START = "EVT_GENE_GUIDE_START";

       public const string EVT_GENE_GUIDE_COMPLETE_STEP = "EVT_GENE_GUIDE_COMPLETE_STEP";

       public const string EVT_GENE_GUIDE_NEXT_STEP = "EVT_GENE_GUIDE_NEXT_STEP";

       public const string EVT_GENE_GUIDE_FORCE_STOP = "EVT_GENE_GUIDE_FORCE_STOP";

       public const string EVT_GENE_GUIDE_SET_FAKE_AUDIO = "EVT_GENE_GUIDE_SET_FAKE_AUDIO";
       public const string EVT_GENE_GUIDE_HIDE_FINGER = "EVT_GENE_GUIDE_HIDE_FINGER";
       
       public const string EVT_WEB_END_CAPTURE_FINISH = "EVT_WEB_END_CAPTURE_FINISH";
       public const string EVT_NATIVE_VIEW_TRACK_EVENT = "EVT_NATIVE_VIEW_TRACK_EVENT";
       public const string EVT_MODIFY_CPP_CODE_CLICK = "EVT_MODIFY_CPP_CODE_CLICK";
       public const string EVT_NATIVE_VIEW_PLAY_AUDIO = "EVT_NATIVE_VIEW_PLAY_AUDIO";
       /// <summary>
       /// The hand-up and quick hand-up names are distinct families. For example,
       /// EVT_HAND_UP_STUDENT_LIST_CHANGE and EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE are different
       /// values.
       /// </summary>
       public const string EVT_HAND_UP_STATUS_CHANGE = "EVT_HAND_UP_STATUS_CHANGE";
       public const string EVT_QUICK_HAND_UP_STATUS_CHANGE = "EVT_QUICK_HAND_UP_STATUS_CHANGE";
       public const string EVT_STUDENT_PARTAKE_HAND_UP = "EVT_STUDENT_PARTAKE_HAND_UP";
       public const string EVT_QUICK_HAND_UP_RECONNECTED = "EVT_QUICK_HAND_UP_RECONNECTED";
       public const string EVT_HAND_UP_STUDENT_LIST_CHANGE = "EVT_HAND_UP_STUDENT_LIST_CHANGE";
       public const string EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE = "EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE";
       public const string EVT_REFRESH_QUICK_HAND_UP_BUTTON = "EVT_REFRESH_QUICK_HAND_UP_BUTTON";
       
       public const string EVT_MISSION_WEB_EXPAND_CLICK = "EVT_MISSION_WEB_EXPAND_CLICK";
       
       public const string EVENT_SET_MORTONSTAGE_COMBO_SWITCH_VP = "EVENT_SET_MORTONSTAGE_COMBO_SWITCH_VP";
       public const string EVT_BRUSH_UPDATE_OPERATE = "EVT_BRUSH_UPDATE_OPERATE";
       public const string EVT_BRUSH_UPDATE_EXCLUDE_AREA = "EVT_BRUSH_UPDATE_EXCLUDE_AREA";
       /// <summary>
       /// The field name and value contain "RAMOTE", while the two following names use "REMOTE".
       /// Each must be matched by its own exact text.
       /// </summary>
       public const string EVT_BRUSH_RAMOTE_OPERATE = "EVT_BRUSH_RAMOTE_OPERATE";
       public const string EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_START = "EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_START";
       public const string EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_STOP = "EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_STOP";

       
       /// <summary>
       /// The four video-play names are plain values, and RegisterCommands binds none of them to a
       /// command.
       /// </summary>
       public const string VIDEO_PLAY_ERROR_USING_NTK = "VIDEO_PLAY_ERROR_USING_NTK";
       public const string VIDEO_PLAY_ERROR_WITHOUT_NTK = "VIDEO_PLAY_ERROR_WITHOUT_NTK";
       public const string VIDEO_PLAY_ERROR_AUTO_CHANGE = "VIDEO_PLAY_ERROR_AUTO_CHANGE";
       public const string VIDEO_PLAY_RETRY = "VIDEO_PLAY_RETRY";

       public const string TECH_KEY_ENTER = "TECH_KEY_ENTER";

       /// <summary>
       /// RegisterCommands binds this name to EnterLiveCourseCommand and the next one to
       /// ExitLiveCourseCommand.
       /// </summary>
       public const string CMD_LIVE_COURSE_ENTER_LIVE_COURSE = "CMD_LIVE_COURSE_ENTER_LIVE_COURSE";
       public const string CMD_LIVE_COURSE_EXIT_LIVE_COURSE = "CMD_LIVE_COURSE_EXIT_LIVE_COURSE";
       
       /// <summary>
       /// Despite the CMD_ prefix, RegisterCommands does not bind this name to a command.
       /// </summary>
       public const string CMD_LIVE_COURSE_UPLOAD_IDE_SCREENSHOT = "CMD_LIVE_COURSE_UPLOAD_IDE_SCREENSHOT";

       public const string EVT_LIVE_COURSE_QUIZ_TEST = "EVT_LIVE_COURSE_QUIZ_TEST";
       public const string EVT_LIVE_COURSE_START_QUIZ = "EVT_LIVE_COURSE_START_QUIZ";
       public const string EVT_LIVE_COURSE_STOP_QUIZ = "EVT_LIVE_COURSE_STOP_QUIZ";

       public const string EVT_LIVE_COURSE_QUIZ_STATUS_CHANGE = "EVT_LIVE_COURSE_QUIZ_STATUS_CHANGE";
       
       public const string EVT_LIVE_COURSE_MORTON_SCENE_END = "EVT_LIVE_COURSE_MORTON_SCENE_END";

       public const string EVT_LIVE_COURSE_QUIZ_STATE_CHANGE = "EVT_LIVE_COURSE_QUIZ_STATE_CHANGE";

       public const string EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END = "EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END";
       public const string EVT_LIVE_COURSE_SET_LIVE_VIEW_VISIABLE = "EVT_LIVE_COURSE_SET_LIVE_VIEW_VISIABLE";

       public const string EVT_LIVE_COURSE_PREPARED_END = "EVT_LIVE_COURSE_PREPARED_END";
       
       public const string EVT_LIVE_UPDATE_MORTON_COURSE_STATE = "EVT_LIVE_UPDATE_MORTON_COURSE_STATE";

       /// <summary>
       /// RegisterCommands binds this START name to LiveEndQuestionCommand even though it carries
       /// the EVT_ prefix. The END name on the next line is not bound there.
       /// </summary>
       public const string EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_START =  "EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_START";
       public const string EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_END = "EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_END";
       
       /// <summary>
       /// The gift names are separate values: receive, get, get error, already got, refresh and
       /// shake animation.
       /// </summary>
       public const string EVT_RECEIVE_GIFT = "EVT_RECEIVE_GIFT";
       public const string EVT_GET_GIFT = "EVT_GET_GIFT";
       public const string EVT_GET_GIFT_ERROR = "EVT_GET_GIFT_ERROR";
       public const string EVT_GIFT_HAS_GOT = "EVT_GIFT_HAS_GOT";
       public const string EVT_REFRESH_GIFT = "EVT_REFRESH_GIFT";
       public const string EVT_GIFT_PLAY_SHAKE_ANIM = "EVT_GIFT_PLAY_SHAKE_ANIM";
       public const string EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE = "EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE";
       
       public const string EVT_COURSE_NODE_DATA_INIT = "EVT_COURSE_NODE_DATA_INIT";       
       public const string EVT_LIVE_COURSE_QUIZ_TOGGLE = "EVT_LIVE_COURSE_QUIZ_TOGGLE";

       public const string EVENT_APP_STATUS_CHANGE = "EVENT_APP_STATUS_CHANGE";
       /// <summary>Sent by AppProxy when the achievements' unlock counts have been recounted.</summary>
       public const string EVENT_ACHIEVEMENT_UPDATE = "EVENT_ACHIEVEMENT_UPDATE";
       
       /// <summary>
       /// RegisterCommands binds this name to CalculateHostAddressCommand, even though it uses the
       /// EVENT_ prefix.
       /// </summary>
       public const string EVENT_CALCULATE_HOSTADDRESS_COMMAND = "EVENT_CALCULATE_HOSTADDRESS_COMMAND";
       
       public const string EVT_DOG_REFRESH_FACE_INPUT_STATE =  "EVT_DOG_REFRESH_FACE_INPUT_STATE";
       public const string EVT_DOG_EXP_WORK_QR_URL_RESULT = "EVT_DOG_EXP_WORK_QR_URL_RESULT";
       public const string EVT_DOG_EXP_WORK_CLOSE = "EVT_DOG_EXP_WORK_CLOSE";
       
       //评论相关
       public const string EVT_CHAT_SHOW_ADD = "EVT_CHAT_SHOW_ADD";
       /// <summary>
       /// The chat-show names here are six distinct values for add, change, delete, clear, student
       /// show and count.
       /// </summary>
       public const string EVT_CHAT_SHOW_CHANGE = "EVT_CHAT_SHOW_CHANGE";
       public const string EVT_CHAT_SHOW_DELETE = "EVT_CHAT_SHOW_DELETE";
       public const string EVT_CHAT_SHOW_CLEAR = "EVT_CHAT_SHOW_CLEAR";
       public const string EVT_STUDENT_CHAT_SHOW = "EVT_STUDENT_CHAT_SHOW";
       public const string EVT_CHAT_SHOW_COUNT = "EVT_CHAT_SHOW_COUNT";
       
       //c++本地编译相关
       public const string EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_START = "EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_START";
       /// <summary>
       /// The local-compilation event names run in pairs of start and result, plus progress and
       /// retry. Each is its own value, separate from CMD_CPP_LOCAL_COMPILATION.
       /// </summary>
       public const string EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_RESULT = "EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_RESULT";
       public const string EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_START = "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_START";
       public const string EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_RESULT = "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_RESULT";
       public const string EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS = "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS";
       public const string EVT_CPP_LOCAL_COMPILATION_CPP_PROCESS_RESULT = "EVT_CPP_LOCAL_COMPILATION_CPP_PROCESS_RESULT";
       public const string EVT_CPP_LOCAL_COMPILATION_SHOW_RETRY = "EVT_CPP_LOCAL_COMPILATION_SHOW_RETRY";
       
       public const string EVENT_LIVE_ROOM_COIN_UPDATE = "EVENT_LIVE_ROOM_COIN_UPDATE";
       /// <summary>
       /// The screenshot and upload-screenshot names are separate values. Neither is the same
       /// string as "capture_screenshots", which RegisterCommands binds.
       /// </summary>
       public const string EVT_GENE_SCREENSHOT = "EVT_GENE_SCREENSHOT";
       public const string EVT_GENE_UPLOAD_SCREENSHOT = "EVT_GENE_UPLOAD_SCREENSHOT";
       public const string EVT_GENE_SET_PARAM = "EVT_GENE_SET_PARAM";
       public const string EVT_RULE_ACTION = "EVT_RULE_ACTION";
       /// <summary>
       /// Maps 21 notification names to command factories on the shared VeryFacade.Instance. Each
       /// lambda builds a new command object every time it is called, so registration creates no
       /// command up front. Sixteen entries use constants from this class and five use string
       /// literals that have no constant here. A name posted before this method runs has no command
       /// bound to it by this file. None of the 21 names is registered twice.
       /// </summary>
       public static void RegisterCommands()
       {
           // Every line reads VeryFacade.Instance again rather than caching it, so all bindings go
           // to whatever single instance the property returns.
           VeryFacade.Instance.RegisterCommand(CMD_ENTER_LOBBY, () => new EnterLobbyCommand());
           VeryFacade.Instance.RegisterCommand(CMD_START_MORTON, () => new StartMortonCommand());
           // A literal key with no constant in this class. Posting code has to use exactly
           // "capture_screenshots" to trigger CaptureScreenshotCommand.
           VeryFacade.Instance.RegisterCommand("capture_screenshots", () => new CaptureScreenshotCommand());
           
           // "APP_SHUTDOWN" is a literal and no field here holds it. ShutdownCommandHot runs only
           // for that exact text.
           VeryFacade.Instance.RegisterCommand("APP_SHUTDOWN", () => new ShutdownCommandHot());
           
           VeryFacade.Instance.RegisterCommand(CMD_ENTER_MORTON_UNIT, () => new EnterMortonUnitCommand());
           VeryFacade.Instance.RegisterCommand(CMD_ENTER_MORTON_CHAPTERS, () => new EnterMortonChaptersCommand());
           
           // The registration order here does not determine which command runs. Each name has its
           // own binding, and lookup is by name.
           VeryFacade.Instance.RegisterCommand(CMD_IMG_TXT_MIXED_POPUP, () => new ImgTxtMixedPopupCommand());
           
           VeryFacade.Instance.RegisterCommand(CMD_ENTER_LIVE_RELATED_UNIT, () => new EnterLiveRelatedUnitCommand());
           
           VeryFacade.Instance.RegisterCommand(CMD_DOWNLOAD_COURSE_PACKAGE, () => new DownloadCoursePackageCommand());
           
           // The literal "recall" is bound to MsgRecallCommand. It is short and lower-case, and no
           // constant here holds it, so it must be typed exactly.
           VeryFacade.Instance.RegisterCommand("recall", () => new MsgRecallCommand());       
           
           VeryFacade.Instance.RegisterCommand(CMD_LIVE_COURSE_ENTER_LIVE_COURSE, () => new EnterLiveCourseCommand());
           VeryFacade.Instance.RegisterCommand(CMD_LIVE_COURSE_EXIT_LIVE_COURSE, () => new ExitLiveCourseCommand());
           VeryFacade.Instance.RegisterCommand(CMD_IDE_READY, () => new IDEReadyCommand());
           
           // The only entry whose key has the EVT_ prefix. Posting the quiz-end upload START name
           // runs LiveEndQuestionCommand.
           VeryFacade.Instance.RegisterCommand(EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_START, () => new LiveEndQuestionCommand());
           
           VeryFacade.Instance.RegisterCommand(CMD_LOCK_SCREEN, () => new LockScreenCommand());
           
           VeryFacade.Instance.RegisterCommand(CMD_TEACHER_SHARE_SCREEN, () => new TeacherShareScreenCommand());
           // Binds the EVENT_-prefixed host-address name to CalculateHostAddressCommand.
           VeryFacade.Instance.RegisterCommand(EVENT_CALCULATE_HOSTADDRESS_COMMAND, () => new CalculateHostAddressCommand());
           
           // The last three literal keys below ("Download_Sb3Failed_Command", "APP_PAUSE",
           // "APP_RESUME") have no constant in this class. Their senders must reproduce them
           // exactly, including case.
           VeryFacade.Instance.RegisterCommand("Download_Sb3Failed_Command", () => new DownloadSb3FailedCommand());
           // "APP_PAUSE" and "APP_RESUME" go to separate command classes. A pause posted without a
           // later resume leaves only the pause command having run.
           VeryFacade.Instance.RegisterCommand("APP_PAUSE", () => new TimeUtilRecordPauseCommand());
           VeryFacade.Instance.RegisterCommand("APP_RESUME", () => new TimeUtilRecordResumeCommand());
           // The final binding, for CMD_CPP_LOCAL_COMPILATION. The related CMD_DOWNLOAD_MINGW name
           // gets no command in this method.
           VeryFacade.Instance.RegisterCommand(CMD_CPP_LOCAL_COMPILATION, () => new CppLocalCompilationCommand());

       }
    }
}
