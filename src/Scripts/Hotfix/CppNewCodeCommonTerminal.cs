/*
 * Runs the terminal panel of a C++ coding IDE popup. It collects program output and standard
 * input, shows OJ judge results and error translation or explanation, and resizes the task, stage,
 * code-editor and terminal areas when the user drags dividers, folds panels or opens the
 * quick-input keyboard. OnCreate looks up UI children once, OnRegister binds the session's
 * CPPNewCommonInfo from args[0] and wires the OJ, CC and translate handlers, and OnRemove unhooks
 * them through matching OnCreate_/OnRegister_/OnRemove_ helpers. Print calls only write
 * _runOutputInfo and bump a counter, which OnUpdate turns into at most one redraw every 0.3 s.
 * Static fields such as lastFoldTerminalHeight and SizeChangeObserver are shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using Random = UnityEngine.Random;
using PureMVC.Interfaces;
using System.Text.RegularExpressions;
using DG.Tweening;
using System.Linq;
using VeryFS.Framework.App;
using Scripts.Hotfix.Proxies;
using System.Globalization;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Sizes in this class are FairyGUI design units measured against
    /// PopupCppNewCodeIDEMediator.FairyGuiScreenWidth and FairyGuiScreenHeight. The rects built for
    /// native drag lines are multiplied by GRoot.contentScaleFactor. Positions that arrive from
    /// native drag events are divided by it before use.
    /// </summary>
    public class CppNewCodeCommonTerminal : CodeCommonTerminal
    {
        /// <summary>
        /// Looked up in OnCreate_CC. ccNetStateController takes a CCNetState index.
        /// ccDebugStateController is on page 1 while CC debugging is active.
        /// ccTitleBarTypeController shows page 0, 1 or 2 as chosen in UpdateCCTypeController.
        /// </summary>
        private Controller ccNetStateController;
        private Controller ccDebugStateController;
        private Controller ccTitleBarTypeController;

        private GComponent ccDebugDebugContinueTips;
        /// <summary>
        /// SetCCNetStatus writes these values straight into ccNetStateController.selectedIndex, so
        /// their order must match the controller's pages: 0 None, 1 Connecting, 2 Connected.
        /// </summary>
        public enum CCNetState
        {
            None,
            Connecting,
            Connected
        }
        private GLoader3D ccNetworkConnectingLoader3D;
        /// <summary>
        /// Spine loaders are created lazily in OnRegister_CC, and only for sessions that use CC
        /// mode. The null checks there stop a second registration from loading the same animation
        /// twice.
        /// </summary>
        private global::VeryFS.Framework.Utility.UISpineLoader _ccNetworkConnectingSpineLoader;

        private GLoader3D ccCompileLoader3D;
        private global::VeryFS.Framework.Utility.UISpineLoader _ccCompileSpineLoader;

        private GButton ccDebugContinue;
        private GButton ccDebugBtnCloseContinueTips;
        private GButton ccType; // ccType 按钮
        private Controller ccTypeBtnTypeController;
        /// <summary>
        /// Real time, in seconds since startup, of the last touch on the ccType button. The
        /// touch-end handler subtracts it from the current time to spot a press held for more than
        /// 5 seconds.
        /// </summary>
        private float ccTypeTouchBeginTime;

        public const string TAG = "CppNewCodeCommonTerminal";

        private string _rawText;

        /// <summary>The terminal's output as plain text: what was set last, else the OJ output field's text.</summary>
        public string rawText
        {
            get => _rawText ?? ojOutputTextFiled?.text;
            set => _rawText = value;
        }
        /// <summary>
        /// Suffix of the PlayerPrefs key used by full-width input detection. AfterInput and the OJ
        /// input handler put the learning unit id in front of it when one exists. They also test
        /// the key plus "_succ" to decide whether to offer conversion.
        /// </summary>
        private const string FULL_WIDTH_KEY = "FKD";
        private const int WIDTH_KEY_COUNT = 3;

        /// <summary>
        /// Set from args[0] in OnRegister. Most methods read it without a null check, so they must
        /// only run after OnRegister.
        /// </summary>
        protected CPPNewCommonInfo cppNewCommonInfo;
        private CourseProxy courseProxy;
        private AppProxy _appProxy;

        #region 训练场终端
        /// <summary>
        /// Time.time of the last throttled redraw in OnUpdate. With TERMINAL_PRINT_INTERNAL at 0.3
        /// s, a burst of prints redraws the terminal at most about three times a second.
        /// </summary>
        private float _terminalLastRefreshTime;
        private const float TERMINAL_PRINT_INTERNAL = 0.3f;
        /// <summary>
        /// 用例1
        /// </summary>
        private OptimizedTextField _outputItemCom_Optimized;
        public GComponent outputNormalItem;
        /// <summary>
        /// 用例2
        /// </summary>
        public GComponent outputInputCom;
        /// <summary>
        /// Horizontal drag distance not yet turned into caret steps. With 10 px per step, deltas of
        /// 7 px and then 8 px add up to 15 px: the caret moves one character right and 5 px are
        /// kept. The int cast truncates toward zero, so -13 px moves one character left and keeps
        /// -3 px.
        /// </summary>
        private float _terminalCaretMoveAccumulator = 0f; // 键盘移动光标累积量
        private const float TERMINAL_CARET_PIXELS_PER_STEP = 10f;
        #endregion

        #region JsCode拖拽区域理
        /// <summary>
        /// FoldAnUnFoldScratchView sets this to true for the Max and None states and to false for
        /// Min. Other code reads it alongside currentScratchViewState.
        /// </summary>
        public bool isScratchFold = true; // 舞台区是否折叠
        private GObject dragMask;
        private GComponent scratchContent;

        /// <summary>
        /// True from a divider's drag start until its drag ends. The roll-over and roll-out
        /// handlers return early while it is set, so the hot areas and the cursor do not change in
        /// the middle of a drag.
        /// </summary>
        private bool isDraging;
        /// <summary>
        /// Duration, in seconds, of the stage-area size and scale tweens.
        /// </summary>
        private readonly float foldTweenDuration = 0.38f;
        private EaseType scratchtTweenEaseType = EaseType.QuartInOut;
        /// <summary>
        /// These drag fields are static, so every terminal instance sees the same data.
        /// terminalDragData and taskAreaDragData are null-checked at each use.
        /// </summary>
        private static DragData endDragData;
        private static NativeViewDragLine terminalDragViewLine;
        private static NativeViewDragLine taskAreaDragViewLine;
        public static DragData terminalDragData;
        public static DragData taskAreaDragData;

        #endregion

        #region OJ编程 输入输出区域
        #region textfield
        // ojInputTextFiled大小计算
        private GTextField tempOJInputfieldSizeCaluculate;
        /// <summary>
        /// Multi-line OJ standard input. GetTerminalInputValue returns its text, and
        /// ConvertOJOutputToScratch forwards that text to the stage variables.
        /// </summary>
        public GTextInput ojInputTextFiled;
        /// <summary>
        /// The _Temp components are invisible, untouchable copies taken from the layout.
        /// AdjuctTerminalInputCodeArea copies their sizes back to restore the visible components
        /// after the keyboard lift ends.
        /// </summary>
        private GComponent ojInputTextFiledCom;
        private GComponent ojInputTextFiledComTemp;

        // 程序输出区域
        public GRichTextField ojOutputTextFiled;
        /// <summary>
        /// Wraps ojOutputTextFiled for long output. SetOutputTextAndSize writes through it and
        /// recreates it if it is null.
        /// </summary>
        public OptimizedTextField ojOutputTextFiledOptimized;
        private GComponent ojOutputTextFiledCom;
        private GComponent ojOutputTextFiledComTemp;
        #endregion

        #region codeTitleBar
        // 代码区域
        protected Controller codeTitleBarModeController;
        /// <summary>
        /// OnRegister_OJ picks its click handler from the session type: OJ, homework, or CC with
        /// submitPass.
        /// </summary>
        protected GButton commitBtn; // 提交按钮
        protected GButton ojRunBtn; // 运行按钮
        protected GButton ojRunBtn2; // 运行按钮2
        private Controller commitStyleController;
        private Controller commitStyleGrayController;
        /// <summary>
        /// Page 1 of each isRuning controller shows its run button as running. Every write to
        /// ojRunStateController is followed by a copy into ojRunStateController2, so both run
        /// buttons stay in step.
        /// </summary>
        private Controller ojRunStateController;
        private Controller ojRunStateController2;
        #endregion

        #region 视图终端
        /// <summary>
        /// Page 1 while the terminal is lifted above the quick-input keyboard (isTerminalAdjusted
        /// true), and page 0 once it is restored.
        /// </summary>
        private Controller upQuickInputController;
        #endregion

        #region 代码运行状态
        private GComponent runStateCom;
        private GTextField useTimeTxt;
        private GTextField useMemoryTxt;
        private GLoader3D ojCompileLoader3D;
        private global::VeryFS.Framework.Utility.UISpineLoader _ojCompileSpineLoader;
        #endregion
        #endregion

        /// <summary>
        /// OnCreate_OJ chooses the page pair: 3 for results and 2 for idle on terminals at most 760
        /// wide, and 1 and 0 otherwise. The run-state handler switches between the two pages of the
        /// pair.
        /// </summary>
        private Controller layout; // OJ python终端不同设备的布局
        /// <summary>
        /// True while the pointer is outside the OJ input or output field. OnUpdate ignores the
        /// mouse wheel while it is set.
        /// </summary>
        private bool isOJInputfieldMouseRollOut;
        private GComponent mouseWhellCom;

        /// <summary>
        /// Works like _terminalCaretMoveAccumulator, but for horizontal caret moves in the OJ input
        /// field.
        /// </summary>
        private float _ojCaretMoveAccumulator = 0f;
        private const float OJ_CARET_PIXELS_PER_STEP = 10f;

        /// <summary>
        /// Vertical drag distance not yet turned into line moves. For example, 45 px moves the
        /// caret 2 lines and keeps 5 px.
        /// </summary>
        private float _ojCaretMoveYAccumulator = 0f;
        private const float OJ_CARET_Y_PIXELS_PER_LINE = 20f;       // 每 20px 移动 1 行

        #region 错误翻译解释
        // 长按
        private LongPressHandler translateExplainLongPress;
        /// <summary>
        /// Reused by GetCppNewErrorExplainInfo, which resets it with Init before each fetch.
        /// </summary>
        private CppNewErrorExplainInfo _cppNewErrorExplainInfo;
        /// <summary>
        /// 错误信息
        /// </summary>
        private CPPNewErrorInfo _cppNewErrorInfo = null;

        #endregion

        #region 拖拽线
        public const string DRAG_ICON_TEXTURE_PATH = "ui://ntf22cy0ywn86y";
        public Texture2D dragTopBottomIconTexture;
        public Texture2D dragLeftRightIconTexture;
        #endregion

        #region 公共区域
        /// <summary>
        /// 训练场终端模式
        /// </summary>
        private GComponent _headBarButton;
        /// <summary>
        /// Clickable strip inside the terminal head bar that opens or collapses the terminal.
        /// </summary>
        private GGraph _headBarButtonClickArea;
        private Controller _terminalModeController; // 训练场终端模式控制器
        /// <summary>
        /// _terminalRunStateController pages used here: 0 idle, 1 running, 2 success, 3 failed with
        /// a message, 4 failed without one, 6 success in OJ stage mode. SetTerminalRunstate can
        /// also write any TerminalRunState cast to int.
        /// </summary>
        private Controller _terminalRunStateController; // 训练场代码运行状态控制器
        private Controller _terminalFoldStateController; // 训练场终端折叠状态控制器
        private Controller _scratchFoldStateController; // 舞台区折叠状态控制器
        protected CppNewCodeViewController cppNewCodeViewController;
        #endregion

        #region OJ编程
        /// <summary>
        /// Vertical divider between the task area and the code area. Its x position on release
        /// becomes the task area width in TaskIdeAreaDragEnd.
        /// </summary>
        public GObject taskIdeDragArea;
        #endregion

        /// <summary>
        /// terminalHotArea sits inside the terminal. terminalDragHotArea is a root-level strip
        /// moved onto its global position so it can be dragged freely, and terminalDragMask is
        /// shown while that drag runs.
        /// </summary>
        private GObject terminalHotArea;
        private GComponent terminalDragHotArea;
        private GObject terminalDragMask;

        /// <summary>
        /// Static, so shared by every instance: the height to restore when the terminal is next
        /// opened. 0 means none is saved, and FoldAndUnFoldTerminal clears it after using it.
        /// </summary>
        private static float lastFoldTerminalHeight = 0; // 折叠训练场终端或者折叠Terminal时，保存终端的高度
        /// <summary>
        /// Task-area and stage widths captured in OnCreate. GetTargetScratchWidth adds any later
        /// change in task width to this starting stage width.
        /// </summary>
        public float CreatetTaskAreaWidth = 0f;
        public float CreatetTaskScratchAWidth = 0f;

        #region 拖拽操作

        /// <summary>
        /// Default open height of the terminal, and the lower clamp for a native row drag.
        /// </summary>
        public static readonly float terminalMinHeight = 312f;

        /// <summary>
        /// Height of the collapsed terminal, showing the head bar only. The code treats a terminal
        /// as collapsed when floor(height) &lt;= 65, which allows a 5-unit tolerance.
        /// </summary>
        public static float terminalMinUnfoldHeight = 60f;
        /// <summary>
        /// Upper clamp for a terminal drag: half the design screen height, for example 540 on a
        /// 1080-high screen.
        /// </summary>
        private float terminalMaxHeight { get => PopupCppNewCodeIDEMediator.FairyGuiScreenHeight / 2; }

        /// <summary>
        /// A quarter of the screen width, used as the left end of the task divider's drag range.
        /// The setter ignores assignments.
        /// </summary>
        protected float taskMinWdith
        {
            get
            {
                return PopupCppNewCodeIDEMediator.FairyGuiScreenWidth / 2 / 2;
            }
            set { }
        }
        /// <summary>
        /// The stage keeps an 896:745 aspect ratio. 745 is the height at which scratchContent has a
        /// scale of 1.
        /// </summary>
        public static readonly float taskScratchViewMaxWidth = 896;
        public static readonly float taskScratchFoldMaxHeight = 745;
        /// <summary>
        /// Stage heights per state: 0 for None and 33 for Min, which is the collapsed bar.
        /// </summary>
        public static readonly float taskScratchMinViewHeight = 0f; // 编辑区底端偏移
        public static readonly float taskScratchUnFoldMinViewHeight = 33f; // 编辑区底端偏移
        public static readonly float taskScratchBottomOffset = 0f; // 编辑区底端偏移
        /// <summary>
        /// Extra height given to the imitation web view when AdjustTaskArea makes room for a
        /// floating panel.
        /// </summary>
        public static readonly float imitationDravilixKeyboardBottomOffset = 60f;

        private float taskMaxWidth { get => PopupCppNewCodeIDEMediator.FairyGuiScreenWidth / 2; }

        /// <summary>
        /// Width-over-height ratio of the stage, 896 / 745 ≈ 1.2027. Dividing a stage width by it
        /// gives the matching stage height.
        /// </summary>
        public static float taskAndScratchScaleFactory = (float)(taskScratchViewMaxWidth / (float)taskScratchFoldMaxHeight);
        /// <summary>
        /// When sb3Url names a real stage, the stage base is the task area width minus the variable
        /// view, and the change since OnCreate is added to the starting stage width. Example:
        /// created at 960 and 896, task area now 1000 with no variable view, gives 896 + 40 = 936.
        /// Without a stage the base is 0, so 0 - 960 + 896 = -64, which is clamped to 0.
        /// </summary>
        public float GetTargetScratchWidth
        {
            get
            {
                var stageWidth = !string.IsNullOrEmpty(cppNewCommonInfo.sb3Url) && cppNewCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url ? this.cppNewCodeViewController.taskArea.size.x - this.cppNewCodeViewController.taskVarView.size.x : 0f;
                // 任务区域宽度变化差距
                var difference = stageWidth - CreatetTaskAreaWidth;
                return Mathf.Max(0f, this.CreatetTaskScratchAWidth + difference);
            }
        }


        #endregion

        #region 错误翻译解释面板

        /// <summary>
        /// True while at least one error-explanation use remains. SwitchTranslateExplainMode makes
        /// the button untouchable when this is false.
        /// </summary>
        private bool ExplainAavliable
        {
            get
            {
                if (UnityEngine.Application.isEditor && _errorExplainCount > 0)
                    return true;

                return _errorExplainCount > 0;
            }

        }

        #endregion

        #region 界面状态

        /// <summary>
        /// 用于判断是否播放动画
        /// </summary>
        private bool IsFirstLoad = false;

        /// <summary>
        /// 输入框光标的默认大小
        /// </summary>
        private float defaulrCartSize = 1;

        /// <summary>
        /// 舞台区折叠状态
        /// </summary>
        public ScratchViewState currentScratchViewState = ScratchViewState.None;

        /// <summary>
        /// Course id as text, read from courseProxy.Player in OnRegister when a player is loaded.
        /// </summary>
        private string courseIde = "";

        #region python文字终端
        /// <summary>
        ///为了控制每秒渲染写的控制器变量
        /// </summary>
        private float printRefreshCount = 0.0f;
        /// <summary>
        /// printRefreshCount counts print calls and actualRefreshCount counts throttled redraws.
        /// OnUpdate keeps redrawing while the first is ahead of the second, and resets both to 0
        /// once the program is no longer running.
        /// </summary>
        private float actualRefreshCount = 0.0f;

        /// <summary>
        /// 在输入框中回车输入之后就为flase
        /// </summary>
        private bool isWaitingInputIng = false;

        #endregion
        /// <summary>
        /// UBB-formatted prompt texts. RUN_END_PROPMT_CONTENT also works as a marker:
        /// PrintToTerminal and SetTerminalRunEnd look for it with Contains and IndexOf, so its
        /// exact text must stay the same.
        /// </summary>
        private readonly string INPUT_PROPMT_CONTENT = "[font=SourceHanSansCN-Medium][color=#A4AEB7]请输入测试内容[/color][/font]";
        private readonly string OUTPUT_PROPMT_CONTENT = "[font=SourceHanSansCN-Medium][color=#A4AEB7][size=18]点击运行后，这里将显示运行结果[/size][/color][/font]";
        private readonly string RUN_END_PROPMT_CONTENT = "[font=SourceHanSansCN-Medium][color=#A4AEB7]运行结束[/color][/font]";

        /// <summary>
        /// 系统键盘成功弹起
        /// </summary>
        private bool isSystemKeyboard = false;

        /// <summary>
        /// True while RequestInputComFocus or RequestOJFocus has lifted the terminal above the
        /// quick input. It makes sure the lift is done once and undone once.
        /// </summary>
        private bool isTerminalAdjusted = false;       // 是否已调整终端

        /// <summary>
        /// Terminal height saved when the terminal is lifted; 0 means nothing is saved.
        /// AdjuctTerminalInputCodeArea and AdjustCodeArea restore this height and then clear it.
        /// </summary>
        private float customHeight = 0f;
        /// <summary>
        /// Gap in design units that is subtracted, together with the head bar height, from the
        /// content areas while the terminal is lifted.
        /// </summary>
        private float heightOffset = 20f;
        /// <summary>
        /// Set by LockDrag, and reset to None in OnRegister_Mobile and OnRemove_Mobile.
        /// </summary>
        private DragType lockDragType = DragType.None;
        /// <summary>
        /// True only inside SetTextSilently, so the OJ input's onChanged handler skips the
        /// full-width check for text the code writes itself.
        /// </summary>
        private bool _ignoreValueChange = false;

        #endregion
        #region OJ
        /// <summary>
        /// 自定义输入文本框的失焦事件
        /// </summary>
        private bool isOjInputTextFileFocusOut = false;

        /// <summary>
        /// 自定义输入文本框的获焦事件
        /// </summary>
        private bool isOjInputTextFileFocusIn = false;
        #endregion
        #region OjMissionUI变化
        /// <summary>
        /// Counts full-width detections in this session for the tracking event. It is reset in
        /// OnRemove_OJ.
        /// </summary>
        private int fullWidthDispearCount = 0;
        #endregion

        /// <summary>
        /// 是否正在拖动，拖动时不处理外部事件，如键盘伸缩事件等
        /// </summary>
        private bool isCustomTerminalHeight = false;


        #region 翻译解释模块
        /// <summary>
        /// 解释状态
        /// </summary>
        public enum ErrorExplainState
        {
            /// <summary>
            /// Cast to int and written into the head component's mode controller by
            /// SetErrorExplainTextHead.
            /// </summary>
            None = 0, // 正常
            Explain = 1, // 解释结果
            Error = 2, // 错误信息
        }

        /// <summary>
        /// 错误状态
        /// </summary>
        public enum ErrorState
        {
            /// <summary>
            /// Cast to int and written into the output component's state controller. Head (1) shows
            /// the explanation header.
            /// </summary>
            None = 0, // 无错误
            Head = 1, // 错误
        }

        /// <summary>
        /// Tracking event names sent through courseProxy.LearningProxy.
        /// </summary>
        private readonly string learning_class_cpp_errortranslate_show = "learning_class_cpp_errortranslate_show";
        private readonly string learning_class_cpp_errortranslate_click = "learning_class_cpp_errortranslate_click";
        private readonly string learning_class_cpp_errorexplain_show = "learning_class_cpp_errorexplain_show";
        private readonly string learning_class_cpp_errorexplain_click = "learning_class_cpp_errorexplain_click";
        /// <summary>
        /// Explanation uses left for the current question. GetExplainAvaiableCount loads it, each
        /// successful explanation decrements it, and OnRemove_Translate saves it to PlayerPrefs.
        /// </summary>
        private int _errorExplainCount = 0;
        public readonly string EXPLAIN_TIMEOUT = "错误解释获取失败，请检查网络后重试";
        public readonly string EXPLAIN_START = "解释生成中...";
        /// <summary>
        /// True when translateMode is on page 0. MobileCloseTranslateContent flips it on every tap,
        /// so taps alternate between its two displays.
        /// </summary>
        private bool isTranslate = false;
        #endregion
        #region 优化模块
        /// <summary>
        /// Submit debounce: a commit click is acted on only if more than clickInternal (3.5 s) has
        /// passed since lastOjClickTime.
        /// </summary>
        public float lastOjClickTime = 0;
        public float clickInternal = 3.5f;
        #endregion

        #region 翻译解释按钮
        /// <summary>
        /// Looked up in OnCreate_Translate, then replaced in OnRegister_Translate by either the OJ
        /// button or the non-OJ button.
        /// </summary>
        public GButton translateExplainBtn;
        public Controller translateMode;

        public Controller translateUIState;
        public Controller translateChildMode;

        public GTextField translateTitleTextfield;
        #endregion
        #region  新增的分割区域控制逻辑
        /// <summary>
        /// deviceLayoutIndex is the layout page that shows run results (3 on narrow terminals, 1
        /// otherwise). defaultNoneLayoutIndex is the matching idle page (2 or 0).
        /// </summary>
        int deviceLayoutIndex = 0;
        int defaultNoneLayoutIndex = 0;

        #endregion


        #region   CC模式控制逻辑
        /// <summary>
        /// Looks up the CC-mode UI once and wires its buttons. The continue tip is hidden through
        /// CppCloudCompilationDef under the key CC_DEBUG_VAR_CONTINUE_TIPS both when continue is
        /// pressed and when the tip's close button is pressed.
        /// </summary>
        private void OnCreate_CC()
        {
            ccNetStateController = this.cppNewCodeViewController.codeTerminal.GetController("ccWSNetState");
            ccDebugStateController = this.cppNewCodeViewController.codeTerminal.GetController("ccDebugState");
            ccTitleBarTypeController = this.cppNewCodeViewController.codeTitleBar.GetController("CCType");

            ccType = this.cppNewCodeViewController.codeTitleBar.GetChild("ccType").asButton;
            ccTypeBtnTypeController = ccType.GetController("CCType");
            ccNetworkConnectingLoader3D = this.cppNewCodeViewController.codeTerminal.GetChild("ccNetConnectingSpine").asLoader3D;
            ccCompileLoader3D = this.cppNewCodeViewController.codeTerminal.GetChild("ccLoadSpine").asLoader3D;
            ccDebugContinue = this.cppNewCodeViewController.codeTerminal.GetChild("btnCCDebugContinue").asButton;
            ccDebugDebugContinueTips = this.cppNewCodeViewController.codeTerminal.GetChild("debugContinueTips").asCom;
            ccDebugBtnCloseContinueTips = this.ccDebugDebugContinueTips.GetChild("btnClose").asButton;
            // Continue hides the tip first, then resumes the CC debugger through the view
            // controller.
            ccDebugContinue.onClick.Set(() =>
            {
                CppCloudCompilationDef.SetCCDebugTipsInvisible("CC_DEBUG_VAR_CONTINUE_TIPS", ccDebugDebugContinueTips);
                this.cppNewCodeViewController.OnBtnContinueClick();
            });
            ccDebugBtnCloseContinueTips.onClick.Set(() =>
            {
                CppCloudCompilationDef.SetCCDebugTipsInvisible("CC_DEBUG_VAR_CONTINUE_TIPS", ccDebugDebugContinueTips);
            });
            // If the tip was hidden earlier, hide it again when the UI is created.
            if (!CppCloudCompilationDef.GetCCDebugTipsVisible("CC_DEBUG_VAR_CONTINUE_TIPS"))
            {
                CppCloudCompilationDef.SetCCDebugTipsInvisible("CC_DEBUG_VAR_CONTINUE_TIPS", ccDebugDebugContinueTips);
            }

            // onTouchBegin.Set replaces any earlier handler, so creating the UI again does not
            // stack listeners.
            ccType.onTouchBegin.Set(() =>
            {
                ccTypeTouchBeginTime = Time.realtimeSinceStartup;
                Debug.Log($"[Local cc] ccType touch begin at {ccTypeTouchBeginTime}");
            });

            ccType.onTouchEnd.Set(async () =>
            {
                Debug.Log($"[Local cc] ccType touch end at {Time.realtimeSinceStartup}, duration: {Time.realtimeSinceStartup - ccTypeTouchBeginTime}");
                // A press held for more than 5 s toggles CppCloudCompilationDef.useLocalWs through
                // ChangeCCWsServer, then refreshes the indicator with showLocal set to true.
                if (Time.realtimeSinceStartup - ccTypeTouchBeginTime > 5)
                {
                    Debug.Log($"[Local cc] ccType long press detected, change cc mode.");
                    await cppNewCodeViewController.ChangeCCWsServer(!CppCloudCompilationDef.useLocalWs, true, false, -1);
                    UpdateCCTypeController(true);
                }
            });
        }

        /// <summary>
        /// Runs only for CC-mode sessions. It loads the connecting and compile spines once and
        /// turns the debug controller off.
        /// </summary>
        private void OnRegister_CC()
        {
            if (!this._codeComminInfo.ptoSUseCCMode) return;
            if (_ccNetworkConnectingSpineLoader == null)
            {
                _ccNetworkConnectingSpineLoader = global::VeryFS.Framework.Utility.UISpineLoader.LoadSpine(ccNetworkConnectingLoader3D, "prefab/eff_cpp_cc_ws_connecting.prefab", 0.5f, null, true, false);
            }
            if (_ccCompileSpineLoader == null)
            {
                _ccCompileSpineLoader = global::VeryFS.Framework.Utility.UISpineLoader.LoadSpine(ccCompileLoader3D, "prefab/eff_cpp_oj_compile.prefab", 1f, null, true, false);
            }
            ccDebugStateController.selectedIndex = 0;
        }

        /// <summary>
        /// Disposes the compile spine so OnRegister_CC loads it again next time, and resets the
        /// ccType button's page.
        /// </summary>
        private void OnRemove_CC()
        {
            if (!this._codeComminInfo.ptoSUseCCMode) return;

            if (_ccCompileSpineLoader != null)
            {
                _ccCompileSpineLoader.Dispose();
                _ccCompileSpineLoader = null;
            }
            ccTypeBtnTypeController.selectedIndex = 0;
        }

        /// <summary>
        /// In CC mode the output stays open across runs, so the run-end marker is printed only
        /// while CC debug mode is on.
        /// </summary>
        private void SotpRunCC()
        {
            // Cc模式全程在开着，仅在调试模式下结束终端输出
            if (cppNewCodeViewController.isCCDebugMode)
            {
                SetTerminalRunEnd();
            }
        }

        /// <summary>
        /// Page 0 when showLocal is false or LocalCCManager is not ready. Otherwise page 2 when the
        /// local WebSocket server is in use and page 1 when it is not. The ccType button copies the
        /// title bar's page.
        /// </summary>
        public void UpdateCCTypeController(bool showLocal)
        {
            this.ccTitleBarTypeController.selectedIndex = !showLocal || !LocalCCManager.Instance.isLocalCCReady ? 0 : CppCloudCompilationDef.useLocalWs ? 2 : 1;
            this.ccTypeBtnTypeController.selectedIndex = this.ccTitleBarTypeController.selectedIndex;
        }

        /// <summary>
        /// Writes the CCNetState value as the page index. With showCompileSpine, the compile spine
        /// appears and the run state switches to running (1).
        /// </summary>
        public void SetCCNetStatus(CCNetState status, bool showCompileSpine = false)
        {
            ccNetStateController.selectedIndex = (int)status;
            if (showCompileSpine)
            {
                ccCompileLoader3D.visible = true;
                _terminalRunStateController.selectedIndex = 1; // 训练场代码运行中..
            }
        }

        /// <summary>
        /// Shows the compile spine while code runs. When it stops, the run state returns to 0, and
        /// the onChanged handler from OnCreate_OJ then puts the layout and the run buttons back to
        /// idle.
        /// </summary>
        public void OnCCCodeStatusChange(bool isRunning)
        {
            ccCompileLoader3D.visible = isRunning;
            if (!isRunning)
            {
                _terminalRunStateController.selectedIndex = 0; // 终端代码运行状态还原
            }
        }

        /// <summary>
        /// Page 1 shows the debug UI, and enabling it also makes the continue button touchable.
        /// Disabling leaves the button's touch state as it was.
        /// </summary>
        public void SetCCDebugStatus(bool enable)
        {
            ccDebugStateController.selectedIndex = (int)(enable ? 1 : 0);
            if (enable)
            {
                SetCCDebugContinueBtnEnable(enable);
            }
        }

        /// <summary>
        /// A disabled continue button stays visible at 35% opacity.
        /// </summary>
        public void SetCCDebugContinueBtnEnable(bool enable)
        {
            ccDebugContinue.touchable = enable;
            ccDebugContinue.alpha = enable ? 1f : 0.35f;
        }
        #endregion

        /// <summary>
        /// In the design layout, the task area, terminal, mission, imitation and editor widths each
        /// take half the screen width.
        /// </summary>
        private static float TaskArea_Desgin_Width { get => PopupCppNewCodeIDEMediator.FairyGuiScreenWidth / 2; }

        private static float TaskArea_Desgin_Height { get => PopupCppNewCodeIDEMediator.FairyGuiScreenHeight; }

        private static float Terminal_Desgin_Width { get => PopupCppNewCodeIDEMediator.FairyGuiScreenWidth / 2; }

        /// <summary>
        /// Editor height left over after the title bar and a collapsed terminal. If the
        /// controller's views cannot be read, it logs the error and falls back to 964.
        /// </summary>
        private float CODE_Editor_DesignHeight
        {
            get
            {
                float designHeight = 964;
                try
                {
                    designHeight = cppNewCodeViewController.codeArea.size.y - cppNewCodeViewController.codeTitleBar.size.y - CppNewCodeCommonTerminal.terminalMinUnfoldHeight;
                }
                catch (Exception e)
                {
                    IL2Log.LogError(e.Message, TAG);
                }
                return designHeight;
            }
        }

        public static float TaskMission_Design_Width { get => PopupCppNewCodeIDEMediator.FairyGuiScreenWidth / 2; }

        private static float Imitation_Design_Width { get => PopupCppNewCodeIDEMediator.FairyGuiScreenWidth / 2; }

        private static float CodeEditor_Design_Width { get => PopupCppNewCodeIDEMediator.FairyGuiScreenWidth / 2; }

        private static Vector2 TaskIdeAragArea_StartPos { get => new Vector2(PopupCppNewCodeIDEMediator.FairyGuiScreenWidth / 2, PopupCppNewCodeIDEMediator.FairyGuiScreenHeight / 2); }

        /// <summary>
        /// viewCom must be a PopupWindow. Its contentPane becomes the root that DragArea searches
        /// for drag children. The terminal registers itself on the view controller so the
        /// controller can call it.
        /// </summary>
        public CppNewCodeCommonTerminal(ICodeIdeViewController ideViewController, FairyGUI.GComponent viewCom) : base(ideViewController, viewCom)
        {
            _rootView = (viewCom as PopupWindow).contentPane;
            this.cppNewCodeViewController = ideViewController as CppNewCodeViewController;
            if (this.cppNewCodeViewController != null)
                this.cppNewCodeViewController.CppNewCodeCommonTerminal = this;
        }

        /// <summary>
        /// 创建时调用
        /// </summary>
        public override void OnCreate()
        {
            // Saves the global caret size so OnRemove and the OJ focus-out handler can put it back
            // after input fields widen it to 5.
            defaulrCartSize = UIConfig.inputCaretSize;
            courseProxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy("CourseProxy");
            _appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");

            _terminalModeController = this.cppNewCodeViewController.codeTerminal.GetController("terminalMode");
            _terminalRunStateController = this.cppNewCodeViewController.codeTerminal.GetController("terminalRunState");
            _terminalFoldStateController = this.cppNewCodeViewController.codeTerminal.GetController("terminalFoldState");
            // The _layout list is an invisible, untouchable copy whose size is used to restore
            // _terminalOutputList after the keyboard lift.
            _terminalOutputList = this.cppNewCodeViewController.codeTerminal.GetChild("outputList_output_js").asList;
            _terminalOutputListTemp = this.cppNewCodeViewController.codeTerminal.GetChild("outputList_output_js_layout").asList;
            _terminalOutputListTemp.alpha = 0f;
            _terminalOutputListTemp.touchable = false;

            _terminalOutputList.onClick.Add(this.OnClickTerminalEx);

            _headBarButton = this.cppNewCodeViewController.codeTerminal.GetChild("headBar").asCom;
            _headBarButtonClickArea = _headBarButton.GetChild("head_click").asGraph;
            _scratchFoldStateController = this.cppNewCodeViewController.taskScratch.GetController("foldState");
            codeTitleBarModeController = this.cppNewCodeViewController.codeTitleBar.GetController("codeTitleBarMode");

            // The input tip is made untouchable so it never blocks clicks on the terminal beneath
            // it. The same is done for the two compile spines below.
            _inputTipCom = this.cppNewCodeViewController.codeTerminal.GetChild("inputTip").asCom;
            _inputTipCom.touchable = false;
            GObject ojLoadSpine = this.cppNewCodeViewController.codeTerminal.GetChild("ojLoadSpine");
            if (ojLoadSpine != null)
                ojLoadSpine.touchable = false;

            GObject ccLoadSpine = this.cppNewCodeViewController.codeTerminal.GetChild("ccLoadSpine");
            if (ccLoadSpine != null)
                ccLoadSpine.touchable = false;

            // The tip starts on its desktop page.
            _inputTipCom.GetController("isMobile").SetSelectedPage("false");
            _inputTipController = this.cppNewCodeViewController.codeTerminal.GetController("showInputTip");
            // Starting widths that GetTargetScratchWidth measures later changes against.
            CreatetTaskAreaWidth = this.cppNewCodeViewController.taskArea.size.x;
            CreatetTaskScratchAWidth = this.cppNewCodeViewController.taskScratch.size.x;

            // 翻译解释
            OnCreate_Translate();

            OnCreate_OJ();
            OnCreate_CC();

            // Head-bar click: while the terminal is lifted above the keyboard, the click only
            // closes the quick input.
            _headBarButtonClickArea.onClick.Add((x) =>
            {
                if (isCustomTerminalHeight)
                {
                    _quickInput.CloseQuickInputView(true);
                    return;
                }

                // When the terminal is open (page 1), remember its current height so the next open
                // restores it instead of 312.
                if (_terminalFoldStateController.selectedIndex != 0)
                {
                    lastFoldTerminalHeight = this.cppNewCodeViewController.codeTerminal.size.y;
                }
                // Page 0 means collapsed, so FoldAndUnFoldTerminal(true) opens the terminal and
                // FoldAndUnFoldTerminal(false) collapses it. Collapsing also closes the quick
                // input.
                bool isFold = _terminalFoldStateController.selectedIndex == 0;
                FoldAndUnFoldTerminal(isFold);

                if (!isFold)
                {
                    if (_quickInput.IsShown)
                    {
                        _quickInput.CloseQuickInputView(true);
                    }
                }
                // Tracked as "show" when opening and "hide" when collapsing.
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_console_click", "buttonType", isFold ? "show" : "hide");
            });


            // Stage fold button: flips isScratchFold, maps true to Min and false to Max, and lets
            // FoldAnUnFoldScratchView animate the change.
            this.cppNewCodeViewController.scratchFoldBtn.onClick.Add(x =>
            {
                isScratchFold = !isScratchFold;
                this.currentScratchViewState = isScratchFold ? ScratchViewState.Min : ScratchViewState.Max;
                if (isScratchFold)
                {
                    this.cppNewCodeViewController.OnCCDebugTaskScratchExpand();
                }
                if (_quickInput != null && _quickInput.IsShown)
                {
                    _quickInput?.CloseQuickInputView(true);
                }
                FoldAnUnFoldScratchView(this.currentScratchViewState);

                // 处于OJ编程且编程区将收起
                if (!isScratchFold)
                {
                    _quickInput?.CloseQuickInputView(true);
                }
                else
                {
                    if (this.cppNewCommonInfo.IsOJScratchMode && this.currentScratchViewState == ScratchViewState.Max)
                    {
                        if (this.cppNewCommonInfo.isOJRuning || this.cppNewCommonInfo.isOJScratchRuning)
                        {
                            this.cppNewCodeViewController.CppNewCodeCommonMission.isNeedScrollInputSample = true;
                        }
                    }
                }
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_stagestate_click", "buttonType", isScratchFold ? "show" : "hide");
            });

            // DragArea needs _rootView and the controller's views, so it runs after the lookups
            // above. IsFirstLoad tells the first OnRegister to reset the whole layout.
            DragArea();
            OnCreate_Mobile();
            GetMobileTerminalRect();

            this.IsFirstLoad = true;


        }

        /// <summary>
        /// Binds one session; args[0] must be a CPPNewCommonInfo. It resets the print counters,
        /// picks the terminal mode, wires the translate, OJ and CC parts, sets the stage state from
        /// stageShow, and collapses the terminal.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            this.printRefreshCount = 0f;
            this.actualRefreshCount = 0f;
            this.isCustomTerminalHeight = false;

            this.cppNewCommonInfo = (CPPNewCommonInfo)args[0];

            // Sends "false" for OJ sessions and "true" for all others to the IDE page's floating
            // run menu.
            CallJsCode(this.cppNewCodeViewController.IdeBrowser, "window.ToggleFloatMenuRunning", this.cppNewCommonInfo.ideType == PythonSoftIdeType.OJ ? "false" : "true");

            if (courseProxy != null && courseProxy.Player != null)
            {
                var courseId = courseProxy.Player.Course.id.ToString();
                this.courseIde = courseId;
            }

            // The variable view starts with zero width, so the task area's full width goes to the
            // mission view and the stage.
            this.scratchContent = this.cppNewCodeViewController.taskScratch.GetChild("ScratchContent").asCom;
            this.cppNewCodeViewController.taskVarView.size = new Vector2(0f, this.cppNewCodeViewController.taskVarView.size.y);

            // Terminal mode page: 2 for CC, 1 for OJ, 0 for the plain terminal.
            this._terminalModeController.selectedIndex = this.cppNewCommonInfo.ptoSUseCCMode ? 2 : this.cppNewCommonInfo.ideType == PythonSoftIdeType.OJ ? 1 : 0;

            // Place the root-level drag strip on the terminal's hot area, converting screen pixels
            // to design units, and keep it transparent.
            Vector2 hotAreaGlobalPos = this.terminalHotArea.LocalToGlobal(Vector2.zero) / GRoot.contentScaleFactor;
            this.terminalDragHotArea.xy = hotAreaGlobalPos;
            this.terminalDragHotArea.alpha = 0;

            //翻译解释
            OnRegister_Translate();
            // On the first registration only, collapse the terminal and reset all areas to the
            // half-and-half design layout.
            if (IsFirstLoad)
            {
                FoldAndUnFoldTerminal(false);
                ResetMissionViewAndCodeSize(DragType.column, true);
                IsFirstLoad = false;
            }

            // With a stage configured, keep any existing state but start at Max if none is set.
            // Without a stage, the state is None. stageShow below can still override this.
            if (!string.IsNullOrEmpty(this.cppNewCommonInfo.sb3Url))
            {
                if (this.currentScratchViewState == ScratchViewState.None)
                {
                    this.currentScratchViewState = ScratchViewState.Max;
                }
            }
            else
            {
                this.currentScratchViewState = ScratchViewState.None;
            }
            // Clears the output, the explanation text and the OJ output field before the new
            // session prints anything.
            ClearConsole();


            // OJ模式切换布局
            this.codeTitleBarModeController.selectedIndex = (this._codeComminInfo.ideType == PythonSoftIdeType.OJ
                    || this._codeComminInfo.isHomework
                    || (this.cppNewCommonInfo.submitPass && this.cppNewCommonInfo.ptoSUseCCMode)
                    || this._codeComminInfo.hardwareMode != 0) ? 0 : 1;

            // OnRegister_OJ adds OnUpdate and OnOJRunOutput to events. OnRemove_OJ must run before
            // the next registration, or each handler would be called twice.
            OnRegister_OJ();
            OnRegister_CC();

            this._terminalModeController.selectedIndex = this.cppNewCommonInfo.ptoSUseCCMode ? 2 : this.cppNewCommonInfo.ideType == PythonSoftIdeType.OJ ? 1 : 0;
            this._inputTipController.SetSelectedPage("false");

            // stageShow decides the opening state: Max with isScratchFold true, or Min with it
            // false.
            if (!string.IsNullOrEmpty(this.cppNewCommonInfo.sb3Url) && this.cppNewCommonInfo.stageShow)
            {
                this.currentScratchViewState = ScratchViewState.Max;
                this.isScratchFold = true;
            }
            else if (!string.IsNullOrEmpty(this.cppNewCommonInfo.sb3Url) && !this.cppNewCommonInfo.stageShow)
            {
                this.currentScratchViewState = ScratchViewState.Min;
                this.isScratchFold = false;
            }

            //必填状态都直接置0
            this.cppNewCodeViewController.VarDebugWindowsSizeMode = 0;
            // Apply the stage state without animation, collapse the terminal, then set the fold
            // page: 0 when floor(height) <= 65.
            FoldAnUnFoldScratchView(this.currentScratchViewState, false);
            FoldAndUnFoldTerminal(false);
            _terminalFoldStateController.selectedIndex = Mathf.FloorToInt(this.cppNewCodeViewController.codeTerminal.size.y) <= CppNewCodeCommonTerminal.terminalMinUnfoldHeight + 5 ? 0 : 1;
            _terminalRunStateController.selectedIndex = 0;
            CallJsCode(this.cppNewCodeViewController.IdeBrowser, "window.ToggleFloatMenuRunning", this.cppNewCommonInfo.ideType == PythonSoftIdeType.OJ ? "false" : "true");
            OnRegister_Mobile();
            // A collapsed terminal hides its drag line.
            if (Mathf.FloorToInt(this.cppNewCodeViewController.codeTerminal.size.y) <= terminalMinUnfoldHeight + 5)
            {
                HideDragLineView(terminalDragViewLine);
            }
            // A session always starts with the terminal not lifted.
            this.isTerminalAdjusted = false;
            upQuickInputController.selectedIndex = 0;
        }

        /// <summary>
        /// Undoes the session: resets the cursor, closes the quick input, unhooks the translate,
        /// OJ, CC and mobile parts, restores the caret size, and returns the run buttons and flags
        /// to idle.
        /// </summary>
        public override void OnRemove()
        {

            SetDragCursor(CursorDirection.None);
            if (this._quickInput.IsShown)
            {
                this._quickInput.CloseQuickInputView(true);
            }

            OnRemove_Translate();

            OnRemove_OJ();
            OnRemove_CC();

            UIConfig.inputCaretSize = this.defaulrCartSize;
            OnRemove_Mobile();

            this.ojRunStateController.selectedIndex = 0;
            this.ojRunStateController2.selectedIndex = ojRunStateController.selectedIndex;
            this._terminalRunStateController.selectedIndex = 0;

            this.commitStyleController.selectedIndex = 0;
            this.isSystemKeyboard = false;
            this.isCustomTerminalHeight = false;
            this.isWaitingInputIng = false;
        }

        #region Scratch控制逻辑

        /// <summary>
        /// True while CC debugging, or while the controller shows its tips page. FoldScratchView
        /// does nothing while it is true.
        /// </summary>
        public bool ScratchViewLock
        {
            get
            {
                if (cppNewCodeViewController != null && cppNewCodeViewController.codeCommonController != null)
                {
                    var controller = cppNewCodeViewController.codeCommonController as CppNewCommonController;
                    return cppNewCodeViewController.isCCDebugMode || (controller != null && controller.isTipsPage);
                }
                return false;
            }

        }
        /// <summary>
        /// 折叠舞台区域
        /// </summary>
        protected void FoldScratchView()
        {
            if (this.ScratchViewLock)
                return;

            // Only the Min state expands. The stage grows to the height that matches its current
            // width, scratchContent scales with it, the mission web view shrinks by that height,
            // and the state becomes Max.
            if (this.currentScratchViewState == ScratchViewState.Min)
            {
                // Example: a width of 936 gives a height of 936 / 1.2027 ≈ 778 and a scale of 778
                // / 745 ≈ 1.045.
                var targetScratchHeight = this.GetTargetScratchWidth / taskAndScratchScaleFactory;
                var scaleFactory = targetScratchHeight / taskScratchFoldMaxHeight;
                this.scratchContent.alpha = 1;
                // Kill any running size tween first, so an older target does not keep overwriting
                // this one.
                GTween.Kill(this.cppNewCodeViewController.taskScratch);
                GTween.To(this.cppNewCodeViewController.taskScratch.size.y, targetScratchHeight, foldTweenDuration).SetTarget(this.cppNewCodeViewController.taskScratch)
                    .SetEase(EaseType.QuadOut)
                    .OnUpdate(tween =>
                    {
                        this.cppNewCodeViewController.taskScratch.size = new Vector2(this.GetTargetScratchWidth, tween.value.x);
                    })
                    .OnComplete(() =>
                    {
                        // When the tween ends, resize the native StageView to gContentCom,
                        // skipping zero sizes, then invalidate it so it redraws.
                        if (this.cppNewCodeViewController.StageView != null)
                        {
                            if (this.cppNewCodeViewController.gContentCom.width > 0)
                                this.cppNewCodeViewController.StageView.Width = this.cppNewCodeViewController.gContentCom.width;
                            if (this.cppNewCodeViewController.gContentCom.height > 0)
                                this.cppNewCodeViewController.StageView.Height = this.cppNewCodeViewController.gContentCom.height;
                            this.cppNewCodeViewController.StageView.InvalidateRect();
                        }
                    });

                GTween.Kill(this.scratchContent);
                // The tween drives only the Y scale; the X scale is set to the final factor at
                // once.
                GTween.To(this.scratchContent.scale, new Vector2(scaleFactory, scaleFactory), foldTweenDuration).SetTarget(this.scratchContent)
                    .SetEase(EaseType.QuadOut)
                    .OnUpdate(tween =>
                    {
                        this.scratchContent.SetScale(scaleFactory, tween.value.y);
                    });

                // The mission web height is what the task area leaves after its title bar, the new
                // stage height, the bottom offset and GoldTaskMissionHeightOffset.
                var missionWebHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - targetScratchHeight - taskScratchBottomOffset - cppNewCodeViewController.GoldTaskMissionHeightOffset;

                PythonSoftUtil.ResizeWeb(
                       this.cppNewCodeViewController.CodeCommonMission.missionContentWebBrowser,
                        Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.x),
                        Mathf.FloorToInt(missionWebHeight), WebViewType.TaskTarget,
                        $"FoldAnUnFoldScratchView-{currentScratchViewState}", false
                        );

                this._scratchFoldStateController.selectedIndex = 1; // 任务场景目标折叠
                this.currentScratchViewState = ScratchViewState.Max;
                // The flag flips together with the state change to Max.
                this.isScratchFold = !this.isScratchFold;
            }
        }

        /// <summary>
        /// 运行的时候折叠编程舞台区和终端
        /// </summary>
        public void RunFoldScratchViewAndTerminal()
        {
            // Before a run: switch the controller to the question page, open the terminal, expand
            // a minimised stage, and close the CC imitation view.
            if (this.cppNewCodeViewController.codeCommonController != null)
            {
                var controller = this.cppNewCodeViewController.codeCommonController as CppNewCommonController;
                controller?.TableToStemPage();// 进入题目
            }

            FoldAndUnFoldTerminal(true);
            FoldScratchView();

            // 收起CC的模仿界面
            HideCodeImitation();
        }

        /// <summary>
        /// 强制CC debug的时候关闭伪代码
        /// </summary>
        public void HideCodeImitation()
        {
            // Acts only when the lesson has code imitation and it is currently showing: it hides
            // the web content and tells the IDE page to close it.
            if (this.cppNewCommonInfo.IsCodeImitation && cppNewCodeViewController.CppNewCodeCommonMission.isShowImitationIng)
            {
                this.cppNewCodeViewController.CodeCommonMission.Hide_ImitationWebContent(false);
                this.CallJsCode(this.cppNewCodeViewController.IdeBrowser, "window.ForceCloseCodeImitation");
            }
        }
        #endregion


        #region 拖拽模块

        /// <summary>
        /// Loads the cursor for the given direction and puts its hotspot in the centre. None gives
        /// a null texture, which Unity treats as the default cursor.
        /// </summary>
        public void SetDragCursor(CursorDirection cursorDirection)
        {
            Texture2D texture2D = GetCursorTexture(cursorDirection);
            Vector2 hotSpot = texture2D == null ? Vector2.zero : new Vector2(texture2D.width / 2f, texture2D.height / 2f);
            Cursor.SetCursor(texture2D, hotSpot, CursorMode.Auto);

        }

        /// <summary>
        /// Textures are loaded from Resources once and cached in the public fields. Any direction
        /// other than LeftRight or TopBottom returns null.
        /// </summary>
        private Texture2D GetCursorTexture(CursorDirection cursorDirection)
        {
            string iconName = cursorDirection == CursorDirection.LeftRight ? "Icons/LeftRightCursor" : "Icons/TopBottomCursor";
            if (cursorDirection == CursorDirection.LeftRight)
            {
                if (dragLeftRightIconTexture == null)
                {
                    dragLeftRightIconTexture = Resources.Load<Texture2D>(iconName);
                }
                return dragLeftRightIconTexture;
            }
            else if (cursorDirection == CursorDirection.TopBottom)
            {
                if (dragTopBottomIconTexture == null)
                {
                    dragTopBottomIconTexture = Resources.Load<Texture2D>(iconName);
                }
                return dragTopBottomIconTexture;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Maps an OJ or CC judge result onto the run-state controller and the status title, then
        /// prints the run-end marker. Other IDE types only reset the controller to 0. Exceptions
        /// are logged, not thrown.
        /// </summary>
        public override void SetTerminalRunstate(TerminalRunState terminalRunState, CodeCommonErrorInfo codeCommonErrorInfo)
        {
            try
            {

                CPPNewErrorInfo cPPNewErrorInfo = null;
                // Scratch + python项目 JS attachVM会异常运行该方法
                if (codeCommonErrorInfo != null) cPPNewErrorInfo = codeCommonErrorInfo as CPPNewErrorInfo;
                // When failing cases are shown as samples, results from a check rather than a run
                // (isRun false) are ignored here.
                if (this.cppNewCommonInfo.showErrorCaseInfoSample && codeCommonErrorInfo != null)
                {
                    if (cPPNewErrorInfo != null && !cPPNewErrorInfo.isRun) return;
                }
                // A successful check that was not a run leaves the terminal unchanged.
                if (cPPNewErrorInfo != null && !cPPNewErrorInfo.isRun && cPPNewErrorInfo.errorType == PythonErrorType.OjSuccess) return;

                // OJ and CC first show the requested state directly; the code below may replace it
                // with a more specific page.
                if (this._codeComminInfo.ideType == PythonSoftIdeType.OJ || this._codeComminInfo.ideType == PythonSoftIdeType.CC)
                {
                    this._terminalRunStateController.selectedIndex = (int)terminalRunState;
                }
                else
                {
                    this._terminalRunStateController.selectedIndex = 0;
                    return;
                }

                if (codeCommonErrorInfo != null)
                {

                    CPPNewErrorInfo newErrorInfo = codeCommonErrorInfo as CPPNewErrorInfo;
                    var result = string.Empty;
                    int runResult = 0;
                    // For a run, the displayed value comes from runResult; otherwise it comes from
                    // result.
                    if (newErrorInfo != null && newErrorInfo.isRun)
                    {
                        result = PythonSoftUtil.GetNewResultShow(codeCommonErrorInfo.runResult, true);
                        runResult = codeCommonErrorInfo.runResult;
                    }
                    else
                    {
                        result = PythonSoftUtil.GetNewResultShow(codeCommonErrorInfo.result, true);
                        runResult = codeCommonErrorInfo.result;
                    }

                    // None and Wait only set the controller, because there is no result to show
                    // yet.
                    if (terminalRunState == TerminalRunState.None || terminalRunState == TerminalRunState.Wait) return;

                    // Result 0 is success: page 2, or page 6 in OJ stage mode. Results 1 to 4 are
                    // failures: page 3 when there is an error message, page 4 when there is none.
                    // Any other value shows page 3.
                    if (runResult == 0)
                    {
                        this._terminalRunStateController.selectedIndex = 2;
                        if (this.cppNewCommonInfo.IsOJScratchMode)
                        {
                            this._terminalRunStateController.selectedIndex = 6;
                        }
                    }
                    else if (runResult == 1 || runResult == 2 || runResult == 3 || runResult == 4)
                    {
                        if (newErrorInfo != null && !string.IsNullOrEmpty(newErrorInfo.errorInfo))
                        {
                            this._terminalRunStateController.selectedIndex = 3;
                        }
                        else
                        {
                            this._terminalRunStateController.selectedIndex = 4;
                        }
                    }
                    else
                    {
                        this._terminalRunStateController.selectedIndex = 3;
                    }
                    var runStateTitle = runStateCom.GetChild("title").asTextField;
                    // For a submitted judge: an error message means failed when there are result
                    // cases and a compile error when there are none. Without a message, a total
                    // score of 100 or more passes and a lower score fails. For a run, the title is
                    // the text from GetNewResultShow.
                    if (newErrorInfo != null && !newErrorInfo.isRun)
                    {
                        if (!string.IsNullOrEmpty(codeCommonErrorInfo.errorInfo))
                        {
                            if (newErrorInfo.resultCases != null && newErrorInfo.resultCases.Length > 0)
                            {
                                runStateTitle.text = "未通过";
                            }
                            else
                            {
                                runStateTitle.text = "编译错误";
                            }
                        }
                        else if (codeCommonErrorInfo.totalScore >= 100)
                        {
                            runStateTitle.text = "通过";
                        }
                        else if (codeCommonErrorInfo.totalScore < 100)
                        {
                            runStateTitle.text = "未通过";
                        }
                    }
                    else
                    {
                        runStateTitle.text = result;
                    }
                    // Adds the run-end marker in non-OJ modes.
                    SetTerminalRunEnd();
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "SetTerminalRunstate");
            }

        }

        /// <summary>
        /// 设置终端打印信息
        /// </summary>
        public void SetTerminalRunEnd()
        {
            // Appends RUN_END_PROPMT_CONTENT once: to slot 1 if it has text, otherwise to slot 0,
            // and it becomes slot 0's whole text when both slots are empty. The Contains checks
            // stop repeated calls from adding it twice. OJ mode prints nothing, and after a JS
            // engine error the marker is skipped but the terminal still refreshes.
            if (this._codeComminInfo.ideType != PythonSoftIdeType.OJ)
            {

                if (!this.cppNewCodeViewController.IsJSEngineError)
                {
                    if (!string.IsNullOrEmpty(_runOutputInfo[1].txt))
                    {
                        if (!_runOutputInfo[1].txt.Contains(RUN_END_PROPMT_CONTENT))
                        {
                            // A newline is added only when the text does not already end with one.
                            // "5" becomes "5\n" plus the marker, while "5\n" just gets the marker.
                            _runOutputInfo[1].txt += (_runOutputInfo[1].txt.EndsWith("\n") ? "" : "\n") + RUN_END_PROPMT_CONTENT;
                        }
                    }
                    else if (!string.IsNullOrEmpty(_runOutputInfo[0].txt))
                    {
                        if (!_runOutputInfo[0].txt.Contains(RUN_END_PROPMT_CONTENT))
                        {
                            _runOutputInfo[0].txt += (_runOutputInfo[0].txt.EndsWith("\n") ? "" : "\n") + RUN_END_PROPMT_CONTENT;
                        }
                    }
                    else if (string.IsNullOrEmpty(_runOutputInfo[0].txt) && string.IsNullOrEmpty(_runOutputInfo[1].txt))
                    {
                        _runOutputInfo[0].txt += RUN_END_PROPMT_CONTENT;
                    }
                }

                // Redraws at once instead of waiting for the throttle in OnUpdate.
                this.RefreshTerminal();
            }
        }




        /// <summary>
        /// 此刻在文字题使用
        /// </summary>
        /// <param name="str">Str.</param>
        protected override void PrintToTerminal(string str, bool error = false)
        {
            // The call is counted before the empty check, so OnUpdate still schedules a redraw for
            // empty text.
            this.printRefreshCount++;
            if (string.IsNullOrEmpty(str)) return;
            var outputInfo = _runOutputInfo[0];
            // Rich tags are converted before the text is wrapped in UBB colour tags.
            str = IL2CppUtility.ReplaceRichTageToHTml(str);
            // Error text starts on a new line and is coloured red (#FF4646).
            if (error)
            {
                if (!string.IsNullOrEmpty(outputInfo.txt) && !outputInfo.txt.EndsWith('\n'))
                {
                    outputInfo.txt = outputInfo.txt + "\n";
                }
                str = $"[color=#FF4646]{str}[/color]";
            }

            // When the run-end marker is already in the text, new output is inserted just before
            // it so the marker stays last. For example, "a\n" plus the marker, with str "b",
            // becomes "a\nb\n" plus the marker.
            if (string.IsNullOrEmpty(outputInfo.txt))
            {
                outputInfo.txt = str;
            }
            else
            {

                if (_codeCommonViewController.isWaitingInput)
                {
                    // While the program waits for input, text that follows an unfinished line is
                    // put on a new line. A lone "\n" is never inserted before the marker.
                    if (!outputInfo.txt.EndsWith('\n') && str != ("\n"))
                    {
                        if (outputInfo.txt.Contains(RUN_END_PROPMT_CONTENT))
                        {
                            int location = outputInfo.txt.IndexOf(RUN_END_PROPMT_CONTENT, StringComparison.Ordinal);
                            if (!str.EndsWith('\n')) str += "\n";
                            if (str != "\n") outputInfo.txt = outputInfo.txt.Insert(location, "\n" + str);
                        }
                        else
                        {
                            outputInfo.txt = outputInfo.txt + "\n" + str;
                        }
                    }
                    else
                    {
                        if (outputInfo.txt.Contains(RUN_END_PROPMT_CONTENT))
                        {
                            int location = outputInfo.txt.IndexOf(RUN_END_PROPMT_CONTENT, StringComparison.Ordinal);
                            if (!str.EndsWith('\n')) str += "\n";
                            if (str != "\n") outputInfo.txt = outputInfo.txt.Insert(location, str);
                        }
                        else
                        {
                            outputInfo.txt += str;
                        }
                    }
                }
                else
                {
                    if (outputInfo.txt.Contains(RUN_END_PROPMT_CONTENT))
                    {
                        int location = outputInfo.txt.IndexOf(RUN_END_PROPMT_CONTENT, StringComparison.Ordinal);
                        if (!str.EndsWith('\n')) str += "\n";
                        if (str != "\n") outputInfo.txt = outputInfo.txt.Insert(location, str);
                    }
                    else
                    {
                        outputInfo.txt += str;
                    }

                }
            }
        }

        /// <summary>
        /// Prints the data to terminal.多行字符
        /// </summary>
        /// <param name="errorMsgs">Error blocks.</param>
        public override void PrintDataToTerminal(string[] errorMsgs, bool error = false)
        {
            // Replaces slot 0 with all the lines, each ending in a newline, and colours them red
            // when error is set. A null array only counts the call.
            this.printRefreshCount++;
            var errorlines = "";
            if (errorMsgs == null) return;
            for (int i = 0; i < errorMsgs.Length; i++)
            {
                var msg = IL2CppUtility.ReplaceRichTageToHTml(errorMsgs[i]);
                if (!msg.EndsWith("\n")) msg += "\n";
                if (error)
                {
                    errorlines += ($"[color=#FF4646]{msg}[/color]");
                }
                else
                {
                    errorlines += (msg);
                }
            }

            this._runOutputInfo[0].txt = errorlines;
        }


        /// <summary>
        /// CPP编程新增的终端打印
        /// </summary>
        /// <param name="errorMsgs"></param>
        public override void OnPrintOJTerminal(string[] errorMsgs, TerminalRunState terminalRunState, CodeCommonErrorInfo cppErrorInfo)
        {
            // OJ variant: replaces slot 0 with the lines and shows time and memory. errorMsgs must
            // not be null, and cppErrorInfo must be a CPPNewErrorInfo, because
            // SetTerminalOjCompileData reads it without checks.
            this.printRefreshCount++;
            var errorlines = "";
            for (int i = 0; i < errorMsgs.Length; i++)
            {
                var msg = IL2CppUtility.ReplaceRichTageToHTml(errorMsgs[i]);
                if (!msg.EndsWith("\n")) msg += "\n";
                errorlines += (msg);
            }

            _runOutputInfo[0].txt = errorlines;
            SetTerminalOjCompileData(cppErrorInfo as CPPNewErrorInfo);
        }

        protected override void ClearConsole()
        {
            ResetTerminalTextBgSize();
            // Clears the stored explanation so SetErrorExplainTextHead shows no header after the
            // clear.
            if (_cppNewErrorInfo != null && _cppNewErrorInfo.cppNewErrorExplainInfo != null)
            {
                if (!string.IsNullOrEmpty(_cppNewErrorInfo.cppNewErrorExplainInfo.explainResult))
                {
                    _cppNewErrorInfo.cppNewErrorExplainInfo.explainResult = "";
                }
            }

            base.ClearConsole();
            // Also clears the error markers in the IDE web page.
            this.cppNewCodeViewController.CallIDEJsWithCallBack("ClearErrorInfos", "");
            // Empty content keeps the OJ output prompt in place until the first run; see
            // SetOutputTextAndSize.
            SetOutputTextAndSize("");

            // Scroll back to the top so the cleared list starts at its first row.
            if (_terminalOutputList != null)
            {
                if (_terminalOutputList.scrollPane != null)
                {
                    _terminalOutputList.scrollPane.ScrollTop();
                }
            }
        }

        /// <summary>
        /// 输入框提交事件
        /// </summary>
        protected override void AfterInput()
        {
            // Handles Enter in the terminal input. It rejects blank input, may stop to offer
            // full-width conversion, and otherwise echoes the line and sends it to the program
            // through CC or the JS runtime.
            this._quickInput.CloseQuickInputView(true);

            // Trailing backslashes are removed, so "12\\" becomes "12". Null or empty text passes
            // through unchanged.
            var getInputValue = string.IsNullOrEmpty(_textInputCom.text) ? _textInputCom.text : (_textInputCom.text.EndsWith('\\') ? _textInputCom.text.TrimEnd('\\') : _textInputCom.text);

            // Blank or whitespace-only input shows a hint and clears the field. A one-shot timer
            // refocuses the field 0.25 s later.
            if (string.IsNullOrEmpty(getInputValue) || string.IsNullOrWhiteSpace(getInputValue))
            {
                VeryFacade.Instance.ShowHint("输入内容无效，请重新输入");
                if (_textInputCom != null)
                {
                    _textInputCom.keyboardInput = false;
                    _textInputCom.text = "";
                    _textInputCom.focusable = false;
                    _textInputCom.promptText = string.Empty;

                    Timers.inst.Add(0.25f, 1, (object c) =>
                    {
                        Stage.inst.focus = _textInputCom.displayObject;
                        _textInputCom.editable = true;
                        _textInputCom.text = string.Empty;
                        _textInputCom.promptText = string.Empty;
                        _textInputCom.focusable = true;
                        _textInputCom.RequestFocus();
                    });
                }
                // Records that the system keyboard is in use when the built-in keyboard is not.
                if (!_quickInput.useDiyKeyboard) isSystemKeyboard = true;
            }
            else
            {
                var isCheckFullWidth = false;
                // The key is scoped to the learning unit; for example, unit 12 gives "12FKD".
                string last_fkd = FULL_WIDTH_KEY;
                if (this._appProxy != null && this._appProxy.GetLearningUnit() != null)
                {
                    last_fkd = this._appProxy.GetLearningUnit().unitId.ToString() + FULL_WIDTH_KEY;
                }
                int fullWidthCount = 0;
                if (IL2CppUtility.ContainsFullWidthChar(getInputValue, last_fkd, ref fullWidthCount))
                {
                    this.courseProxy?.LearningProxy?.TrackIdeStageCommonWithParams("coding_dramenix_cpp_fwchar_detected", new Dictionary<string, object>()
                    {
                       { "detect_count" , ++fullWidthDispearCount }
                    });
                    // With fewer than three full-width characters and no "_succ" key, the field is
                    // unfocused and the controller offers conversion, and the input is not sent.
                    // Otherwise the characters are converted silently.
                    if (fullWidthCount < 3 && PlayerPrefs.HasKey(last_fkd + "_succ") == false)
                    {
                        Stage.inst.focus = null;
                        CppNewCommonController controller = this.cppNewCodeViewController.codeCommonController as CppNewCommonController;
                        if (controller != null)
                        {
                            controller.ShowTerminalFullWidth(last_fkd, _textInputCom);
                        }
                        return;
                    }
                    else
                    {
                        isCheckFullWidth = true;
                    }
                }

                // The value that is sent is converted to half width, while UserStdIn keeps the raw
                // field text.
                getInputValue = IL2CppUtility.ToHalfWidth(getInputValue, isCheckFullWidth);
                _textInputCom.editable = false;
                this._codeCommonViewController.UserStdIn = _textInputCom.text;
                this._codeCommonViewController.isWaitingInput = false;

                // The echo starts with a newline only when output already exists, so the typed
                // line appears on its own line after the prompt.
                string oldText = this._runOutputInfo[0].txt;
                string newText = string.Empty;
                if (string.IsNullOrEmpty(oldText))
                {
                    newText = $"{_textInputCom.text}\n";
                    newText = IL2CppUtility.ToHalfWidth(newText, isCheckFullWidth);
                    PrintToTerminal(newText);
                }
                else
                {
                    newText = $"\n{_textInputCom.text}\n";
                    newText = IL2CppUtility.ToHalfWidth(newText, isCheckFullWidth);
                    PrintToTerminal(newText);
                }

                // CC sessions send the input over the CC connection; other sessions send it
                // through the IDE page's SetInputV1.
                if (this._codeComminInfo.ptoSUseCCMode)
                {
                    ((this._codeCommonViewController as CppNewCodeViewController))?.SendInputCC(getInputValue);
                }
                else
                {
                    this._codeCommonViewController.CallJsCode("SetInputV1", getInputValue, true);
                }
                // Clearing the flag lets the next RenderTerminalOutput set up the input row again.
                this.isWaitingInputIng = false;
                IL2Log.LogOnline($"AfterInput->{newText}", TAG);
            }
        }

        /// <summary>
        /// Called when the program asks for input. In the plain terminal it clears the input slot,
        /// scrolls to the bottom, blurs the editor, removes one trailing newline from the output so
        /// input follows the prompt directly, and starts the input tip. In OJ mode it only trims
        /// the input field and restores its prompt.
        /// </summary>
        protected override void WaitInput()
        {

            if (this._codeComminInfo.ideType != PythonSoftIdeType.OJ)
            {
                this._runOutputInfo[1].txt = "";
                this._quickInput.KeyboardInputAreaType = InputAreaType.Terminal;
                _textInputCom.keyboardInput = false;
                _terminalOutputList.scrollPane.ScrollBottom();
                RefreshTerminal();
                _codeCommonViewController.CallJsCode("EditorBlur", "", true);
                if (_terminalOutputList.numChildren > 0)
                {
                    var title = _terminalOutputList.GetChildAt(0).asCom.GetChild("title").asRichTextField;
                    if (title.text.EndsWith("\n"))
                    {
                        title.text = title.text.Substring(0, title.text.Length - 1);
                        _runOutputInfo[0].txt = title.text;
                    }
                }
                this.StartShowInputTip();
            }
            else
            {
                if (ojInputTextFiled.text.EndsWith("\n"))
                {
                    ojInputTextFiled.text = ojInputTextFiled.text.Substring(0, ojInputTextFiled.text.Length - 1);
                    _runOutputInfo[0].txt = ojInputTextFiled.text;
                }
                ojInputTextFiled.promptText = INPUT_PROPMT_CONTENT;
            }
            IL2Log.LogOnline("WaitInput->", TAG);
        }

        /// <summary>
        /// 渲染终端的输入区和输出区
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void RenderTerminalOutput(int index, GObject item)
        {
            // List item renderer. In the plain terminal, index 0 is the output text and index 1
            // the input row. In OJ mode, index 0 writes the OJ output field and other indices
            // point _textInputCom at the OJ input.
            if (this._codeComminInfo.ideType != PythonSoftIdeType.OJ)
            {
                if (index == 0)
                {
                    outputNormalItem = item.asCom;
                    _outputItemCom = item.asCom;

                    GRichTextField text = _outputItemCom.GetChild("title").asRichTextField;
                    text.UBBEnabled = true;

                    if (_outputItemCom_Optimized == null)
                        _outputItemCom_Optimized = new global::OptimizedTextField(_terminalOutputList, text, null, true);
                    _outputItemCom_Optimized?.SetText(_runOutputInfo[index].txt);

                    // Refreshes the explanation header on the output row after every render.
                    SetErrorExplainTextHead(_cppNewErrorInfo, _outputItemCom, cppNewCodeViewController);
                }
                else
                {
                    outputInputCom = item.asCom;
                    _outputItemCom = item.asCom;

                    _textInputCom = _outputItemCom.GetChild("input").asTextInput;

                    // When input is needed, the row is made editable and focused once.
                    // isWaitingInputIng stops later renders from wiping what the user is typing.
                    if (CheckIsNeedInput(index))
                    {
                        IL2Log.LogOnline($"RenderInput-1-{UnityEngine.Input.imeCompositionMode}-{GRoot.inst?.touchable}-{GRoot.inst?.touchTarget?.gameObjectName}-{_textInputCom.keyboardType}", null);
                        if (this.isWaitingInputIng)
                            return;

                        // The caret is widened to 5 only while the field takes focus; the previous
                        // size is put back right after.
                        float topSize = UIConfig.inputCaretSize;
                        UIConfig.inputCaretSize = 5;

                        _textInputCom.singleLine = true;
                        _textInputCom.editable = true;
                        _textInputCom.text = string.Empty;
                        _textInputCom.promptText = string.Empty;
                        _textInputCom.onChanged.Set(this.OnHasInput);

                        IL2Log.LogOnline($"RenderInput-2-{UnityEngine.Input.imeCompositionMode}-{GRoot.inst?.touchable}-{GRoot.inst?.touchTarget?.gameObjectName}-{_textInputCom?.keyboardType}", null);

                        _textInputCom.RequestFocus();

                        // Set replaces earlier handlers, so repeated renders do not submit the
                        // same input twice.
                        _textInputCom.onSubmit.Set(context =>
                        {
                            AfterInput();
                        });

                        UIConfig.inputCaretSize = topSize;
                        this.isWaitingInputIng = true;
                    }
                    else
                    {
                        // Rows that need no input become read-only and lose their handlers.
                        _textInputCom.onClick.Clear();
                        _textInputCom.onChanged.Clear();
                        _textInputCom.editable = false;
                        _textInputCom.text = string.Empty;
                        _textInputCom.promptText = string.Empty;
                        this.isWaitingInputIng = false;
                        IL2Log.LogOnline($"RenderInput-NoNeedInput", null);
                    }
                }
            }
            else
            {
                // OJ mode draws into its own fields instead of the list row.
                if (index == 0)
                {
                    SetOutputTextAndSize(_runOutputInfo[index].txt);
                }
                else
                {
                    _textInputCom = ojInputTextFiled;
                }


            }
        }


        /// <summary>
        /// 控制终端的输入逻辑
        /// </summary>
        protected override void CheckAndShowInputTip(System.Object param)
        {
            // Timer callback. While a run waits for input and no input event was added, a wait of
            // 5 s or more since _lastInputTime opens the terminal (unless the quick input is
            // showing) and shows the tip; more recent input hides it. When waiting ends, the tip
            // is hidden and the callback removes its own timer.
            if (_codeCommonViewController._isRunning && this._codeCommonViewController.isWaitingInput &&
                !this._hasAddInputEvent)
            {
                if (Time.time - _lastInputTime >= 5f)
                {
                    if (_inputTipController.selectedIndex == 0)
                    {
                        if (!this._quickInput.IsShown)
                        {
                            FoldAndUnFoldTerminal(true);
                        }
                        _inputTipController.SetSelectedPage("true");
                        this.resetInputTipPos();
                    }
                }
                else
                {
                    if (_inputTipController.selectedIndex == 1)
                    {
                        this._inputTipController.SetSelectedPage("false");
                    }
                }
            }
            else
            {
                if (_inputTipController.selectedIndex == 1)
                {
                    this._inputTipController.SetSelectedPage("false");
                }
                Timers.inst.Remove(this.CheckAndShowInputTip);
            }
        }

        /// <summary>
        /// 切换全角字符输入提示
        /// </summary>
        /// <param name="isShow"></param>
        public void SwitchFullWidthShowInputTips(bool isShow)
        {
            // The full-width tip uses the same tip component on its "fullWidth" page. Hiding it
            // returns to the desktop page.
            if (isShow)
            {
                _inputTipController.SetSelectedPage("true");
                _inputTipCom.GetController("isMobile").SetSelectedPage("fullWidth");
            }
            else
            {
                _inputTipController.SetSelectedPage("false");
                ResetTerminalTips();
            }
        }

        protected override void resetInputTipPos()
        {
            base.resetInputTipPos();
            // Moves the tip down from where the base class placed it, by its parent's height.
            _inputTipCom.y += _inputTipCom.parent.height;
        }

        /// <summary>
        /// Evaluates funcName("value") in the browser. value is placed between double quotes as
        /// given, so callers pass plain tokens such as true, false or a percentage. A null browser
        /// is logged and skipped. The callback receives the page's result.
        /// </summary>
        public void CallJsCode(EmbeddedBrowser browser, string funcName, string value = "", System.Action<string> callback = null)
        {
            if (browser == null)
            {
                IL2Log.LogOnlineTag("broswer==null " + funcName + " " + value);
            }
            if (browser == null) return;
            browser.EvaluateJavaScript(funcName + "(\"" + value + "\")", (data) =>
            {
                if (callback != null)
                    callback(data);
                IL2Log.LogOnline(funcName + "---" + data);
            }, true);
        }

        /// <summary>
        /// 改变Web大小
        /// </summary>
        /// <param name="actualHeight"></param>
        private void SetWebContentScrollHeight(float webDefaultHeight, float actualHeight)
        {
            // Tells the IDE page how much of its default height stays visible above the terminal
            // or keyboard, and how tall that keyboard is.
            if (this.cppNewCodeViewController.CppNewCodeCommonTerminal == null) return;
            float diff = actualHeight - CppNewCodeCommonTerminal.terminalMinUnfoldHeight;
            float codeEditorWebHeight = this.cppNewCodeViewController.codeEditor.size.y - diff;
            // Example: a height of 312 gives diff 252. With an editor height of 964 and a default
            // of 964, the page receives about 73.86% and a keyboard height of 252.
            float screen = ((codeEditorWebHeight) / (webDefaultHeight)) * 100;
            string target = string.Format("{0}%", screen);

            CallJsCode(this.cppNewCodeViewController.IdeBrowser, $"window.SetWindowHeight", target);
            CallJsCode(this.cppNewCodeViewController.IdeBrowser, $"window.SetKeyboardHeight", diff.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 处理通知
        /// </summary>
        /// <param name="notification"></param>
        public override void HandleNotification(INotification notification)
        {
            // Routes notifications after the base class has handled them: run end, web resizes,
            // screen capture, OJ judge results, retries, quick-input changes, native drags, and
            // error translation or explanation.
            base.HandleNotification(notification);
            var notificationName = notification.Name;
            switch (notificationName)
            {
                // JS run finished: print the run-end marker, except in OJ stage mode or after a JS
                // engine error.
                case "EVT_CODE_JS_EXECUTE_FINISH":
                    {
                        if (!this.cppNewCommonInfo.IsOJScratchMode)
                        {
                            if (!this.cppNewCodeViewController.IsJSEngineError)
                            {
                                SetTerminalRunEnd();
                            }
                        }
                    }
                    break;

                // The visible height is resent only for the IDE web view, but explanation
                // backgrounds are refit after any web resize.
                case "EVT_WEB_SIZE_CHANGE":
                    {
                        WebViewType type = (WebViewType)notification.Body;
                        if (type == WebViewType.Ide)
                        {
                            SetWebContentScrollHeight(CODE_Editor_DesignHeight, this.cppNewCodeViewController.codeTerminal.size.y);
                        }

                        UpdateTerminalTextBgSize(this.cppNewCodeViewController);
                    }
                    break;

                // Drag lines are hidden during a web capture and shown again afterwards, except
                // the terminal's line while the terminal is collapsed.
                case "EVT_WEB_CAPTURE_FINISH":
                    {
                        HideDragLineView();
                    }
                    break;

                case "EVT_WEB_END_CAPTURE_FINISH":
                    {
                        ShowDragLineView();
                        if (Mathf.FloorToInt(this.cppNewCodeViewController.codeTerminal.size.y) <= terminalMinUnfoldHeight + 5)
                        {
                            HideDragLineView(terminalDragViewLine);
                        }
                    }
                    break;

                // Judge completion: a null body, an OjError or a JS2ojError shows failure. Success
                // shows SuccessPartOjScratch or SuccessPartScratch in OJ stage mode, depending on
                // isRun, and Success otherwise.
                case "EVT_CPP_OJ_JUDGE_COMPLETE":
                    {
                        CPPNewErrorInfo cppNewErrorInfo = (notification.Body as CPPNewErrorInfo);
                        if (cppNewErrorInfo == null) this.SetTerminalRunstate(TerminalRunState.Failed, null);
                        if (cppNewErrorInfo != null && cppNewErrorInfo.errorType == PythonErrorType.OjError)
                        {
                            this.SetTerminalRunstate(TerminalRunState.Failed, cppNewErrorInfo);
                        }
                        else if (cppNewErrorInfo != null && cppNewErrorInfo.errorType == PythonErrorType.JS2ojError)
                        {
                            this.SetTerminalRunstate(TerminalRunState.Failed, cppNewErrorInfo);
                        }
                        else if (cppNewErrorInfo != null && cppNewErrorInfo.errorType == PythonErrorType.OjSuccess)
                        {
                            if (this.cppNewCommonInfo.IsOJScratchMode)
                            {
                                var state = cppNewErrorInfo.isRun ? TerminalRunState.SuccessPartOjScratch : TerminalRunState.SuccessPartScratch;
                                this.SetTerminalRunstate(state, cppNewErrorInfo);

                                // 只有OJ运行的情况下才收起
                                if (cppNewErrorInfo.isRun)
                                {
                                    // After an OJ stage run, scratchRuningFoleState sets the
                                    // stage: value 0 gives Min, any other value gives Max.
                                    var stateTran = (int)this.cppNewCommonInfo.scratchRuningFoleState == 0 ? ScratchViewState.Min : ScratchViewState.Max;
                                    FoldAnUnFoldScratchView(stateTran);
                                    this.isScratchFold = this.cppNewCommonInfo.scratchRuningFoleState == ScratchRuningFoleState.RuningShow;
                                }
                            }
                            else
                            {
                                this.SetTerminalRunstate(TerminalRunState.Success, cppNewErrorInfo);
                            }
                        }
                        // A check that was not a run stops the stage run in OJ stage mode.
                        if (cppNewErrorInfo != null && !cppNewErrorInfo.isRun)
                        {
                            if (this.cppNewCommonInfo.IsOJScratchMode)
                            {
                                StopRunOJScratch();
                            }
                        }
                    }
                    break;
                // Retry body true clicks run again; false clicks submit.
                case "EVT_CPP_OJ_RUN_RETRY":
                    {
                        bool isRetry = (bool)notification.Body;
                        if (isRetry)
                        {
                            this.ojRunBtn.onClick.Call();
                        }
                        else
                        {
                            this.commitBtn.onClick.Call();
                        }
                    }
                    break;

                case "EVT_CPP_SCRATCH_RUN_RESULT":
                    {
                        this.StopRunOJScratch();
                    }
                    break;
                case "EVT_PYTHON_QUICK_INPUT_VIEW_SHOW":
                    {
                        CodeCommonQuickInput quickInput = this.cppNewCodeViewController.GetQuickInput();
                        // While the quick input is open, the IDE page's visible height uses the
                        // keyboard height instead of the terminal height.
                        bool isOpen = (int)(QuickInputOpenType)notification.Body != 0;
                        if (quickInput != null) SetWebContentScrollHeight(CODE_Editor_DesignHeight, isOpen ? quickInput.QuickInputHeight : this.cppNewCodeViewController.codeTerminal.size.y);
                    }
                    break;

                // IDE page ready: resend the run-menu mode, the drag lines and the visible height.
                case "CMD_IDE_READY":
                    {
                        this.CallJsCode(this.cppNewCodeViewController.IdeBrowser, $"window.ToggleFloatMenuRunning", this.cppNewCommonInfo.ideType == PythonSoftIdeType.OJ ? "false" : "true");
                        ShowDragLineView();
                        if (Mathf.FloorToInt(this.cppNewCodeViewController.codeTerminal.size.y) <= terminalMinUnfoldHeight + 5)
                        {
                            HideDragLineView(terminalDragViewLine);
                        }

                        SetWebContentScrollHeight(CODE_Editor_DesignHeight, this.cppNewCodeViewController.codeTerminal.size.y);
                    }
                    break;

                // Native drag end. For row drags, the terminal height is the distance from the
                // touch to the screen bottom. With screen height 1080, scale 2 and y 1500, (2160 -
                // 1500) / 2 = 330, which is then clamped to the range 312..540.
                case "EVT_IDE_DRAG_MOBILE_END":
                    {
                        DragData dragData = (DragData)notification.Body;
                        if (dragData.dragType == "row")
                        {
                            var height = (PopupCppNewCodeIDEMediator.FairyGuiScreenHeight * GRoot.contentScaleFactor - dragData.y) / GRoot.contentScaleFactor;
                            if (height >= this.terminalMaxHeight) height = this.terminalMaxHeight;
                            else if (height <= terminalMinHeight) height = terminalMinHeight;
                            TerminalCodeDragEnd(height);
                            if (terminalDragData != null)
                                this.OnSetDragData(terminalDragData.SetData(DragType.row, GetMobileTerminalRect()));
                        }
                        else if (dragData.dragType == "column")
                        {
                            // For column drags, x converted to design units becomes the task
                            // width, and both drag rects are refreshed.
                            var ret = dragData.x / GRoot.contentScaleFactor;
                            TaskIdeAreaDragEnd(ret);

                            if (terminalDragData != null)
                                this.OnSetDragData(terminalDragData.SetData(DragType.row, GetMobileTerminalRect()));
                            if (taskAreaDragData != null)
                                this.OnSetDragData(taskAreaDragData.SetData(DragType.column, GetMobileTaskAreaRect()));
                        }
                    }
                    break;

                // Translation and explanation results arrive as CPPNewErrorInfo bodies; a body of
                // any other type becomes null.
                case "EVT_CPP_ERROR_TRANSLATE":
                    var translateResult = notification.Body as CPPNewErrorInfo;
                    EVT_CPP_ERROR_TRANSLATE(translateResult);
                    break;
                case "EVT_CPP_ERROR_EXPLAIN":
                    var explainResult = notification.Body as CPPNewErrorInfo;
                    EVT_CPP_ERROR_Explain(explainResult);
                    break;

                // Quick input inserted text into the focused OJ input, so its height is measured
                // again.
                case "EVT_PYTHON_QUICK_INPUT_INSERT_CODE":
                    if (isOjInputTextFileFocusIn)
                    {
                        UpdateInputFieldSize(ojInputTextFiled, ojInputTextFiledCom);
                    }
                    break;
            }
        }


        /// <summary>
        /// 之前方案，不鼓励使用
        /// </summary>
        private void UpdateCheckTerminalInput()
        {
        }

        /// <summary>
        /// Focuses the terminal input. If the quick input is showing, it lifts the terminal once,
        /// to the keyboard height plus 312.
        /// </summary>
        public override void RequestInputComFocus()
        {
            _textInputCom.RequestFocus();
            if (_quickInput.IsShown && !this.isTerminalAdjusted)
            {
                this.isTerminalAdjusted = true;
                this.upQuickInputController.selectedIndex = 1;
                AdjuctTerminalInputCodeArea(true, _quickInput.QuickInputHeight, 312f);
            }
        }


        /// <summary>
        /// 检查是否需要还原终端位置
        /// </summary>
        public void CheckNeedAdjustTerminalPos()
        {
            // Undoes the lift once the quick input has closed.
            if (!_quickInput.IsShown && this.isTerminalAdjusted)
            {
                this.isTerminalAdjusted = false;
                this.upQuickInputController.selectedIndex = 0;
                AdjuctTerminalInputCodeArea(false, _quickInput.QuickInputHeight, 0f);
            }
        }

        /// <summary>
        /// 移动光标
        /// </summary>
        /// <param name="deltaX"></param>
        public void MoveTerminalCursorByDelta(float deltaX)
        {
            // Moves the caret one character for every full 10 px of accumulated drag, clamped to
            // 0..text length.
            if (_textInputCom == null) return;
            // 累积量
            _terminalCaretMoveAccumulator += deltaX;
            int steps = (int)(_terminalCaretMoveAccumulator / TERMINAL_CARET_PIXELS_PER_STEP);
            if (steps == 0) return;

            _terminalCaretMoveAccumulator -= steps * TERMINAL_CARET_PIXELS_PER_STEP;

            // 批量移动光标
            int newPos = Mathf.Clamp(_textInputCom.caretPosition + steps, 0, _textInputCom.text.Length);
            _textInputCom.caretPosition = newPos;
            // 不刷新可能导致相应延迟（必选）
            _textInputCom.RequestFocus();
        }

        /// <summary>
        /// 重设光标位置累积量
        /// </summary>
        public void ResetTerminalCaretAccumulator()
        {
            // Clears leftover pixels so a new drag does not start with part of a step from the
            // last one.
            _terminalCaretMoveAccumulator = 0f;
        }

        /// <summary>
        /// 切换编辑区聚焦时，训练场适配
        /// </summary>
        public void OnEditorFocus()
        {
            // 编辑区获取焦点时，重置调整状态
            if (_quickInput.IsShown && this.isTerminalAdjusted)
            {
                // Focusing the editor undoes the terminal lift while the quick input stays open.
                this.isTerminalAdjusted = false;
                this.upQuickInputController.selectedIndex = 0;
                AdjuctTerminalInputCodeArea(false, _quickInput.QuickInputHeight, 0);
            }
        }


        /// <summary>
        /// 终端文字提示控制
        /// </summary>
        public void ResetTerminalTips()
        {
            _inputTipCom.GetController("isMobile").SetSelectedPage("false");
        }

        public void SetTerminalTips(int index)
        {
            // Selects the tip's isMobile page by index.
            _inputTipCom.GetController("isMobile").selectedIndex = index;
        }

        #region 拖拽事件


        private void DragArea()
        {

            // Hot areas stay invisible on mobile (alpha 0) and appear on desktop while hovered.
            var alpha = UnityEngine.Application.isMobilePlatform ? 0f : 1.0f;
            terminalDragMask = _rootView.GetChild("DragMask-Terminal");
            terminalHotArea = this.cppNewCodeViewController.codeTerminal.GetChild("hotArea"); // 可拖动ide的大小
            terminalDragHotArea = _rootView.GetChild("DragHotArea-Terminal").asCom;

            taskIdeDragArea = _rootView.GetChild("DragHotArea");
            // The divider can move from a quarter to half of the screen width, offset by the
            // static view's position.
            taskIdeDragArea.dragBounds = new Rect(this.taskMinWdith + PopupCppNewCodeIDEMediator.StaticViewComponnet.x, taskIdeDragArea.y + PopupCppNewCodeIDEMediator.StaticViewComponnet.y, this.taskMaxWidth - this.taskMinWdith + taskIdeDragArea.size.x / 2 + PopupCppNewCodeIDEMediator.StaticViewComponnet.x, 0);
            dragMask = _rootView.GetChild("DragMask");

            taskIdeDragArea.draggable = true;
            taskIdeDragArea.onRollOver.Add(x =>
            {
                if (isDraging) return;
                taskIdeDragArea.alpha = alpha;
                SetDragCursor(CursorDirection.LeftRight);
            });

            taskIdeDragArea.onRollOut.Add(x =>
            {
                if (isDraging) return;

                if (!isDraging && dragMask.visible)
                    terminalDragMask.visible = false;
                if (!isDraging)
                {
                    SetDragCursor(CursorDirection.None);

                    taskIdeDragArea.alpha = 0;
                }
            });

            // Drag start shows the left-right cursor and a mask that stays visible until
            // TaskIdeAreaDragEnd hides it.
            taskIdeDragArea.onDragStart.Add(x =>
            {
                SetDragCursor(CursorDirection.LeftRight);
                isDraging = true;
                dragMask.visible = true;
            });

            // The divider's x position on release becomes the task area width.
            taskIdeDragArea.onDragEnd.Add(x =>
            {
                isDraging = false;
                taskIdeDragArea.alpha = 0;
                SetDragCursor(CursorDirection.None);
                TaskIdeAreaDragEnd(taskIdeDragArea.x);


            });

            // Move the root-level strip onto the terminal's hot area, in design units relative to
            // the static view.
            var hotAreaParentPos = this.terminalHotArea.LocalToGlobal(Vector2.zero) / GRoot.contentScaleFactor;
            this.terminalDragHotArea.xy = new Vector2(hotAreaParentPos.x - PopupCppNewCodeIDEMediator.StaticViewComponnet.x, hotAreaParentPos.y - PopupCppNewCodeIDEMediator.StaticViewComponnet.y);

            this.terminalDragHotArea.onRollOver.Add(x =>
            {
                if (isDraging) return;

                var currentHotAreaPos = this.terminalHotArea.LocalToGlobal(Vector2.zero) / GRoot.contentScaleFactor;
                this.terminalDragHotArea.xy = new Vector2(currentHotAreaPos.x - PopupCppNewCodeIDEMediator.StaticViewComponnet.x, currentHotAreaPos.y - PopupCppNewCodeIDEMediator.StaticViewComponnet.y);

                // Hover is ignored when the strip lies lower than screen height minus 312, which
                // means the terminal is shorter than its default open height, for example when
                // collapsed.
                float minUnfoldY = PopupCppNewCodeIDEMediator.FairyGuiScreenHeight - terminalMinHeight + PopupCppNewCodeIDEMediator.StaticViewComponnet.y;

                if (this.terminalDragHotArea.y > minUnfoldY + 0.1f)
                {
                    x.StopPropagation();
                    return;
                }

                this.terminalDragHotArea.alpha = alpha;
                SetDragCursor(CursorDirection.TopBottom);
            });

            this.terminalDragHotArea.onRollOut.Add(x =>
            {
                if (isDraging) return;
                if (!isDraging)
                {
                    this.terminalDragHotArea.alpha = 0f;
                    SetDragCursor(CursorDirection.None);
                }
                if (!isDraging)
                    terminalDragMask.visible = false;
            });
            this.terminalDragHotArea.onDragStart.Add(x =>
            {
                // Capture the touch so the drag continues when the pointer leaves the strip.
                x.CaptureTouch();
                SetDragCursor(CursorDirection.TopBottom);
                this.terminalDragHotArea.alpha = alpha;
                isDraging = true;

                if (!terminalDragMask.visible) terminalDragMask.visible = true;
                if (!this.terminalDragHotArea.visible) this.terminalDragHotArea.visible = true;


            });

            this.terminalDragHotArea.onDragEnd.Add(x =>
            {
                // The new height is the distance from the released strip to the screen bottom; a
                // strip released at y 700 on a 1080 screen gives 380. Results of 65 or less are
                // ignored.
                var ret = PopupCppNewCodeIDEMediator.FairyGuiScreenHeight - this.terminalDragHotArea.y + PopupCppNewCodeIDEMediator.StaticViewComponnet.y;

                SetDragCursor(CursorDirection.None);
                if (ret <= terminalMinUnfoldHeight + 5) return;
                TerminalCodeDragEnd(ret);
            });

            // The vertical drag range starts at half the screen height. Its length is the maximum
            // minus 312 plus half the strip height, offset by the static view.
            this.terminalDragHotArea.dragBounds = new Rect(this.terminalDragHotArea.x - PopupCppNewCodeIDEMediator.StaticViewComponnet.x, terminalMaxHeight + PopupCppNewCodeIDEMediator.StaticViewComponnet.y,
                0, terminalMaxHeight - terminalMinHeight + PopupCppNewCodeIDEMediator.StaticViewComponnet.y + Mathf.FloorToInt(this.terminalDragHotArea.size.y / 2f));

            this.terminalDragHotArea.draggable = true;
        }



        private void TaskIdeAreaDragEnd(float taskAreaWidth)
        {
            // Applies a new task width. It resizes the task area, refits the stage to the new
            // width for its state, resizes the mission web view, gives the code area the remaining
            // width, and resizes the IDE web view.
            var codeScratchOffsetWidth = 0f;
            this.cppNewCodeViewController.taskArea.size = new Vector2(taskAreaWidth, this.cppNewCodeViewController.taskArea.size.y);

            var scratchH = this.GetTargetScratchWidth / taskAndScratchScaleFactory;
            var missionWebH = this.cppNewCodeViewController.taskMissionWebView.size.y;

            if (!string.IsNullOrEmpty(this.cppNewCommonInfo.sb3Url))
            {
                // None and Min only rescale scratchContent; the mission view keeps its current
                // height.
                if (this.currentScratchViewState == ScratchViewState.None)
                {
                    var missionWebHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - taskScratchMinViewHeight - taskScratchBottomOffset - cppNewCodeViewController.GoldTaskMissionHeightOffset;
                    var scratchFactoryH = scratchH / taskScratchFoldMaxHeight;
                    missionWebH = Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.y);
                    this.scratchContent.SetScale(scratchFactoryH, scratchFactoryH);                    
                    currentScratchViewState = ScratchViewState.None;
                }
                else if (currentScratchViewState == ScratchViewState.Max)
                {
                    // Max: the stage takes the aspect-ratio height for the new width, and the
                    // mission view takes what is left.
                    var missionWebHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - scratchH - taskScratchBottomOffset - cppNewCodeViewController.GoldTaskMissionHeightOffset;
                    missionWebH = missionWebHeight;
                    this.cppNewCodeViewController.taskScratch.size = new Vector2(GetTargetScratchWidth, scratchH);
                    var scaleFactory = scratchH / taskScratchFoldMaxHeight;
                    this.scratchContent.SetScale(scaleFactory, scaleFactory);
                    currentScratchViewState = ScratchViewState.Max;
                }
                else if (currentScratchViewState == ScratchViewState.Min)
                {
                    var missionWebHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - taskScratchUnFoldMinViewHeight - taskScratchBottomOffset - cppNewCodeViewController.GoldTaskMissionHeightOffset;
                    var scratchFactoryH = scratchH / taskScratchFoldMaxHeight;
                    missionWebH = Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.y);
                    this.scratchContent.SetScale(scratchFactoryH, scratchFactoryH);
                    this.currentScratchViewState = ScratchViewState.Min;
                }



                // The native StageView follows gContentCom, skipping zero sizes.
                if (this.cppNewCodeViewController.gContentCom.width > 0 && this.cppNewCodeViewController.StageView != null)
                    this.cppNewCodeViewController.StageView.Width = this.cppNewCodeViewController.gContentCom.width;
                if (this.cppNewCodeViewController.gContentCom.height > 0 && this.cppNewCodeViewController.StageView != null)
                    this.cppNewCodeViewController.StageView.Height = this.cppNewCodeViewController.gContentCom.height;

                this.cppNewCodeViewController.StageView?.InvalidateRect();
            }
            else
            {
                // Without a stage, a mission height that differs from the full height by more than
                // 0.01 resets the state to None.
                var missionWebHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - cppNewCodeViewController.GoldTaskMissionHeightOffset;
                missionWebH = this.cppNewCodeViewController.taskMissionWebView.size.y;

                if (Mathf.Abs(this.cppNewCodeViewController.taskMissionWebView.size.y - missionWebHeight) > 0.01f)
                {
                    currentScratchViewState = ScratchViewState.None;
                }
            }
            this.cppNewCodeViewController.taskMissionWebView.size = new Vector2(this.cppNewCodeViewController.taskArea.size.x - codeScratchOffsetWidth, missionWebH);

            PythonSoftUtil.ResizeWeb(
                   this.cppNewCodeViewController.CodeCommonMission.missionContentWebBrowser,
                    Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.x - codeScratchOffsetWidth),
                    Mathf.FloorToInt(missionWebH), WebViewType.TaskTarget,
                    $"taskIdeDragArea.onDragEnd-{currentScratchViewState}", true
                    );

            // The code area gets the remaining width: screen width plus the static offset minus
            // the task width.
            var webHeight = PopupCppNewCodeIDEMediator.FairyGuiScreenWidth + PopupCppNewCodeIDEMediator.StaticViewComponnet.x - this.cppNewCodeViewController.taskArea.size.x;

            this.cppNewCodeViewController.codeArea.size = new Vector2(webHeight - codeScratchOffsetWidth, this.cppNewCodeViewController.codeArea.size.y);

            PythonSoftUtil.ResizeWeb(this.cppNewCodeViewController.IdeBrowser,
                Mathf.FloorToInt(this.cppNewCodeViewController.codeArea.size.x - codeScratchOffsetWidth),
                Mathf.FloorToInt(this.cppNewCodeViewController.codeEditor.size.y),
                WebViewType.Ide, $"taskIdeDragArea.onDragEnd-{currentScratchViewState}", true);
            dragMask.visible = false;
            // The terminal strip's drag range is recomputed because the strip may have moved.
            this.terminalDragHotArea.dragBounds = new Rect(this.terminalDragHotArea.x + PopupCppNewCodeIDEMediator.StaticViewComponnet.x, terminalMaxHeight + PopupCppNewCodeIDEMediator.StaticViewComponnet.y,
                0, terminalMaxHeight - terminalMinHeight + PopupCppNewCodeIDEMediator.StaticViewComponnet.y + Mathf.FloorToInt(this.terminalDragHotArea.size.y / 2f));
        }

        private void TerminalCodeDragEnd(float terminalHeight)
        {

            // Applies a new terminal height, floored, and skips changes smaller than 0.01. The
            // editor keeps the height left by a collapsed terminal. The given height becomes
            // lastFoldTerminalHeight, and the drag state ends.
            if (Mathf.Abs(this.cppNewCodeViewController.codeTerminal.size.y - terminalHeight) >= 0.01f)
            {
                this.cppNewCodeViewController.codeTerminal.size =
                new Vector2(this.cppNewCodeViewController.codeTerminal.size.x, Mathf.FloorToInt(terminalHeight));
            }
            var codeEditorHeight = Mathf.FloorToInt(PopupCppNewCodeIDEMediator.FairyGuiScreenHeight - terminalMinUnfoldHeight - this.cppNewCodeViewController.codeTitleBar.size.y + PopupCppNewCodeIDEMediator.StaticViewComponnet.y);
            var width = 1f;
            this.cppNewCodeViewController.codeEditor.size = new Vector2(this.cppNewCodeViewController.codeArea.size.x - width, Mathf.FloorToInt(codeEditorHeight));

            PythonSoftUtil.ResizeWeb(this.cppNewCodeViewController.IdeBrowser,
                Mathf.FloorToInt(this.cppNewCodeViewController.codeEditor.size.x - width),
                codeEditorHeight,
                WebViewType.Ide,
                $"terminalDragHotArea.onDragEnd", false);

            lastFoldTerminalHeight = terminalHeight;
            this.isDraging = false;
            terminalDragMask.visible = false;

            terminalDragHotArea.alpha = 0;
            SetDragCursor(CursorDirection.None);
        }

        #endregion

        #region 底座显示模块
        /// <summary>
        /// Switches the stage to a state and resizes the mission web view to the rest of the task
        /// area. The height change is tweened unless ignoreLastViewState is true. Heights: Min 33,
        /// Max the aspect-ratio height for the current width, None 0.
        /// </summary>
        public void FoldAnUnFoldScratchView(ScratchViewState scratchViewState, bool ignoreLastViewState = false)
        {
            this.currentScratchViewState = scratchViewState;
            // ScratchViewState values are used directly as foldState page indices.
            this._scratchFoldStateController.selectedIndex = (int)scratchViewState; 
            var scratchOtherViewHeight = this.cppNewCodeViewController.taskScratch.size.y;

            // taskScratch
            var toolBarHeight = 0f;
            if (scratchViewState == ScratchViewState.Min)
            {
                scratchOtherViewHeight = taskScratchUnFoldMinViewHeight;
                toolBarHeight = taskScratchBottomOffset; // 判断为全展开时，底座的垂直方向缩放会有效果
                this.isScratchFold = false;
            }
            else if (scratchViewState == ScratchViewState.Max)
            {
                scratchOtherViewHeight = this.GetTargetScratchWidth / taskAndScratchScaleFactory;
                toolBarHeight = taskScratchBottomOffset; // 判断为全展开时，底座的垂直方向缩放会有效果

                var scaleFactory = scratchOtherViewHeight / taskScratchFoldMaxHeight;
                if (Mathf.Abs(this.scratchContent.scaleX - scaleFactory) > 0.01f)
                {
                    this.scratchContent.SetScale(scaleFactory, scaleFactory);
                }
                this.isScratchFold = true;
            }
            else if (scratchViewState == ScratchViewState.None)
            {
                scratchOtherViewHeight = taskScratchMinViewHeight;
                // For None, the offset is removed only when the stage already has zero height.
                // With taskScratchBottomOffset at 0, the result is 0 either way.
                toolBarHeight = this.cppNewCodeViewController.taskScratch.size.y == 0f ? -taskScratchBottomOffset : 0f; // 判断为全收起的情况才需要调整移除编辑区域和titlebar之间的Bottom
                this.isScratchFold = true;
            }

            // The content becomes visible again for every state except None.
            if (scratchContent.alpha == 0 && scratchViewState != ScratchViewState.None)
            {
                scratchContent.alpha = 1f;
            }

            // taskScratch is hidden outright only for None when there is no animation.
            if(scratchViewState == ScratchViewState.None)
            {
                if (ignoreLastViewState)
                {
                    this.cppNewCodeViewController.taskScratch.alpha = 0f;
                }
            }
            else
            {
                this.cppNewCodeViewController.taskScratch.alpha = 1f;
            }

            if (!ignoreLastViewState)
            {
                GTween.Kill(this.cppNewCodeViewController.taskScratch);
                GTween.To(this.cppNewCodeViewController.taskScratch.size.y, scratchOtherViewHeight, foldTweenDuration)
                    .SetTarget(this.cppNewCodeViewController.taskScratch)
                    .SetEase(EaseType.QuadInOut)
                    .OnUpdate(tween =>
                    {
                        this.cppNewCodeViewController.taskScratch.size = new Vector2(this.GetTargetScratchWidth, tween.value.x);
                    })
                    .OnComplete(() =>
                    {
                        // 舞台区折叠处理
                        if (scratchViewState == ScratchViewState.Min || scratchViewState == ScratchViewState.None)
                        {
                            // After a collapse the content is hidden, and the native StageView is
                            // shrunk to 0.01 instead of 0.
                            this.scratchContent.alpha = 0f;
                        }

                        if (this.cppNewCodeViewController.StageView != null)
                        {
                            if (this.cppNewCodeViewController.gContentCom.width > 0)
                                this.cppNewCodeViewController.StageView.Width = this.scratchContent.alpha == 0f ? 0.01f : this.cppNewCodeViewController.gContentCom.width;
                            if (this.cppNewCodeViewController.gContentCom.height > 0)
                                this.cppNewCodeViewController.StageView.Height = this.scratchContent.alpha == 0f ? 0.01f : this.cppNewCodeViewController.gContentCom.height;
                            this.cppNewCodeViewController.StageView.InvalidateRect();
                        }
                    });
            }
            else
            {
                this.cppNewCodeViewController.taskScratch.size = new Vector2(this.GetTargetScratchWidth, scratchOtherViewHeight);


                // 舞台区折叠处理
                if (scratchViewState == ScratchViewState.Min || scratchViewState == ScratchViewState.None)
                {
                    this.scratchContent.alpha = 0f;
                }

                if (this.cppNewCodeViewController.StageView != null)
                {
                    if (this.cppNewCodeViewController.gContentCom.width > 0)
                        this.cppNewCodeViewController.StageView.Width = this.scratchContent.alpha == 0f ? 0.01f : this.cppNewCodeViewController.gContentCom.width;
                    if (this.cppNewCodeViewController.gContentCom.height > 0)
                        this.cppNewCodeViewController.StageView.Height = this.scratchContent.alpha == 0f ? 0.01f : this.cppNewCodeViewController.gContentCom.height;
                    this.cppNewCodeViewController.StageView.InvalidateRect();
                }
            }

            // The mission height uses the target stage height, not the tweening one, so the web
            // view is resized once, up front.
            var missionWebHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - scratchOtherViewHeight - toolBarHeight - cppNewCodeViewController.GoldTaskMissionHeightOffset;
            PythonSoftUtil.ResizeWeb(
                   this.cppNewCodeViewController.CodeCommonMission.missionContentWebBrowser,
                    Mathf.FloorToInt(this.cppNewCodeViewController.taskArea.size.x - this.cppNewCodeViewController.taskVarView.size.x),
                    Mathf.FloorToInt(missionWebHeight), WebViewType.TaskTarget,
                    $"FoldAnUnFoldScratchView-{currentScratchViewState}", false
                    );
        }

        /// <summary>
        /// 折叠终端打印
        /// </summary>
        public override void FoldAndUnFoldTerminal(bool fold)
        {
            // true opens the terminal to the saved height, or 312 if none is saved, and clears the
            // saved height; false collapses it to 60. The editor height is always computed for a
            // collapsed terminal, so opening the terminal does not shrink the editor here.
            var terminalHeight = fold ? terminalMinHeight : terminalMinUnfoldHeight;
            if (fold)
            {
                if (lastFoldTerminalHeight != 0)
                {
                    terminalHeight = lastFoldTerminalHeight;
                    lastFoldTerminalHeight = 0;
                }
            }
            else
            {
                terminalHeight = terminalMinUnfoldHeight;
            }

            this.cppNewCodeViewController.codeTerminal.size =
            new Vector2(this.cppNewCodeViewController.codeTerminal.size.x, terminalHeight);

            var codeEditorHeight = Mathf.FloorToInt(this.cppNewCodeViewController.codeArea.size.y - terminalMinUnfoldHeight - this.cppNewCodeViewController.codeTitleBar.size.y);
            this.cppNewCodeViewController.codeEditor.size = new Vector2(this.cppNewCodeViewController.codeEditor.size.x, codeEditorHeight);

            PythonSoftUtil.ResizeWeb(this.cppNewCodeViewController.IdeBrowser,
                Mathf.FloorToInt(this.cppNewCodeViewController.codeEditor.size.x), codeEditorHeight,
                WebViewType.Ide, $"FoldAndUnFoldTerminal-{currentScratchViewState}", false
                );



            // Re-align the root drag strip after the size change. The strip is visible only while
            // the terminal is open.
            Vector2 hotAreaParentPos = this.terminalHotArea.LocalToGlobal(Vector2.zero) / GRoot.contentScaleFactor;
            this.terminalDragHotArea.xy = new Vector2(hotAreaParentPos.x - PopupCppNewCodeIDEMediator.StaticViewComponnet.x
                , hotAreaParentPos.y - PopupCppNewCodeIDEMediator.StaticViewComponnet.y);

            terminalDragMask.visible = false;

            this.terminalDragHotArea.alpha = 0f;
            this.terminalDragHotArea.visible = fold;

            // Page 1 means open.
            this._terminalFoldStateController.selectedIndex = fold ? 1 : 0;

            if (terminalDragData != null)
                this.OnSetDragData(terminalDragData.SetData(DragType.row, GetMobileTerminalRect()));

            if (fold)
            {
                ShowDragLineView(terminalDragViewLine);
            }
            else
            {
                HideDragLineView(terminalDragViewLine);

                if (this._inputTipController.selectedIndex == 1)
                {
                    this.resetLastInputTime();
                }
            }
        }

        /// <summary>
        /// 调整ojInputTextFiled打印区域大小与输入区域大小适配
        /// </summary>
        /// <param name="isShow">展示设备输入键盘</param>
        /// <param name="keyboardHeight">键盘高度(收缩的占位底边)</param>
        /// <param name="offsetHeight">底部额外偏移的距离(以免键盘的上部特别接近)</param>
        public void AdjuctTerminalInputCodeArea(bool isShow, float keyboardHeight, float offsetHeight)
        {
            // Show: saves the terminal height, grows the terminal to keyboard plus offset, and
            // shrinks the OJ fields and the list to fit above the keyboard. Example: keyboard 400,
            // offset 312 and head bar 50 give a terminal of 712 and content of 712 - 400 - 50 - 20
            // = 242. Hide: restores the terminal and content sizes.
            try
            {
                if (isShow)
                {
                    var terminalCurrentHeight = keyboardHeight + offsetHeight;
                    // 保存现场
                    customHeight = this.cppNewCodeViewController.codeTerminal.size.y;

                    TerminalCodeDragEnd(terminalCurrentHeight);

                    // OJ编程
                    ojInputTextFiledCom.size = new Vector2(ojInputTextFiledCom.size.x, terminalCurrentHeight - keyboardHeight - _headBarButton.height - heightOffset);
                    ojOutputTextFiledCom.size = new Vector2(ojOutputTextFiledCom.size.x, terminalCurrentHeight - keyboardHeight - _headBarButton.height - heightOffset);
                    // 编程终端
                    _terminalOutputList.size = new Vector2(_terminalOutputList.size.x, terminalCurrentHeight - keyboardHeight - _headBarButton.height - heightOffset);
                    // Marks the custom height so a head-bar click only closes the quick input.
                    isCustomTerminalHeight = true;

                    // The saved height is also what the next open restores.
                    lastFoldTerminalHeight = customHeight;
                    _terminalOutputList.scrollPane.ScrollBottom();
                    // The CC continue button sits 15 units below the list.
                    ccDebugContinue.y = _terminalOutputList.height + 15;
                    IL2Log.LogOnline($"RenderInput-AdjuctTerminalInputCodeArea-{isShow}-{_terminalOutputList.size}-{keyboardHeight}-{offsetHeight}");
                }
                else
                {
                    // If the quick input is still showing, size to its height; otherwise restore
                    // the saved height and then clear it. A value of 0 skips the terminal resize.
                    var keyboardHeightSafeValue = this._quickInput.IsShown ? keyboardHeight : customHeight;

                    isCustomTerminalHeight = false;
                    if (keyboardHeightSafeValue != 0)
                    {
                        TerminalCodeDragEnd(keyboardHeightSafeValue);
                        if (!this._quickInput.IsShown)
                            customHeight = 0f;
                    }

                    // OJ编程
                    ojInputTextFiledCom.size = ojInputTextFiledComTemp.size;
                    // The content areas take the sizes of their invisible layout copies.
                    ojOutputTextFiledCom.size = ojOutputTextFiledComTemp.size;
                    // 编程终端
                    _terminalOutputList.size = _terminalOutputListTemp.size;
                    ccDebugContinue.y = _terminalOutputList.height + 15;

                    IL2Log.LogOnline($"RenderInput-AdjuctTerminalInputCodeArea-{isShow}-{_terminalOutputList.size}-{keyboardHeight}-{offsetHeight}");
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-AdjuctTerminalInputCodeArea");
            }
        }
        #endregion

        #region 任务区、代码区与终端的布局重置及适配

        /// <summary>
        /// 包含mission区、code区与终端的布局、拖动线也属于
        /// 将舞台区收起，终端收起，代码区拉伸正常
        /// </summary>
        public void ResetMissionViewAndCodeSize(DragType lockDragTye = DragType.column, bool foldTerminal = true)
        {
            // Returns every area to the design layout. The task and code areas each get half the
            // screen, the terminal collapses when foldTerminal is set, the stage is sized for its
            // state, the mission and imitation views are resized, and the dividers go back to
            // their start positions.
            LockDrag(lockDragTye);
            if (_quickInput.IsShown) _quickInput.CloseQuickInputView(true);

            // The task area also covers the static view's offset, while the code area width covers
            // only half the screen.
            this.cppNewCodeViewController.taskArea.size = new Vector2(TaskArea_Desgin_Width + PopupCppNewCodeIDEMediator.StaticViewComponnet.x, TaskArea_Desgin_Height + PopupCppNewCodeIDEMediator.StaticViewComponnet.y);
            this.cppNewCodeViewController.codeArea.size = new Vector2(TaskArea_Desgin_Width, TaskArea_Desgin_Height + PopupCppNewCodeIDEMediator.StaticViewComponnet.y);
            if (foldTerminal)
            {
                FoldAndUnFoldTerminal(false);
            }
            float terminalHeight = this.cppNewCodeViewController.codeTerminal.size.y;
            var codeEditorHeight = Mathf.FloorToInt(this.cppNewCodeViewController.codeArea.size.y - terminalMinUnfoldHeight - this.cppNewCodeViewController.codeTitleBar.size.y);

            this.cppNewCodeViewController.codeEditor.size = new Vector2(CodeEditor_Design_Width, codeEditorHeight);
            PythonSoftUtil.ResizeWeb(this.cppNewCodeViewController.IdeBrowser, Mathf.FloorToInt(CodeEditor_Design_Width), codeEditorHeight, WebViewType.Ide, $"ResetTerminalAndTaskSize-1-{currentScratchViewState}", true);

            // 配置了舞台时，需要动态显示舞台
            if (!string.IsNullOrEmpty(this.cppNewCommonInfo.sb3Url) && this.cppNewCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url)
            {
                // Stage height per state: Min 33, None 0, otherwise the aspect-ratio height.
                var actualTaskScratcheHeightMinize = this.currentScratchViewState == ScratchViewState.Min ? taskScratchUnFoldMinViewHeight : this.GetTargetScratchWidth / taskAndScratchScaleFactory; // 33 收起  745 展开
                if (this.currentScratchViewState == ScratchViewState.None) actualTaskScratcheHeightMinize = 0f;

                this.cppNewCodeViewController.taskScratch.size = new Vector2(GetTargetScratchWidth, actualTaskScratcheHeightMinize);
                this.cppNewCodeViewController.taskScratch.visible = true;
                var actualMissionWebdefaultHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - this.cppNewCodeViewController.taskScratch.size.y - taskScratchBottomOffset - cppNewCodeViewController.GoldTaskMissionHeightOffset;

                // The imitation view is resized only when its size differs from the design size by
                // more than 0.01.
                if (this.cppNewCodeViewController.CppNewCodeCommonMission.isShowImitationIng)
                {
                    var imitationHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y;
                    if (Mathf.Abs(this.cppNewCodeViewController.taskImitationWebView.size.x - Imitation_Design_Width) > 0.01f || Mathf.Abs(this.cppNewCodeViewController.taskImitationWebView.size.y - imitationHeight) > 0.01f)
                    {
                        this.cppNewCodeViewController.taskImitationWebView.size = new Vector2(Imitation_Design_Width, Mathf.FloorToInt(imitationHeight));

                        PythonSoftUtil.ResizeWeb(this.cppNewCodeViewController.CppNewCodeCommonMission.imitationContentWebBrowser, Mathf.FloorToInt(Imitation_Design_Width), Mathf.FloorToInt(imitationHeight), WebViewType.TaskTarget, $"ResetTerminalAndTaskSize-ShowImitation-{currentScratchViewState}", true);
                    }
                }

                this.cppNewCodeViewController.taskMissionWebView.size = new Vector2(TaskMission_Design_Width + PopupCppNewCodeIDEMediator.StaticViewComponnet.x - this.cppNewCodeViewController.taskVarView.size.x, this.cppNewCodeViewController.taskMissionWebView.size.y);


                PythonSoftUtil.ResizeWeb(
                this.cppNewCodeViewController.CodeCommonMission.missionContentWebBrowser,
                Mathf.FloorToInt(TaskMission_Design_Width + PopupCppNewCodeIDEMediator.StaticViewComponnet.x - this.cppNewCodeViewController.taskVarView.size.x),
                Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.y), WebViewType.TaskTarget,
                $"ResetTerminalAndTaskSize-{currentScratchViewState}", true
                );
            }
            else
            {
                // Without a stage, the foldState page is 0 and taskScratch is hidden with zero
                // height.
                this._scratchFoldStateController.selectedIndex = 0;
                this.cppNewCodeViewController.taskScratch.size = new Vector2(GetTargetScratchWidth, 0f);
                this.cppNewCodeViewController.taskScratch.visible = false;        // 没有实际配置的话，默认不显示
                var actualMissionWebdefaultHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - cppNewCodeViewController.GoldTaskMissionHeightOffset;

                if (this.cppNewCodeViewController.CppNewCodeCommonMission.isShowImitationIng)
                {
                    var imitationHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y;
                    if (Mathf.Abs(this.cppNewCodeViewController.taskImitationWebView.size.x - Imitation_Design_Width) > 0.01f || Mathf.Abs(this.cppNewCodeViewController.taskImitationWebView.size.y - imitationHeight) > 0.01f)
                    {
                        this.cppNewCodeViewController.taskImitationWebView.size = new Vector2(Imitation_Design_Width, Mathf.FloorToInt(imitationHeight));

                        PythonSoftUtil.ResizeWeb(this.cppNewCodeViewController.CppNewCodeCommonMission.imitationContentWebBrowser, Mathf.FloorToInt(Imitation_Design_Width), Mathf.FloorToInt(imitationHeight), WebViewType.TaskTarget, $"ResetTerminalAndTaskSize-ShowImitation{currentScratchViewState}", true);
                    }
                }

                this.cppNewCodeViewController.taskMissionWebView.size = new Vector2(Imitation_Design_Width - this.cppNewCodeViewController.taskVarView.size.x, this.cppNewCodeViewController.taskMissionWebView.size.y);

                PythonSoftUtil.ResizeWeb(
                    this.cppNewCodeViewController.CodeCommonMission.missionContentWebBrowser,
                    Mathf.FloorToInt(Imitation_Design_Width - this.cppNewCodeViewController.taskVarView.size.x),
                    Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.y), WebViewType.TaskTarget,
                    $"ResetTerminalAndTaskSize-NoSB3-1-{currentScratchViewState}", true
                    );
            }
            // codeterminal 的终端参考点 由于在试图中边框值缺失，导致撑开后的这个值是实际值的2倍，或1.5倍，所以需要重定义_terminalDragHotArea的坐标点
            var hotAreaParentPos = this.terminalHotArea.LocalToGlobal(Vector2.zero) / GRoot.contentScaleFactor;
            this.terminalDragHotArea.xy = new Vector2(hotAreaParentPos.x + PopupCppNewCodeIDEMediator.StaticViewComponnet.x
                , hotAreaParentPos.y + PopupCppNewCodeIDEMediator.StaticViewComponnet.y);

            // scratchContent always gets the Max scale for the current width, whatever the state.
            var scratchFoldOneViewHeight = this.GetTargetScratchWidth / taskAndScratchScaleFactory;
            var scaleFactory = scratchFoldOneViewHeight / taskScratchFoldMaxHeight;
            this.scratchContent.SetScale(scaleFactory, scaleFactory);

            // The divider returns to half the screen width.
            taskIdeDragArea.xy = new Vector2(TaskIdeAragArea_StartPos.x + PopupCppNewCodeIDEMediator.StaticViewComponnet.x, PopupCppNewCodeIDEMediator.StaticViewComponnet.height * 0.5f);
            this.terminalDragHotArea.dragBounds = new Rect(this.terminalDragHotArea.x - PopupCppNewCodeIDEMediator.StaticViewComponnet.x, terminalMaxHeight + PopupCppNewCodeIDEMediator.StaticViewComponnet.y,
            0, terminalMaxHeight - terminalMinHeight + PopupCppNewCodeIDEMediator.StaticViewComponnet.y + Mathf.FloorToInt(this.terminalDragHotArea.size.y / 2f));

            this.terminalDragHotArea.draggable = true;

            // 由于任务区是动态的，所以需要在位置移动后直接进行添加及调整
            if (taskAreaDragData != null)
                this.OnSetDragData(taskAreaDragData.SetData(DragType.column, GetMobileTaskAreaRect()));

            // A collapsed terminal gets a drag rect with near-zero height.
            if (foldTerminal)
            {
                if (terminalDragData != null)
                    this.OnSetDragData(terminalDragData.SetData(DragType.row, GetMobileTerminalRectZero()));
            }
            else
            {
                if (terminalDragData != null)
                    this.OnSetDragData(terminalDragData.SetData(DragType.row, GetMobileTerminalRect()));
            }
        }



        /// <summary>
        /// 显示/隐藏浮动终端(搜题模块的弹窗)时的适配-舞台区占位1/3(以互相分割视线)
        /// </summary>
        /// <param name="offsetHeight"></param>
        /// <param name="isSHow"></param>
        public void AdjustTaskArea(float offsetHeight, bool isSHow)
        {
            // When a floating panel is shown, the mission view loses offsetHeight only if the
            // result is not taller than its current height. When the panel is hidden, the heights
            // are recomputed from the stage state.
            if (isSHow)                                                                      // 设置任务目标区域偏移值
            {
                var taskMissionHeight = this.cppNewCodeViewController.taskMissionWebView.size.y;
                var actualMissionHeight = this.cppNewCodeViewController.taskArea.size.y - offsetHeight - this.cppNewCodeViewController.taskTitleBar.size.y - cppNewCodeViewController.GoldTaskMissionHeightOffset;

                if (actualMissionHeight <= taskMissionHeight)
                {
                    PythonSoftUtil.ResizeWeb(
                    this.cppNewCodeViewController.CodeCommonMission.missionContentWebBrowser,
                     Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.x),
                     Mathf.FloorToInt(actualMissionHeight), WebViewType.TaskTarget,
                     $"AdjustTaskArea-Show-{currentScratchViewState}", false
                    );
                }

                if (this.cppNewCodeViewController.CppNewCodeCommonMission.isShowImitationIng)
                {
                    // The imitation view also loses offsetHeight but gains 60.
                    var actualImitationHeight = this.cppNewCodeViewController.taskArea.size.y - offsetHeight - this.cppNewCodeViewController.taskTitleBar.size.y + imitationDravilixKeyboardBottomOffset;

                    PythonSoftUtil.ResizeWeb(
                       this.cppNewCodeViewController.CppNewCodeCommonMission.imitationContentWebBrowser,
                        Mathf.FloorToInt(this.cppNewCodeViewController.taskImitationWebView.size.x),
                        Mathf.FloorToInt(actualImitationHeight), WebViewType.TaskTarget,
                        $"AdjustTaskArea-Show-{currentScratchViewState}", false
                        );
                }

                // 由于任务区是动态的，所以需要在位置移动后直接进行添加及调整
                if (taskAreaDragData != null)
                    this.OnSetDragData(taskAreaDragData.SetData(DragType.column, GetMobileTaskAreaRectAZero()));
            }
            else
            {
                // On hide, Max refits the stage and the mission view to the width, None keeps the
                // mission height, and Min uses the task area minus 33.
                var scratchOtherViewHeight = this.GetTargetScratchWidth / taskAndScratchScaleFactory;
                var actualMissionHeight = this.cppNewCodeViewController.taskMissionWebView.size.y;
                if (!string.IsNullOrEmpty(this.cppNewCommonInfo.sb3Url) && this.cppNewCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url)
                {
                    if (this.currentScratchViewState == ScratchViewState.None)
                    {
                        actualMissionHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - taskScratchMinViewHeight - taskScratchBottomOffset - cppNewCodeViewController.GoldTaskMissionHeightOffset;
                        var scratchFactoryH = scratchOtherViewHeight / taskScratchFoldMaxHeight;
                        actualMissionHeight = Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.y);
                        this.scratchContent.SetScale(scratchFactoryH, scratchFactoryH);
                        currentScratchViewState = ScratchViewState.None;
                    }
                    else if (currentScratchViewState == ScratchViewState.Max)
                    {
                        actualMissionHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - scratchOtherViewHeight - taskScratchBottomOffset - cppNewCodeViewController.GoldTaskMissionHeightOffset;
                        this.cppNewCodeViewController.taskScratch.size = new Vector2(GetTargetScratchWidth, Mathf.FloorToInt(scratchOtherViewHeight));
                        this.cppNewCodeViewController.taskMissionWebView.size = new Vector2(this.cppNewCodeViewController.taskMissionWebView.size.x, Mathf.FloorToInt(actualMissionHeight));
                        currentScratchViewState = ScratchViewState.Max;
                    }
                    else if (currentScratchViewState == ScratchViewState.Min)
                    {
                        actualMissionHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - taskScratchUnFoldMinViewHeight - taskScratchBottomOffset - cppNewCodeViewController.GoldTaskMissionHeightOffset;
                    }
                }
                else
                {
                    actualMissionHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y - cppNewCodeViewController.GoldTaskMissionHeightOffset;
                }
                PythonSoftUtil.ResizeWeb(
                this.cppNewCodeViewController.CodeCommonMission.missionContentWebBrowser,
                Mathf.FloorToInt(this.cppNewCodeViewController.taskMissionWebView.size.x),
                Mathf.FloorToInt(actualMissionHeight), WebViewType.TaskTarget,
                $"AdjustTaskArea-Hide-{currentScratchViewState}", false
                );

                if (this.cppNewCodeViewController.CppNewCodeCommonMission.isShowImitationIng)
                {
                    var imitationHeight = this.cppNewCodeViewController.taskArea.size.y - this.cppNewCodeViewController.taskTitleBar.size.y;

                    if (this.cppNewCodeViewController.CppNewCodeCommonMission.isShowImitationIng)
                    {
                        PythonSoftUtil.ResizeWeb(
                                    this.cppNewCodeViewController.CppNewCodeCommonMission.imitationContentWebBrowser,
                                    Mathf.FloorToInt(this.cppNewCodeViewController.taskImitationWebView.size.x),
                                    Mathf.FloorToInt(imitationHeight), WebViewType.TaskTarget,
                                    $"AdjustTaskArea-Show-{currentScratchViewState}", false
                                );
                    }
                }
                else
                {
                    // 由于任务区是动态的，所以需要在位置移动后直接进行添加及调整
                    if (taskAreaDragData != null)
                        this.OnSetDragData(taskAreaDragData.SetData(DragType.column, GetMobileTaskAreaRect()));
                }
            }
        }

        /// <summary>
        /// 显示-/隐藏浮动终端(搜题模块的弹窗)-时的适配-Mission区占位1/3(以互相分割视线)
        /// </summary>
        public void AdjustCodeArea(float offsetHeight, bool isSHow)
        {
            // Show shrinks the editor to the collapsed-terminal height if that is smaller. Hide
            // restores a saved custom terminal height, or else refits the editor and shows the
            // terminal drag line when the terminal is open.
            if (isSHow)
            {
                var currCodeEditorHeight = this.cppNewCodeViewController.codeEditor.size.y;

                var actualCodeEditorHeight = this.cppNewCodeViewController.codeArea.size.y - terminalMinUnfoldHeight - this.cppNewCodeViewController.codeTitleBar.size.y;

                if (actualCodeEditorHeight <= currCodeEditorHeight)
                {
                    this.cppNewCodeViewController.codeEditor.size = new Vector2(this.cppNewCodeViewController.codeEditor.size.x, Mathf.FloorToInt(actualCodeEditorHeight));

                    PythonSoftUtil.ResizeWeb(
                          this.cppNewCodeViewController.IdeBrowser,
                           Mathf.FloorToInt(this.cppNewCodeViewController.codeEditor.size.x),
                           Mathf.FloorToInt(actualCodeEditorHeight),
                           WebViewType.Ide, $"AdjustCodeArea-Show", false
                        );
                }

                if (terminalDragData != null)
                    this.OnSetDragData(terminalDragData.SetData(DragType.row, GetMobileTerminalRectZero()));
            }
            else
            {
                if (customHeight != 0)
                {
                    this.TerminalCodeDragEnd(customHeight);
                    customHeight = 0;
                }
                else
                {
                    var actualCodeEditorHeight = this.cppNewCodeViewController.codeArea.size.y - this.cppNewCodeViewController.codeTitleBar.size.y - terminalMinUnfoldHeight;
                    this.cppNewCodeViewController.codeEditor.size = new Vector2(this.cppNewCodeViewController.codeEditor.size.x, Mathf.FloorToInt(actualCodeEditorHeight));
                    PythonSoftUtil.ResizeWeb(this.cppNewCodeViewController.IdeBrowser, Mathf.FloorToInt(this.cppNewCodeViewController.codeEditor.size.x), Mathf.FloorToInt(actualCodeEditorHeight), WebViewType.Ide, $"AdjustCodeArea-Hide", false);

                    if (terminalDragData != null)
                        this.OnSetDragData(terminalDragData.SetData(DragType.row, GetMobileTerminalRect()));

                    // 布局可能会导致标尺不显示
                    if (Mathf.FloorToInt(this.cppNewCodeViewController.codeTerminal.size.y) > terminalMinUnfoldHeight + 5)
                    {
                        // Shown only when floor(height) > 65, that is, when the terminal is open.
                        ShowDragLineView(terminalDragViewLine); // 展示分割线
                    }
                }
            }
        }

        /// <summary>
        /// Hides the task divider and disables its input together.
        /// </summary>
        public void SetTaskIdeDragAreaEnable(bool enable)
        {
            taskIdeDragArea.touchable = enable;
            taskIdeDragArea.visible = enable;
        }
        #endregion

        #region 适配移动端ojConsole的底座高度需要

        private void OnCreate_Mobile()
        {

        }

        private void OnRegister_Mobile()
        {
            lockDragType = DragType.None;
        }

        private void OnSetDragData(DragData data)
        {

        }

        public void LockDrag(DragType dragType)
        {
            lockDragType = dragType;
        }

        /// <summary>
        /// 直接关闭所有拖拽线
        /// </summary>
        public void HideDragLineView()
        {
        }


        /// <summary>
        /// 展示所有拖拽线
        /// </summary>
        public void ShowDragLineView()
        {
        }

        public void ShowDragLineView(NativeViewDragLine dragLine)
        {
        }

        public void HideDragLineView(NativeViewDragLine dragLine)
        {
        }

        private void OnRemove_Mobile()
        {
            lockDragType = DragType.None;
        }

        /// <summary>
        /// Screen-pixel rect along the terminal's top edge, with the terminal anchored at the
        /// bottom right. With a 1920x1080 screen, a 960x312 terminal and scale 2: x 1920, y 1536,
        /// width 1920, height 20 (OJ_CARET_Y_PIXELS_PER_LINE).
        /// </summary>
        private Rect GetMobileTerminalRect()
        {
            float screenX = (PopupCppNewCodeIDEMediator.FairyGuiScreenWidth - this.cppNewCodeViewController.codeTerminal.size.x) * GRoot.contentScaleFactor;
            float screenY = (PopupCppNewCodeIDEMediator.FairyGuiScreenHeight - this.cppNewCodeViewController.codeTerminal.size.y) * GRoot.contentScaleFactor;
            float screenWidth = this.cppNewCodeViewController.codeTerminal.size.x * GRoot.contentScaleFactor;
            return new Rect(screenX, screenY, screenWidth, OJ_CARET_Y_PIXELS_PER_LINE);
        }

        /// <summary>
        /// The same rect with a height of 0.001.
        /// </summary>
        private Rect GetMobileTerminalRectZero()
        {
            float screenX = (PopupCppNewCodeIDEMediator.FairyGuiScreenWidth - this.cppNewCodeViewController.codeTerminal.size.x) * GRoot.contentScaleFactor;
            float screenY = (PopupCppNewCodeIDEMediator.FairyGuiScreenHeight - this.cppNewCodeViewController.codeTerminal.size.y) * GRoot.contentScaleFactor;
            float screenWidth = this.cppNewCodeViewController.codeTerminal.size.x * GRoot.contentScaleFactor;
            return new Rect(screenX, screenY, screenWidth, 0.001f);
        }

        /// <summary>
        /// Vertical strip 20 pixels wide, starting 10 pixels left of the task area's right edge and
        /// spanning the full screen height.
        /// </summary>
        private Rect GetMobileTaskAreaRect()
        {
            float screenX = (this.cppNewCodeViewController.taskArea.x + this.cppNewCodeViewController.taskArea.size.x) * GRoot.contentScaleFactor;
            float screenY = 0;
            return new Rect(screenX - 10f, screenY, OJ_CARET_Y_PIXELS_PER_LINE, PopupCppNewCodeIDEMediator.FairyGuiScreenHeight * GRoot.contentScaleFactor);
        }

        /// <summary>
        /// Same origin, with a size of 0.001 by 0.001.
        /// </summary>
        private Rect GetMobileTaskAreaRectAZero()
        {
            float screenX = (this.cppNewCodeViewController.taskArea.x + this.cppNewCodeViewController.taskArea.size.x) * GRoot.contentScaleFactor;
            float screenY = 0;
            return new Rect(screenX - 10f, screenY, 0.001f, 0.001f);
        }
        #endregion

        #region  OJ新增的需求&&&CCDebug适配

        private void SetTextSilently(GTextField textField, string value)
        {
            _ignoreValueChange = true;             // 开启静默模式
            textField.text = value;                // 修改文本
            _ignoreValueChange = false;            // 关闭静默模式
        }

        protected virtual void OnCreate_OJ()
        {
            // Looks up the OJ UI and wires the input, output and run-button events once. The
            // narrow layout is used when the terminal is at most 760 wide.
            layout = this.cppNewCodeViewController.codeTerminal.GetController("layout");
            // Example: width 700 gives pages 3 and 2 with the _Mini components; width 960 gives
            // pages 1 and 0.
            deviceLayoutIndex = this.cppNewCodeViewController.codeTerminal.width <= 760 ? 3 : 1;
            defaultNoneLayoutIndex = deviceLayoutIndex == 3 ? 2 : 0;
            layout.selectedIndex = defaultNoneLayoutIndex; // 2
            if (deviceLayoutIndex == 3)
            {
                ojOutputTextFiledCom = this.cppNewCodeViewController.codeTerminal.GetChild("oj_output_Mini").asCom;
                ojOutputTextFiledComTemp = this.cppNewCodeViewController.codeTerminal.GetChild("oj_output_Mini_layout").asCom;
                ojOutputTextFiledComTemp.alpha = 0;
                ojOutputTextFiledComTemp.touchable = false;
            }
            else if (deviceLayoutIndex == 1)
            {
                ojOutputTextFiledCom = this.cppNewCodeViewController.codeTerminal.GetChild("oj_output").asCom;
                ojOutputTextFiledComTemp = this.cppNewCodeViewController.codeTerminal.GetChild("oj_output_layout").asCom;
                ojOutputTextFiledComTemp.alpha = 0;
                ojOutputTextFiledComTemp.touchable = false;
            }

            runStateCom = this.cppNewCodeViewController.codeTerminal.GetChild("runStateCom").asCom;
            ojInputTextFiledCom = this.cppNewCodeViewController.codeTerminal.GetChild("oj_input").asCom;
            ojInputTextFiledComTemp = this.cppNewCodeViewController.codeTerminal.GetChild("oj_input_layout").asCom;
            ojInputTextFiledComTemp.alpha = 0f;
            ojInputTextFiledComTemp.touchable = false;

            ojInputTextFiled = ojInputTextFiledCom.GetChild("title").asTextInput;
            // Every text change re-measures the field. Only user edits are checked for full-width
            // characters; silent writes skip the check.
            ojInputTextFiled.onChanged.Add((EventContext x) =>
            {
                UpdateInputFieldSize(ojInputTextFiled, ojInputTextFiledCom);
                if (_ignoreValueChange) return;
                string last_fkd = FULL_WIDTH_KEY;
                if (this._appProxy != null && this._appProxy.GetLearningUnit() != null)
                {
                    last_fkd = this._appProxy.GetLearningUnit().unitId.ToString() + FULL_WIDTH_KEY;
                }
                int fullWidthCount = 0;
                if (IL2CppUtility.ContainsFullWidthChar(ojInputTextFiled.text, last_fkd, ref fullWidthCount))
                {
                    this.courseProxy?.LearningProxy?.TrackIdeStageCommonWithParams("coding_dramenix_cpp_fwchar_detected", new Dictionary<string, object>()
                    {
                       { "detect_count" , ++fullWidthDispearCount }
                    });
                    // With fewer than three full-width characters and no "_succ" key, the field is
                    // unfocused and the controller offers conversion. Otherwise the text is
                    // converted in place without triggering this handler again.
                    if (fullWidthCount < 3 && PlayerPrefs.HasKey(last_fkd + "_succ") == false)
                    {
                        Stage.inst.focus = null;
                        CppNewCommonController controller = this.cppNewCodeViewController.codeCommonController as CppNewCommonController;
                        if (controller != null)
                        {
                            controller.ShowTerminalFullWidth(last_fkd, _textInputCom);
                        }
                    }
                    else
                    {
                        SetTextSilently(ojInputTextFiled, IL2CppUtility.ToHalfWidth(ojInputTextFiled.text, true));              // 用静默模式赋值
                    }
                }
            });
            ojInputTextFiled.onRollOut.Add(() => isOJInputfieldMouseRollOut = true);
            ojInputTextFiled.onRollOver.Add(() => isOJInputfieldMouseRollOut = false);

            // Focus widens the caret to 5 and sends quick-input keys to the OJ field. Losing focus
            // restores the saved caret size.
            ojInputTextFiled.onFocusIn.Add(() =>
            {
                UIConfig.inputCaretSize = 5;
                this.isOjInputTextFileFocusIn = true;
                this._quickInput.KeyboardInputAreaType = InputAreaType.OJ;
                this.isOjInputTextFileFocusOut = false;
            });
            ojInputTextFiled.onFocusOut.Add(() =>
            {
                UIConfig.inputCaretSize = this.defaulrCartSize;
                this.isOjInputTextFileFocusOut = true;
                this.isOjInputTextFileFocusIn = false;
            });

            ojOutputTextFiled = ojOutputTextFiledCom.GetChild("title").asRichTextField;
            ojOutputTextFiled.onRollOut.Add(() => isOJInputfieldMouseRollOut = true);
            ojOutputTextFiled.onRollOver.Add(() => isOJInputfieldMouseRollOut = false);
            ojOutputTextFiledOptimized = new OptimizedTextField(ojOutputTextFiledCom, ojOutputTextFiled, null, true);
            commitBtn = this.cppNewCodeViewController.codeTitleBar.GetChild("CommitBtn").asButton;
            commitStyleController = this.cppNewCodeViewController.codeTitleBar.GetController("commitStyle");
            commitStyleController.selectedIndex = 0;
            commitStyleGrayController = commitBtn.GetController("isGray");
            commitStyleGrayController.selectedIndex = 0;
            ojRunBtn = this.cppNewCodeViewController.codeTerminal.GetChild("ojRunCode").asButton;
            ojRunBtn2 = this.cppNewCodeViewController.codeTerminal.GetChild("ojRunCode2").asButton;
            ojRunStateController = ojRunBtn.GetController("isRuning");
            ojRunStateController2 = ojRunBtn2.GetController("isRuning");
            upQuickInputController = this.cppNewCodeViewController.codeTerminal.GetController("upQuickInput");
            ojCompileLoader3D = this.cppNewCodeViewController.codeTerminal.GetChild("ojLoadSpine").asLoader3D;
            // Both run buttons share OnOjClickRunCode.
            ojRunBtn.onClick.Set(this.OnOjClickRunCode);
            ojRunBtn2.onClick.Set(this.OnOjClickRunCode);

            // Clicking the input blurs the IDE editor so keystrokes go to the field.
            ojInputTextFiled.onClick.Add((x) =>
            {
                ojInputTextFiled.RequestFocus();
                this._codeCommonViewController.CallJsCode("EditorBlur", string.Empty, true);
                _codeCommonViewController.SetIdeFocused(false);
            });

            // The run state drives the layout: idle (0) and running (1) show the idle page, and
            // other states show results only in OJ sessions. States 1 and 6 show the run buttons
            // as running.
            _terminalRunStateController.onChanged.Add(x =>
            {
                if (_terminalRunStateController.selectedIndex == 0 || _terminalRunStateController.selectedIndex == 1)
                {// 编译中,未运行
                    layout.selectedIndex = defaultNoneLayoutIndex;
                }
                else
                {
                    if (this.cppNewCommonInfo.ideType == PythonSoftIdeType.OJ)
                    {
                        layout.selectedIndex = deviceLayoutIndex;
                    }
                    else
                    {
                        layout.selectedIndex = defaultNoneLayoutIndex;
                    }
                }

                if (_terminalRunStateController.selectedIndex == 1 || _terminalRunStateController.selectedIndex == 6)
                {
                    ojRunStateController.selectedIndex = 1;
                }
                else
                {
                    ojRunStateController.selectedIndex = 0;
                }
                ojRunStateController2.selectedIndex = ojRunStateController.selectedIndex;
            });

            // On narrow terminals, the timing texts come from the _Mini variants.
            var lastName = this.cppNewCodeViewController.codeTerminal.width <= 760 ? "_Mini" : "";
            useTimeTxt = this.cppNewCodeViewController.codeTerminal.GetChild("useTimeTxt" + lastName).asTextField;
            useMemoryTxt = this.cppNewCodeViewController.codeTerminal.GetChild("useMemoryTxt" + lastName).asTextField;
        }

        /// <summary>
        /// Run button: toggles between starting and stopping. Starting clears the console, shows
        /// Wait, runs the answer, then runs the user's code; in OJ stage mode a success also runs
        /// the stage with both outputs. Stopping ends the stage run.
        /// </summary>
        public async void OnOjClickRunCode()
        {
            // Ignored while a run is in progress, while the syntax check has not finished under
            // the new loading, or while the stage is still loading.
            if (this.cppNewCommonInfo.isOJRuning) return;

            if (!cppNewCodeViewController.isSyntaxCheckReady && GlobalDefine.IsUseNewLoading)
            {
                VeryFacade.Instance.ShowHint("语法判定中....");
                return;
            }

            if (!string.IsNullOrEmpty(this.cppNewCommonInfo.sb3Url))
            {
                if (!cppNewCodeViewController.scratchIdeIsReady)
                {
                    VeryFacade.Instance.ShowHint("等待舞台区加载完成....");
                    return;
                }
            }

            // Reset the print throttling and the JS error flag for this run.
            this.printRefreshCount = 0f;
            this.actualRefreshCount = 0f;
            cppNewCodeViewController.IsJSEngineError = false;


            cppNewCodeViewController.runClickTimes++;
            VeryFacade.Instance.SendNotification("CLOSE_IM_VIEW");

            this._quickInput.CloseQuickInputView(true);

            if (cppNewCodeViewController.codeCommonController != null)
            {
                CppNewCommonController cppNewCommonController = cppNewCodeViewController.codeCommonController as CppNewCommonController;
                cppNewCommonController?.TableToStemPage();// 进入题目
            }
            FoldAndUnFoldTerminal(true);

            // 收起CC的模仿界面
            HideCodeImitation();

            // XOR with 1 flips between 0 and 1; page 1 now means start.
            ojRunStateController.selectedIndex ^= 1;
            this.ojRunStateController2.selectedIndex = ojRunStateController.selectedIndex;
            if (ojRunStateController.selectedIndex == 1)
            {
                this.cppNewCommonInfo.isOJScratchRuning = true;
                ClearConsole();
                cppNewCodeViewController.SetTerminalRunState(TerminalRunState.Wait, null, false, false);


                // The answer output is awaited first, so the callback can compare it with the
                // user's output.
                var answer = await cppNewCodeViewController.RunOJAnswer(false);
                await cppNewCodeViewController.RunOJCode(async (success) =>
                {
                    if (this.cppNewCommonInfo.IsOJScratchMode && this.cppNewCommonInfo.isOJScratchRuning && cppNewCodeViewController.CodeCommonErrorInfo != null && cppNewCodeViewController.CodeCommonErrorInfo.errorType == PythonErrorType.OjSuccess)
                    {
                        cppNewCodeViewController.Window_RunScratchProject();
                        await ConvertOJOutputToScratch(cppNewCodeViewController.CPPNewErrorInfo.userOut, answer != null ? answer.userOut : null);

                        // If the stage run was stopped while the outputs were being sent, finish
                        // stopping it.
                        if (!this.cppNewCommonInfo.isOJScratchRuning)
                        {
                            StopRunOJScratch();
                        }
                    }
                    else
                    {
                        StopRunOJScratch();
                    }
                }, false);
            }
            else
            {
                if (this.cppNewCommonInfo.IsOJScratchMode)
                    StopRunOJScratch();
            }
        }

        protected virtual void OnRegister_OJ()
        {
            // Subscribes OnUpdate and the run output for this session, and chooses the submit
            // handler for OJ, homework, or CC with submitPass.
            AppModule.onUpdate += this.OnUpdate;
            cppNewCommonInfo.cppCodeTestRunOutputDeal.OnOutput += OnOJRunOutput;

            if (_codeComminInfo.ideType == PythonSoftIdeType.OJ)
            {
                commitBtn.onClick.Set(async x =>
                {
                    if (!cppNewCodeViewController.CheckIdeIsReady(true)) return;
                    // If nothing has run yet, an OJ submit first shows a message box and runs the
                    // code instead.
                    if (cppNewCodeViewController.runClickTimes <= 0 || (!cppNewCommonInfo.IsExistStudyReport && cppNewCodeViewController.runClickTimes <= 0 && cppNewCommonInfo.beforeCommitForceRun))
                    {
                        await UIModule.MsgBox("提示", "运行一下看看项目效果吧~", MsgBoxType.OneBtn, "立即运行");
                        CodeCommonQuickInput.AddPythonQuickInputSensor("coding_dramenix_runCodeTip_show");
                        this.ojRunBtn.onClick.Call();
                        return;
                    }
                    if (cppNewCodeViewController.CodeCommonErrorInfo != null && cppNewCodeViewController.CodeCommonErrorInfo.isClickNextIng) return;
                    // Clicks within 3.5 s of the last handled one are ignored.
                    if (Time.time - lastOjClickTime > clickInternal)
                    {
                        lastOjClickTime = Time.time;
                        if (this.cppNewCommonInfo.isOJRuning) return;
                        printRefreshCount = 0f;
                        actualRefreshCount = 0f;
                        FoldAndUnFoldTerminal(true);
                        await cppNewCodeViewController.ClickOjSubmit();
                        CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_ojsubmit");
                    }
                });

            }
            else if (_codeComminInfo.isHomework)
            {
                commitBtn.onClick.Set(async x =>
                {
                    if (!cppNewCodeViewController.CheckIdeIsReady(true)) return;
                    // Homework forces a run first when nothing has run yet and one of these holds:
                    // a result page needs a successful run, a study report exists, or a run is
                    // required before commit.
                    if ((!string.IsNullOrEmpty(this.cppNewCommonInfo.runResultShowUrl) && cppNewCodeViewController.RunSuccessTimes == 0)
                        || (cppNewCommonInfo.IsExistStudyReport && cppNewCodeViewController.runClickTimes <= 0)
                        || (cppNewCommonInfo.beforeCommitForceRun && cppNewCodeViewController.runClickTimes <= 0))
                    {
                        await UIModule.MsgBox("提示", "运行一下看看项目效果吧~", MsgBoxType.OneBtn, "立即运行");
                        CodeCommonQuickInput.AddPythonQuickInputSensor("coding_dramenix_runCodeTip_show");
                        CppNewCodeViewController newCode = cppNewCodeViewController;
                        CppNewHardwareViewController newHard = newCode as CppNewHardwareViewController;
                        // A hardware controller gets its counters set to 1, so the next submit is
                        // not forced to run again.
                        if (newHard != null)
                        {
                            newHard.runClickTimes = 1;
                            cppNewCodeViewController.RunSuccessTimes = 1;
                        }

                        FoldScratchView();
                        FoldAndUnFoldTerminal(true);
                        cppNewCodeViewController.RunCode("homework");
                        return;
                    }
                    if (cppNewCodeViewController.CodeCommonErrorInfo != null && cppNewCodeViewController.CodeCommonErrorInfo.isClickNextIng) return;
                    if (Time.time - lastOjClickTime > clickInternal)
                    {
                        lastOjClickTime = Time.time;
                        if (this.cppNewCommonInfo.isOJRuning) return;
                        printRefreshCount = 0f;
                        actualRefreshCount = 0f;
                        FoldScratchView();
                        FoldAndUnFoldTerminal(true);
                        await cppNewCodeViewController.ClickOjSubmit();
                    }
                });
            }
            else if (cppNewCommonInfo.submitPass && cppNewCommonInfo.ptoSUseCCMode)  // 提交通过关且CC模式开启
            {
                commitBtn.onClick.Set(async x =>
                {
                    if (Time.time - lastOjClickTime > clickInternal)
                    {
                        var properties = new Dictionary<string, object>();

                        // A grey submit button only tracks the click as inactive.
                        if (this.commitStyleGrayController.selectedIndex == 1)
                        {
                            properties["buttonstate"] = "inactive";
                            _quickInput.AddPythonQuickInputSensor("learning_class_cpp_submitclick", properties);
                            return;
                        }

                        properties["buttonstate"] = "active";
                        _quickInput.AddPythonQuickInputSensor("learning_class_cpp_submitclick", properties);

                        var anim = commitBtn.GetTransition("t0");
                        anim?.Stop();

                        lastOjClickTime = Time.time;
                        await cppNewCodeViewController.ClickOjSubmit();

                    }

                });
            }

            // Resets timing, input and run state for the new session. The compile spine loads
            // once, for OJ only.
            useTimeTxt.text = "用时：0ms";
            useMemoryTxt.text = "内存：0kb";

            ojInputTextFiled.text = "";
            ojInputTextFiled.promptText = INPUT_PROPMT_CONTENT;
            ojRunStateController.selectedIndex = 0;
            ojRunStateController2.selectedIndex = ojRunStateController.selectedIndex;
            upQuickInputController.selectedIndex = 0;
            if (_codeComminInfo.ideType == PythonSoftIdeType.OJ)
            {
                if (_ojCompileSpineLoader == null)
                {
                    _ojCompileSpineLoader = global::VeryFS.Framework.Utility.UISpineLoader.LoadSpine(ojCompileLoader3D, "prefab/eff_cpp_oj_compile.prefab", 1f, null, true, false);
                }
            }
            // Shows the output prompt.
            SetOutputTextAndSize(OUTPUT_PROPMT_CONTENT);
        }

        private void OnRemove_OJ()
        {
            // 清空历史记录
            this.isOjInputTextFileFocusOut = false;
            // Clears the focus flags.
            this.isOjInputTextFileFocusIn = false;
            fullWidthDispearCount = 0;
            // Stops any stage run and unsubscribes, mirroring OnRegister_OJ.
            StopRunOJScratch();
            AppModule.onUpdate -= this.OnUpdate;
            cppNewCommonInfo.cppCodeTestRunOutputDeal.OnOutput -= OnOJRunOutput;

            if (_ojCompileSpineLoader != null)
            {
                _ojCompileSpineLoader.Dispose();
                _ojCompileSpineLoader = null;
            }

            // Clears the input and shrinks the field back.
            ojInputTextFiled.text = string.Empty; // 置空
            UpdateInputFieldSize(ojInputTextFiled, ojInputTextFiledCom);
        }

        /// <summary>
        /// 定时更新打印类容的刷新频率以及滚动条的控制
        /// </summary>
        void OnUpdate()
        {
            //鼠标滚轮滚动，上下移动受限区域
            if (this._codeComminInfo.ideType == PythonSoftIdeType.OJ)
            {
                // Runs every frame. In OJ sessions the mouse wheel scrolls the focused OJ field,
                // unless the pointer is outside it.
                float value = Input.GetAxis("Mouse ScrollWheel");
                if (value != 0)
                {
                    if (isOJInputfieldMouseRollOut)
                        return;
                    OnMouseWheel(value);
                }
            }

            // Throttled redraw: one step every 0.3 s while prints are ahead of redraws. For
            // example, five quick prints take about 1.5 s of redraws to catch up, unless the run
            // stops and both counters reset.
            if (printRefreshCount > actualRefreshCount)
            {
                if (Time.time - _terminalLastRefreshTime > TERMINAL_PRINT_INTERNAL)
                {
                    actualRefreshCount++;
                    _terminalLastRefreshTime = Time.time;
                    RefreshTerminal();
                    if (cppNewCommonInfo != null)
                    {
                        // Compile and judge errors scroll to the top, unless an error info exists
                        // whose IsScrollToTop is false. Other output scrolls to the bottom.
                        if (cppNewCommonInfo.cppCodeRunInfo.CodeMessageType == CppCodeMessageType.CompileError
                            || cppNewCommonInfo.cppCodeRunInfo.CodeMessageType == CppCodeMessageType.OJError)
                        {
                            if (_cppNewErrorInfo != null)
                            {
                                if (_cppNewErrorInfo.IsScrollToTop)
                                {
                                    ojOutputTextFiledCom.scrollPane?.ScrollTop();
                                }
                            }
                            else
                            {
                                ojOutputTextFiledCom.scrollPane?.ScrollTop();
                            }
                        }
                        else
                        {
                            if (this.cppNewCommonInfo.ideType == PythonSoftIdeType.OJ)
                            {
                                ojOutputTextFiledCom.scrollPane?.ScrollBottom();
                            }
                            else
                            {
                                _terminalOutputList.scrollPane?.ScrollBottom();
                            }
                        }
                    }

                    if (!this.cppNewCodeViewController._isRunning)
                    {
                        printRefreshCount = 0f;
                        actualRefreshCount = 0f;
                    }
                }
            }
            UpdateCheckTerminalInput();
        }

        void OnMouseWheel(float wheelValue)
        {
            // Scrolls the focused OJ input or output by 300 units per wheel unit. It does nothing
            // until a field has been measured once, because that measurement creates
            // tempOJInputfieldSizeCaluculate.
            if (this.tempOJInputfieldSizeCaluculate != null)
            {
                if (ojInputTextFiled.focused) mouseWhellCom = ojInputTextFiledCom;
                else if (ojOutputTextFiled.focused) mouseWhellCom = ojOutputTextFiledCom;
                else mouseWhellCom = null;
                if (mouseWhellCom == null) return;
                if (mouseWhellCom.scrollPane != null)
                {
                    mouseWhellCom.scrollPane.posY -= (wheelValue * 300f);
                }
            }
        }

        public override string GetTerminalInputValue()
        {
            if (ojInputTextFiled != null)
            {

                return ojInputTextFiled.text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Puts a sample into the OJ input. It writes directly when the field is empty, after
        /// confirmation (button 1) when askOverrider is true, and otherwise overwrites. Then it
        /// opens the terminal and resizes the field.
        /// </summary>
        public override async void ImportSample(string destTxt, bool askOverrider = true)
        {
            var content = "确认覆盖当前用例吗";
            if (string.IsNullOrEmpty(ojInputTextFiled.text))
            {
                if (!string.IsNullOrEmpty(destTxt))
                {
                    ojInputTextFiled.text = destTxt;
                }
                else
                {
                    ojInputTextFiled.text = "";
                }
            }
            else
            {
                if (askOverrider)
                {
                    int ret = await UIModule.MsgBox("提示", content, MsgBoxType.TwoBtns, "default");
                    if (ret == 1)
                    {
                        if (!string.IsNullOrEmpty(destTxt))
                        {
                            ojInputTextFiled.text = destTxt;
                        }
                    }
                }
                else
                {
                    destTxt = string.IsNullOrEmpty(destTxt) ? "" : destTxt;
                    ojInputTextFiled.text = destTxt;
                }
            }
            FoldAndUnFoldTerminal(true);
            UpdateInputFieldSize(ojInputTextFiled, ojInputTextFiledCom);
            CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_ojaddcase", "caseid", cppNewCodeViewController?.CppNewCodeCommonMission?.importSampleIndex);
        }

        public void SetCommitBtnStyle(int i)
        {
            commitStyleController.selectedIndex = i;
        }

        public void SetCommitBtnGray(bool b)
        {
            commitStyleGrayController.selectedIndex = b ? 1 : 0;
        }


        /// <summary>Shows the output lines of a judged run (not of a check) in the terminal.</summary>
        private void OnOJRunOutput(string[] lines, bool isRun)
        {
            if (isRun)
            {
                PrintDataToTerminal(lines);
            }
        }

        private void SetTerminalOjCompileData(CPPNewErrorInfo cppNewErrorInfo)
        {

            // Time is shown in lower case and memory as given; missing values show as 0ms and 0.
            useTimeTxt.text = "用时：" + (string.IsNullOrEmpty(cppNewErrorInfo.timeCost) ? "0ms" : cppNewErrorInfo.timeCost.ToLower());
            var cost = string.IsNullOrEmpty(cppNewErrorInfo.memoryCost) ? "0" : cppNewErrorInfo.memoryCost;
            useMemoryTxt.text = "内存：" + cost;

        }

        /// <summary>
        /// Fits a text field in its scroll container. Text no taller than the container fills it
        /// and scrolls to the top. Taller text grows the field to that height and scrolls to the
        /// end, or to the top when the text is empty.
        /// </summary>
        public void UpdateInputFieldSize(GTextField gTextInput, GComponent com)
        {
            if (gTextInput == null) return;
            if (com == null) return;
            string text = gTextInput.text;
            float height = CalculateTextFieldHeight(gTextInput, text);
            if (height <= com.size.y)
            {
                gTextInput.SetSize(com.size.x, com.size.y);
                com.scrollPane.SetPercY(0, false);
            }
            else
            {
                gTextInput.SetSize(gTextInput.size.x, height > com.size.y ? height : com.size.y);
                com.scrollPane.SetPercY(string.IsNullOrEmpty(gTextInput.text) ? 0 : 1, true);
            }
        }

        /// <summary>
        /// Measures text height with one hidden GTextField that copies the size, font, line spacing
        /// and width, and auto-sizes its height.
        /// </summary>
        private float CalculateTextFieldHeight(GTextField inputTextField, string text)
        {
            if (this.tempOJInputfieldSizeCaluculate == null) this.tempOJInputfieldSizeCaluculate = new GTextField();

            this.tempOJInputfieldSizeCaluculate.text = text;
            this.tempOJInputfieldSizeCaluculate.textFormat.size = inputTextField.textFormat.size;
            this.tempOJInputfieldSizeCaluculate.textFormat.font = inputTextField.textFormat.font;
            this.tempOJInputfieldSizeCaluculate.textFormat.lineSpacing = inputTextField.textFormat.lineSpacing;
            this.tempOJInputfieldSizeCaluculate.width = inputTextField.width;
            this.tempOJInputfieldSizeCaluculate.autoSize = AutoSizeType.Height;

            return this.tempOJInputfieldSizeCaluculate.height;
        }

        // OJ新增
        private void SetOutputTextAndSize(string content)
        {
            // Writes the content unless it is empty before the first run, so the output prompt
            // stays. Then it resizes the field, refreshes the explanation header, and scrolls
            // compile or judge errors to the top.
            if (this.cppNewCodeViewController.runClickTimes != 0 || !string.IsNullOrEmpty(content))
            {
                ojOutputTextFiled.UBBEnabled = true;
                if (ojOutputTextFiledOptimized == null)
                {
                    ojOutputTextFiledOptimized = new OptimizedTextField(ojOutputTextFiledCom, ojOutputTextFiled, null, true);
                }
                ojOutputTextFiledOptimized.SetText(content);
            }
            UpdateInputFieldSize(ojOutputTextFiled, ojOutputTextFiledCom);

            SetErrorExplainTextHead(_cppNewErrorInfo, ojOutputTextFiledCom, cppNewCodeViewController);
            if (cppNewCommonInfo != null)
            {
                if (cppNewCommonInfo.cppCodeRunInfo.CodeMessageType == CppCodeMessageType.CompileError
                    || cppNewCommonInfo.cppCodeRunInfo.CodeMessageType == CppCodeMessageType.OJError)
                {
                    ojOutputTextFiledCom?.scrollPane?.ScrollTop();
                    return;
                }
            }
        }

        /// <summary>
        /// OJ version of RequestInputComFocus.
        /// </summary>
        public override void RequestOJFocus()
        {
            ojInputTextFiled.RequestFocus();
            if (_quickInput.IsShown && !this.isTerminalAdjusted)
            {
                this.isTerminalAdjusted = true;
                this.upQuickInputController.selectedIndex = 1;
                AdjuctTerminalInputCodeArea(true, _quickInput.QuickInputHeight, 312f);
            }
        }

        /// <summary>
        /// 插入快捷输入内容，支持文本输入框的位置插入
        /// 只有funName=ExecCommand的时候才插入特殊字符
        /// </summary>
        /// <param name="code"></param>
        /// <param name="funName"></param>
        /// <param name="inputField"></param>
        /// <param name="enterClose"></param>
        public bool DiyInsertToInputField(string code, string funName, GTextInput inputField, bool enterClose = false)
        {
            // Inserts quick-input text at the caret or over a selection. With funName ExecCommand,
            // code "1" is a space, "2" a newline (or closes the keyboard when enterClose is true),
            // "3" a backspace, "4" four spaces. Returns false only for a null field.
            bool isCloseWindow = false;
            if (inputField == null) return false;
            // 新增选区替换逻辑
            if (inputField.inputTextField.selectionEndIndex > inputField.inputTextField.selectionBeginIndex)
            {
                if (funName != "ExecCommand")
                {
                    inputField.ReplaceSelection(code);
                }
                else
                {
                    switch (code)
                    {
                        case "1":
                            inputField.ReplaceSelection(" ");
                            break;
                        case "2":
                            {
                                if (!enterClose) { inputField.ReplaceSelection("\n"); }
                                else isCloseWindow = true;
                            }
                            break;
                        case "3":
                            inputField.ReplaceSelection("");
                            break;
                        case "4":
                            inputField.ReplaceSelection("    ");
                            break;
                        default:
                            inputField.ReplaceSelection(code);
                            break;
                    }
                }
            }
            else
            {
                // 获取当前光标位置
                int cursorPos = inputField.caretPosition;

                // 拆分文本为两部分：当前光标前和光标后
                string prefix = inputField.text.Substring(0, cursorPos);
                string suffix = inputField.text.Substring(cursorPos);

                if (funName != "ExecCommand")
                {
                    inputField.text = prefix + code + suffix;
                    inputField.caretPosition = cursorPos + code.Length;
                }
                else
                {
                    switch (code)
                    {
                        case "1":
                            // 插入空格并移动光标
                            inputField.text = prefix + " " + suffix;
                            inputField.caretPosition = cursorPos + 1;
                            break;
                        case "2":
                            {
                                if (!enterClose)
                                {
                                    inputField.text = prefix + "\n" + suffix; // 文字输入窗口插入换行符
                                    inputField.caretPosition = cursorPos + 1;
                                }
                                else isCloseWindow = true;
                            }
                            break;
                        case "3":
                            // Backspace example: "abc" with the caret at 2 becomes "ac" with the
                            // caret at 1. At caret 0 nothing changes.
                            if (prefix.Length > 0)
                            {
                                inputField.text = prefix.Substring(0, prefix.Length - 1) + suffix;
                                inputField.caretPosition = cursorPos - 1;
                            }
                            break;
                        case "4":
                            inputField.text = prefix + "    " + suffix;
                            inputField.caretPosition = cursorPos + 4;
                            break;
                        default:
                            inputField.text = prefix + code + suffix;
                            inputField.caretPosition = cursorPos + code.Length;
                            break;
                    }
                }
            }
            // Closing also clears stage focus; otherwise focus returns to the field.
            if (isCloseWindow)
            {
                _quickInput.CloseQuickInputView(true);
                Stage.inst.SetFocus(null);
            }
            else inputField.RequestFocus();
            return true;
        }

        public bool DiyInsertOJ(string code, string funName)
        {
            return DiyInsertToInputField(code, funName, ojInputTextFiled);
        }

        /// <summary>
        /// 光标移动,x轴和y轴
        /// </summary>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        public void MoveOJCursorByDelta(float deltaX, float deltaY)
        {
            // Moves the OJ caret one character per 10 px of horizontal drag and one line per 20 px
            // of vertical drag.
            if (ojInputTextFiled == null) return;

            // 更新X轴移动量
            _ojCaretMoveAccumulator += deltaX;
            int horizontalSteps = (int)(_ojCaretMoveAccumulator / OJ_CARET_PIXELS_PER_STEP);
            if (horizontalSteps != 0)
            {
                _ojCaretMoveAccumulator -= horizontalSteps * OJ_CARET_PIXELS_PER_STEP;
                // 修正根据字符数移动
                ojInputTextFiled.caretPosition = Mathf.Clamp(
                    ojInputTextFiled.caretPosition + horizontalSteps,
                    0,
                    ojInputTextFiled.text.Length
                );
            }

            // 2. 更新Y轴移动量
            _ojCaretMoveYAccumulator += deltaY;
            int verticalSteps = (int)(_ojCaretMoveYAccumulator / OJ_CARET_Y_PIXELS_PER_LINE);
            if (verticalSteps != 0)
            {
                _ojCaretMoveYAccumulator -= verticalSteps * OJ_CARET_Y_PIXELS_PER_LINE;
                MoveOJCaretVertical(verticalSteps);
            }
            // 刷新焦点
            ojInputTextFiled.RequestFocus();
        }

        private void MoveOJCaretVertical(int lineSteps)
        {
            string text = ojInputTextFiled.text;
            int currentPos = ojInputTextFiled.caretPosition;

            // 计算当前行号和列偏移
            string[] lines = text.Split('\n');
            int currentLine = 0;
            int charCount = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                int lineLength = lines[i].Length + 1; // +1 是换行符
                // A caret past all the lines counts as being on the last line.
                if (currentPos < charCount + lineLength || i == lines.Length - 1)
                {
                    currentLine = i;
                    break;
                }
                charCount += lineLength;
            }

            int columnOffset = currentPos - charCount;
            // The target line is clamped to the text's lines.
            int targetLine = Mathf.Clamp(currentLine + lineSteps, 0, lines.Length - 1);

            // 避免目标行不变时调整位置和UI
            if (targetLine == currentLine) return;

            // 传送位置到目标行
            int newPos = 0;
            for (int i = 0; i < targetLine; i++)
                newPos += lines[i].Length + 1;

            // The column is clamped, so moving from a long line to a shorter one lands at its end:
            // column 3 moving into "ab" ends at position 2.
            ojInputTextFiled.caretPosition = Mathf.Clamp(
                newPos + columnOffset,
                newPos,
                newPos + lines[targetLine].Length
            );

            // 若文本过大,强制滚动到光标位置
            ScrollOJToCaretLine(targetLine, lines.Length);
        }

        /// <summary>
        /// 强制滚动到光标位置
        /// </summary>
        public void ScrollToOJCaret()
        {
            if (ojInputTextFiled == null) return;

            string[] lines = ojInputTextFiled.text.Split('\n');
            int currentPos = ojInputTextFiled.caretPosition;

            int currentLine = 0, charCount = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                int lineLength = lines[i].Length + 1;
                if (currentPos < charCount + lineLength || i == lines.Length - 1)
                {
                    currentLine = i;
                    break;
                }
                charCount += lineLength;
            }

            ScrollOJToCaretLine(currentLine, lines.Length);
        }

        /// <summary>
        /// 滚到指定行(文本过多时)
        /// </summary>
        private void ScrollOJToCaretLine(int line, int totalLines)
        {
            if (totalLines <= 1) return;

            float percY = (float)line / (totalLines - 1);
            ojInputTextFiledCom.scrollPane?.SetPercY(percY, false);
        }

        /// <summary>
        /// 重置输入的X轴和Y轴偏移值
        /// </summary>
        public void ResetOJCaretAccumulator()
        {
            this._ojCaretMoveAccumulator = 0f;
            this._ojCaretMoveYAccumulator = 0f;
        }

        /// <summary>
        /// Joins lines into a single stage-variable value. _splitChar[0] is also the pattern
        /// character passed when translation text is rewritten.
        /// </summary>
        private readonly string _splitChar = "§";
        /// <summary>
        /// Names of the stage variables that receive the OJ input, the outputs and the judge
        /// result.
        /// </summary>
        private readonly string _userInputVaraiableName = "*OJ-输入信息";
        private readonly string _userOutputResultVaraiableName = "*OJ-执行结果";
        private readonly string _answerOutputResultVariableName = "*OJ-答案执行结果";
        private readonly string _matchResult = "*OJ-Judge";

        /// <summary>
        /// 将OJ中的打印赋值给Scratch中的userInput和userOutput
        /// </summary>
        /// <returns></returns>
        async VeryFS.Utilities.Async.FSTask ConvertOJOutputToScratch(string ojOutputContent, string ojAnswerOutput)
        {
            //使用TerminalInputVaule
            var input = GetTerminalInputValue();
            // Sends the OJ input and outputs to stage variables. Each text's lines are joined with
            // _splitChar, so "a\nb" becomes "a§b"; outputs go through ProcessParts first. 100 ms
            // waits come before the input is set, after it, and at the end.
            if (!string.IsNullOrEmpty(input))
            {
                var lines = Regex.Split(input, @"\r\n|\n");
                input = string.Join(_splitChar, lines);
                input = IL2CppUtility.ToHalfWidth(input, true);
            }

            var userOutputContent = string.IsNullOrEmpty(ojOutputContent) ? "" : ojOutputContent;
            if (!string.IsNullOrEmpty(ojOutputContent))
            {
                var lines = Regex.Split(ojOutputContent, @"\r\n|\n");
                lines = this.ProcessParts(lines);
                userOutputContent = string.Join(_splitChar, lines);
            }
            var answerOutputContent = string.IsNullOrEmpty(ojAnswerOutput) ? "" : ojAnswerOutput;
            if (!string.IsNullOrEmpty(answerOutputContent))
            {
                var lines = Regex.Split(answerOutputContent, @"\r\n|\n");
                lines = this.ProcessParts(lines);
                answerOutputContent = string.Join(_splitChar, lines);
            }

            await VeryFS.Utilities.Async.FSTask.Delay(100);
            this.cppNewCodeViewController.Window_SetVariable(this._userInputVaraiableName, input);
            await VeryFS.Utilities.Async.FSTask.Delay(100);
            // Creative stages also get the answer and a judge flag: "1" when the processed strings
            // match exactly, otherwise "0".
            if (this.cppNewCodeViewController.CodeCommonInfo.stageType == StageType.CreativeStage)
            {
                this.cppNewCodeViewController.Window_SetVariable(this._matchResult, userOutputContent == answerOutputContent ? "1" : "0");
                this.cppNewCodeViewController.Window_SetVariable(this._answerOutputResultVariableName, answerOutputContent);
            }
            this.cppNewCodeViewController.Window_SetVariable(this._userOutputResultVaraiableName, userOutputContent);
            await VeryFS.Utilities.Async.FSTask.Delay(100);
        }

        /// <summary>
        /// 仅CC用，不需要结束运行（因为会重新运行）
        /// </summary>
        private void StopRunOJScratch()
        {
            // Stops the run without ending it, clears the run flags, returns the run buttons and
            // the page's running state to idle, minimises the stage in OJ stage mode, and prints
            // the run-end marker.
            this.cppNewCodeViewController.StopRun(false);
            this.cppNewCommonInfo.isOJRuning = false;
            this.cppNewCommonInfo.isOJScratchRuning = false;
            ojRunStateController.selectedIndex = 0;
            ojRunStateController2.selectedIndex = ojRunStateController.selectedIndex;
            this.cppNewCodeViewController.Window_ToggleRunnigStatus(false);
            if (this.cppNewCommonInfo.IsOJScratchMode)
            {
                FoldAnUnFoldScratchView(ScratchViewState.Min);
                this.isScratchFold = false;
            }
            SetTerminalRunEnd();
        }

        /// <summary>
        /// Like StopRunOJScratch, but leaves the stage as it is. The marker is printed only while
        /// the controller still reports a run or CC debug mode is on.
        /// </summary>
        public void StopRun()
        {
            this.cppNewCommonInfo.isOJRuning = false;
            this.cppNewCommonInfo.isOJScratchRuning = false;
            ojRunStateController.selectedIndex = 0;
            ojRunStateController2.selectedIndex = ojRunStateController.selectedIndex;
            this.cppNewCodeViewController?.Window_ToggleRunnigStatus(false);
            if (this.cppNewCodeViewController != null && this.cppNewCodeViewController._isRunning)
            {
                SetTerminalRunEnd();
            }
            SotpRunCC();
        }

        /// <summary>
        /// 处理数组的匹配问题
        /// </summary>
        private string[] ProcessParts(string[] parts)
        {

            // 非创作舞台不处理
            if (this.cppNewCodeViewController.CodeCommonInfo.stageType != StageType.CreativeStage)
            {
                return parts;
            }

            // 第一步：去除每个元素的末尾空格
            List<string> list = new List<string>();
            // Creative stages only: trailing spaces are trimmed and trailing blank lines removed,
            // so ["1 ", "2", "", " "] becomes ["1", "2"]. Blank lines in the middle stay.
            foreach (string item in parts)
            {
                list.Add(item.TrimEnd());
            }

            // 第二步：移除末尾连续空元素
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrWhiteSpace(list[i]))
                {
                    list.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
            return list.ToArray();
        }
        #endregion

        #region  翻译解释模块

        /// <summary>
        /// Default button lookup; OnRegister_Translate picks the final button.
        /// </summary>
        private void OnCreate_Translate()
        {
            translateExplainBtn = this.cppNewCodeViewController.codeTerminal.GetChild("TranslateExplainBtn").asButton;
            translateMode = this.cppNewCodeViewController.codeTerminal.GetController("translateMode");
        }

        /// <summary>
        /// Loads the remaining explain uses, picks the OJ or JS button, resets its handlers, and
        /// sets it up for the translate type: long press in fold mode, or click to explain in
        /// explain mode.
        /// </summary>
        private void OnRegister_Translate()
        {
            try
            {
                _errorExplainCount = GetExplainAvaiableCount();

                if(cppNewCommonInfo.ideType == PythonSoftIdeType.OJ)
                {
                    translateExplainBtn = this.cppNewCodeViewController.codeTerminal.GetChild("TranslateExplainBtn").asButton;
                }
                else
                {
                    translateExplainBtn = this.cppNewCodeViewController.codeTerminal.GetChild("TranslateExplainBtn_JS").asButton;
                }
                translateExplainBtn.onClick?.Clear();

                translateUIState = translateExplainBtn.GetController("translateUIState");
                translateChildMode = translateExplainBtn.GetController("translateMode");

                // The second lookup replaces the first, so the explain text field is the one that
                // receives the count variable.
                translateTitleTextfield = translateExplainBtn.GetChild("title").asTextField;
                translateTitleTextfield = translateExplainBtn.GetChild("explain").asTextField;

                // 按钮去正常状态
                translateExplainBtn.onTouchBegin.Clear();
                // A touch shows the pressed page (2).
                translateExplainBtn.onTouchBegin.Set(() =>
                {
                    translateUIState.selectedIndex = 2;
                });
                // The button starts grey until a translation arrives.
                SwitchTranslateExplainMode(true);


                switch (cppNewCommonInfo.errorTranslateType)
                {
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD:
                    {
                        // With a hold time of 0, any touch starts the long press.
                        translateExplainLongPress = new LongPressHandler(translateExplainBtn, 0f);
                        translateExplainLongPress.onLongPressBegin = OnTranslateLongPressBegin;
                        translateExplainLongPress.onLongPressEnd = OnTranslateLongPressEnd;
                    }
                        break;
                    // Explain mode: a click tracks the state and remaining uses, then requests an
                    // explanation of the current error. Any long-press handler is dropped.
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN:
                        translateExplainBtn.onClick?.Clear();
                        translateExplainBtn.onClick?.Set((EventContext e) =>
                            {
                                courseProxy.LearningProxy.TrackIdeStageCommonWithParams(learning_class_cpp_errorexplain_click, new Dictionary<string, object>()
                                {
                                    { "state" , translateExplainBtn.touchable ? "active" : "inactive" },
                                    { "times" , _errorExplainCount }
                                });
                                ConvertTranslateToExplain(cppNewCodeViewController.CPPNewErrorInfo);
                            });
                        // 移除长按
                        if (translateExplainLongPress != null)
                        {
                            translateExplainLongPress.onLongPressBegin = null;
                            translateExplainLongPress.onLongPressEnd = null;
                        }
                        translateExplainLongPress = null;
                        break;
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-OnRegister_Translate");
            }

        }

        private void OnRemove_Translate()
        {
            try
            {
                // Saves the remaining uses, drops the long-press callbacks and the static
                // size-observer map, and clears the button's clicks.
                SetExplainAvaiableCount();

                if (translateExplainLongPress != null)
                {
                    translateExplainLongPress.onLongPressBegin = null;
                    translateExplainLongPress.onLongPressEnd = null;
                }
                translateExplainLongPress = null;

                SizeChangeObserver?.Clear();
                SizeChangeObserver = null;
                _errorExplainCount = 0;

                translateExplainBtn.onClick?.Clear();
                translateExplainLongPress?.Dispose();
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-OnRemove_Translate");
            }
        }

        /// <summary>
        /// Stores the info. When translated lines exist, rewrites them for the mode; the button
        /// stays grey unless AI translation succeeded.
        /// </summary>
        private void EVT_CPP_ERROR_TRANSLATE(CPPNewErrorInfo errorMessage)
        {
            this._cppNewErrorInfo = errorMessage;
            if (cppNewCodeViewController != null)
            {
                if (errorMessage != null)
                {
                    try
                    {
                        if (errorMessage.errorTrnaslateInfo != null)
                        {
                            ReplaceTranslateDisplayContent(errorMessage);
                            SwitchTranslateExplainMode(errorMessage.AITranslateState != AITranslateState.Success);
                        }
                    }
                    catch (Exception e)
                    {
                        IL2Log.LogError(e.Message, TAG);
                    }
                }
            }
        }

        /// <summary>
        /// Shows an explanation state. isStart shows the in-progress text and greys the button. On
        /// completion, a success uses up one explanation and marks the error line, while a failure
        /// shows the timeout text.
        /// </summary>
        private void EVT_CPP_ERROR_Explain(CPPNewErrorInfo errorMessage, bool isStart = false)
        {
            this._cppNewErrorInfo = errorMessage;
            if (cppNewCodeViewController != null)
            {
                if (errorMessage != null)
                {
                    if (errorMessage.cppNewErrorExplainInfo == null)
                        errorMessage.cppNewErrorExplainInfo = new CppNewErrorExplainInfo();

                    try
                    {
                        // Prefers the completed translation, otherwise the raw translated lines;
                        // ONLY_ERROR replaces them with the explanation.
                        string[] temp = errorMessage.errorTranslateComplate == null ? errorMessage.errorTrnaslateInfo : errorMessage.errorTranslateComplate;
                        switch (cppNewCommonInfo.errorTranslateType)
                        {
                            case ErrorTranslateType.ONLY_ERROR:
                                temp = new[] { IL2CppUtility.ProtectedUBBParse(errorMessage.cppNewErrorExplainInfo.explainResult) };
                                errorMessage.cppNewErrorExplainInfo.ErrorExplainState = ErrorExplainState.Error;
                                errorMessage.cppNewErrorExplainInfo.ErrorState = ErrorState.None;
                                break;
                            case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN:
                                errorMessage.cppNewErrorExplainInfo.ErrorExplainState = ErrorExplainState.Explain;
                                errorMessage.cppNewErrorExplainInfo.ErrorState = ErrorState.Head;
                                break;
                        }

                        if (isStart)
                        {
                            errorMessage.cppNewErrorExplainInfo.explainResult = EXPLAIN_START;
                            errorMessage.cppNewErrorExplainInfo.ErrorExplainState = ErrorExplainState.None;
                            errorMessage.cppNewErrorExplainInfo.ErrorState = ErrorState.Head;
                        }
                        else
                        {
                            if (errorMessage.AITranslateState == AITranslateState.Success)
                            {
                                _errorExplainCount--;
                            }
                            else
                            {
                                errorMessage.cppNewErrorExplainInfo.explainResult = EXPLAIN_TIMEOUT;
                                errorMessage.cppNewErrorExplainInfo.ErrorExplainState = ErrorExplainState.None;
                            }
                        }
                        // Explanations always scroll the output to the top.
                        errorMessage.IsScrollToTop = true;
                        cppNewCodeViewController.OnPrintToTerminal(temp, TerminalRunState.Failed, errorMessage);
                        
                        VeryFacade.Instance.SendNotification("EVT_CPP_ERROR_TRANSLATE_OR_EXPLAIN_RESULT", temp);
                        SwitchTranslateExplainMode(isStart);
                        if (errorMessage.AITranslateState == AITranslateState.Success && !isStart)
                        {
                            this.cppNewCodeViewController.SetErrorLineAndInfo(errorMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        IL2Log.LogError(e.Message, TAG);
                    }
                }
            }
        }

        // 长按事件
        void OnTranslateLongPressBegin()
        {
            // Long press start: shows the translation with the mode's marker and highlights the
            // error line in the editor.
            try
            {
                var replaceStr = "";
                switch (this.cppNewCommonInfo.errorTranslateType)
                {
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD:
                        replaceStr = cppNewCodeViewController.TRANSLATE_LATER;
                        break;
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN:
                        replaceStr = cppNewCodeViewController.ERROR_EXPLAIN_COMPLETE;
                        break;
                }
                this.ReplaceTranslateDisplayContent(this.cppNewCodeViewController.CPPNewErrorInfo, replaceStr, x =>
                {
                    this.cppNewCodeViewController.SetErrorLineAndInfo(x);
                });
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-OnTranslateLongPressBegin");
            }
        }

        void OnTranslateLongPressEnd()
        {
            // Long press end: restores the fold marker, turns off scroll-to-top, clears the
            // editor's error line, tracks the click, and makes the button active.
            try
            {
                var replaceStr = "";
                switch (this.cppNewCommonInfo.errorTranslateType)
                {
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD:
                        replaceStr = " <marker color='#FFD8D8'>翻译已生成</marker>";
                        break;
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN:
                        replaceStr = cppNewCodeViewController.TRANSLATE_LATER;
                        break;
                }
                if (_cppNewErrorInfo != null)
                {
                    _cppNewErrorInfo.IsScrollToTop = false;
                }
                ReplaceTranslateDisplayContent(this.cppNewCodeViewController.CPPNewErrorInfo, replaceStr, (x) =>
                {
                    this.cppNewCodeViewController?.CallJsCode("ClearErrorLine", "", true);
                });
                courseProxy.LearningProxy.TrackIdeStageCommonWithParams(learning_class_cpp_errortranslate_click, new Dictionary<string, object>()
                {
                    { "state" , translateExplainBtn.touchable ? "active" : "inactive" }
                });
                SwitchTranslateExplainMode(false);
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-OnTranslateLongPressEnd");
            }
        }

        /// <summary>
        /// 移动端的点击行为
        /// </summary>
        void MobileCloseTranslateContent()
        {
            // Each tap switches between the marker display and the detailed translation.
            try
            {
                if (_cppNewErrorInfo != null)
                {
                    // Passes 3 in fold mode and -1 otherwise as the limit for the pattern replace.
                    int limitWord = (int)cppNewCommonInfo.errorTranslateType == (int)ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD ? 3 : -1;
                    if (isTranslate)
                    {
                        // 解释
                        translateChildMode.selectedIndex = 0;
                        ReplaceTranslateDisplayContent(this.cppNewCodeViewController.CPPNewErrorInfo, " <marker color='#FFD8D8'>翻译已生成</marker>");

                    }
                    else
                    {
                        // 翻译
                        if (_cppNewErrorInfo.errorTrnaslateInfo != null)
                        {
                            translateChildMode.selectedIndex = 2;
                            var temp = new string[_cppNewErrorInfo.errorTrnaslateInfo.Length];
                            for (int i = 0; i < _cppNewErrorInfo.errorTrnaslateInfo.Length; i++)
                            {
                                if (string.IsNullOrEmpty(_cppNewErrorInfo.errorTrnaslateInfo[i])) continue;
                                temp[i] = PythonSoftUtil.ReplaceFirestLineContentByPatternHight(_cppNewErrorInfo.errorTrnaslateInfo[i], _splitChar[0], cppNewCodeViewController.TRANSLATE_LATER, _cppNewErrorInfo, limitWord);
                            }
                            cppNewCodeViewController.OnPrintToTerminal(temp, TerminalRunState.Failed, _cppNewErrorInfo);
                        }
                    }
                    isTranslate = !isTranslate;

                    courseProxy.LearningProxy.TrackIdeStageCommonWithParams(learning_class_cpp_errortranslate_click, new Dictionary<string, object>()
                    {
                        { "state" , "active" }
                    });
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-MobileCloseTranslateContent");
            }
        }


        /// <summary>
        /// 根据模式替换错误行指定文本为替换标识符
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="replaceStr"></param>
        void ReplaceTranslateDisplayContent(CPPNewErrorInfo errorMessage, string replaceStr = "", Action<CPPNewErrorInfo> webErrorCallBack = null)
        {
            // Copies the translated lines and, when AI translation succeeded, UBB-parses each one
            // before replacing its pattern part with replaceStr. On success it stores the result,
            // prints it, notifies, and either runs the callback or marks the error line; otherwise
            // it only prints and notifies.
            try
            {
                if (errorMessage == null) return;
                // Working on a copy keeps errorTrnaslateInfo unchanged for later mode switches.
                var temp = new string[errorMessage.errorTrnaslateInfo.Length];
                Array.Copy(errorMessage.errorTrnaslateInfo, temp, temp.Length);
                int limitWord = (int)cppNewCommonInfo.errorTranslateType == (int)ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD ? 3 : -1;
                // An empty replaceStr takes the mode default: nothing for the regex and original
                // modes, the translate-later text for translation and explain modes, the fold
                // marker for fold mode, and the split char for ONLY_ERROR.
                if (string.IsNullOrEmpty(replaceStr))
                {
                    switch (cppNewCommonInfo.errorTranslateType)
                    {
                        case ErrorTranslateType.REGEX_TRANSLATION:
                            break;
                        case ErrorTranslateType.ORIGINAL:
                            break;
                        case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION:
                            replaceStr = cppNewCodeViewController.TRANSLATE_LATER;
                            break;
                        case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD:
                            replaceStr = " <marker color='#FFD8D8'>翻译已生成</marker>";
                            break;
                        case ErrorTranslateType.ONLY_ERROR:
                            replaceStr = _splitChar;
                            break;
                        case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN:
                            replaceStr = cppNewCodeViewController.TRANSLATE_LATER;
                            break;
                        default:
                            replaceStr = "";
                            break;
                    }
                }

                if (temp.Length != 0)
                {
                    for (int i = 0; i < temp.Length; i++)
                    {
                        if (errorMessage.AITranslateState == AITranslateState.Success)
                        {
                            temp[i] = IL2CppUtility.ProtectedUBBParse(temp[i]);
                        }
                        temp[i] = PythonSoftUtil.ReplaceFirestLineContentByPatternHight(temp[i], _splitChar[0], replaceStr, errorMessage, limitWord);
                    }
                }

                if (errorMessage.AITranslateState == AITranslateState.Success)
                {
                    errorMessage.errorTranslateComplate = temp;
                    cppNewCodeViewController.OnPrintToTerminal(temp, TerminalRunState.Failed, errorMessage);
                    VeryFacade.Instance.SendNotification("EVT_CPP_ERROR_TRANSLATE_OR_EXPLAIN_RESULT", temp);

                    if (webErrorCallBack != null)
                    {
                        if(webErrorCallBack != null) webErrorCallBack(errorMessage);
                    }
                    else
                    {
                        this.cppNewCodeViewController.SetErrorLineAndInfo(errorMessage);
                    }
                }
                else
                {
                    cppNewCodeViewController.OnPrintToTerminal(temp, TerminalRunState.Failed, errorMessage);
                    VeryFacade.Instance.SendNotification("EVT_CPP_ERROR_TRANSLATE_OR_EXPLAIN_RESULT", temp);
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-ReplaceTranslateDisplayContent");
            }

        }

        /// <summary>
        /// 按钮切换灰色
        /// </summary>
        public void SwitchTranslateExplainMode(bool gray)
        {
            // Sets the button for the translate type: mode page 0 for the plain types, page 1 for
            // fold and explain; child page 0, or 1 for explain. gray disables touch.
            try
            {
                if (cppNewCommonInfo == null) return;
                int index = gray ? 0 : 1;
                switch (cppNewCommonInfo.errorTranslateType)
                {
                    case ErrorTranslateType.REGEX_TRANSLATION:
                    case ErrorTranslateType.ORIGINAL:
                        translateMode.selectedIndex = 0;
                        break;                          
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION:
                        translateMode.selectedIndex = 0;
                        translateChildMode.selectedIndex = 0;
                        break;
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD:
                        translateMode.selectedIndex = 1;
                        translateChildMode.selectedIndex = 0;
                        break;
                    case ErrorTranslateType.ONLY_ERROR:
                        translateMode.selectedIndex = 0;
                        translateChildMode.selectedIndex = 0;
                        break;
                    case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN:
                        translateMode.selectedIndex = 1;
                        translateChildMode.selectedIndex = 1;
                        break;
                }
                translateExplainBtn.grayed = gray;
                translateExplainBtn.touchable = !gray;
                translateUIState.selectedIndex = index;

                // With no uses left, the button is not grey but untouchable and shows child page
                // 3.
                if (!ExplainAavliable)
                {
                    translateExplainBtn.grayed = false;
                    translateExplainBtn.touchable = false;
                    translateUIState.selectedIndex = 0;
                    translateChildMode.selectedIndex = 3;
                }
                // Show events are tracked only when the button is active.
                isTranslate = translateMode.selectedIndex == 0;
                if (translateChildMode.selectedIndex == 1 && !gray)
                {
                    courseProxy.LearningProxy.TrackIdeStageCommonNoParams(learning_class_cpp_errorexplain_show);
                }
                else if (translateMode.selectedIndex == 1 && !gray)
                {
                    courseProxy.LearningProxy.TrackIdeStageCommonNoParams(learning_class_cpp_errortranslate_show);
                }
                // Writes the remaining count into the title's {count} variable.
                translateTitleTextfield.SetVar("count", _errorExplainCount.ToString()).FlushVars();
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-SwitchTranslateExplainMode");
            }

        }

        /// <summary>
        /// Greys the button, gathers the code and the answer, shows the in-progress state, then
        /// awaits the explanation text.
        /// </summary>
        private async void ConvertTranslateToExplain(CPPNewErrorInfo cppNewErrorInfo)
        {
            try
            {
                if (cppNewErrorInfo != null)
                {
                    SwitchTranslateExplainMode(true);
                    cppNewErrorInfo.cppNewErrorExplainInfo = await GetCppNewErrorExplainInfo();
                    EVT_CPP_ERROR_Explain(cppNewErrorInfo, true);
                    cppNewErrorInfo.cppNewErrorExplainInfo.explainResult = await cppNewCodeViewController.ErrorExpalin(cppNewErrorInfo);
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-ConvertTranslateToExplain");
            }
        }

        /// <summary>
        /// Resets the reused info, then fetches the editor text (-1) and the answer from answerUrl,
        /// decoded with its BOM. On failure it logs and returns the info with empty strings.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask<CppNewErrorExplainInfo> GetCppNewErrorExplainInfo()
        {
            if (_cppNewErrorExplainInfo == null) _cppNewErrorExplainInfo = new CppNewErrorExplainInfo();
            _cppNewErrorExplainInfo.Init("", "");
            try
            {
                var content = await this.cppNewCodeViewController.GetEditorString(-1);
                string ide1Str = content;

                var res = await cppNewCodeViewController.GetContentFromServer(cppNewCommonInfo.answerUrl, null, true, true);
                var contentDecode = IL2CppUtility.GetEncodingBOMStr(res);
                _cppNewErrorExplainInfo.Init(ide1Str, contentDecode);
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-GetCppNewErrorExplainInfo");
            }
            return _cppNewErrorExplainInfo;
        }

        #region 解释文本的头部设置

        /// <summary>
        /// 统一设置打印区中错误解释文本的头部
        /// </summary>
        /// <param name="cppNewErrorInfo"></param>
        /// <param name="obj"></param>
        public static void SetErrorExplainTextHead(CPPNewErrorInfo cppNewErrorInfo, GComponent obj, CppNewCodeViewController cppNewCodeViewController)
        {
            // Static, so both output components share it. If there is explanation text, it sets
            // the header and the state and mode pages; otherwise it clears them. The Explain state
            // registers obj with its head in SizeChangeObserver. Components without a head are
            // skipped.
            try
            {
                if (obj == null) return;
                var headObj = obj.GetChild("head");
                if (headObj == null) return;
                var head = headObj.asCom;
                var controller = obj.GetController("state");
                var group = obj.GetChild("group").asGroup;
                var errorState = ErrorState.None;
                var explainState = ErrorExplainState.None;
                var modeController = head.GetController("mode");
                var headTitle = head.GetChild("title").asTextField;
                
                if (cppNewErrorInfo != null && cppNewErrorInfo.cppNewErrorExplainInfo != null)
                {
                    if (!string.IsNullOrEmpty(cppNewErrorInfo.cppNewErrorExplainInfo.explainResult))
                    {
                        explainState = cppNewErrorInfo.cppNewErrorExplainInfo.ErrorExplainState;
                        errorState = cppNewErrorInfo.cppNewErrorExplainInfo.ErrorState;
                        head.text = IL2CppUtility.ProtectedUBBParse(cppNewErrorInfo.cppNewErrorExplainInfo.explainResult);
                        headTitle.text = IL2CppUtility.ProtectedUBBParse(cppNewErrorInfo.cppNewErrorExplainInfo.explainResult);
                        UpdateTerminalTextBgSize(cppNewCodeViewController);
                        controller.selectedIndex = (int)errorState;
                        modeController.selectedIndex = (int)cppNewErrorInfo.cppNewErrorExplainInfo.ErrorExplainState;
                    }
                    else
                    {
                        head.text = "";
                        headTitle.text = "";
                        controller.selectedIndex = (int)errorState;
                        modeController.selectedIndex = (int)explainState;
                    }
                }
                else
                {
                    head.text = "";
                    headTitle.text = "";
                    UpdateTerminalTextBgSize(cppNewCodeViewController);
                    controller.selectedIndex = (int)errorState;
                    modeController.selectedIndex = (int)explainState;
                }

                if (explainState == ErrorExplainState.Explain)
                {
                    if (SizeChangeObserver == null) SizeChangeObserver = new Dictionary<GComponent, GComponent>();
                    SizeChangeObserver.TryAdd(obj, head);
                }
                UpdateTerminalTextBgSize(cppNewCodeViewController);

                if (group.visible)
                    group.EnsureBoundsCorrect();
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
        }
        #endregion
        #region 错误解释背景尺寸

        /// <summary>
        /// 元素内容引用组件 -> 参照对象(随内容大小自动调整)
        /// </summary>
        private static Dictionary<GComponent, GComponent> SizeChangeObserver = new Dictionary<GComponent, GComponent>(2);

        /// <summary>
        /// 重置已登记的解释文本的状态
        /// </summary>
        static void ResetTerminalTextBgSize()
        {
            // For each visible registered component, resets the state and mode pages to None; the
            // registrations stay.
            try
            {
                if (SizeChangeObserver != null)
                {
                    foreach (var kvp in SizeChangeObserver)
                    {
                        var obj = kvp.Key;
                        if (obj.visible)
                        {
                            var head = obj.GetChild("head").asCom;
                            var controller = obj.GetController("state");
                            var modeController = head.GetController("mode");
                            var errorState = ErrorState.None;
                            var explainState = ErrorExplainState.None;
                            controller.selectedIndex = (int)errorState;
                            modeController.selectedIndex = (int)explainState;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
        }

        /// <summary>
        /// Only in explain mode: each visible registered header gets a background 1 unit taller
        /// than its title and takes the title's height itself.
        /// </summary>
        private static void UpdateTerminalTextBgSize(CppNewCodeViewController cppNewCodeViewController)
        {
            try
            {
                if (cppNewCodeViewController.IsExplainMode)
                {
                    // 处理bg文件的效果
                    if (SizeChangeObserver != null)
                    {
                        foreach (var kvp in SizeChangeObserver)
                        {
                            var obj = kvp.Key;
                            if (obj.visible)
                            {
                                var bg = kvp.Value.GetChild("bg_body");
                                var titleText = kvp.Value.GetChild("title").asTextField;
                                bg.size = new Vector2(bg.size.x, titleText.size.y + 1f);
                                kvp.Value.size = new Vector2(kvp.Value.size.x, titleText.size.y);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-UpdateTerminalTextBgSize");
            }
        }
        #endregion
        #region 次数获取、捕获解释还是翻译
        /// <summary>
        /// 获取错误解释的指定的可用次数
        /// </summary>
        /// <returns></returns>
        int GetExplainAvaiableCount()
        {
            // Starts from aviableExplainCount; 3 is kept only if reading the info throws. A saved
            // PlayerPrefs value under userId_questionId_Explain overrides it, and the editor gets
            // 99 when that value is 0 or less.
            int _errorExplainCount = 3;
            try
            {
                _errorExplainCount = cppNewCommonInfo.aviableExplainCount;
                if (courseProxy.CurQuestion != null)
                {
                    var courseId = _appProxy.UserId.ToString() + "_" + courseProxy.CurQuestion.id.ToString() + "_Explain";
                    if (PlayerPrefs.HasKey(courseId))
                    {
                        _errorExplainCount = PlayerPrefs.GetInt(courseId);
                        if (_errorExplainCount <= 0 && UnityEngine.Application.isEditor) _errorExplainCount = 99;
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminal-GetExplainAvaiableCount");
            }
            return _errorExplainCount;
        }


        /// <summary>
        /// Saves the count under userId_&lt;CurQuestion2 id&gt;_Explain whenever CurQuestion2 is
        /// set.
        /// </summary>
        void SetExplainAvaiableCount()
        {
            try
            {
                if (courseProxy.CurQuestion != null)
                {
                    if (courseProxy.CurQuestion2 != null)
                    {
                        var courseId = _appProxy.UserId.ToString() + "_" + courseProxy.CurQuestion2.id.ToString() + "_Explain";
                        PlayerPrefs.SetInt(courseId, _errorExplainCount);
                    }
                }
                else
                {
                    if (courseProxy.CurQuestion2 != null)
                    {
                        var courseId = _appProxy.UserId.ToString() + "_" + courseProxy.CurQuestion2.id.ToString() + "_Explain";
                        PlayerPrefs.SetInt(courseId, _errorExplainCount);
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeCommonTerminalSetExplainAvaiableCount");
            }
        }
        #endregion
        #endregion

    }

}
