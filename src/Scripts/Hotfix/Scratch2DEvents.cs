/*
 * Gives the string names that notifications and commands use on the shared VeryFacade, and maps a
 * subset of those names to command factories in RegisterCommands. Senders and handlers meet only
 * on the string value. A constant whose value differs from its own name therefore routes by the
 * value, and two constants with one value would share a channel. RegisterCommands has to run
 * before any mapped name is sent, or that notification finds no command. Names that are not mapped
 * here get no command from this class, whichever heading they sit under.
 */
namespace Scripts.Hotfix
{
    using PureMVC.Interfaces;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities;

    /// <summary>
    /// The class has only const fields and one static method, so it keeps no state. C# copies const
    /// values into every caller at compile time, so changing a value here takes effect in another
    /// assembly only after that assembly is rebuilt.
    /// </summary>
    public static class Scratch2DEvents
    {
        // Commands
        public const string CMD_START_UNIT = "CMD_START_UNIT";
        public const string CMD_START_CHAPTER = "CMD_START_CHAPTER";
        public const string CMD_VIDEO_PLAY_END = "CMD_VIDEO_PLAY_END";
        public const string CMD_CHAPTER_COMPLETE = "CMD_CHAPTER_COMPLETE";
        public const string CMD_IDE_ENTERED = "CMD_IDE_ENTERED";
        public const string CMD_EXAM_SUBMIT_ANSWER = "CMD_EXAM_SUBMIT_ANSWER";
        public const string CMD_PREPARE_COURSE = "CMD_PREPARE_COURSE";
        public const string CMD_PREVIEW_SB3 = "CMD_PREVIEW_SB3";

        // Events
        public const string SWITCH_CHAPTER = "SWITCH_CHAPTER";
        /// <summary>
        /// Unlike CMD_EXAM_SUBMIT_ANSWER, this name has no command mapped below, so sending it only
        /// reaches whatever observes this value.
        /// </summary>
        public const string EXAM_SUBMIT_ANSWER_RESPONSE = "EXAM_SUBMIT_ANSWER_RESPONSE";
        /// <summary>
        /// This sits under the Events heading but is mapped to SubmitHomeworkCommand in
        /// RegisterCommands, as are CMD_START_HOMEWORK and CMD_VIEW_HOMEWORK on the next two lines.
        /// Registration, not the heading, decides whether a name runs a command.
        /// </summary>
        public const string CMD_SUBMIT_HOMEWORK = "CMD_SUBMIT_HOMEWORK";
        public const string CMD_START_HOMEWORK = "CMD_START_HOMEWORK";
        public const string CMD_VIEW_HOMEWORK = "CMD_VIEW_HOMEWORK";
        public const string SWITCH_COURSE_VIEW = "SWITCH_COURSE_VIEW";
        public const string EXIT_SCRATCH_COURSE = "EXIT_SCRATCH_COURSE";
        public const string S3PLAYER_RUNNING_STATE_CHANGE = "S3PLAYER_RUNNING_STATE_CHANGE";
        
        public const string IDE_QUIT = "IDE_QUIT";
        
        // 章节 challenge 结束进入自由创作
        public const string IDE_QUIT_FREECREATION = "IDE_QUIT_FREECREATION";
        
        public const string IDE_TOP_CONTAINER_STATUS = "IDE_TOP_CONTAINER_STATUS";
        public const string IDE_CLASS_VIEW_STATUS = "IDE_CLASS_VIEW_STATUS";
        public const string IDE_RESULT = "IDE_RESULT";
        public const string IDE_RESULT_WITHOUT_INCENTIVE = "IDE_RESULT_WITHOUT_INCENTIVE";
        public const string IDE_RUN_FAIL_ONCE = "IDE_RUN_FAIL_ONCE";
        public const string IDE_TIPS_UPDATE = "IDE_TIPS_UPDATE";
        public const string IDE_SAVE = "IDE_SAVE";
        public const string CMD_GOTO_NEXT_TASK = "CMD_GOTO_NEXT_TASK";
        public const string IDE_PASS_FAIL_WITH_INFO = "IDE_PASS_FAIL_WITH_INFO";
        public const string CGS_BEGIN_CHALLENGE = "CGS_BEGIN_CHALLENGE";
        public const string CMD_IDE_INITIALIZED = "CMD_IDE_INITIALIZED";
        public const string FinishQuestion = "FinishQuestion";
        /// <summary>
        /// This is mapped to DownloadExamMortonCommand in RegisterCommands, while
        /// CMD_ENTER_EXAM_MORTON two lines down is mapped to a separate command, so downloading and
        /// entering are two distinct notifications.
        /// </summary>
        public const string CMD_DOWNLOAD_EXAM_MORTON = "CMD_DOWNLOAD_EXAM_MORTON";

        public const string CMD_ENTER_EXAM_MORTON = "CMD_ENTER_EXAM_MORTON";
        /// <summary>
        /// This name, the success name below and CMD_SUBMIT_RECORD_GET_NEW carry the CMD_ prefix
        /// yet have no command mapped in RegisterCommands, so the prefix alone does not mean a
        /// command runs.
        /// </summary>
        public const string CMD_LOADING_COMMON_FAIL = "CMD_LOADING_COMMON_FAIL";
        public const string CMD_LOADING_COMMON_SUCCESS = "CMD_LOADING_COMMON_SUCCESS";
        public const string CMD_SUBMIT_RECORD_GET_NEW = "CMD_SUBMIT_RECORD_GET_NEW";
        public const string CMD_ENTER_EXAM_STAGE = "CMD_ENTER_EXAM_STAGE";
        
        // Morton通知SB3加载内存变更
        public const string IDE_MEMORY_CHANGE = "IDE_MEMORY_CHANGE";

        // 收集扮演者解锁动画事件
        public const string EVT_COLLECTION_ACTOR_UNLOCK = "EVT_COLLECTION_ACTOR_UNLOCK";
        
        // 硬件开始扫描
        public const string NOTIFY_HARDWARE_START_SCAN = "NOTIFY_HARDWARE_START_SCAN";
        // 硬件开始连接
        public const string NOTIFY_HARDWARE_START_CONNECT = "NOTIFY_HARDWARE_START_CONNECT";
        // 硬件更新连接状态
        public const string NOTIFY_HARDWARE_UPDATE_CONNECT = "NOTIFY_HARDWARE_UPDATE_CONNECT";
        // 硬件链接成功
        public const string NOTIFY_HARDWARE_CONNECT_SUCCESS = "NOTIFY_HARDWARE_CONNECT_SUCCESS";
        // 硬件链接失败
        public const string NOTIFY_HARDWARE_CONNECT_FAIL = "NOTIFY_HARDWARE_CONNECT_FAIL";
        // 硬件扩展下载开始
        public const string NOTIFY_HARDWARE_START_DOWNLOAD = "NOTIFY_HARDWARE_START_DOWNLOAD";
        // 硬件扩展更新下载进度
        public const string NOTIFY_HARDWARE_UPDATE_DOWNLOAD = "NOTIFY_HARDWARE_UPDATE_DOWNLOAD";
        // 硬件扩展更新下载进度繁忙
        public const string NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI = "NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI";
        // 硬件扩展下载完成
        public const string NOTIFY_HARDWARE_DOWNLOAD_SUCCESS = "NOTIFY_HARDWARE_DOWNLOAD_SUCCESS";
        // 硬件扩展下载失败
        public const string NOTIFY_HARDWARE_DOWNLOAD_FAIL = "NOTIFY_HARDWARE_DOWNLOAD_FAIL";
        // 硬件模式切换失败
        public const string NOTIFY_HARDWARE_CHANGE_MODE_FAIL = "NOTIFY_HARDWARE_CHANGE_MODE_FAIL";
        // 硬件board发生变更
        public const string NOTIFY_HARDWARE_CHANGE_BOARD = "NOTIFY_HARDWARE_CHANGE_BOARD";
        // 硬件board锁定
        public const string NOTIFY_HARDWARE_LOCK_BOARD = "NOTIFY_HARDWARE_LOCK_BOARD";
        // 硬件是否同一产品
        public const string NOTIFY_HARDWARE_VERSION_NOT_MATCH = "NOTIFY_HARDWARE_VERSION_NOT_MATCH";
        // 关闭硬件
        public const string NOTIFY_HARDWARE_CLOSE = "NOTIFY_HARDWARE_CLOSE";
        // 播放设备动作
        public const string NOTIFY_HARDWARE_ACTION = "NOTIFY_HARDWARE_ACTION";
        // 扩展工具 编辑器使用
        public const string SCRATCH_OPTION_EDITOR = "SCRATCH_OPTION_EDITOR";
        // 硬件信息上传
        public const string EVT_HARDWARE_INFO_UPLOAD = "EVT_HARDWARE_INFO_UPLOAD";
        // 硬件信息上传 主UI使用
        public const string UPDATE_HARDWARE_INFO = "UPDATE_HARDWARE_INFO";

        // 隐藏小布
        public const string HIDE_XIAOBU = "HIDE_XIAOBU";
        /// <summary>
        /// This is declared among the notification names but is mapped to ChallengeCompleteCommand
        /// in RegisterCommands, so sending it also runs that command.
        /// </summary>
        public const string CMD_CHALLENGE_COMPLETE = "CMD_CHALLENGE_COMPLETE";
        public const string PROJECT_PROMPT_REQUESTED = "PROJECT_PROMPT_REQUESTED";
        public const string HIDE_WAITING = "HIDE_WAITING";
        public const string IDE_PROJECT_LOAD_FINISH = "IDE_PROJECT_LOAD_FINISH";
        public const string IDE_PROJECT_LOAD_FAIL = "IDE_PROJECT_LOAD_FAIL";
        public const string IDE_PROJECT_DATA_GET_FAIL = "IDE_PROJECT_DATA_GET_FAIL";
        public const string IDE_QUIT_FROM_ERR = "IDE_QUIT_FROM_ERR";

        // 切换IDE界面
        public const string IDE_CHANGE_SCREEN = "CHANGE_IDE_SCREEN";
        /// <summary>
        /// Its value differs from CMD_IDE_ENTERED, so the two never reach each other's handlers;
        /// only the CMD_ form has a command mapped below.
        /// </summary>
        public const string EVT_IDE_ENTERED = "EVT_IDE_ENTERED";
        public const string EVT_MAGIC_PYTHON_NOTICE_RESULT = "EVT_MAGIC_PYTHON_NOTICE_RESULT";
        
        // 章节挑战倒计时结束
        public const string EVT_CHALLENGE_COMPLETE_COUNT_DOWN_END = "EVT_CHALLENGE_COMPLETE_COUNT_DOWN_END";
        
        // 重命名文件
        public const string EVT_RENAME_FILE = "EVT_RENAME_FILE";
        
        // 重命名文件/修改角色名称完成
        public const string EVT_RENAME_FILE_END = "EVT_RENAME_FILE_END";
        
        
        // 双击了文件结构中的条目
        public const string EVT_FILE_TREE_ITEM_DOUBLE_CLICKED = "EVT_FILE_TREE_ITEM_DOUBLE_CLICKED";
        
        // 删除文件
        public const string EVT_DELETE_FILE = "EVT_DELETE_FILE";
        
        // 隐藏章节挑战目标和XIAOBU的气泡
        public const string EVT_HIDE_SCRATCH_MORTON_POPUP = "EVT_HIDE_SCRATCH_MORTON_POPUP";
        
        // 重做
        public const string EVT_IDE_REDO = "EVT_IDE_REDO";
        
        // 加载自由创作草稿
        public const string EVT_IDE_LOAD_DRAFT = "EVT_IDE_LOAD_DRAFT";
        
        // 加载原始项目
        public const string EVT_IDE_LOAD_RAW = "EVT_IDE_LOAD_RAW";
        
        // 主页面折叠视图可见
        public const string EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE = "EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE";
        
        public const string EVT_IDE_SHOW_MSG_BOX = "EVT_IDE_SHOW_MSG_BOX";
        
        // 更新键盘状态
        public const string EVT_UPDATE_KEYBOARD_STATE = "EVT_UPDATE_KEYBOARD_STATE";
        
        // 更改退出课程按钮状态
        public const string EVT_IDE_EXITCOURSE_STATE = "EVT_IDE_EXITCOURSE_STATE";
        
        //服务器编译进度的校验值 
        public const string EVT_ONLINE_COMPILE_PROGRESS = "EVT_ONLINE_COMPILE_PROGRESS";
        //ciao语言显示风格
        public const string EVT_ONLINE_COMPILE_STYLE = "EVT_ONLINE_COMPILE_STYLE";
        //ciao 高亮显示当前错误行
        public const string EVT_ONLINE_COMPILE_SHOW_ERROR = "EVT_ONLINE_COMPILE_SHOW_ERROR";
        
        /// <summary>
        /// What travels is the value "EVT_IDE_LAYER_TOP", not the constant name, so anything
        /// sending or watching that literal shares this channel with EVT_IDE_WEB_HIDE.
        /// </summary>
        public const string EVT_IDE_WEB_HIDE = "EVT_IDE_LAYER_TOP";
        /// <summary>
        /// Likewise, this is sent as "EVT_IDE_LAYER_BOTTOM", so searching the code for
        /// EVT_IDE_WEB_SHOW alone misses uses of the literal.
        /// </summary>
        public const string EVT_IDE_WEB_SHOW = "EVT_IDE_LAYER_BOTTOM";

        //IDE运行结果回调JS函数
        public const string EVT_IDE_CODE_RUN_RESULT = "EVT_IDE_CODE_RUN_RESULT";

        // 通知随行代码栏组件更新UI 
        public const string EVT_UPDATE_SOFT_THEME = "EVT_UPDATE_SOFT_THEME";   
        
        //切换键盘输入状态
        public const string EVT_UPDATE_KEYBOARD_TYPE = "EVT_UPDATE_KEYBOARD_TYPE";
        //视频提示状态变化
        public const string EVT_VIDEO_TIPS_CHANGED = "EVT_VIDEO_TIPS_CHANGED";

        //自动运行魔童内广创
        public const string EVT_AUTO_RUN_SCRATCH = "EVT_AUTO_RUN_SCRATCH";
        
        /// <summary>
        /// This is mapped to the global-namespace PreviewMortonCommand in RegisterCommands, apart
        /// from CMD_PREVIEW_SB3, which has its own command.
        /// </summary>
        public const string CMD_PREW_MORTON = "CMD_PREW_MORTON";

        //广创舞台输入框有聚焦 
        public const string STAGE_INPUT_FIELD_FOCUS_UPDATE = "STAGE_INPUT_FIELD_FOCUS_UPDATE";
        //广创判题作答输入框有聚焦
        public const string ANSWER_INPUT_FIELD_FOCUS_UPDATE = "ANSWER_INPUT_FIELD_FOCUS_UPDATE";
        
        /// <summary>
        /// Maps each command name to a factory lambda on the single VeryFacade.Instance. Each
        /// lambda builds a new command object every time it is invoked, so no command keeps fields
        /// from one run to the next through its factory. Nothing here checks for an earlier call,
        /// so calling it twice relies on how the facade treats a name that is already registered.
        /// </summary>
        public static void RegisterCommands()
        {
            // global:: makes the compiler resolve StartUnitCommand from the global namespace, so a
            // type of the same name inside Scripts.Hotfix is not picked. Every global:: below
            // works the same way, while the unprefixed types resolve by normal lookup from
            // Scripts.Hotfix outward.
            VeryFacade.Instance.RegisterCommand(CMD_START_UNIT, () => new global::StartUnitCommand());
            VeryFacade.Instance.RegisterCommand(CMD_START_CHAPTER, () => new global::StartChapterCommand());
            VeryFacade.Instance.RegisterCommand(CMD_VIDEO_PLAY_END, () => new global::VideoPlayEndCommand());
            VeryFacade.Instance.RegisterCommand(CMD_CHAPTER_COMPLETE, () => new ChapterCompleteCommand());
            VeryFacade.Instance.RegisterCommand(CMD_IDE_ENTERED, () => new IDEEnteredCommand());
            VeryFacade.Instance.RegisterCommand(CMD_EXAM_SUBMIT_ANSWER, () => new ExamSubmitAnswerCommand());
            VeryFacade.Instance.RegisterCommand(CMD_SUBMIT_HOMEWORK, () => new SubmitHomeworkCommand());
            VeryFacade.Instance.RegisterCommand(CMD_START_HOMEWORK, () => new global::StartHomeworkCommand());
            // This is keyed by a literal with no matching constant in this class, so a sender must
            // spell "view_draft" exactly, lowercase included. The next two lines and the two
            // Morton names further down are keyed the same way.
            VeryFacade.Instance.RegisterCommand("view_draft", () => new ViewDraftCommand());
            VeryFacade.Instance.RegisterCommand("view_light_draft", () => new ViewLightDraftCommand());
            VeryFacade.Instance.RegisterCommand("direct_skip_challenge", () => new DirectSkipChallengeCommand());
            VeryFacade.Instance.RegisterCommand(CMD_GOTO_NEXT_TASK, () => new GoToNextTaskCommand());
            VeryFacade.Instance.RegisterCommand(CMD_CHALLENGE_COMPLETE, () => new ChallengeCompleteCommand());
            VeryFacade.Instance.RegisterCommand(CMD_IDE_INITIALIZED, () => new IDEInitializedCommand());
            VeryFacade.Instance.RegisterCommand(CMD_PREPARE_COURSE, () => new PrepareCourseCommand());
            VeryFacade.Instance.RegisterCommand(CMD_PREVIEW_SB3, () => new global::PreviewSB3Command());
            // Unlike the other NOTIFY_HARDWARE_ names, this one has a command mapped, so sending
            // it runs HardwareActionCommand.
            VeryFacade.Instance.RegisterCommand(NOTIFY_HARDWARE_ACTION, ()=>new HardwareActionCommand());

            // This EVT_ name is still mapped to a command, so the EVT_ prefix does not rule out a
            // command running.
            VeryFacade.Instance.RegisterCommand(EVT_AUTO_RUN_SCRATCH,() => new AutoRunScratchCommand());
            VeryFacade.Instance.RegisterCommand(CMD_PREW_MORTON,() => new global::PreviewMortonCommand());

            // 魔童单元/任务并编
            VeryFacade.Instance.RegisterCommand("CMD_ENTER_MORTON_UNITV2", () => new EnterMortonUnitV2Command());
            VeryFacade.Instance.RegisterCommand("CMD_ENTER_MORTON_QUEST", () => new EnterQuestMortonCommand());

            // 随堂练习，下载的作品直接写到随堂练习json中
            VeryFacade.Instance.RegisterCommand(CMD_DOWNLOAD_EXAM_MORTON, () => new DownloadExamMortonCommand());
            VeryFacade.Instance.RegisterCommand(CMD_ENTER_EXAM_MORTON, () => new EnterExamMortonCommand());
            // 随堂练习
            VeryFacade.Instance.RegisterCommand(CMD_ENTER_EXAM_STAGE, () => new EnterExamStageCommand());

            // 查看魔童练习 课后作业、随堂练习 等等
            VeryFacade.Instance.RegisterCommand(CMD_VIEW_HOMEWORK, () => new ViewHomeworkCommand());
            
            // 拓展工具 编辑器 使用
            VeryFacade.Instance.RegisterCommand(SCRATCH_OPTION_EDITOR, () => new ScratchOptionEditorCommand());
            // 硬件信息上传 打点使用 不是用户信息上传
            VeryFacade.Instance.RegisterCommand(EVT_HARDWARE_INFO_UPLOAD, () => new HardwareInfoUploadCommand());
        }
    }
}
