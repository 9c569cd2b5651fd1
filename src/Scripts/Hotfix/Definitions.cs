namespace Scripts.Hotfix
{
    /// <summary>
    /// Each value is a PlayerPrefs key, so renaming a string orphans whatever was stored under the
    /// old key on devices already in use.
    /// </summary>
    public static class PlayerPrefsKeyDef
    {
        public const string PythonTheme = "PythonTheme";
        public const string IsDiyKeyboard = "IsDiyKeyboard";
        public const string DiyKeyboardToast = "DiyKeyboardToast";
        public const string PythonFontSize = "PythonFontSize";
        public const string PythonTutorialIndex = "PythonTutorialIndex";
        public const string LiveCourseLearningInfo = "LiveCourseLearningInfo";
        public const string LiveCourseBranchQuizAnswerInfo = "LiveCourseBranchQuizAnswerInfo";
        public const string BluetoothCheckTick = "BluetoothCheckTick";
        public const string FirstCCDebugVarUnFold = "FirstCCDebugVarUnFold";
        public const string CCDebugMonitorKeys = "CCDebugMonitorKeys";
        public const string CppNewTheme = "CppNewTheme";
        public const string FirstTimeCodeImitation = "FirstTimeCodeImitation";
        public const string FirstTimeImitation = "FirstTimeImitation";
        public const string IsLocalCCEnvironmentEnable = "IsLocalCCEnvironmentEnable";
        public const string IsFirstTimeLocalCCInstall = "IsFirstTimeLocalCCInstall";
        public const string IsForbidLocalCCEnvironment = "IsForbidLocalCCEnvironment";
        /// <summary>
        /// The key text is spelled "Cout", and it must stay that way to keep reading the counts
        /// already saved.
        /// </summary>
        public const string LocalCCUnzipFailedCout = "LocalCCUnzipFailedCout";
    }

    public enum PopupLoadingCommonState
    {
        Loading,
        Fail,
    }

    public enum PromptType
    {
        NORMAL,
    }

    public enum PythonCodeRunMode
    {
        DOWNLOAD,
        REALTIME,
        SIMULATION, // runs on the on-screen board rather than on the device
    }

    public enum PythonErrorType
    {
        OjSuccess,
        OjError,
        NormalError,
        JS2ojError,
        None,
        /// <summary>The code does not parse (a grammar error), so no judging result follows.</summary>
        CodeGrammerError,
    }

    public enum PythonIDEMode
    {
        PythonOnly,
        PythonAndScratch,
        /// <summary>Python beside Scratch, with the project kept in the cloud (a draft then holds both).</summary>
        PythonWithScratchInCloud,
    }

    /// <summary>
    /// Values are fixed integers, so any mapping from a numeric result code depends on them.
    /// Negative codes are the failures outside the listed limits, 0 is success, and 8 is partial
    /// success.
    /// </summary>
    public enum PythonOJResultCode
    {
        Other = -2,
        WrongAnswer = -1,
        Success = 0,
        CpuTimeLimitExceeded = 1,
        RealTimeLimitExceeded = 2,
        MemoryLimitExceeded = 3,
        RuntimeError = 4,
        SystemError = 5,
        Compile6 = 6,
        Compile7 = 7,
        PartSuccess = 8,
        OutputLimitExceeded = 9,
    }

    /// <summary>
    /// Numbering starts at 1, so default(PythonSoftIdeType) is 0, which names no member.
    /// </summary>
    public enum PythonSoftIdeType
    {
        PtoS = 1,
        Normal = 2,
        OJ = 3,
        Skulpt = 4,
        CC = 5,
        AIDog = 6,
        Avatar = 7,
        HardwareDownload = 8,
        /// <summary>A task lesson (the next number; the server's value is not known here).</summary>
        TASK = 9,
        // The software-project, input and FPGA IDEs named by the C++ screen; their server numbers
        // are not known here, so they follow in this order.
        SOFT = 10,
        SOFT_PRO = 11,
        INPUT = 12,
        PythonFPGAFor510 = 13,
        /// <summary>The new C++ IDE (value after the known ones: a guess).</summary>
        NewIde = 14,
    }

    /// <summary>
    /// Max sits last as a count of the real types. Any new type must go before it.
    /// </summary>
    public enum QuestBigType
    {
        WeeklyStudy,
        Max,
    }

    public enum QuestCompletionConditionType
    {
        WatchDurationSeconds,
        WatchDurationPercent,
        CourseCompletedTag,
        CorrectMistakes,
        AllComplete,
    }

    public enum QuestContentType
    {
        ContentPath,
        Image,
        Video,
        Mistakes,
        // The content kinds of the question service's filter masks (block, 3D, Python, software
        // project, line and contest units). Their server numbers are not known here; they follow
        // in this order, and the masks are matched by name.
        Block,
        Morton,
        Python,
        Soft,
        Line,
        Contest,
    }

    public enum QuestModule
    {
        PreClass,
        PostClass,
        /// <summary>A pre-class quest that fills the wait before a class (the server names only PRE and POST).</summary>
        PreClassBuffer,
    }

    /// <summary>
    /// Members carry no explicit values, so inserting one in the middle renumbers every later
    /// status. That breaks any stored or compared integer.
    /// </summary>
    public enum QuestStatus
    {
        Locked,
        UnlockedInProgress,
        UnlockedIncomplete,
        ExpiredIncomplete,
        Completed,
        ExpiredCompleted,
    }

    public enum QuestType
    {
        PreClassPreview,
        PreClassPractice,
        PostClassSummary,
        ConsolidationPractice,
        CorrectMistake,
    }

    public enum QuestionState
    {
        None,
        NoCommit,
        AlreadyAnswer,
        ScratchAnswer,
    }

    public enum QuickInputOpenType
    {
        Hide,
        Normal,
        QuickLowAge,
        /// <summary>The input box has a screen of its own (the code area keeps its full size).</summary>
        InputScreen,
    }

    public enum RefBusinessOpenType
    {
        SYSTEM_BROWSER,
        CLIENT_INNER,
    }

    public enum RefBusinessType
    {
        TYPING_GAME,
        OJ,
        PACKAGE,
        B2C,
        OJ_MATCH,
    }

    public enum RemarkItemType
    {
        Text,
        Audio,
        Image,
    }

    public static class RemindTypeDefine
    {
        public const string DOT = "DOT";
        public const string LIVE = "LIVE";
    }

    public enum ResultCaseInoutType
    {
        In,
        Out,
    }

    /// <summary>
    /// These string values must match the action names exactly. RECORD_1 to RECORD_5 use the same
    /// text as the RuleVarType entries of the same name.
    /// </summary>
    public static class RuleActionType
    {
        public const string IM_TEXT = "im.text";
        public const string IM_VOICE = "im.voice";
        public const string IM_MEDIA = "im.media";
        public const string RADIO_TEXT = "radio.text";
        public const string H5_POPUP = "h5.popup";
        public const string H5_COMPONENT = "h5.component";
        public const string H5_PARAM = "h5.param";
        public const string FREE_LINK_QUEUE = "free_link.queue";
        public const string LINK_QUEUE = "link.queue";
        public const string GUIDE = "guide";
        public const string SCRATCH_GUIDE = "scratch.guide";
        public const string PREDICT = "predict";
        public const string BROADCAST_TEXT = "broadcast.text";
        public const string RECORD_1 = "record.1";
        public const string RECORD_2 = "record.2";
        public const string RECORD_3 = "record.3";
        public const string RECORD_4 = "record.4";
        public const string RECORD_5 = "record.5";
    }

    public enum RuleType
    {
        STOPTIME,
        CLICKSTART,
        WRONG_TIMES,
        NO_DRAG_BLOCK_DURATION,
        NO_CLICK_FLAG_DURATION,
    }

    /// <summary>
    /// NPC_EVENT and NPC_CLICKED are templates whose "{name}" part has to be replaced before the
    /// key is used. The other entries are used as they stand.
    /// </summary>
    public static class RuleVarType
    {
        public const string SCENE_EVENT = "scene.event";
        public const string SCENE_STAY_DURATION = "scene.stayDuration";
        public const string VIDEO_EVENT = "video.event";
        public const string VIDEO_PLAY_DURATION = "video.playDuration";
        public const string CODE_EVENT = "code.event";
        public const string CODE_RESULT = "code.result";
        public const string CODE_DURATION = "code.duration";
        public const string CODE_PARAM = "code.param";
        public const string CODE_ERROR_COUNT = "code.errorCount";
        public const string BUTTON_CLICKED = "button.clicked";
        public const string STAGE_EVENT = "stage.event";
        public const string STAGE_DURATION = "stage.duration";
        public const string STAGE_PARAM = "stage.param";
        public const string H5_POPUP = "h5.popup";
        public const string H5_EVENT = "h5.event";
        public const string H5_DURATION = "h5.duration";
        public const string H5_PARAM = "h5.param";
        public const string NPC_EVENT = "npc.{name}.event";
        public const string NPC_CLICKED = "npc.{name}.clicked";
        public const string LINK_SCENE_STATUS = "link.sceneStatus";
        public const string LINK_UNIT_STATUS = "link.unitStatus";
        public const string LINK_QUEUE_STATUS = "link.queueStatus";
        public const string LINK_TAG = "link.tag";
        public const string SCRATCH_STAGE_RESULT = "scratch.stage.result";
        public const string SCRATCH_FAIL_COUNT = "scratch.stage.failCount";
        public const string SCRATCH_CODE_PARAM = "scratch.code.param";
        public const string SCRATCH_STAGE_EVENT = "scratch.stage.event";
        public const string SCRATCH_STAGE_DURATION = "scratch.stage.duration";
        public const string RECORD_1 = "record.1";
        public const string RECORD_2 = "record.2";
        public const string RECORD_3 = "record.3";
        public const string RECORD_4 = "record.4";
        public const string RECORD_5 = "record.5";
    }

    public enum ScratchInitFoleState
    {
        InitShow,
        InitHide,
    }

    public enum ScratchOnlineResType
    {
        Image,
        Audio,
    }

    public enum ScratchRunResult
    {
        Faild,
        Success,
        End,
    }

    public enum ScratchRuningFoleState
    {
        RuningShow,
        RuningHide,
    }

    public enum ScratchViewState
    {
        None,
        Max,
        Min,
        /// <summary>Shown in the terminal, neither maximised nor minimised.</summary>
        Normal,
    }

    public enum StageType
    {
        Normal,
        CreativeStage,
    }

    /// <summary>
    /// The delegate returns a bool answering whether to stop. Its name gives the meaning of true.
    /// </summary>
    public delegate bool TaskStopDelegate();

    public enum TerminalMode
    {
        NONE,
        NORMAL,
        TEST,
    }

    public enum TerminalRunState
    {
        None,
        Wait,
        Success,
        Failed,
        Waring,
        SamplePass,
        OJToScratchIng,
        OJToScratchEnd,
        /// <summary>Result of an OJ submission (rather than a run).</summary>
        OjSubmitRst,
        /// <summary>The code part passed while the stage (Scratch) part still runs.</summary>
        SuccessPartScratch,
        /// <summary>As SuccessPartScratch, for an OJ run with a stage.</summary>
        SuccessPartOjScratch,
    }

    /// <summary>
    /// All three fields can be null or empty in a default instance, because this is a struct.
    /// </summary>
    public struct TextToAudioResponse
    {
        public string ossUrl;
        public string fileName;
        public byte[] buffer;
    }

    public struct TipCount
    {
        public int total;
        public int unReaded;
    }

    internal enum TroubleEvent
    {
        None,
        NetNotReachable,
        BlackScreen,
        AllNetBad,
        CurrentNetBad,
        RenderFPSLow,
        UnknownVideoFPSLow,
    }

    public enum UserConnectMicphoneState
    {
        None,
        Call,
        Calling,
        Refuse,
    }

    public enum UserGender
    {
        Girl,
        Boy,
        Unknown,
    }

    public enum UserType
    {
        Temp,
        Formal,
        /// <summary>A student account that a school created (it must bind a phone before logging in).</summary>
        Student,
    }

    public enum VideoPlayers
    {
        AVPro,
        Unity,
        VLC,
        Default,
    }

    public enum WebCodeAttrDownLoadState
    {
        None,
        Ing,
    }

    public enum WebViewType
    {
        None,
        TaskTarget,
        Ide,
    }

    public enum eKeyboardType
    {
        System,
        DraviLix,
    }

    public enum eLiveMaterialType
    {
        None,
        PPTOnly,
        MortonPPT,
    }

    public enum eLivePlayerType
    {
        eLivePlayerTypeNormal,
        eLivePlayerTypeSpecial,
        eLivePlayerTypeBigClass,
    }

    public enum eLiveRole
    {
        None,
        Teacher,
        Student,
        Admin,
        Recorder,
        Monitor,
    }

    /// <summary>
    /// None is -1 and the live values start at 1, so 0 names no member. A default or unset integer
    /// will not read as any real status.
    /// </summary>
    public enum eLiveStatus
    {
        None = -1,
        Waiting = 1,
        Living = 2,
        Finish = 3,
    }

    /// <summary>
    /// These values are meant to line up with the numbering in eLiveType, so keep the two enums in
    /// step when either changes.
    /// </summary>
    public enum eLiveSubType
    {
        eLiveSubType_XiaoZao = 8,
        eLiveSubType_XiaoBan = 9,
        eLiveSubType_DaBan = 10,
        eLiveSubType_AdaptXiaoBan = 11,
    }

    /// <summary>
    /// Value 5 is left out, so casting 5 gives an unnamed member. XiaoZao and DaBan are 8 and 9
    /// here but 8 and 10 in eLiveSubType.
    /// </summary>
    public enum eLiveType
    {
        None = -1,
        XiangMu = 1,
        JieDuan = 2,
        KaiYing = 3,
        JieYing = 4,
        SaiShi = 6,
        KeQian = 7,
        XiaoZao = 8,
        DaBan = 9,
        JianMianHui = 10,

        // The next four are the live entry's lesson kinds (reading, contest, Q&A, final test).
        // The server's numbers are not known here; they follow on after JianMianHui.
        YueDuKeZhong = 11,
        BiSai = 12,
        WenDaKeZhong = 13,
        ZuiZhongKaoCeShi = 14,

        /// <summary>
        /// The live classes going on now, as the live-class requests name them (type 1, "直播中课程");
        /// shares its value with <see cref="XiangMu"/>.
        /// </summary>
        LIVE_TYPE_CURRENT_ACTIVE = 1,
    }

    public enum eLiveViewType
    {
        None,
        PreCourse,
        PreSmallClass,
        SmallClass,
        AdaptSmallClass,
        BigClass,
        SmallClassUp30p,
    }

    public enum eRunCode
    {
        None,
        Fail,
        Any,
        Success,
    }

    public enum eStayInIDE
    {
        None,
        ShiChang,
        WuCaoZuoShiDuan,
        YouCaoZuo,
    }

    public enum eStudentRtcType
    {
        eStudentRtcType_None,
        eStudentRtcType_Agora,
        eStudentRtcType_Tencent,
    }
}
