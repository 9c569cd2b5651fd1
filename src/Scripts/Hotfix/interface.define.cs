/*
 * Declares the interfaces the hotfix code programs against: IDE mediators and view controllers,
 * question templates, live messaging, QR handling, players, popups and hardware widgets. They hold
 * no state. ICodeIdeMediator and ICodeQuestionTemplate carry default members, so an implementer
 * may omit OnRegister, FinalExitClass, PageNumber and IsFreeManual and still compile. Those
 * defaults are reachable only through the interface type, not through a variable typed as the
 * implementing class. Many members return FSTask or FSTask<T> rather than plain values.
 */
using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Declares Dispose itself rather than extending IDisposable. An implementer therefore works in
    /// a using statement only if it also implements IDisposable.
    /// </summary>
    public interface HardwareConnectWidget
    {
        void SetTheme(string theme);
        void Update();
        void Dispose();
        bool HasElectricity { get; }
    }

    public interface IAppProxyClassCenterHandle
    {
        long UserId { get; }
        int GetLearningSubjectId();
        CourseTemplate GetLearningTemplate();
        UnitItemMoton GetLearningUnit();
        CourseLevel GetLearningLevel();
    }

    /// <summary>
    /// Internal, so only the declaring assembly can implement or use it. index and xy are settable,
    /// while size, the quest status and the UI object are read-only.
    /// </summary>
    internal interface ICardItem
    {
        int index { get; set; }
        UnityEngine.Vector2 xy { get; set; }
        UnityEngine.Vector2 size { get; }
        QuestStatus QuestStatus { get; }
        bool IsBig { get; }
        FairyGUI.GObject UI { get; }
        string SuggestTips { get; }
    }

    public interface ICodeCommonTeacherTemplate
    {
        CodeCommonInfo commonInfo { get; set; }
        void ShowQuestionUI();
    }

    public interface ICodeIdeMediator
    {
        FairyGUI.GComponent ViewCom { get; set; }
        string MediatorName { get; }
        ICodeIdeViewController ViewController { get; }
        void UpdateFairyGUIKeyboardInput(bool keyboardInput);

        /// <summary>Called when the IDE registers; mediators answer with their own OnRegister.</summary>
        void OnRegister()
        {
        }

        /// <summary>The command that ends the class from this IDE.</summary>
        string FinalExitClass
        {
            // An implementer that needs a different exit event must declare FinalExitClass itself;
            // otherwise every implementer shares this one value.
            get { return HotEvents.EVT_EXIT_CLASSROOM; }
        }
    }

    /// <summary>
    /// The widest contract in this file. An implementer must supply running and input state, the
    /// code file list, editor text, project data, draft capture and the embedded browser handles.
    /// </summary>
    public interface ICodeIdeViewController
    {
        /// <summary>
        /// codeCommonController and CodeCommonController, like CodeCommonInfo here, are separate
        /// properties because C# is case-sensitive. An implementer must supply both controller
        /// properties.
        /// </summary>
        CodeCommonController codeCommonController { get; set; }
        bool DiyInsertAnswerInputArea(string code, string funName);
        bool DiyInsertAddMonitorInputArea(string code, string funName);
        bool DiyInsertStageInputArea(string code, string funName);
        bool DiyInsertOJInputArea(string code, string funName);
        void CheckVirtualKeyboardRecovery();
        void SetCodeViewFocus();
        void RunCode(string blockName);
        void StopRun(bool isClick);
        void OnClickBtnDownload();
        void OnClickReset();
        void WebIDEOpenSystemKeyboard();
        void SetIdeFocused(bool focus);
        string UserStdIn { get; set; }
        VeryFS.Framework.Runtime.EmbeddedBrowser IdeBrowser { get; }
        System.Action<string> onRefreshCodeItem { get; set; }
        bool RestartBoxShow { get; set; }
        int tutorialIndex { get; set; }
        System.Action onWaitInput { get; set; }
        System.Action<string, bool> onPrintTerminal { get; set; }
        System.Action onClearConsole { get; set; }
        System.Action OnStageSizeChange { get; set; }
        CodeCommonInfo CodeCommonInfo { get; set; }
        bool isLargeStage { get; set; }
        /// <summary>
        /// These are ordinary interface properties despite the leading underscore, so each one
        /// needs both a getter and a setter in every implementer.
        /// </summary>
        bool _isRunning { get; set; }
        bool _isRunningUIState { get; set; }
        bool _isExecuteFinish { get; set; }
        bool isWaitingInput { get; set; }
        bool isDebugMode { get; set; }
        bool _isHintShowing { get; set; }
        AbstractStageView StageView { get; set; }
        ClassViewController ClassViewController { get; }
        void CallJsCode(string funcName, string value = "", bool enableLog = true);
        void AddCodeFileList(string fileName, bool refreshTree = false);
        void AddCodeFileList(int index);
        void OnSelectCode(int index);
        void DeleteFile(string fileName);
        System.Collections.Generic.List<string> GetCodeList();
        void RenameFile(string sourceName, string destName);
        VeryFS.Utilities.Async.FSTask CacheEditingCode();
        void CloseSelectCode(int index);
        FairyGUI.GGroup groupBtns { get; set; }
        /// <summary>
        /// retryTimes defaults to 0. Optional defaults are copied into each call at compile time,
        /// so callers that omit the argument keep the old default until they are rebuilt.
        /// </summary>
        VeryFS.Utilities.Async.FSTask TryBuildAnswer(byte[] captureData, int retryTimes = 0);
        VeryFS.Utilities.Async.FSTask<byte[]> GetCodeDraft();
        CodeCommonQuickInput GetQuickInput();
        VeryFS.Utilities.Async.FSTask ResetBrowerVisible();
        void UpdateStageTurtleTerminalViewSize();
        VeryFS.Utilities.Async.FSTask LoadSB3Player(string path, bool unloadLast = false);
        VeryFS.Utilities.Async.FSTask InitDefaultCode(byte[] data);
        VeryFS.Utilities.Async.FSTask<bool> InitProjectData(byte[] data, string filePath = "");
        /// <summary>
        /// timeOut defaults to -1 when the caller passes nothing. Like any optional default, the
        /// value is fixed into each call site at compile time.
        /// </summary>
        VeryFS.Utilities.Async.FSTask<string> GetEditorString(long timeOut = -1);
        VeryFS.Utilities.Async.FSTask SetEditorString(string str);
        /// <summary>
        /// Codes defaults to null, so callers may call this with no argument.
        /// </summary>
        VeryFS.Utilities.Async.FSTask<bool> GetProjectData(byte[] Codes = null);
        void ResetProjectByUrl(string projectUrl, bool isByLive, bool isReset, bool resetDefaultCode);
        bool HasCachePopUpOnlySelf { get; }
        VeryFS.Utilities.Async.FSTask<bool> IsCodeOrFileChanged();
        string _workspaceHash { get; set; }
        CodeCommonMission CodeCommonMission { get; set; }
        VeryFS.Framework.Runtime.EmbeddedBrowser[] CaptureEmbeddedBrowsers { get; set; }
        CodeCommonErrorInfo CodeCommonErrorInfo { get; set; }
        void HandleBrowserState(bool isClose);
        CodeCommonController CodeCommonController { get; set; }
        string frontCode { get; set; }
        string endCode { get; set; }
        string studentCodeRetract { get; set; }
        string JsCodePreprocessing(string code);
        VeryFS.Utilities.Async.FSTask<LitJson.JsonData> GetGrammarJsonData();
    }

    /// <summary>
    /// Holds per-question counters (maximum and current error counts, wrong and success times) and
    /// draft access. CodeCommonInfo is read-only here, while the IDE controller exposes a settable
    /// one.
    /// </summary>
    public interface ICodeQuestionTemplate
    {
        UnityEngine.Rect[] IdeWebRects { get; set; }
        /// <summary>The page of the course that the question sits on (0: not known).</summary>
        int PageNumber => 0;
        /// <summary>1 when the question is a free, hand-marked one (learners may leave it mid-course).</summary>
        int IsFreeManual => 0;
        Dravilix.Morton3D.Player.Config.Question CommonConfig { get; set; }
        Scripts.Hotfix.Proxies.CourseProxy CourseProxy { get; set; }
        AppProxy AppProxy { get; set; }
        float EnterTime { get; set; }
        bool LoadFinish { get; set; }
        int MaxErrorCount { get; set; }
        int CurrentErrorCount { get; set; }
        bool IsHomework { get; set; }
        bool HasAlreadySubmitHomework { get; set; }
        int WrongTimes { get; set; }
        int SuccessTimes { get; set; }
        string DraftUrl { get; set; }
        CodeCommonInfo CodeCommonInfo { get; }
        Dravilix.Morton3D.Runtime.StageElementAction CreateAction(Dravilix.Morton3D.Player.Question q, Dravilix.Morton3D.Player.IPlayer player, int errorCount);
        void SetErrorCount(int errorCount);
        void ShowQuestionUI();
        bool SkipQuestion();
        VeryFS.Utilities.Async.FSTask SaveQuestionData(byte[] captureData);
        VeryFS.Utilities.Async.FSTask<byte[]> GetDraftEx();
        VeryFS.Utilities.Async.FSTask<byte[]> GetDraft();
        string GetDraftHeader();
        VeryFS.Utilities.Async.FSTask<byte[]> GetLightDraft();
        string GetProjectInfo();
    }

    public interface ICourseView
    {
        void OnCreate(FairyGUI.GComponent view);
        void OnRegister(object[] args);
        void OnRemove();
        void HandleNotification(PureMVC.Interfaces.INotification notification);
    }

    public interface IFileSystemCommand
    {
        void Execute();
        void Undo();
    }

    /// <summary>
    /// Adds only FindWrongNumber to the player's IQuestionElement contract.
    /// </summary>
    public interface IFindErrorQuestionElement : Dravilix.Morton3D.Player.IQuestionElement
    {
        int FindWrongNumber { get; }
    }

    /// <summary>
    /// Connect returns an FSTask, while JoinLiveMsgRoom and SendMessage return nothing. Inited and
    /// ConnectStatus are settable from outside the implementer.
    /// </summary>
    public interface ILiveMsg
    {
        bool Inited { get; set; }
        ConnectionStatus ConnectStatus { get; set; }
        void Init();
        void UnInit();
        VeryFS.Utilities.Async.FSTask Connect(string roomid, string groupid);
        void JoinLiveMsgRoom(string roomId);
        bool IsConnected();
        void SendMessage(string targetId, string content);
    }

    public interface IPlayer3DState
    {
        string Name { get; }
        void OnEnter(string[] args);
        void Stop();
    }

    public interface IPopupMortonWaitingHandler
    {
        void Submit();
        /// <summary>
        /// LeaveStatus is the enum nested in this interface, so code outside it must name it
        /// IPopupMortonWaitingHandler.LeaveStatus.
        /// </summary>
        void Leave(IPopupMortonWaitingHandler.LeaveStatus leaveStatus);
        string TextWaiting { get; }
        string TextFail { get; }
        string TextTips { get; }
        string TextFailClose { get; }
        string TextFailOK { get; }
        string TextSuccess { get; }
        string TextChoose { get; }
        string TextChooseClose { get; }
        string TextChooseOK { get; }
        int SuccessDelay { get; }
        bool TextChangeWhenPause { get; }
        bool CloseOnClick { get; }

        /// <summary>
        /// An interface-nested enum. Success is 0, so it is also the default value.
        /// </summary>
        public enum LeaveStatus
        {
            Success = 0,
            Fail = 1,
            ChooseClose = 2,
            ChooseOk = 3,
        }
    }

    /// <summary>
    /// CanHandle returns a plain bool for a code. HandleAsync takes the same code plus the facade
    /// and yields a QRRouteResult.
    /// </summary>
    public interface IQRProtocolHandler
    {
        bool CanHandle(string code);
        VeryFS.Utilities.Async.FSTask<QRRouteResult> HandleAsync(string code, VeryFS.Framework.Runtime.MVC.VeryFacade facade);
    }

    public interface IQuestionBehaviorInfo
    {
        void FillBehaviourInfo(Dravilix.Morton3D.Player.Question question);
    }

    public interface IQuestionGold
    {
        void SetGoldVisible(bool visible);
        FairyGUI.GComponent GetGoldLabel();
        FairyGUI.GComponent GetDifficultyCom();
        void SetDifficultyVisible(bool visible);
        void UpdateGoldLabelType(Dravilix.Morton3D.Player.Question question);
        int GetWrongTimes();
        bool NeedShowGold(Dravilix.Morton3D.Player.Question question);
        double GetGoldTargetCount(Dravilix.Morton3D.Player.Question question);
        bool NeedShowDifficulty(Dravilix.Morton3D.Player.Question question);
    }

    public interface OssProxy
    {
        VeryFS.Utilities.Async.FSTask<string> AsyncUploadToOSS(long userId, string directory, string fileName, byte[] data, System.Action<string> progressCallback, System.Action<string> failCallback);
    }
}
