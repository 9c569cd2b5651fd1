/*
 * Holds the run, UI and editor state of a C++ code IDE view controller and the services built on
 * it. Compiler or judge error text is parsed into positioned error records. A
 * JavaScript-then-native run is recorded as an answer in the learning model. Terminal output is
 * routed by IDE type, the class view is set up and the project is reset from a URL or from
 * defaults. A multi-file tab set is kept in two shared structures: openCodePages, which lists open
 * file names with the most recently added first, and nameAndCodeDic, which caches editor text per
 * file name. Any change to the tabs ends with CheckCurOpenFile and then RefreshCodeItem, so the
 * current file still points at an open tab before the list is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;
using Debug = UnityEngine.Debug;
using FairyGUI.Utils;
using Scripts.Hotfix;
using static Scripts.Hotfix.Model;
using Scripts.Hotfix.Proxies;
using System.Diagnostics;
using System.Text.RegularExpressions;
using VeryFS.Utilities;
using Cysharp.Threading.Tasks;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        // Run state kept by this part.
        private bool isRunScuess;
        private bool _isStopRun;

        private float turtleComStandardRate = 0f;
        /// <summary>
        /// Open tab names in order. AddCodeFileList moves a name to index 0, so the list runs from
        /// the most recently added or selected file to the oldest. CheckCurOpenFile falls back to
        /// index 0 when the current file is gone.
        /// </summary>
        private List<string> openCodePages = new();
        /// <summary>
        /// Editor text cached per file name. CacheEditingCode fills it and RenameFile rekeys it. It
        /// is cleared together with openCodePages whenever a Skulpt project is reloaded or reset.
        /// </summary>
        private Dictionary<string, string> nameAndCodeDic = new();

        // 当前ide模式
        private int ideMode = 0;
        private int stageAndTerminalMode = 0;

        public float curTimer = 0;
        public float allTimer = 0;
        /// <summary>
        /// Starts at the real time at which the controller is constructed, not at zero.
        /// </summary>
        private float lastClickSaveTime = Time.realtimeSinceStartup;

        public Dictionary<string, List<string>> ccDebugVarBlockList = new();
        private CreateWebBroswrState createWebBroswrState = CreateWebBroswrState.None;
        public bool isFullWebLoaded = false;
        private bool isShowKeyboard = false;
        public bool _isIdeFocus = false;
        public string RunCodeBlockName = "normal";

        public ScratchViewState currentScratchViewState = ScratchViewState.None;

        private int _runTimes = 0;
        private bool pcLockEnglishNotice = false;

        /// <summary>
        /// Prebuilt error info holding a single placeholder parsed error. RunJSErrorOJCode reads
        /// its ErrorContent and resets the syntax error counter when that content is null or blank.
        /// </summary>
        protected CPPNewErrorInfo runRegexError = new CPPNewErrorInfo
        {
            ojParserErrorResult = new CppNewOJParserErrorResult
            {
                ParsedErrors = new List<ParsedError>() { new CppNewParsedError() }
            }
        };
        private int webH5WebCaptureCount = 0;
        private Dictionary<string, string> dictParms = new();
        private bool isReseting = false;
        private float lastClickRunCodeTime = 0f;
        private float lastClockStopRunTime = 0f;
        public float lastOjClickTime = 0f;
        public float clickInternal = 1.2f;
        public float GoldTaskMissionHeightOffset = 0;
        protected string runErrorUuid = "";
        public string errorExitMessage = string.Empty;
        private readonly List<AnswerBuildParam.Builder> _answerParamBuilders = new();
        public bool isSyntaxCheckReady = true;

        public bool scratchIdeIsReady = false;
        public bool _isIdeRegisterReady = false;

        public bool IPlayerHasFocus = false;
        protected List<string> PopViewNames = new()
        {
            "PopupViewImageView.Common",
            "PopupConnectGuide.Hardware",
            "PopupHubNotMatch.Hardware",
            "PopupHubPrompt.Hardware",
            "PopupHardwareAction.Hardware",
            "PopupNewHardwareAction.Hardware",
            "PopupHardwareCompileTip.Hardware",
            "PopupBatteryGuide.Hardware",
            "PopupHardwareMsgBox.Hardware",
            "PopupHardwareMsgBoxCommon.Hardware",
            "PopupHardwareActionWifi.Hardware",
            "PopupTaskTextImg.Morton",
            "PopupVideoFeedback.Morton",
            "PopupTextView.Common",
            "PopupScratchJumpScene.Main",
            "PopupUploadResult.Morton",
            "PopupEyecareView.Common", "MsgBox.Common", "MsgBoxOkCancel.Common",
            "MsgBoxOkCancel_custom.Common", "PopupBluetoothKeyboardTips.PythonIDE", "PopupCppNewIDEMsgBox.CppNewIDE",
            "PopupChallengeComplete.Morton", "PopupFileSystemImageView.PythonIDE",
            "MsgBoxStyle3.MultiWindowMain", "MsgBoxStyle4.MultiWindowMain", "MsgBoxStyle5.MultiWindowMain", "MsgBox.MultiWindowMain",
            "MsgBoxOkCancel.MultiWindowMain", "MsgBoxOkCancel_custom.MultiWindowMain", "MsgBoxOkCancel_sp.MultiWindowMain",
            "MsgBoxStyle3.Common", "MsgBoxStyle4.Common", "MsgBoxStyle6.Common", "PopupOpenGift.Main",
            "PopupVideo.Morton", "PopupShareScreen.Morton",
            "PopupScanToExp.FaceRollIn", "PopupFaceRollIn.FaceRollIn", "PopupFaceRollIn_Mobile.FaceRollIn",
            "PopupDogRunning.AIDog"
        };
        /// <summary>
        /// Root folder for project files under persistent data. Callers append a folder and a file
        /// to it, for example ProjectPath + "workspace" + "/" + defaultOpenFile.
        /// </summary>
        private string ProjectPath = UnityEngine.Application.persistentDataPath + "/" + CppNewConstDefine.WebCodeType + "/resource/";
        private string localTimeFileName = "config.txt";
        private bool isSetCoding = false;
        public bool isOJInput = false;

        #region 运行代码补充

        public bool isOJCompileIng = false;
        public bool IsJSEngineError = false;

        /// <summary>
        /// Matches a location marker in any of three forms: "N行N列" followed by an optional ASCII or
        /// full-width colon, "N:N" followed by an optional colon, or "第N行错误，". For example "3行5列：",
        /// "12:4:" and "第7行错误，" all match.
        /// </summary>
        private readonly Regex patternRegex =
            new Regex(@"\d+行\d+列[:：]?|\d+:\d+[:：]?|第\d+行错误，", RegexOptions.None);

        /// <summary>
        /// Group 1 captures the line number from "第N行错误，". For example "第7行错误，" yields "7".
        /// </summary>
        private readonly Regex LineNumberRegex =
            new Regex("第(\\d+)行错误，", RegexOptions.Compiled);

        /// <summary>
        /// Matches both LF and CRLF line breaks, so splitting with it works for text from either
        /// platform.
        /// </summary>
        private readonly Regex LineRegex = new Regex("\r?\n", RegexOptions.Compiled);

        private string workspace = "workspace";

        private float defaultTurtleWidth = 0f;
        private string webH5SnapshotUrl = string.Empty;

        public Dictionary<string, string> scratchVariables = new();
        private Dictionary<string, string> scratchVariables_new = new();
        private bool isLargeTurtle = false;

        public int runClickTimes = 0;
        public int runSucessTimes = 0;
        public bool isNot404DraftUrl = false;
        public bool isMobilePause = false;

        protected int webH5DefaultWidth = 0;
        protected int webH5DefaultHeight = 0;

        #endregion

        #region C++的代码头文件

        /// <summary>
        /// 30000 milliseconds, which is 30 seconds.
        /// </summary>
        private const int ccTaskOutOfTimeMs = 30000;
        private const int delayInput = 1000;
        private int frontCodeLines = -1;
        private int endCodeLines = -1;

        private long seqId = 0;
        private float lastHeartBeatTime = -1;
        private float heartBeatInterval = 10;
        private bool isInCCQuiz = false;
        private bool isWsReconnectingOnPlay = false;
        private readonly int maxReconnectedTimes = 4;
        private int reconnectedTimes = 0;
        private StringBuilder ccUserOutSb = new StringBuilder();
        /// <summary>
        /// The alternatives match "In file included from" lines, indented "from" lines that point
        /// into /usr/include, /tmp or a drive-letter path, bare /usr/include lines, and a whole
        /// "[OUTPUT TRUNCATED]" line together with its line break.
        /// </summary>
        private string ccIgnoreReg =
            "\\s+In file included from.*|\\s+from /usr/include/.*|\\s+from /tmp/.*|\\s+from [A-Za-z]:/.*|\\s+/usr/include/.*|/usr/include/.*|(^\\s*\\[OUTPUT TRUNCATED\\]\\s*\\r?\\n?)";

        /// <summary>
        /// In multiline mode this matches a line of the form "file:line:col: error: ..." and every
        /// following line that begins with a space or tab. For example "main.cpp:3:5: error:
        /// expected ';'" is matched together with the indented source lines printed under it.
        /// </summary>
        private string ccErrorMathReg =
            "(?m)^\\S+:\\d+:\\d+:\\s*error:.*(?:\\r?\\n[ \\t].*)*";

        private List<int> ccDebugValidBreakPoints = new();
        private HashSet<int> ccDebugTempset = new();

        #endregion

        #region html端输出相关字符串
        private bool ignoreWeb=false;
        /// <summary>
        /// Marker markup templates. The text to show goes in place of $1, and each template colours
        /// its label and body differently.
        /// </summary>
        public readonly string TRANSLATE_LATER = " <marker color='#FFD8D8'>翻译 </marker><marker color='#1AF53939'> $1 </marker>";
        public readonly string ERROR_EXPLAIN_COMPLETE = "<marker color='#1899D6'>解释 </marker><marker color='#1899D6'> $1 </marker>";
        //翻译超时时长
        private readonly int TRANSLATE_TIMEOUT_TIME = 15;
        //翻译出错后重试次数
        private readonly int RETRY_MAX_COUNT = 3;

        #endregion

        /// <summary>
        /// When this is set, RunJSErrorOJCode uses it in place of the question proxy's
        /// AnswerBuilder. The arguments are the code, the template code, 3, the soft type, 1, an
        /// empty string, the course line, the Base64 code, the syntax line count (0 when there is
        /// no syntax result) and the common info.
        /// </summary>
        protected Func<string, string, int, int, int, string, string, string, int, CPPNewCommonInfo, IQuestionAnswer> AnswerBuider = null;

        public CppNewCodeViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            // Stays null when the mediator does not implement ICodeIdeMediator, because the cast
            // uses "as".
            _codeCommonMediator = mediator as ICodeIdeMediator;
        }

        public void SetCodeViewFocus() { }

        public virtual void MobileScan() { }

        /// <summary>
        /// Does nothing when there is no IDE browser. With enable set, the stage takes focus only
        /// when code is running, is not waiting for input and the editor is not focused. For
        /// example, if code is running but the editor has focus, the stage still gets false.
        /// </summary>
        public void SetEnableStageInput(bool enable = true)
        {
            if (_ideBrowser == null)
                return;
            if (StageView != null)
            {
                if (enable)
                {
                    StageView.SetFocus(!isWaitingInput && _isRunning && !isIdeFocus);
                }
                else
                {
                    StageView.SetFocus(false);
                }
            }
        }

        /// <summary>
        /// Returns an empty result for empty input. It picks an error prefix, cuts the text at the
        /// first note, drops filtered lines and hands the rest to ParseWarningList. lineCount,
        /// isJsToOJMode, needTranslateRow, splitChar and errorTranslateType are passed through to
        /// ParseWarningList.
        /// </summary>
        public OJParserErrorResult ParseCppErrorString(string warnings, int lineCount = 0, bool isJsToOJMode = false, bool ojError = true, string splitChar = "[^|^]", bool needTranslateRow = true, ErrorTranslateType errorTranslateType = ErrorTranslateType.REGEX_TRANSLATION)
        {
            var errorResult = new CppNewOJParserErrorResult();

            if (string.IsNullOrEmpty(warnings))
                return errorResult;

            // In judge mode the prefix is the first MainCppErrorRegex match, or empty if there is
            // none. Otherwise it is the fixed "temp.cpp:". An empty prefix sends the raw text down
            // the early-return path below.
            var warningErrorPrex = ojError ? MainCppErrorRegex.Match(warnings) is { Success: true } match ? match.Value : string.Empty : "temp.cpp:";
            //有一些这种情况，先剔除
            if (warnings.Contains("note:"))
            {
                // Everything from the line that holds the first ": note:" onward is cut off, and
                // the text before that line is kept and trimmed. "a.cpp:1:1: error: x\na.cpp:2:1:
                // note: y" becomes "a.cpp:1:1: error: x". If the note is on the first line, the
                // text becomes empty.
                int locationIndex = warnings.IndexOf(": note:", StringComparison.Ordinal);
                if (locationIndex != -1)
                {
                    // 定位前一个换行符位置
                    int lineBreakIndex = warnings.LastIndexOf('\n', locationIndex);

                    // 如果找到换行符，则截取之前的内容，否则返回空字符串
                    warnings = lineBreakIndex != -1 ? warnings.Substring(0, lineBreakIndex).TrimEnd() : "";
                }
            }

            // Without a prefix, any non-empty text is returned whole as a single error with line
            // and column -1. If the note cut left the text empty, control falls through to the
            // splitting below.
            if (string.IsNullOrEmpty(warningErrorPrex))
            {
                // 与前缀无关的报错，包括大海中出现的错误，report2err,不带前缀的某些语句问题
                if (!string.IsNullOrEmpty(warnings))
                {
                    return new CppNewOJParserErrorResult
                    {
                        Info = warnings,
                        ParsedErrors = new List<ParsedError>
                        {
                            new CppNewParsedError
                            {
                                ColumnNumber = -1,
                                LineNumber = -1,
                                WarningMsgStrs = warnings
                            }
                        }
                    };
                }
            }

            // The split is on "\n" only, so a "\r" from CRLF input stays at the end of each item.
            var warningList = warnings.Split(new string[] { "\n" },
                StringSplitOptions.None);
            // 定义一系列 Regex 表达式，用于匹配 "main" 函数、全局范围或行号列表中的报错警告信息
            var mainRegex = IntMainRegex;
            var globalRegex = GlobalScopeRegex;
            var noteWarningRegex = NoteWarningRegex;
            var removeContentRegex = RemoveContentRegex;
            var parsedWarningList = new List<string>();

            // 过滤报错信息
            for (var i = 0; i < warningList.Length; i++)
            {
                var item = warningList[i];
                // A line is dropped whole when it matches the main-function, global-scope,
                // note-warning or content-removal pattern.
                if (mainRegex.IsMatch(item) || globalRegex.IsMatch(item) || noteWarningRegex.IsMatch(item) 
                                            || removeContentRegex.IsMatch(item))
                    continue;

                item = removeContentRegex.Replace(item, "");

                // Lines that are empty or hold only whitespace are not collected.
                if (!string.IsNullOrWhiteSpace(item))
                {
                    parsedWarningList.Add(item);
                }
            }

            // The list is replaced before parsing. ParseWarningList receives errorResult along
            // with the surviving lines, the prefix and the options.
            errorResult.ParsedErrors = new List<ParsedError>();
            if (parsedWarningList.Count != 0)
            {
                ParseWarningList(parsedWarningList, in warningErrorPrex,
                    errorTranslateType, errorResult, isJsToOJMode, lineCount, needTranslateRow, splitChar);
            }
            else
            {
                // 不带前缀的语句的异常
                errorResult.ParsedErrors = new List<ParsedError>
                        {
                            new CppNewParsedError
                            {
                                // This is reached when every line was filtered out. The result is
                                // one error at -1/-1 carrying the note-trimmed text, or a default
                                // "code execution error" message when that text is empty.
                                ColumnNumber = -1,
                                LineNumber = -1,
                                WarningMsgStrs = string.IsNullOrEmpty(warnings)? "代码执行错误":warnings
                            }
                        };
            }
            return errorResult;
        }

        //加入需要代码是否需要重新运行
        public async FSTask<CPPNewErrorInfo> RunOJAnswer(bool isJsToOJMode = false)
        {
            // Runs the judge code with a callback that stops the progress display. It then returns
            // the shared error info, which is null when that info is not a CPPNewErrorInfo.
            await RunOJCode(_ =>
            {
                runCodeHandler.StopProgress();
            }, true);
            return CodeCommonErrorInfo as CPPNewErrorInfo;
        }

        /// <summary>
        /// 运行JS后才会运行原生代码
        /// </summary>
        /// <param name="caoncatPreCode"></param>
        /// <param name="code"></param>
        /// <param name="lineCount">拼接代码引起的代码行号变化</param>
        /// <param name="isJsToOJMode"></param>
        /// <param name="jsEngineErrorInfo"></param>
        /// <returns>transformCode</returns>
        private async FSTask<string> RunJSErrorOJCode(Action<bool> runComplete, string caoncatPreCode, string code, int lineCount = 0, bool isJsToOJMode = false, string jsEngineErrorInfo = "")
        {
            // The parsed syntax is serialized to JSON for the answer, and an empty string is used
            // when parsing gives null.
            var syntaxResult = syntaxProxy.PraseSyntax(code);
            string syntaxResultStr = "";
            if (syntaxResult != null) syntaxResultStr = syntaxResult.ToJson();

            IQuestionAnswer answer;
            if (AnswerBuider == null)
            {
                answer = _repo.LearningModel.questionObjectiveProxy.AnswerBuilder(null, code, 3,
                    (int)_cppCodeCommonInfo.pythonSoftType, 1, 0, _courseProxy.GetLine(),
                    new Base64Util().Encode(code, true),
                    syntaxResultStr);
                // Track info is added only in IDE mission mode, and only on the default builder
                // path.
                if (_repo.LearningModel.learningControlInfo.ideMission)
                {
                    _repo.LearningModel.questionObjectiveProxy.AddTrackInfo(answer);
                }
            }
            else
            {
                answer = AnswerBuider.Invoke(code, _cppCodeCommonInfo.templateCode, 3, (int)_cppCodeCommonInfo.pythonSoftType, 1, string.Empty, _courseProxy.GetLine(), new Base64Util().Encode(code, true),
                    syntaxResult?.lineCount ?? 0, CPPNewCommonInfo);
            }

            CodeErrorReporter codeErrorReporter = new CodeErrorReporter();

            // When error types are not shown, or in JS-to-judge mode, the engine error is
            // localized by LocalErrorCoding. Otherwise the raw engine text is used as is.
            var result = !GameManager.Shared.EnableShowErrorType || isJsToOJMode == true ? codeErrorReporter.LocalErrorCoding(jsEngineErrorInfo, _cppCodeCommonInfo.pythonSoftType, !isJsToOJMode, 0, false) : jsEngineErrorInfo;
          

            _curState = CodeRunState.None;
            OJParserErrorResult OJParserErrorResult = null;
            // The line offset is 2 when the IDE config supplies main-function check code, and 0
            // otherwise. It is later passed to HandleRunResult.
            var lines = !string.IsNullOrEmpty(_repo.AppProxy.IDEConfigModel.SMALLA_RAMMA_IDE_CHECK_MAIN_FUNCTION_CODE) ? 2 : 0;
            ////mco服务返回来的报错
            if (CodeCommonErrorInfo is CPPNewErrorInfo { ojParserErrorResult: not null } cCPPNewErrorInfo)
            {
                OJParserErrorResult = cCPPNewErrorInfo.ojParserErrorResult;
            }
            else
            {
                OJParserErrorResult = GetOJParserErrorResult(result, ignoreWeb: ignoreWeb);
            }

            // Any other result type, including null, is replaced by a placeholder saying the
            // returned result cannot be parsed. This way cppNewOjParserErrorResult is assigned on
            // both branches before it is used below.
            if (!(OJParserErrorResult is CppNewOJParserErrorResult cppNewOjParserErrorResult))
            {
                OJParserErrorResult = new CppNewOJParserErrorResult
                {
                    Info = "返回的结果无法解析",
                    ParsedErrors = new List<ParsedError>
                    {
                        new CppNewParsedError
                        {
                            ColumnNumber = -1,
                            LineNumber = -1,
                            WarningMsgStrs = "返回的结果无法解析"
                        }
                    }
                };
                cppNewOjParserErrorResult = (CppNewOJParserErrorResult)OJParserErrorResult;
            }

            // The shared error info is replaced, and isOJJsRunMode is set to the inverse of
            // isJsToOJMode.
            CodeCommonErrorInfo = new CPPNewErrorInfo { ojParserErrorResult = cppNewOjParserErrorResult, isOJJsRunMode = !isJsToOJMode };

            // The run is recorded as Success with the answer and fresh caches, whatever the parse
            // found. The parsed error detail reaches the model through currenCCErrorInfo below.
            var runResult = new CodeRunResult
            {
                answer = answer,
                answerCommonInfo = new AnswerCommonInfo(),
                classEventCache = new ClassEventCache(),
                ExtraResultCache = new ExtraResultCache(),
                errorInfo = CPPNewErrorInfo,
                state = CodeRunState.Success,
                language = CodeLanguage.Python3
            };
            var learningModel = _repo.LearningModel;
            learningModel.codeRunResultCache = runResult;
            learningModel.currenCCErrorInfo = cppNewOjParserErrorResult;
            learningModel.answersAttempt.Add(answer);
            learningModel.codeStatus = CodeRunState.Success;
            // The stored code is the prefix code joined to the answer's actual code.
            learningModel.code = caoncatPreCode + answer.actual_code;

            // 不采用OJ的报错信息
            if (!this.IsJSEngineError)
            {
                // HandleRunResult runs only when the error did not come from the JS engine. An
                // exception is written to the console and rethrown, so ClearAfter, the notice and
                // ReportRunResult are skipped.
                try
                {
                    HandleRunResult(result, lines);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
            }

            await ClearAfter();
            // The prompt notice is shown only in JS run mode when there is neither a logical nor a
            // complete error. The syntax error counter is reset first when runRegexError has no
            // content.
            if (!isJsToOJMode && !CodeCommonErrorInfo.isLogicalError && !CodeCommonErrorInfo.isCompleteError)
            {
                var promptData = _appProxy.PromptDatas;
                if (string.IsNullOrEmpty(runRegexError.ErrorContent?.Trim()))
                {
                    syntaxProxy.ResetErrorCounter();
                }
                await ErrorNoticeShow(promptData, syntaxProxy.GetCurrentErrorCount(), 0,0);
            }

            ReportRunResult();
            // Returns the prefix joined to the original code that was passed in, not to the
            // answer's actual code.
            return caoncatPreCode + code;
        }
        #region Ide全屏框架服务
        // 获取代码框的内容，OJ专用。

        private string GetOJInputAreaValue()
        {
            // Terminal input is converted to half-width characters. The method returns an empty
            // string when there is no code terminal.
            if (_commonQuickInput.CodeTerminal != null)
            {
                var quickInput = _commonQuickInput.CodeTerminal.GetTerminalInputValue().ToHalfWidth(true);
                return quickInput;

            }
            return string.Empty;
        }

        /// <summary>
        /// A null message array is ignored. In judge (OJ) mode the messages are printed only for a
        /// CPPNewErrorInfo that NeedClearAndPrintTerminal accepts. Other IDE types print directly,
        /// and the flag is true when the array is non-empty. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        public void OnPrintToTerminal(string[] errorMsgs, TerminalRunState terminalRunState,
            CodeCommonErrorInfo cppErrorInfo)
        {
            try
            {
                //OJ模式和skulpt模式不一致，在这里处理。
                if (errorMsgs != null)
                {
                    if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
                    {
                        if (cppErrorInfo is CPPNewErrorInfo temp && NeedClearAndPrintTerminal(temp.isRun,temp.errorType))
                        {
                            _commonQuickInput.CodeTerminal.OnPrintOJTerminal(errorMsgs, terminalRunState,
                                cppErrorInfo);
                        }
                    }
                    else
                    {
                        _commonQuickInput.CodeTerminal.PrintDataToTerminal(errorMsgs, errorMsgs is { Length: > 0 });
                    }
                }

            }

            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeViewController-OnPrintToTerminal");
            }
        }

        /// <summary>
        /// Submit mode leaves the terminal as it is. Null info sets the state with no error. With
        /// error info, the state is set only when the error case is not being shown and
        /// NeedClearAndPrintTerminal accepts the run and error type. Exceptions are logged.
        /// </summary>
        public void SetTerminalRunState(TerminalRunState terminalRunState, CPPNewErrorInfo cppErrorInfo = null,
            bool isShowErrorCase = false, bool isSubmitMode = false)
        {
            try
            {
                if (isSubmitMode)
                {
                    // 提交模式不影响
                    return;
                }
                if (cppErrorInfo == null)
                {
                    _commonQuickInput.CodeTerminal.SetTerminalRunstate(terminalRunState, null);
                    return;
                }

                if (!isShowErrorCase && NeedClearAndPrintTerminal(cppErrorInfo.isRun,cppErrorInfo.errorType))
                {
                    _commonQuickInput.CodeTerminal.SetTerminalRunstate(terminalRunState, cppErrorInfo);
                }

            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeViewController-SetTerminalRunState");
            }
        }



        /// <summary>
        /// Both branches build a NewClassViewController on the "classView" child. Only when a
        /// question is current is the view made visible, with tip click counters, prompt data
        /// callbacks and interaction callbacks wired to that question.
        /// </summary>
        protected override void InitClassView()
        {
            if (_courseProxy.CurQuestion == null)
            {
                _classViewCom = (Window).contentPane
                    .GetChild("classView")
                    .asCom;
                _classViewController =
                    new NewClassViewController(_classViewCom, Mediator, tipsBtn, taskArea);
            }
            else
            {
                _classViewCom = (Window).contentPane
                    .GetChild("classView")
                    .asCom;
                _classViewCom.visible = true;
                _classViewController =
                    new NewClassViewController(_classViewCom, Mediator, tipsBtn, taskArea);
                PromptTipsView tipsView = _classViewController.PromptTipsView;
                // An answer tip click increments AnalyzeClickCount, and any other tip click
                // increments FeedbackClickCount.
                tipsView.ClickTipCallback = (bool isAnswer) =>
                {
                    if (isAnswer) _courseProxy.CurQuestion.AnalyzeClickCount++;
                    else _courseProxy.CurQuestion.FeedbackClickCount++;
                };
                GamePlayTemplate template = _courseProxy.CurQuestion?.template;
                if (template is CodeQuestionTemplate question)
                {
                    PromptData promptData = _appProxy.PromptDatas;
                    if (promptData != null)
                    {
                        // Evaluated each time it is called, so the stay time is the number of
                        // seconds since the question's EnterTime at the moment of the call.
                        promptData.StayTimeFunc = () =>
                        {
                            return Time.realtimeSinceStartup - question.EnterTime;
                        };
                        promptData.WrongTimesFunc = () =>
                        {
                            return question.WrongTimes;
                        };
                        // Returns the larger of the stored count and WrongTimes + SuccessTimes,
                        // and keeps that larger value. A stored 5 with 2 wrong and 1 success
                        // returns 5, while a stored 2 with 3 wrong and 1 success stores and
                        // returns 4.
                        promptData.ClickStartTimesFunc = () =>
                        {
                            if (question.WrongTimes + question.SuccessTimes > _runTimes)
                            {
                                _runTimes = question.WrongTimes + question.SuccessTimes;
                            }

                            return _runTimes;
                        };
                    }
                }

                InitInteractionMessageHelperCallbacks();
            }
        }

        protected override void InitIde(object[] args)
        {
            // The exit action defaults to returning from a question, and is switched to returning
            // from homework view when editing homework.
            _lastExitAction = ScratchViewController.ScratchExitAction.BackFromQuestion;
            if (_isEditHomework)
            {
                _lastExitAction = ScratchViewController.ScratchExitAction.BackFromViewHomework;
            }
        }

        protected override void InitTaskTargetPopup()
        {
        }

        public async void OnPromptWindowsShown(WindowPrompt window, bool visible)
        {
            // The mask mirrors the prompt's visibility. While the web view capture starts, the
            // window is hidden and shown again afterwards, so the capture does not include it.
            _mask.visible = visible;

            if (visible)
            {
                // 某些弹出窗截图后会导致底部窗口被遮罩 
                window.WindowView.visible = false;
                await UIUtil.BeginCaptureWebView(window, true, true);
                window.WindowView.visible = true;
            }
            else
            {
                UIUtil.EndCaptureWebView(window);
            }
        }


        private void OnClickMask()
        {
            // Hides the mask at once and asks listeners to hide the prompt view.
            _mask.visible = false;
            Facade.SendNotificationImmediately("EVT_HIDE_PROMPT_VIEW");
        }


        private void OnBtnTipsClick()
        {
            // The tips action runs only for a NewPromptTipsView. The quick input view is closed
            // whenever a class view controller exists.
            if (_classViewController != null)
            {
                var promptTipsView = _classViewController.PromptTipsView;
                if(promptTipsView is NewPromptTipsView)
                {
                    (promptTipsView as NewPromptTipsView).OnBtnTipsClick();
                }
                _commonQuickInput?.CloseQuickInputView(true);
            }
        }


        private void InitExamButton()
        {
        }

        private async void ConfirmComplete()
        {
            
            VeryFS.Framework.App.Log.Info("[ExamPaper] python ConfirmComplete");
            _appProxy.ExamLearningProxy.TrackCompleteExamEvent();
            // A return value of 1 confirms. The web view capture starts before the finish popup
            // and ends after the awaited popup call returns, and only then is completion handled.
            switch (await UIModule.MsgBox("", "确认完成当前题目吗？", MsgBoxType.OkCancel))
            {
                case 1:
                    await UIUtil.BeginCaptureWebView("PopupExamPaperFinish.Exam", true,
                        true);
                    await Facade.ShowWindowAsync("PopupExamPaperFinish.Exam", new object[] { true }, true);
                    UIUtil.EndCaptureWebView();
                    OnClickBtnComplete();
                    break;
                default:
                    break;
            }
        }

        public bool CheckIdeIsReady(bool needTips = true)
        {
            // With loading removal on, readiness follows IdeIsReady. Otherwise the IDE counts as
            // ready except while JS verification is in progress. Either way, the waiting hint
            // appears only when needTips is set.
            if (GlobalDefine.isRemoveLoading)
            {
                if (!IdeIsReady)
                {
                    if (needTips)
                    {
                        Facade.ShowHint("等待IDE准备完毕....", false);
                    }
                    return false;
                }
                return true;
            }

            if (isJsVerifyIng)
            {
                if (needTips)
                {
                    Facade.ShowHint("等待IDE准备完毕....", false);
                }
                return false;
            }
            return true;
        }


        protected override async void ShowSceneMenuAsync()
        {
            // Guards run in order: IDE readiness, a student in a live course, closing, and a
            // visible parent guide. Any failure leaves the run untouched.
            if (!CheckIdeIsReady(true))
                return;
            if (_appProxy.isInLiveCourse && _appProxy.isStudent)
            {
                Facade.ShowHint("直播课中无法选关", false);
                return;
            }

            if (_closing)
                return;
            
            if (parentGuide != null && parentGuide.visible)
                return;

            Facade.SendNotification("CLOSE_IM_VIEW");
            _courseProxy.LearningProxy.TrackClassNodeListShowProperties();
            _courseProxy.LearningProxy.TrackClassNodeListClickEvent();
            StopRun(false);
            // A non-int popup result counts as 0, and only a scene id above 0 triggers a jump. The
            // eye protection view is awaited first when it is active.
            int sceneId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main") as int? ?? 0;
            if (sceneId > 0)
            {
                if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active)
                {
                    StageView?.Stop();
                    await EyeProtection.Instance.ShowEyeProtectionView(true, true, _courseProxy.LearningProxy.ActionObject); 
                }

                Jump2Scene(sceneId);
            }
        }

        private async void Jump2Scene(int sceneId)
        {
            // Records the jump and stores the target scene before quitting the IDE with a
            // back-from-question exit.
            _courseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);
            _nextSceneId = sceneId;
            await QuitIDE(ScratchViewController.ScratchExitAction.BackFromQuestion, false, false);
        }

        private void OnClickResize()
        {
        }


        public async void OnClickReset()
        {
            if (!CheckIdeIsReady(true))
                return;

            _commonQuickInput.CloseQuickInputView(false);

            if (_isRunning==true)
                StopRun(false);
            var content = _isEditHomework ? "确定要重做吗？" : "要恢复到预置代码吗？";
            var ret = await UIModule.MsgBox("提示", content,
                       MsgBoxType.OkCancel);
            // Runs only on OK. Inside a share node that has a draft URL, the extend JSON is
            // restored and the project is reloaded from the draft. In all other cases ResetProject
            // restores the defaults. The terminal is then set back to None.
            if (ret is 1)
            {
                CCDebugResetCode();
                if (_courseProxy.IsInShareNode())
                {
                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl))
                    {
                        _cppCodeCommonInfo.projectExtendJson = "";
                        if (!string.IsNullOrEmpty(_cppCodeCommonInfo.originProjectExtendJson))
                            _cppCodeCommonInfo.projectExtendJson = _cppCodeCommonInfo.originProjectExtendJson;
                        SetEditableData();
                        ResetProjectByUrl(_cppCodeCommonInfo.draftUrl, false, true, false);
                    }
                    else
                    {
                        ResetProject(false);
                    }
                }
                else
                {
                    ResetProject(false);
                }

                SetTerminalRunState(TerminalRunState.None, null, false, false);
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_reset_click");
            }
        }


        // 重置工程
        // isByLive 直播记录标记用于区分普通重置与直播用重置。
        public async void ResetProjectByUrl(string projectUrl, bool isByLive=false, bool isReset = false, bool resetDefaultCode=false)
        {
            // The URL must fit the IDE type. A code-suffix file is rejected for Skulpt and a .zip
            // is rejected for any other type. A rejection only sends the preview status false.
            if ((projectUrl.EndsWith(CppNewConstDefine.CodeSuffix))
                && _cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                Facade.SendNotification("EVT_LIVE_COURSE_START_PREVIEW_STATUS", false);
                return;
            }
            if (projectUrl.EndsWith(".zip")
                && _cppCodeCommonInfo.ideType != PythonSoftIdeType.Skulpt)
            {
                Facade.SendNotification("EVT_LIVE_COURSE_START_PREVIEW_STATUS", false);
                return;
            }
            StopRun(false);
            UIModule.ShowModalWait();
            CourseProxy.Start_SW(false);
            ClearConsole();
            byte[] projectData = await GetDataFromServer(projectUrl, null, true);
            // When the download fails, the wait UI is closed and the method returns without
            // sending any finish notification, even for a live reset.
            if (projectData == null)
            {
                CourseProxy.Stop_SW(false);
                UIModule.CloseModalWait();
                return;
            }

            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                // A Skulpt project replaces the whole tab set. The workspace is overwritten from
                // the extracted folder only when unzipping succeeds, and the default file is still
                // opened and the directory list refreshed either way.
                openCodePages.Clear();
                nameAndCodeDic.Clear();
                curOpenFileName = null;
                
                var unzipRet = await UnzipFileToDir(projectData, projectUrl);
                if (unzipRet)
                {
                     PythonSoftUtil.CopyDirectory(ProjectPath + skulptZipName, ProjectPath + workspace);
                }
        
                await OpenFile(ProjectPath + workspace + "/" + _cppCodeCommonInfo.defaultOpenFile);

                // 刷新列表
                Facade.SendNotification("EVT_PYTHON_SOFT_UPDATE_DIR", ProjectPath + workspace);
            }
            else
            {
                // Other IDE types treat the data as UTF-8 source. With resetDefaultCode set it
                // also becomes the default that ResetProject falls back to.
                var downloadCode = Encoding.UTF8.GetString(projectData);
                if (resetDefaultCode) defaultCodeFromServer = downloadCode;
                await SetEditorString(downloadCode);
            }

            await FSTask.Delay(100);
            CourseProxy.Stop_SW(false);
            UIModule.CloseModalWait();
            // A live caller is told the preview stopped when isReset is set, and that it started
            // otherwise.
            if (isByLive)
            {
                Facade.SendNotification(isReset ? "EVT_LIVE_COURSE_STOP_PREVIEW_FINISH" : "EVT_LIVE_COURSE_START_PREVIEW_FINISH");
            }
        }

        private async void ResetProject(bool isByLive=false)
        {
            CourseProxy.Start_SW(false);
            ClearConsole();
            // The extend JSON goes back to its original value, or to an empty string when there is
            // none.
            _cppCodeCommonInfo.projectExtendJson = "";
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.originProjectExtendJson))
                _cppCodeCommonInfo.projectExtendJson = _cppCodeCommonInfo.originProjectExtendJson;
            SetEditableData();
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                openCodePages.Clear();
                nameAndCodeDic.Clear();
                curOpenFileName = null;
                // Unlike the URL reset, the workspace is rebuilt from the default extracted
                // folder.
                PythonSoftUtil.CopyDirectory(ProjectPath + defaultskulptZipName, ProjectPath + workspace);

                // 打开当前课题的默认代码
                await OpenFile(ProjectPath + workspace + "/" + _cppCodeCommonInfo.defaultOpenFile);

                // 刷新列表
                Facade.SendNotification("EVT_PYTHON_SOFT_UPDATE_DIR", ProjectPath + workspace);
            }
            else
            {
                bool isReset = false;
                string resetCode = null;
                if(CppNewCodeCommonMission != null)
                {
                    CppNewCodeCommonMission.ResetImitation();

                }
                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectUrl))
                {// 优先使用下入口的资源，可能与默认代码不一致
                    // The callback keeps only the first content it receives. The wait has a limit
                    // of 8. If nothing arrived in time, defaultCodeFromServer is used.
                    GetContentFromServer(_cppCodeCommonInfo.projectUrl, (c) => {
                        if (!isReset)
                        {
                            resetCode = IL2CppUtility.GetEncodingBOMStr(c);
                            isReset = true;
                        }                        
                    }, false, false);
                    await TimeOutCheck(() => isReset, 8f, "ResetProject");
                    await SetEditorString(isReset? resetCode: defaultCodeFromServer);
                }   
                else
                {
                    // 兜底代码测试可以使用该路径
                    await SetEditorString(defaultCodeFromServer);
                }
                    
            }

            await FSTask.Delay(100);
            CourseProxy.Stop_SW(false);
            if (isByLive)
            {
                Facade.SendNotification("EVT_LIVE_COURSE_STOP_PREVIEW_FINISH");
            }

           
        }

        // 直播切换主题到JS
        private void HandleEvtUpdateSoftTheme(bool isDark=false)
        {
            // The same theme name is sent to the editor's SetEditorTheme script and to the
            // mission's target web view.
            var darkTheme = isDark ? "dark" : "light";
            IdeBrowser?.EvaluateJavaScript($"SetEditorTheme(\"{darkTheme}\")", (string data) => {}, true);
            this.CodeCommonMission.SwitchTargetWebTheme(darkTheme);
        }

        #region Ide多文件编辑交互

        public void SetEditorByOpenName()
        {
            // Does nothing when no file is current. Otherwise it puts the cached text into the
            // editor without awaiting it.
            if (string.IsNullOrEmpty(curOpenFileName))
                return;
            var editorCode = GetCodeFromMemByFileName(curOpenFileName);
            SetEditorString(editorCode);
        }


        public void CheckCurOpenFile()
        {
            // When the current file is no longer open, the most recent tab at index 0 becomes
            // current, or an empty name when no tabs are left. With no current file, the buttons
            // are hidden, the editor is cleared and unfocused, and quick input is closed.
            if (!openCodePages.Contains(curOpenFileName))
            {
                if (openCodePages.Count > 0)
                {
                    curOpenFileName = openCodePages[0];
                }
                else
                {
                    curOpenFileName = "";
                }
            }
            groupBtns.visible = !string.IsNullOrEmpty(curOpenFileName);
            if (string.IsNullOrEmpty(curOpenFileName))
            {
                SetEditorString("");
                SetIdeFocused(false);
                _commonQuickInput?.CloseQuickInputView(true);
            }
           
        }


        public void DeleteFile(string filename)
        {
            // The name is normalized with GetFileName before it is removed from both the tab list
            // and the cache.
            filename = GetFileName(filename);
            if (openCodePages.Contains(filename))
            {
                openCodePages.Remove(filename);
            }
            if (nameAndCodeDic.ContainsKey(filename))
            {
                nameAndCodeDic.Remove(filename);
            }
       
            CheckCurOpenFile();
            RefreshCodeItem();
        }

        public async FSTask CacheEditingCode()
        {
            var content = await GetEditorString();
            // Nothing is cached when the editor text or the current name is null. Otherwise the
            // text is stored and the file is moved to the front and selected.
            if(content!=null && curOpenFileName != null)
            {
                if (!nameAndCodeDic.ContainsKey(curOpenFileName))
                {
                    nameAndCodeDic.Add(curOpenFileName, content);
                }
                else
                {
                    nameAndCodeDic[curOpenFileName] = content;
                }
                AddCodeFileList(curOpenFileName);
            }          
        }

        /// <summary>
        /// 重命名某个文件
        /// </summary>
        /// <param name="sourceFileName">旧文件名</param>
        /// <param name="destFileName">新文件名</param>
        public void RenameFile(string sourceFileName, string destFileName)
        {
            // Only the first matching tab is renamed, and it keeps its position. If the new name
            // already has cached text, Dictionary.Add throws ArgumentException.
            sourceFileName = GetFileName(sourceFileName);
            destFileName = GetFileName(destFileName);
            for (var i = 0; i < openCodePages.Count; i++)
            {
                if (openCodePages[i] == sourceFileName)
                {
                    openCodePages[i] = destFileName;
                    break;
                }
            }
            if(nameAndCodeDic.ContainsKey(sourceFileName))
            {
                var content = nameAndCodeDic[sourceFileName];
                nameAndCodeDic.Remove(sourceFileName);
                nameAndCodeDic.Add(destFileName, content);
            }
            CheckCurOpenFile();
            RefreshCodeItem();
            SetEditorByOpenName();
        }

        public void AddCodeFileList(int index)
        {
            // An index at or beyond the end is ignored.
            if (index < openCodePages.Count)
            {
                var file = openCodePages[index];
                AddCodeFileList(file);
            }
        }

        /// <summary>
        /// 添加某个文件到缓存
        /// 将该文件放到最前
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="refreshTree">是否刷新一次列表</param>
        public void AddCodeFileList(string fileName, bool refreshTree = false)
        {
            // Moves the name to the front and selects it. For example ["a","b","c"] with "c"
            // becomes ["c","a","b"].
            if (openCodePages.Contains(fileName))
            {
                openCodePages.Remove(fileName);
            }
   
            openCodePages.Insert(0, fileName);
            OnSelectCode(fileName);
        }

        private void RemoveItemFromCodeFileList(int index)
        {
            // An index at or beyond the end is ignored. After a removal, the current file is
            // rechecked before the list is redrawn.
            if (index < openCodePages.Count)
            {
                openCodePages.RemoveAt(index);
                CheckCurOpenFile();
                RefreshCodeItem();
            }
        }
        #endregion
        #endregion
    }
}
