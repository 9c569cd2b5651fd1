/*
 * Groups string constants into static classes: event and command names, view names, message
 * content kinds, online-class command values and patch names. No class holds logic or state. Each
 * constant is a compile-time string, so code that uses one gets the literal copied into it at
 * build time, and a changed value only reaches assemblies rebuilt against it. Any comparison sees
 * only the string value, not the constant's name, so two constants with equal values would be
 * indistinguishable.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// Event names for the creation screens. Each value spells its own constant name, so a rename
    /// should keep the old value wherever code compares against the literal text.
    /// </summary>
    public static class CreationEvent
    {
        public const string ON_TOOLBAR_MENU_ACTION = "ON_TOOLBAR_MENU_ACTION";
        public const string ON_TOOLBAR_MENU_CREATED = "ON_TOOLBAR_MENU_CREATED";
        public const string ON_MENUBAR_UPDATE_PROJECTNAME = "ON_MENUBAR_UPDATE_PROJECTNAME";
        public const string ON_VIDEOWINDOW_SHOW = "ON_VIDEOWINDOW_SHOW";
        public const string ON_HIDE_TOPBAR = "ON_HIDE_TOPBAR";
        public const string ON_ATTACH_RIGHTBARITEM = "ON_ATTACH_RIGHTBARITEM";
        public const string ON_DETACH_RIGHTBARITEM = "ON_DETACH_RIGHTBARITEM";
        public const string SHOW_SUBMIT_GUIDE = "SHOW_SUBMIT_GUIDE";
        public const string CMD_RUN_SCRACTCH3D_HOMEWORK_CORRECTION = "CMD_RUN_SCRACTCH3D_HOMEWORK_CORRECTION";
    }

    /// <summary>
    /// View names in the form name.suffix. The suffix after the dot is Creation3D for the first
    /// four entries and Hetu for PopupProjectSettings.
    /// </summary>
    public static class CreationViewNames
    {
        public const string IDEFullscreenVideoPlayer = "PopupFullscreenVideoPlayer.Creation3D";
        public const string IDEWindowedVideoPlayer = "PopupWindowedVideoPlayer.Creation3D";
        public const string PopupCreationMain = "PopupCreationMain.Creation3D";
        public const string PopupCreationCorrection = "PopupCreationCorrection.Creation3D";
        public const string PopupProjectSettings = "PopupProjectSettings.Hetu";
    }

    /// <summary>
    /// Further event and command names. Every value equals its constant name except
    /// EVENT_ON_UNLOCK_ROLE.
    /// </summary>
    public static class HotEventsEx
    {
        public const string CMD_ENTER_MORTON_UNITV2 = "CMD_ENTER_MORTON_UNITV2";
        public const string CMD_ENTER_MORTON_QUEST = "CMD_ENTER_MORTON_QUEST";
        public const string EVENT_HOMEPAGE_GOTO = "EVENT_HOMEPAGE_GOTO";
        public const string EVENT_SHOW_NETWORKERROR = "EVENT_SHOW_NETWORKERROR";
        public const string EVENT_CLOSE_POPUPTOOLTIP = "EVENT_CLOSE_POPUPTOOLTIP";
        public const string EVENT_CLOSE_POPUPTUTORIAL = "EVENT_CLOSE_POPUPTUTORIAL";
        public const string EVENT_ALLTASK_FAILED = "EVENT_ALLTASK_FAILED";
        public const string EVENT_REFRESH_CHAPTERSDATA = "EVENT_REFRESH_CHAPTERSDATA";
        public const string EVENT_NETWORK_ERROR = "EVENT_NETWORK_ERROR";
        public const string EVENT_NETWORK_NORMAL = "EVENT_NETWORK_NORMAL";
        public const string EVENT_CHECK_NETWORK = "EVENT_CHECK_NETWORK";
        public const string EVENT_CHANGE_LESSONLIST = "EVENT_CHANGE_LESSONLIST";
        public const string EVENT_LESSON_VIEWPORT_CHANGED = "EVENT_LESSON_VIEWPORT_CHANGED";
        public const string EVENT_VIEWTASK_STATUS_CHANGED = "EVENT_VIEWTASK_STATUS_CHANGED";
        public const string EVENT_ENTER_TUTORIAL_STEP = "EVENT_ENTER_TUTORIAL_STEP";
        public const string EVENT_TUTORIAL_STEP_FINISHED = "EVENT_TUTORIAL_STEP_FINISHED";
        public const string EVENT_UPDATE_CHAPTERDOWNLOAD = "EVENT_UPDATE_CHAPTERDOWNLOAD";
        public const string EVENT_BEGIN_CONNECTMICROPHONE = "EVENT_BEGIN_CONNECTMICROPHONE";
        public const string EVENT_END_CONNECTMICROPHONE = "EVENT_END_CONNECTMICROPHONE";
        /// <summary>
        /// The value reads EVENT_ON_UNLOCK_COLLECT_ROLE rather than the constant's own name, so any
        /// search or raise by literal text must use the value shown here.
        /// </summary>
        public const string EVENT_ON_UNLOCK_ROLE = "EVENT_ON_UNLOCK_COLLECT_ROLE";
        public const string EVENT_SET_MORTONSTAGE_IGNORECAPTURES = "EVENT_SET_MORTONSTAGE_IGNORECAPTURES";
        public const string EVENT_PRIVILIO_AUDIO_TIP = "EVENT_PRIVILIO_AUDIO_TIP";
        public const string EVENT_PRIVILIO_RUN_ERROR = "EVENT_PRIVILIO_RUN_ERROR";
        public const string EVENT_PRIVILIO_DEVICE_UNAVAILABLE = "EVENT_PRIVILIO_DEVICE_UNAVAILABLE";
        public const string EVENT_PRIVILIO_PERMISSION_DENIED = "EVENT_PRIVILIO_PERMISSION_DENIED";
        public const string EVENT_PRIVILIO_DEVICE_START_FAILED = "EVENT_PRIVILIO_DEVICE_START_FAILED";
        public const string EVENT_PRIVILIO_VIRTUAL_CODE_READY = "EVENT_PRIVILIO_VIRTUAL_CODE_READY";
        public const string EVENT_QUEST_ANIM_FINISHED = "EVENT_QUEST_ANIM_FINISHED";
        public const string EVENT_TRIGGER_CHAPTER_END = "EVENT_TRIGGER_CHAPTER_END";
        public const string EVENT_ADD_AVATAR_TIP = "EVENT_ADD_AVATAR_TIP";
        public const string EVENT_CLEAR_AVATAR_TIP = "EVENT_CLEAR_AVATAR_TIP";
        public const string EVENT_REFRESH_HOMEPAGE_USERPROFILE = "EVENT_REFRESH_HOMEPAGE_USERPROFILE";
        public const string EVENT_CLEAR_AVATAR_TIPINFO = "EVENT_CLEAR_AVATAR_TIPINFO";
    }

    /// <summary>
    /// View names, mostly with a dot suffix of Universal, Collection or Hardware.
    /// HomepageView_Lesson is the only entry with no suffix at all.
    /// </summary>
    public static class HotViewNameEx
    {
        public const string PopupHardwareErr = "PopupHardwareErr.Universal";
        public const string HomepageView = "HomepageView.Universal";
        public const string CollectionPage = "CollectionPage.Collection";
        public const string PopupCollectionUnlock = "PopupCollectionUnlock.Collection";
        public const string PopupCollectionDescription = "PopupCollectionDescription.Collection";
        public const string PopupCollectionActorTip = "PopupCollectionActorTip.Collection";
        public const string UserProfile = "UserProfile.Universal";
        public const string FreeCreation = "FreeCreation.Universal";
        public const string Login = "Login.Universal";
        public const string MyWorks = "MyWorks.Universal";
        public const string Mistakes = "Mistakes.Universal";
        public const string LiveClassList = "LiveClassList.Universal";
        public const string PopupTooltipView = "PopupTooltipView.Universal";
        public const string PopupOpenedLiveView = "PopupOpenedLiveView.Universal";
        public const string PopupDownloadMortonUnitView = "PopupDownloadMortonUnitView.Universal";
        public const string PopupLessonChapterView = "PopupLessonChapterView.Universal";
        public const string PopupTutorialView = "PopupTutorialView.Universal";
        public const string PopupTextView = "PopupTextView.Universal";
        public const string PopupCourseChangeView = "PopupCourseChangeView.Universal";
        public const string PopupImageView = "PopupImageView.Universal";
        public const string PopupSetHeadBox = "PopupSetHeadBox.Universal";
        public const string PopupQRCode = "PopupQRCode.Universal";
        public const string PopupMyWorksSelectLevel = "PopupMyWorksSelectLevel.Universal";
        public const string PopupMyWorks = "PopupMyWorks.Universal";
        public const string ScanQRCodeView = "ScanQRCodeView.Universal";
        public const string MobileConnectHardwareView = "MobileConnectHardwareView.Hardware";
        public const string PopupFreeCreation = "PopupFreeCreation.Universal";
        public const string PopupQuestFinished = "PopupQuestFinished.Universal";
        /// <summary>
        /// The value inserts View before the suffix (PopupCoinDetailView.Universal), so code keyed
        /// on the literal must use that spelling rather than the constant's name.
        /// </summary>
        public const string PopupCoinDetail = "PopupCoinDetailView.Universal";
        /// <summary>
        /// Unlike every other entry in this class, this value has no dot and no suffix.
        /// </summary>
        public const string HomepageView_Lesson = "HomepageView_Lesson";
        public const string PopupLocalCCInstallIntroView = "PopupLocalCCInstallIntroView.Universal";
    }

    /// <summary>
    /// Tags for kinds of message content. Each value is the uppercase constant name itself, so the
    /// tags compare equal only to those exact uppercase strings.
    /// </summary>
    public static class MessageContentType
    {
        public const string TXT = "TXT";
        public const string IMG = "IMG";
        public const string AUDIO = "AUDIO";
        public const string VIDEO = "VIDEO";
        public const string CMD = "CMD";
        public const string CODE = "CODE";
        public const string CUSTOM = "CUSTOM";
        public const string PHONE = "PHONE";
        public const string SPLIT_BAR = "SPLIT_BAR";
        public const string AI_HELLO = "AI_HELLO";
        public const string AI_ANSWER_WAIT = "AI_ANSWER_WAIT";
        public const string AI_START = "AI_START";
        public const string AI_END = "AI_END";
    }

    /// <summary>
    /// Event names for the multi-window main flow. Each value matches its constant name, including
    /// PYTHON_IDE_DESTROY, which alone lacks the EVT_ prefix.
    /// </summary>
    public static class MultiWindowMainEventDef
    {
        public const string EVT_EXIT_LIVE_COURSE_MORTON = "EVT_EXIT_LIVE_COURSE_MORTON";
        public const string EVT_LIVE_COURSE_START_PREVIEW = "EVT_LIVE_COURSE_START_PREVIEW";
        public const string EVT_LIVE_COURSE_STOP_PREVIEW = "EVT_LIVE_COURSE_STOP_PREVIEW";
        /// <summary>
        /// START_PREVIEW and STOP_PREVIEW each have a _FINISH counterpart, and START_PREVIEW also
        /// has a _STATUS one. Keep these as distinct values so the events stay separate.
        /// </summary>
        public const string EVT_LIVE_COURSE_START_PREVIEW_FINISH = "EVT_LIVE_COURSE_START_PREVIEW_FINISH";
        public const string EVT_LIVE_COURSE_STOP_PREVIEW_FINISH = "EVT_LIVE_COURSE_STOP_PREVIEW_FINISH";
        public const string EVT_LIVE_COURSE_START_PREVIEW_STATUS = "EVT_LIVE_COURSE_START_PREVIEW_STATUS";
        public const string EVT_LIVE_COURSE_JUMP_TO_SCENE = "EVT_LIVE_COURSE_JUMP_TO_SCENE";
        public const string PYTHON_IDE_DESTROY = "PYTHON_IDE_DESTROY";
        public const string EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT = "EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT";
        public const string EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT_RESULT = "EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT_RESULT";
        public const string EVT_LIVE_COURSE_MORTON_QUIZ_EXIT_LIVE = "EVT_LIVE_COURSE_MORTON_QUIZ_EXIT_LIVE";
        public const string EVT_UI_MULTI_MAIN_LOADING_PROGRESS = "EVT_UI_MULTI_MAIN_LOADING_PROGRESS";
        public const string EVT_UI_MULTI_MAIN_UI_LOADING_TIPS = "EVT_UI_MULTI_MAIN_UI_LOADING_TIPS";
        public const string EVT_UI_MULTI_MAIN_UI_LOADING_TEXT = "EVT_UI_MULTI_MAIN_UI_LOADING_TEXT";
        public const string EVT_UI_MULTI_MAIN_HIDE_POPUP_LOADING = "EVT_UI_MULTI_MAIN_HIDE_POPUP_LOADING";
    }

    /// <summary>
    /// Command values in lowercase snake case that differ from the constant names. The values are
    /// what gets compared, so renaming a constant leaves matching unchanged, while editing a value
    /// changes which command text it matches.
    /// </summary>
    public static class OnlineClassCommand
    {
        public const string ONLINE_CLASS_CMD_CAPTURE_SCREEN = "capture_screenshots";
        public const string ONLINE_CLASS_CMD_VIEW_DRAFT = "view_draft";
        public const string ONLINE_CLASS_CMD_VIEW_LIGHT_DRAFT = "view_light_draft";
        public const string ONLINE_CLASS_CMD_DIRECT_SKIP_CHALLENGE = "direct_skip_challenge";
        public const string ONLINE_CLASS_CMD_CAPTURE_LOG = "capture_log";
        public const string ONLINE_CLASS_CMD_RECALL = "recall";
        public const string ONLINE_CLASS_CMD_COMMUNICATE = "view_communicate";
        /// <summary>
        /// The value ends in lose, not lost as in the constant name.
        /// </summary>
        public const string ONLINE_CLASS_CMD_COMMUNICATE_LOST = "view_communicate_lose";
        public const string ONLINE_CLASS_CMD_SWITCH_TEACHER = "switch_teacher";
        /// <summary>
        /// The value is radio, which shares no spelling with the constant name.
        /// </summary>
        public const string ONLINE_CLASS_CMD_WALKIETALKIE = "radio";
        public const string ONLINE_CLASS_CMD_H5 = "h5";
    }

    /// <summary>
    /// Patch names. Every value equals its constant name except SetAnimationSpeedRatio.
    /// </summary>
    public static class PatchesConsts
    {
        public const string KeepNDecimalPlaces = "KeepNDecimalPlaces";
        public const string StopAnimation = "StopAnimation";
        public const string SetSaySkin = "SetSaySkin";
        public const string SetThinkSkin = "SetThinkSkin";
        public const string ChangeADContainerTexture = "ChangeADContainerTexture";
        public const string NextADContainerTexture = "NextADContainerTexture";
        public const string SpriteClickedSenderName = "SpriteClickedSenderName";
        /// <summary>
        /// The value drops Ratio, so the literal compared is SetAnimationSpeed.
        /// </summary>
        public const string SetAnimationSpeedRatio = "SetAnimationSpeed";
    }
}
