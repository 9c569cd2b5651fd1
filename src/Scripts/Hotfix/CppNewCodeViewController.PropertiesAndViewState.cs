/*
 * Holds the view state and UI wiring of a C++ code IDE screen. It exposes the browser, mission,
 * terminal and info objects as properties and builds the windowed stage's click handlers. It also
 * drives title-bar and submit-button visuals, and provides helpers that prepare submitted code,
 * remap compiler error line numbers and choose an error translation mode. GetProjectData fills the
 * static _jsValueContent and the frontCode prefix, which ParseJSDataByServer and
 * ReplaceRealCodeLine read later, so it must run first. H5GetDomInfo asks one of several embedded
 * browsers for DOM data and polls for up to 3000 ms for the answer.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using static Dravilix.Morton3D.Player.Config.Question;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FairyGUI;
using DG.Tweening;
using Scripts.Brush;
using uid = System.Int64;
using cid = System.Int64;
using tid = System.Int64;
using aid = System.Int64;
using gid = System.Int64;
using Scripts.Hotfix;
using System.Text.RegularExpressions;
using System.Text;
using Base64 = Base64Decoder;
using PythonServer = PythonWebServer;
using Type = System.Type;
using Object = UnityEngine.Object;
using UnityEngine.Networking;
using System.Diagnostics.Contracts;
using Application = UnityEngine.Application;
using Hetu.Block;


namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        // The JS code last built for the stage.
        private string _dataJsCode;

        /// <summary>
        /// Static, so it is shared by every instance; while true, IdeIsReady reports false.
        /// GetProjectData resets it to false.
        /// </summary>
        public static bool isJsVerifyIng = false;
        /// <summary>
        /// Base64 of the code being submitted, written by GetProjectData and passed to
        /// VerifyJsResult by ParseJSDataByServer; static, so the last writer wins across instances.
        /// </summary>
        public static string _jsValueContent = null;

        /// <summary>
        /// Captures a leading "line:column:" pair such as "12:5:"; Multiline makes ^ match at the
        /// start of every line of a multi-line compiler message.
        /// </summary>
        private static readonly Regex NUMBER_MATCH_REGEX = new Regex(@"^(\d+):(\d+):", RegexOptions.Multiline);
        /// <summary>
        /// Matches, at the start of any line, one of a fixed set of runtime status messages (error
        /// code, time or memory limit, illegal instruction, output limit, empty test code and
        /// similar).
        /// </summary>
        private static readonly Regex StrictTranslationPattern = new Regex(@"^(运行错误[，,]错误码:\d+[，,].+|超出预设运行时间上限|内存访问错误|内存分配异常|程序包含非法指令|浮点运算错误|触发非零退出状态|输出内容超出最大限制|当前系统调用被禁止使用|超出预设运行内存上限|测试代码不能为空!)", RegexOptions.Multiline);
        /// <summary>
        /// Matches each "main.c:" location prefix in compiler output.
        /// </summary>
        private static readonly Regex MainCppErrorRegex = new Regex(@"main\.c:");
        /// <summary>
        /// Matches a parameterless "int main()" declaration preceded by at least one whitespace
        /// character.
        /// </summary>
        private static readonly Regex IntMainRegex = new Regex(@"\s+int\s+main\(\s*\)");
        /// <summary>
        /// Matches the global-scope marker in either its English or its Chinese compiler wording.
        /// </summary>
        private static readonly Regex GlobalScopeRegex = new Regex(@"(global\s+scope\s*:)|(在全局域)");
        /// <summary>
        /// Matches "note:" or "warning:" labels preceded by whitespace.
        /// </summary>
        private static readonly Regex NoteWarningRegex = new Regex(@"\s+note:\s*|\s+warning:\s*");
        /// <summary>
        /// Matches include-trace lines and /usr/include paths, together with the rest of their
        /// line.
        /// </summary>
        private static readonly Regex RemoveContentRegex = new Regex(@"\s+In file included from.*|\s+from /usr/include/.*|\s+/usr/include/.*|/usr/include/.*");

        /// <summary>
        /// Notification names listed by this controller.
        /// </summary>
        public static readonly string[] notificationInterests = new string[]
        {
            "EVT_MAGIC_PYTHON_NOTICE_RESULT",
            "EVT_IDE_ENTERED",
            "EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW",
            "EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE",
            "IDE_QUIT"
        };

        #region App->IDE->Web.js->H5 赋值
        public bool _isHintShowing { get; set; }

        #endregion

        #region 界面
        public AbstractStageView StageView { get; set; }

        public int tutorialIndex { get; set; }

        public CodeCommonMission CodeCommonMission { get; set; }

        public EmbeddedBrowser IdeBrowser => _ideBrowser;

        /// <summary>
        /// As-cast, so this is null whenever CodeCommonMission is not a CppNewCodeCommonMission.
        /// </summary>
        public CppNewCodeCommonMission CppNewCodeCommonMission => CodeCommonMission as CppNewCodeCommonMission;

        public CppNewCodeCommonTerminal CppNewCodeCommonTerminal
        {
            get => _cppNewCodeCommonTerminal;
            set => _cppNewCodeCommonTerminal = value;
        }

        public CPPNewCommonInfo CPPNewCommonInfo => _cppCodeCommonInfo;

        /// <summary>
        /// The setter uses an as-cast, so assigning any CodeCommonInfo that is not a
        /// CPPNewCommonInfo stores null.
        /// </summary>
        public CodeCommonInfo CodeCommonInfo
        {
            get => _cppCodeCommonInfo;
            set => _cppCodeCommonInfo = value as CPPNewCommonInfo;
        }

        public ClassViewController ClassViewController => _classViewController;

        public bool isLargeStage { get; set; }

        #endregion
        #region IDE回调界面

        /// <summary>
        /// IDE输入场景回调
        /// </summary>
        public Action onWaitInput { get; set; }

        /// <summary>
        /// IDE打印控制台文字
        /// </summary>
        public Action<string, bool> onPrintTerminal { get; set; }

        /// <summary>
        /// IDE清除控制台文字
        /// </summary>
        public Action onClearConsole { get; set; }

        /// <summary>
        /// 刷新代码项
        /// </summary>
        public Action<string> onRefreshCodeItem { get; set; }

        /// <summary>
        /// 界面大小改变
        /// </summary>
        public Action OnStageSizeChange { get; set; }


        #endregion
        #region IDE->Web.js->App 事件接收


        #endregion

        public bool _isRunning { get; set; }

        public bool _isRunningUIState { get; set; }

        public bool _isExecuteFinish { get; set; }

        /// <summary>
        /// All three must hold: the IDE registered, the scratch IDE is ready, and no JS
        /// verification is in progress.
        /// </summary>
        public bool IdeIsReady => _isIdeRegisterReady && scratchIdeIsReady && !isJsVerifyIng;

        /// <summary>
        /// The composition string is refreshed only while the IDE has focus, but the terminal
        /// position check runs on every call.
        /// </summary>
        private void OnUpdate()
        {
            if (isIdeFocus)
            {
                _commonQuickInput?.UpdateIDECompositionString(null);
            }
            _cppNewCodeCommonTerminal?.CheckNeedAdjustTerminalPos();
        }

        /// <summary>
        /// Wires the windowed stage found by child name under _rootView; each handler acts only
        /// when the info object says the code runs in a window.
        /// </summary>
        private void OnCreate_Scratch()
        {
            windowedStage = _rootView.GetChild("windowedStage").asCom;

            var stageCom = windowedStage.GetChild("stageCom").asCom;
            gWindowedContentCom = stageCom.GetChild("content").asCom;
            var btnClose = stageCom.GetChild("btnClose").asButton;
            btnClose.onClick.Add(() =>
            {

                if (_cppCodeCommonInfo.runInWindow)
                {
                    SetWindowedScratchStatus(false);
                }
            });

            // A click on the stage closes the quick input view unless the focused object is the
            // stage input field; with no focus at all it closes and returns.
            stageCom.onClick.Set(() =>
            {
                if (_cppCodeCommonInfo.runInWindow)
                {
                    if (FairyGUI.GRoot.inst.focus == null)
                    {
                        _commonQuickInput.CloseQuickInputView(true);
                        return;
                    }
                    if (FairyGUI.GRoot.inst.focus.name != "stageInputField")
                    {
                        _commonQuickInput.CloseQuickInputView(true);
                    }
                }


            });


            // Clicking the stage background closes the DIY keyboard and the quick input.
            var btnFullScreen1 = windowedStage.GetChild("stage_bg").asGraph;
            btnFullScreen1.onClick.Set(() =>
            {
                StageView?.CloseDiyAndQuickInput();
                _commonQuickInput.CloseQuickInputView(true);
            });
        }

        /// <summary>
        /// The setter always re-enables stage input with true, whatever value is assigned.
        /// </summary>
        public bool isIdeFocus { get
            {
                return _isIdeFocus;
            }
            set
            {
                _isIdeFocus = value;
                SetEnableStageInput(true);
            }
        }

        /// <summary>
        /// Closing disables board mouse input and stops execution. Opening stops the current run
        /// and clears the input (the DIY keyboard or the editor). It then shows the matching
        /// keyboard and clears the console. Finally it polls every 20 ms until the workspace
        /// reports it can stop, with no upper bound on the wait.
        /// </summary>
        protected async FSTask SetWindowedScratchStatus(bool isOpen)
        {

            StageView.BoardView.MouseEnabled = isOpen;                          //游戏界面
            if (isOpen == false)
            {
                StopExcuteScratch();
            }
            else
            {
                Stop();
                if (_commonQuickInput.useDiyKeyboard)
                {
                    _commonQuickInput.SetInputString("");
                }
                else
                {
                    SetEditorString("");
                }
                if (_commonQuickInput.useDiyKeyboard && _commonQuickInput.diyKeyboard != null)
                {
                    ShowDiyKeyboard(true);
                }
                else if (_commonQuickInput.useStandardKeyboard)
                {
                    SetScratchInputFocus(false);
                }
                OnClearConsole();

                while (!StageView.IsWorkspaceCanStop())
                {
                    await FSTask.Delay(20);
                }
            }
        }
        /// <summary>
        /// Errors from stopping are caught and logged, so callers continue even if the stage fails
        /// to stop.
        /// </summary>
        private void StopExcuteScratch()
        {
            try
            {
                StageView?.Stop();
                SetEnableStageInput(true);

            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("StopScratch error: " + ex.Message + "\n" + ex.StackTrace);
            }
        }


        public override FairyGUI.GComponent GetDifficultyCom()
        {
            return taskTitleBar.GetChild("difficulty").asCom.GetChild("difficulty").asCom;
        }
        public override void SetDifficultyVisible(bool visible)
        {
            var controller = taskTitleBar.GetChild("difficulty").asCom.GetController("showDifficulty");
            controller?.SetSelectedPage(visible ? "true" : "false");
        }
        /// <summary>
        /// A visible gold row adds a 71-unit height offset. The mission browser is resized to the
        /// floored web view size only when the mission is the C++ type and its browser exists.
        /// </summary>
        public override void SetGoldVisible(bool visible)
        {
            taskArea.GetController("showGold").SetSelectedPage(visible ? "true" : "false");
            GoldTaskMissionHeightOffset = visible ? 71 : 0;
            if (CppNewCodeCommonMission != null)
            {
                if (CodeCommonMission != null && CodeCommonMission.missionContentWebBrowser != null)
                {
                    PythonSoftUtil.ResizeWeb(CodeCommonMission.missionContentWebBrowser, Mathf.FloorToInt(taskMissionWebView.size.x), Mathf.FloorToInt(taskMissionWebView.size.y), WebViewType.TaskTarget, "CppNewCodeViewController.UI.SetGoldVisible", true);
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions.
        /// </summary>
        private async void CloseWindowsScratchAndVirtualKeyboard()
        {
            if (_cppCodeCommonInfo.runInWindow)
            {
                await  SetWindowedScratchStatus(false);
            }
        }

        public override GComponent GetGoldLabel()
        {
            return taskArea.GetChild("gold").asCom;
        }
        /// <summary>
        /// After the base sets the label, OJ IDEs override it with a homework or plain OJ variant.
        /// </summary>
        public override void UpdateGoldLabelType(Dravilix.Morton3D.Player.Question question)
        {

            base.UpdateGoldLabelType(question);
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {
                this.SetGoldLabelType(_isHomework ? "homeworkOJ" : "ojIde");
            }
        }

        #region 变量命令解析
        /// <summary>
        /// Returns 0 when there is no current question or its template is not a code template.
        /// </summary>
        public override int GetWrongTimes()
        {
            if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate codeTemplate)
            {
                return codeTemplate.WrongTimes;
            }
            return 0;
        }

        public override void FillBehaviourInfo(Dravilix.Morton3D.Player.Question question)
        {
            if (question?.template is CodeQuestionTemplate codeTemplate)
            {
                var behaviorInfo = new BehaviorInfo();
                // First try is 1 only when WrongTimes is 0 and IsRight equals 1; for example,
                // WrongTimes 0 with IsRight 0 gives 0.
                behaviorInfo.isFirstTry = (codeTemplate.WrongTimes >= 1 || question.IsRight != 1) ? 0 : 1;
                question.behaviorInfo = behaviorInfo;
            }
        }
        #endregion 变量命令解析

        #region 提交按钮状态
        /// <summary>
        /// While saving, the flex graph only grows, to at least the save-state width. Otherwise it
        /// spans from its own x to the title's right edge: for flex.x 10, title.x 30 and title
        /// width 80, the width becomes 100.
        /// </summary>
        protected override void SetSubmitBtnSaving(bool saving)
        {
            var commitBtn = codeTitleBar.GetChild("CommitBtn").asCom;
            commitBtn.GetController("saveState").SetSelectedPage(saving ? "saving" : "none");
            var saveState = commitBtn.GetChild("saveState").asCom;
            var flex = commitBtn.GetChild("flex").asGraph;
            float saveStateWidth = saveState.width;
            if (saving)
            {
                if (flex.width < saveStateWidth)
                {
                    flex.width = saveStateWidth;
                }
            }
            else
            {
                var title = commitBtn.GetChild("title").asTextField;
                flex.width = title.x - flex.x + title.width;
            }
        }

        protected override void ShowSubmitBtnSaveSuccess()
        {
            var commitBtn = codeTitleBar.GetChild("CommitBtn").asCom;
            commitBtn.GetController("saveState").SetSelectedPage("success");
        }

        protected void ShowCommitBtnAnim()
        {
            var commitBtn = codeTitleBar.GetChild("CommitBtn").asCom;
            var transition = commitBtn?.GetTransition("t0");
            // FairyGUI Transition.Play with times -1 loops the "t0" transition until
            // StopCommitBtnAnim stops it.
            transition?.Play(-1, 1f, 0f, -1f, null);
        }

        private void StopCommitBtnAnim()
        {
            var commitBtn = codeTitleBar.GetChild("CommitBtn").asButton;
            var transition = commitBtn?.GetTransition("t0");
            transition?.Stop();
        }
        #endregion

        #region 回调指令解析
        public bool RestartBoxShow { get; set; }

        #endregion


        #region CodeIde服务器

        /// <summary>
        /// WEB-CODE-IDE服务器
        /// </summary>
        public static string CodeIDEServer
        {
            // Reading this property first writes the shared static ServerPath, then appends the
            // page name to the resulting base URL.
            get
            {
                PythonServer.ServerPath = CppNewConstDefine.WebCodeType;
                return PythonServer.GetHttpUrl() + "ide.html";
            }
        }
        /// <summary>
        /// WEB-CODE-IDE服务器
        /// </summary>
        private string CodeWebViewServer
        {
            // Sets the same static ServerPath as CodeIDEServer, so the two pages share one base
            // URL.
            get
            {
                PythonServer.ServerPath = CppNewConstDefine.WebCodeType;
                return PythonServer.GetHttpUrl() + "webview.html";
            }
        }
        #endregion


        #region Html页面通信
        /// <summary>
        /// 获取Html页面
        /// </summary>
        /// <param name="xPath">dom节点的XPath地址</param>
        /// <param name="iframe">是否是内iframe节点，0表示不是内节点</param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<string> H5GetDomInfo(string xPath, string browserName, int iframe)
        {

            // The XPath is Base64-encoded and wrapped in double quotes so it can be passed as a JS
            // string literal.
            xPath = Base64.Base64Encode(xPath);
            xPath = "\"" + xPath + "\"";
            var domInfo = string.Empty;
            var isGetOk = false;
            var time = 0;

            EmbeddedBrowser targetBrowser = null;

            // An unknown browser name leaves targetBrowser null; the JS call is then skipped and
            // the method waits the full timeout.
            switch (browserName)
            {
                case "ide":
                    targetBrowser = _ideBrowser;
                    break;

                case "popupH5":
                    targetBrowser = _webH5Browser;
                    break;
                case "task":
                    targetBrowser = CodeCommonMission?.missionContentWebBrowser;
                    break;
                case "imitation":
                    targetBrowser = CppNewCodeCommonMission?.imitationContentWebBrowser;
                    break;
                default:
                    break;
            }

            // With iframe 1 the result arrives through setIframeDomInfoDelegate, called from
            // elsewhere, and is URL-unescaped on non-mobile platforms. With iframe 0 it arrives
            // through the EvaluateJavaScript callback below.
            setIframeDomInfoDelegate = null;
            if (iframe == 1)
            {
                setIframeDomInfoDelegate = (data) =>
                {
                    if (!UnityEngine.Application.isMobilePlatform)
                    {
                        data = Uri.UnescapeDataString(data);
                    }
                    domInfo = data;
                    isGetOk = true;
                };
            }
            targetBrowser?.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", (data) =>
            {
                if (iframe == 0)
                {
                    domInfo = data;
                    isGetOk = true;
                }
            }, true);

            // Polls in 200 ms steps, so it gives up after at most 15 waits (3000 ms).
            while (!isGetOk && time < 3000)
            {
                time += 200;
                await FSTask.Delay(200);
            }


            // On timeout domInfo is still empty and is decoded and returned anyway.
            if (time >= 3000)
            {
                UnityEngine.Debug.Log("AirTest GetDomInfo time out");
            }
            return Base64.Decode(domInfo);
        }
        #endregion


        #region OJ数据结构
        /// <summary>
        /// 是否正在等待输入
        /// </summary>
        public bool isWaitingInput { get; set; }

        public string frontCode { get; set; }

        public string endCode { get; set; }

        public string studentCodeRetract { get; set; }

        public bool isDebugMode { get; set; }

        #endregion 数据初始化

        #region oj代码页面初始化

        /// <summary>
        /// 初始化默认OJ代码
        /// </summary>
        /// <param name="bytesData"></param>
        /// <returns></returns>
        public async FSTask InitDefaultCode(byte[] bytesData = null)
        {
            // OJ IDEs send the Base64 editable code to the editor through a notification; other
            // IDE types use the base initialisation.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {

                //返回主线程指定插入代码
                Facade.SendNotification(NotifyID.CMD_IDE_EDITEREVALUATE, $"code={Base64.Base64Encode(_cppCodeCommonInfo.editableCode)}");
            }
            else
            {
                base.InitDefaultCode();
            }

        }

        /// <summary>
        /// 把脚本数据发送至沙盒
        /// </summary>
        public async FSTask<bool> ParseJSDataByServer()
        {
            // Verifies the Base64 code prepared by GetProjectData, then marks execution finished
            // and returns true.
            await VerifyJsResult(_jsValueContent);

            
            _isExecuteFinish = true;
            return true;
        }

        /// <summary>
        /// 关于javascript脚本数据所有对外接口
        /// </summary>
        /// <returns></returns>
        public async FSTask<bool> GetProjectData(byte[] Codes = null)
        {
            // Shared static state is reset before the new code is read.
            _jsValueContent = "";
            isJsVerifyIng = false;
            string value = "";
            if (Codes != null)
            {
                value = UTF8Encoding.UTF8.GetString(Codes);
            }
            // When the current question has a code template, its SubmitedCode replaces any code
            // passed in Codes.
            if (_courseProxy.CurQuestion.template is CodeQuestionTemplate codeTemplate)
            {
                value = codeTemplate.SubmitedCode;
            }
            _jsValueContent = Base64.Base64Encode(value);
            try
            {
                // In teacher mode it returns after _jsValueContent is set, before frontCode and
                // _dataJsCode are built.
                if (_cppCodeCommonInfo.isTeacherMode)
                {
                    return true;
                }

                string error = GetWrongString();
                string outputCode = value;

                // The prefix is the wrong-answer string, a semicolon and a newline;
                // ReplaceRealCodeLine counts its lines to shift reported error lines back to the
                // user's code.
                frontCode = error + ";" + Environment.NewLine; //先错误，再输出

                endCode = "";
                frontCode = frontCode == null ? "" : frontCode;
                endCode = endCode == null ? "" : endCode;
                _dataJsCode = frontCode + outputCode + endCode;


                // Each "\n\n" becomes " \n" in the stored code.
                _dataJsCode = (frontCode + outputCode + endCode).Replace("\n\n", " \n");

                await FSTask.CompletedTask;
            }
            catch (Exception)
            {
                // 捕获所有可能的异常
                return false;
            }

            return true;
        }
        #endregion

        #region 提交按钮组件
        /// <summary>
        /// Judging requires terminal output from a run; without it, non-teacher users get a tip and
        /// nothing is submitted.
        /// </summary>
        public async FSTask ClickOjSubmit()
        {
            var rawText = CppNewCodeCommonTerminal.rawText;
            if (string.IsNullOrEmpty(rawText))
            {
                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    AppBridge.Instance.ShowTip("请先完成运行后，再进行评判操作。");

                    return;
                }
            }
            OnumpOJCodeOperation();
        }
        #endregion


        #region
        private string ReplaceRealCodeLine(string errorMsg, string[] pattern, bool isFromOj = false)
        {
            foreach (var item in pattern)
            {
                Match match = Regex.Match(errorMsg, item);

                if (match.Success)
                {
                    // 提取匹配到的数字
                    string resStr = match.Groups[1].Value;

                    int replaceRow = -100;
                    // If parsing fails, TryParse sets replaceRow to 0, so the else branch runs and
                    // the message becomes the captured group text.
                    int.TryParse(resStr, out replaceRow);
                    global::IL2Log.Log("匹配的数字是: " + replaceRow, TAG);
                    var realLineNumber = 0;
                    if (replaceRow != 0)
                    {

                        if (isFromOj)
                        {
                            realLineNumber = replaceRow;
                        }
                        else
                        {
                            int codeLine = 0;
                            string[] resArr = null;

                            if (!string.IsNullOrEmpty(frontCode))
                            {
                                resArr = frontCode.Split('\n');
                                codeLine = resArr.Length;
                            }
                            //处理行数问题，如果是代码框中最后一行未加换行符，会导致获取的行数多一行 
                            if (resArr != null)
                            {
                                // A trailing newline leaves an empty last element, which is not a
                                // line of prefix code.
                                if (string.IsNullOrEmpty(resArr[resArr.Length - 1]))
                                    codeLine--;
                            }

                            realLineNumber = replaceRow - codeLine;
                            string pattern1 = @"(\d+):(\d+)";
                            // Every "number:number" pair in the message is rewritten with the same
                            // real line, keeping each column.
                            errorMsg = Regex.Replace(errorMsg, pattern1, match =>
                            {
                                string firstNumber = match.Groups[1].Value;
                                string secondNumber = match.Groups[2].Value;

                                return $"{realLineNumber}:{secondNumber}";
                            });
                        }
                    }
                    else
                    {
                        errorMsg = resStr;
                    }
                    CallJsCode("AddErrorLine", realLineNumber.ToString(), true);
                    return errorMsg;
                }
            }
            return errorMsg;
        }



        /// <summary>
        /// 自动转化Error返回内容
        /// </summary>
        /// <param name="errorMsg"></param>
        protected async FSTask<string> CheckSystemError(string errorMsg, string[] linePattern, bool isJsToOJMode)
        {
            // Everything from "error code 200" onward is replaced with the network-failure
            // message.
            int x = errorMsg.IndexOf("error code 200");
            if (x >= 0)
            {
                errorMsg = errorMsg.Substring(0, x) + CppNewConstDefine.FailToNetRequest;
                errorMsg = errorMsg.Replace(x + "", "");
            }
            var resMsg = ReplaceRealCodeLine(errorMsg, linePattern, isJsToOJMode);
            // A JS stack overflow (RangeError with "Maximum call stack size exceeded") gets a
            // RuntimeError heading, unless the remapped text already has a RuntimeError or
            // TypeError marker.
            if (!resMsg.Contains("RuntimeError:") && !resMsg.Contains("TypeError") && errorMsg.Contains("RangeError:") && errorMsg.Contains("Maximum call stack size exceeded"))
            {
                resMsg = "RuntimeError:取消执行，请参考以下错误信息\n" + resMsg;
            }

            return resMsg;
        }
        #endregion JS



        #region 保存代码
        /// <summary>
        /// Reloads the editor code and compares it with the mission's stored editorCode. A missing
        /// mission, URL or stored code counts as modified. The result is also stored in
        /// hasModifyAnswer.
        /// </summary>
        public async FSTask<bool> IsCodeOrFileChanged()
        {
            CppNewCodeCommonEditorManager.Instance.ReloadCode();
            string curCode = CppNewCodeCommonEditorManager.Instance.userInput;
            if (CodeCommonMission?.questionURL?.editorCode?.Equals(curCode) == true)
            {
                _cppCodeCommonInfo.hasModifyAnswer = false;
            }
            else
            {
                _cppCodeCommonInfo.hasModifyAnswer = true;
            }

            return _cppCodeCommonInfo.hasModifyAnswer;
        }

        protected override async FSTask<bool> IsCodeChanged()
        {
            return await IsCodeOrFileChanged();
        }

        #endregion

        #region 错误解释和翻译

        /// <summary>
        /// Only two translation types change the message; any other type returns the original text
        /// unchanged.
        /// </summary>
        public async FSTask<string> ErrorTranslateOrExplain(CPPNewErrorInfo newErrorInfo, string origionErrorMessage)
        {
            switch (_cppCodeCommonInfo.errorTranslateType)
            {
                case ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN:
                    return await ErrorExpalin(newErrorInfo);
                case ErrorTranslateType.REGEX_TRANSLATION:
                    return await ErrorTranslate(newErrorInfo, origionErrorMessage);
                default:
                    return origionErrorMessage;
            }
        }

        /// <summary>
        /// 获取作者ID和TOKEN
        /// </summary>
        /// <returns></returns>
        private Tuple<long, string> GetAuthorize()
        {
            // The app's user id and token take priority. The PlayerPrefs teacher-mode values are
            // used only when UserId is -1 or AccessToken is empty. An unparsable stored id becomes
            // 0.
            var token = PlayerPrefs.GetString("Teacher_Mode_LOGINTOKEN");//仅供现场教师机模式使用。
            long.TryParse(PlayerPrefs.GetString("Teacher_Mode_UserID"), out long userId);//仅供现场教师机模式使用。
            var author = _appProxy.UserId != -1 ? _appProxy.UserId : userId;
            var accessToken = string.IsNullOrEmpty(_appProxy.AccessToken) ? token : _appProxy.AccessToken;
            return Tuple.Create(author, accessToken);
        }


        #endregion

    }

}
