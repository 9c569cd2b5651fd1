/*
 * Declares the enums shared across the hotfix code, most public and two internal, nearly all with
 * explicit numbers. An enum's default is its zero value. OJMatchStatus, DragType and
 * OJCompileRunState therefore start on a named member other than None when left unset.
 * CustomMsgType and MyWorkRemarkInfoType have no zero member, so their default value has no name.
 * Any code that stores or casts these as integers depends on the numbers staying fixed.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// Values run 0 to 6 in order. Casting an int outside that range yields an unnamed enum value
    /// rather than an error.
    /// </summary>
    public enum InputAreaType{
    IDE = 0,
    Terminal = 1,
    OJ = 2,
    Stage = 3,
    Answer = 4,
    FGUI_INPUT = 5,
    ADD_MONITOR = 6
   }

   public enum InputCursorMode
   {
     NONE = 0,
     HETAOKEYBOARD = 1,
     CODETEMPLATE = 2,
   }

    public enum CppCodeMessageType
    {
        Normal = 0,
        JSEngineOutput = 1,
        JSEngineError = 2,
        RegexBeforePlayError = 3,
        RegexAfterPlayError = 4,
        OJError = 5,
        ScratchOutput = 6,
        ScratchError = 7,
        CombineError = 8,
        CCError = 9,
        CompileError = 10,
        // Kinds of message that the new IDE view controllers print or route.
        Error,
        /// <summary>
        /// SystemError is 12, because Error takes 11 after CompileError = 10. The rest keep
        /// counting by one up to softwareRegError at 20, so inserting a member anywhere in this run
        /// shifts every value after it.
        /// </summary>
        SystemError,
        RunTime,
        Code,
        RegexError,
        JsError,
        CCOutput,
        BS2,
        softwareError,
        softwareRegError,
    }

    public enum CppCodeRunState
    {
        None = 0,
        Success = 1,
        Error = 2,
    }

    public enum CppIDEType
    {
        None = 0,
        CppNewSoft = 1,
        CppNewHard = 2,
    }

    /// <summary>
    /// AC is 0 and so the default for an unset result. Cancelled, at 9, is the highest value.
    /// </summary>
    public enum CppOJResultCode
    {
        AC = 0,
        PE = 1,
        TLE = 2,
        MLE = 3,
        WA = 4,
        RE = 5,
        OLE = 6,
        CE = 7,
        SE = 8,
        Cancelled = 9,
    }

    public enum CreateWebBroswrState
    {
        None = 0,
        IDE = 1,
        NewIDE = 2,
        H5 = 3,
        Mission = 4,
        Imitation = 5,
        PyTurtle = 6,
    }

    public enum CursorDirection
    {
        None = 0,
        LeftRight = 1,
        TopBottom = 2,
    }

    /// <summary>
    /// No member is 0, so default(CustomMsgType) has no name. Values jump in steps (1, 2, 6, 10,
    /// 20, 30), and the numbers between them are unnamed.
    /// </summary>
    public enum CustomMsgType
    {
        BroadcastVoice = 1,
        BroadcastVideo = 2,
        PromptTip = 6,
        OfflineClassCmd = 10,
        OfflineCalss_DistributeQuestion = 20,
        OfflineClass_JumpToNode = 30,
    }

    public enum DraftType
    {
        LIGHT_DRFAT = 0,
        FULL_DRAFT = 1,
    }

    public enum DragHotAreaDirection
    {
        Horizontal = 0,
        Vertical = 1,
    }

    /// <summary>
    /// None is 2, not 0, so an unset DragType reads row.
    /// </summary>
    public enum DragType
    {
        row = 0,
        column = 1,
        None = 2,
    }

    public enum EEyeProtectonStatus
    {
        None = 0,
        InTiming = 1,
        Active = 2,
        Show = 3,
    }

    public enum EImgTxtElementType
    {
        Txt = 0,
        Img = 1,
        Audio = 2,
        Video = 3,
        Code = 4,
        PythonMultiText = 5,
        NewCppAudio = 6,
    }

    public enum ELearningType
    {
        NORMAL = 0,
        REVIEW = 1,
    }

    /// <summary>
    /// These are plain sequential values, not bit flags. HightLight_BgColorText is its own member
    /// at 5, not the OR of HightLight (0) and BackgroundColorText (2), which would give 2.
    /// </summary>
    public enum EMultiTxtElementType
    {
        HightLight = 0,
        ColorText = 1,
        BackgroundColorText = 2,
        SizeText = 3,
        BoldText = 4,
        HightLight_BgColorText = 5,
    }

    /// <summary>
    /// NONE is -1, which leaves SAVED at 0 as the default value.
    /// </summary>
    public enum EReviewType
    {
        NONE = -1,
        SAVED = 0,
        RESTART = 1,
    }

    public enum ErrorTranslateType
    {
        REGEX_TRANSLATION = 0,
        ORIGINAL = 1,
        ORIGINAL_WITH_TRANSLATION = 2,
        ORIGINAL_WITH_TRANSLATION_FOLD = 3,
        ONLY_ERROR = 4,
        ORIGINAL_WITH_TRANSLATION_EXPLAIN = 5,
    }

    public enum ExamPaperQuestionState
    {
        Answered = 0,
        UnAnswered = 1,
        Correct = 2,
        UnCorrect = 3,
    }

    /// <summary>
    /// Unknown is 9, and the values 5 to 8 have no member.
    /// </summary>
    public enum FileSystemFileType
    {
        None = 0,
        Img = 1,
        Txt = 2,
        Audio = 3,
        Python = 4,
        Unknown = 9,
    }

    public enum FindErrorDisplayMode
    {
        LONG_CODE = 0,
        SHORT_CODE = 1,
        IMAGE = 2,
    }

    public enum FindErrorLayoutType
    {
        LayoutType1x2 = 0,
        LayoutType2x2 = 1,
        LayoutType2x3 = 2,
    }

    public enum FontSize
    {
        Big = 0,
        Mid = 1,
        Small = 2,
    }

    public enum GeneGuideType
    {
        None = 0,
        IDE = 1,
        IM = 2,
        LowAgeIM = 3,
    }

    public enum HandDetectStatus
    {
        Ok = 0,
        NoHand = 1,
        Timeout = 2,
        NetworkError = 3,
        ParseError = 4,
    }

    public enum HandGesture
    {
        Unknown = 0,
        OpenPalm = 1,
        ClosedFist = 2,
        ThumbUp = 3,
        Victory = 4,
        OK = 5,
        Heart = 6,
        SixSixSix = 7,
    }

    public enum HighLightType
    {
        Behaviour = 0,
        Quality = 1,
        Speed = 2,
    }

    public enum HighLightUnit
    {
        Question = 0,
        Focus = 1,
        Video = 2,
        InTime = 3,
    }

    public enum HomepageTabs
    {
        Homepage = 0,
        Lesson = 1,
        Reserved = 2,
        Personal = 3,
    }

    public enum IMTeacherType
    {
        Unknown = 0,
        HumanTeacher = 1,
        AITeacher = 2,
    }

    /// <summary>
    /// Internal, so only code in the same assembly can use it. Setting None to -1 keeps 0 for
    /// TITLE.
    /// </summary>
    internal enum ItemType
    {
        /// <summary>No item chosen (the course player's reset state).</summary>
        None = -1,
        TITLE = 0,
        NORMAL = 1,
        LIVE = 2,
    }

    /// <summary>
    /// Locked is 0. For ZeroStar to ThreeStar the star count is the value minus one (ThreeStar = 4
    /// gives 3), with ThreePlusStar next at 5, so numeric comparisons such as state &gt;= OneStar
    /// follow the star order.
    /// </summary>
    public enum LevelItemState
    {
        Locked = 0,
        ZeroStar = 1,
        OneStar = 2,
        TwoStar = 3,
        ThreeStar = 4,
        ThreePlusStar = 5,
    }

    /// <summary>
    /// Codes 0 to 14 skip 6, and 100 and 101 stand apart from the rest. Enum.IsDefined returns
    /// false for 6.
    /// </summary>
    public enum LiteProtoErr
    {
        ANS_ERR_OK = 0,
        ANS_ERR_FORMAT = 1,
        ANS_ERR_UNSUPPOER = 2,
        ANS_ERR_UNKNOWN = 3,
        ANS_ERR_INVALID_ADDR = 4,
        ANS_ERR_LEN_MISMATCH = 5,
        ANS_ERR_ONEWIRE_DEV = 7,
        ANS_ERR_INVALID_MTU = 8,
        ANS_ERR_CHECKSUM = 9,
        ANS_ERR_OTA_CHECK_ERR = 10,
        ANS_ERR_OTA_LEN_MISMATCH = 11,
        ANS_ERR_OTA_UNALIGNED = 12,
        ANS_ERR_OTA_OVERWRITE = 13,
        ANS_ERR_OTA_TARGET = 14,
        ANS_ERR_SNED_FAIL = 100,
        ANS_ERR_DISCONNECT = 101,
    }

    public enum LiveDataInteractiveStatus
    {
        Node = 0,
        Start = 1,
        Stop = 2,
        Commit = 3,
        Screenshot = 4,
        ScreenshotResp = 5,
        resultUpdate = 6,
        quizDetail = 7,
        quizReload = 8,
        quizStartScene = 9,
        quizStopScene = 10,
        startBranch = 11,
        stopBranch = 12,
    }

    public enum LiveReplayMediaPlayerState
    {
        Loading = 0,
        LoadComplete = 1,
        Playing = 2,
        Freezing = 3,
        Pause = 4,
        Stop = 5,
        PlayComplete = 6,
        Error = 7,
    }

    public enum LiveRoomGraphShapeType
    {
        Line = 0,
        Arrow = 1,
        Ellipse = 2,
        Triangle = 3,
        Rectangle = 4,
    }

    public enum LiveRoomOperateId
    {
        Point = 0,
        Line = 1,
        Shape = 2,
        Text = 3,
        Eraser = 4,
        Select = 5,
        Undo = 6,
        Delete = 7,
    }

    public enum LoginType
    {
        phoneAuthcode = 0,
        phonePassword = 1,
        wechat = 2,
        auto = 3,
    }

    public enum MistakePageType
    {
        unCorrect = 0,
        all = 1,
    }

    public enum MistakeSourceType
    {
        Default = 0,
        ExamPaper = 1,
        WeeklyQuest = 2,
    }

    public enum MixItemType
    {
        text = 0,
        imageText = 1,
    }

    public enum MsgPullEndType
    {
        NONE = 0,
        FAILED = 1,
        NORMAL = 2,
        NO_EARLIER_MSG = 3,
        MOST_90_DAYS = 4,
    }

    /// <summary>
    /// AUDIO_PLAYED is 11, not 2, so a numeric check such as status &gt; READED also holds for it.
    /// </summary>
    public enum MsgReadStatus
    {
        UNREAD = 0,
        READED = 1,
        AUDIO_PLAYED = 11,
    }

    /// <summary>
    /// The values start at 1, so the default value 0 has no name.
    /// </summary>
    public enum MyWorkRemarkInfoType
    {
        Voice = 1,
        Text = 2,
        Image = 3,
        Score = 4,
    }

    public enum NewMsgTipType
    {
        NONE = 0,
        RED_POINT = 1,
        SOUND = 2,
    }

    public enum NewTipState
    {
        None = 0,
        Normal = 1,
        New = 2,
    }

    public enum NormalLessonListItemType
    {
        Unit = 0,
        Title = 1,
    }

    /// <summary>
    /// sampleSuccess, not none, is 0, so an unset field reads sampleSuccess.
    /// </summary>
    public enum OJCompileRunState
    {
        sampleSuccess = 0,
        none = 1,
        wait = 2,
        compileSuccess = 3,
        compileFailed = 4,
        /// <summary>Compiled and now being judged.</summary>
        judging = 5,
    }

    /// <summary>
    /// Internal, so it is usable only within the declaring assembly.
    /// </summary>
    internal enum OJCompileState
    {
        none = 0,
        success = 1,
        failed = 2,
        waring = 3,
    }

    public enum OJMatchCompletionStatus
    {
        NotParticipated = 0,
        Answering = 1,
        Submitted = 2,
        Settlement = 3,
    }

    /// <summary>
    /// NOT_STARTED is -1, so an unset OJMatchStatus reads STARTED. Ordering by value runs
    /// NOT_STARTED, STARTED, ENDED.
    /// </summary>
    public enum OJMatchStatus
    {
        NOT_STARTED = -1,
        STARTED = 0,
        ENDED = 1,
    }
}
