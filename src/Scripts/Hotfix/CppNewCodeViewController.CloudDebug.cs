
/*
 * Runs cloud-compiled C++ debugging for the code IDE controller. It switches the layout into and
 * out of debug mode and keeps the teacher, student, disabled and effective breakpoint lists in
 * step with the embedded web editor. It talks to the remote debugger by sending text commands such
 * as "(gdb)next" over the websocket. SendCCWsRunCode prefixes the student code with a fixed
 * 14-line header, so every breakpoint sent to the server is shifted by 14. Debugger replies reach
 * HanleCCWsGbdOutput as JSON; they are parsed into currentDebuggerData and dispatched, by the
 * command that produced them, to handlers that highlight the active row and refresh the
 * monitored-variable tree. The web page calls in through functions registered in
 * InitCCDebugBrowserPC, and calls go back out through EvaluateJavaScript.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FairyGUI;


using LitJson;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Scripts.Application;

using UnityEngine;

using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {

        /// <summary>
        /// Handles an accidental local-compile failure in a fixed order of cases. With no common
        /// info it does nothing. When switching compilers is not allowed, it falls back to the
        /// local sb3 path. When the service is forbidden, it marks the terminal failed and reports,
        /// but keeps the accident data. In Jutor mode with forced switching, it clears the data and
        /// shows a notice. Otherwise it clears the data, first showing a retry prompt if the run
        /// failed or the mode is Jutor.
        /// </summary>
        private async FSTask CCForceChangeToCloud(bool isRunningError, bool isForbiden= false, int errCode=0)
        {
            if (_cppCodeCommonInfo == null)
            {
                return;
            }

            // Reported before any branch, so every accident with common info is counted, including
            // the ones that fall back to sb3.
            WXEventReport.ReportEvent("class_cpp_accident_cloud_compile", "exp_name", _cppCodeCommonInfo.experimentName, "biz_type", _cppCodeCommonInfo.businessTypeName);

            if (!_cppCodeCommonInfo.isSwitchCompile)
            {
                await CppAccidentSwitchSb3ByLocal();
                return;
            }

            // The forbidden branch returns without calling CCClearAccidentCompileData, unlike the
            // two branches below it.
            if (isForbiden)
            {
                // The error text depends on whether the failure happened while running or at a
                // global level.
                SetTerminalRunState(TerminalRunState.Failed, new CPPNewErrorInfo { errorInfo = isRunningError ? CommonDef.StudentRunJavaError : CommonDef.GlobalError });
                string title = $"系统繁忙(错误代码:{errCode})";
                string content = $"第一想象服务异常，代码暂无法执行";
                // The extra compile report is sent only from Windows and the Windows editor,
                // tagged as a global error with code -1.
                if (OperationSystem.currentPlatform == OperationSystem.Platform.WindowsEditor || OperationSystem.currentPlatform == OperationSystem.Platform.Windows)
                {
                    CloundCompileReportEvent(_cppCodeCommonInfo.classId, _cppCodeCommonInfo.sessionId, "globalError0", "", "", "", "-1", content);
                }
                IL2Log.Log($"[Cpp] Services are unavailable:{errCode}");
                WXEventReport.ReportEvent("class_cpp_accident_cloud_compile_diabled", "exp_name", _cppCodeCommonInfo.experimentName, "biz_type", _cppCodeCommonInfo.businessTypeName);
                // The alarm event is registered only when enableFdAlarm is set on the common info.
                if (_cppCodeCommonInfo.enableFdAlarm)
                {
                    CodeCallEventHelper.RegisterEvent(null, (int)CodeCallEventDef.GrpcCallSdFeedback, new LitJson.JsonData { { "key1", 11 } },
                        _cppCodeCommonInfo.experimentName, null, CodeCallEventHelper.CppBusiness.Common.ToString(),
                        "533_44714_604990");
                }
                return;
            }

            // Applies only when both conditions hold. A Jutor session without forced switching
            // falls through to the generic prompt below.
            if (_cppCodeCommonInfo.compilationType == CcCompilationType.Jutor && _cppCodeCommonInfo.isEnableForceChangeToCloud)//蒙眼战士，主校区强制切云编译
            {
                CCClearAccidentCompileData();
                var cf =  ConfigurationExt.CreateMergedConfiguration(true);
                var result = await IOC.Resolve<IDynamicViewProxy>().ShowMsgbox(cf("CODE_EXPERIMENT_CLOUD_COMPILE_TITLE", "系统检测到了连续的捣乱行为"),
                    cf("CODE_EXPERIMENT_CLOUD_COMPILE_TITLE_CONTENT", "为保证你和另外11个队友的正常体验，系统将切换到云编译模式"));
                return;
            }

            // The retry prompt is awaited, so the accident data is cleared only after the user
            // dismisses it.
            if (isRunningError || _cppCodeCommonInfo.compilationType == CcCompilationType.Jutor)
            {
                await ShowCCConfirmMessage("提示", "代码执行过程中出现异常，请重新试试看~");
            }
            CCClearAccidentCompileData();
        }

        /// <summary>
        /// True when the sb3 URL is empty or equals the fake debug URL. OnCCDebugEnter then hides
        /// the stage, because there is no Scratch project to show.
        /// </summary>
        private bool isccDebugNonSb3 => _cppCodeCommonInfo.sb3Url == CppCloudCompilationDef.ccDebugFakeSb3Url || string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url);
        /// <summary>
        /// Toggling debug mode rearranges the IDE. Turning it on shows the variable pane at size
        /// mode 1 and locks the drag area. Turning it off resets the size mode to 0 and restores
        /// dragging.
        /// </summary>
        public bool isCCDebugMode {
            get { return _isCCDebugMode; }
            set
            {
                // Returning on an unchanged value stops repeated sets from redoing the layout and
                // re-showing the hint.
                if (value == _isCCDebugMode) return;
                // A run in progress has its web run status cleared before the mode flips, so the
                // IDE never shows a running state across a mode change.
                if (_isRunning)
                {
                    CCSetIDEWebRunStatus(false, true);
                }
                _isCCDebugMode = value;

                // The stage is shown exactly when debug mode is off.
                CCDebugSetStageVisibleNoneStage(!value);

                if (value)
                {
                    CppNewCodeCommonTerminal?.ResetMissionViewAndCodeSize(DragType.column, false);
                    CppNewCodeCommonTerminal.SetTaskIdeDragAreaEnable(false);
                    // The hint mentions breakpoints only when student breakpoints are enabled for
                    // this lesson.
                    CppNewCCShowHint(_cppCodeCommonInfo.isEnableStudentDebugBreakpoint ? "调试已开启，可标记断点" : "调试已开启");
                    VarDebugWindowsSizeMode = 1;
                }
                else
                {
                    // ignoreWeb is raised only for the duration of this size reset and dropped
                    // right after.
                    ignoreWeb = true;
                    VarDebugWindowsSizeMode = 0;
                    ignoreWeb = false;
                    CppNewCodeCommonTerminal.SetTaskIdeDragAreaEnable(true);
                    CppNewCodeCommonTerminal?.ResetMissionViewAndCodeSize(DragType.None, false);
                }
            }
        }

        /// <summary>
        /// Setting true also tells the terminal it is in the debug state. Setting false touches
        /// only the field; the terminal is switched back by OnCCDebugTaskStop.
        /// </summary>
        private bool isInCCDebugBreak {
            get { return _isInCCDebugBreak; }
            set
            {
                _isInCCDebugBreak = value;
                if (value)
                {
                    _cppNewCodeCommonTerminal.SetCCDebugStatus(true);
                }
            }
        }

        /// <summary>
        /// These three lists are owned by the common info, so clearing or filling them here changes
        /// the lesson data directly.
        /// </summary>
        private List<int> ccDebugTeacherBreakPoints => _cppCodeCommonInfo.ccDebugTeacherBreakPoints;
        private List<int> ccDebugStudentBreakPoints => _cppCodeCommonInfo.ccDebugStudentBreakPoints;
        private List<int> ccDebugDisableBreakPoints => _cppCodeCommonInfo.ccDebugDisableBreakPoints;

        /// <summary>
        /// Layout state shared by the task area and the variable pane. 0 is the reset state, 1 is
        /// set on entering debug and by the fold-off button, and 2 is set by the fold-on button.
        /// The getter reads only the task-area controller.
        /// </summary>
        public int VarDebugWindowsSizeMode
        {
            get
            {
                return ccTaskAreaDebugModeController.selectedIndex;
            }
            set
            {
                // Both controllers are kept on the same index, and the web and variable views are
                // resized after every change.
                ccTaskAreaDebugModeController?.SetSelectedIndex(value);
                ccVarAreaDebugModeController?.SetSelectedIndex(value);
                UpdateTaskWebAndVarViewSize();
            }
        }

        /// <summary>
        /// Looks up the debug widgets and wires their buttons once. It must run before any
        /// size-mode change or monitor action, since those use the controllers and boxes found
        /// here.
        /// </summary>
        private void OnCreateCCDebug(GComponent rootView)
        {
            taskArea = _rootView.GetChild("Task-Area") as GComponent;
            taskAddMonitorBox = _rootView.GetChild("addMonitorBox") as GComponent;
            taskScratch = taskArea.GetChild("Task-Scratch") as GComponent;
            taskVarView = taskArea.GetChild("Task-VarContent") as GComponent;

            // The variable pane starts with zero width, placed just right of the title bar, so it
            // is hidden until a size mode widens it.
            taskVarView.size = new Vector2(0, taskVarView.size.y);
            taskVarView.x = (taskTitleBar.size.x);
            ccTaskAreaDebugModeController = taskArea.GetController("debugMode");
            ccVarAreaDebugModeController = taskVarView.GetController("debugMode");

            var taskFoldOn = taskVarView.GetChild("btnFoldOn") as GButton;
            var taskFoldOff = taskVarView.GetChild("btnFoldOff") as GButton;
            var taskAddMonitor = taskVarView.GetChild("btnAddMonitor") as GButton;
            taskFoldOn.onClick.Set(() => { VarDebugWindowsSizeMode = 2; });
            taskFoldOff.onClick.Set(() => { VarDebugWindowsSizeMode = 1; });

            var taskAddMonitorCancle = taskAddMonitorBox.GetChild("btnCancle") as GButton;
            var taskAddMonitorOk = taskAddMonitorBox.GetChild("btnOk") as GButton;
            MonitorInput = taskAddMonitorBox.GetChild("varInput") as GTextInput;
            AddMonitorQuickCtrl = this.taskAddMonitorBox.GetController("quickInput");

            // Focusing the monitor input opens the custom keyboard only when the quick-input
            // helper is set to use it.
            this.MonitorInput.onFocusIn.Set(() =>
            {
                if (_commonQuickInput.useDiyKeyboard)
                {
                    _commonQuickInput.OpenDiyKeyBoardView();
                }
            });

            // inputMonitor refers to the same "varInput" child as MonitorInput.
            inputMonitor = taskAddMonitorBox.GetChild("varInput") as GTextInput;
            // Opening the add-monitor box resets the quick-input page, routes keyboard input to
            // the monitor field, clears any error and empties the text. The box is made visible
            // only after web-view capture has started.
            taskAddMonitor.onClick.Set(async () =>
            {
                AddMonitorQuickCtrl.SetSelectedIndex(0);
                _commonQuickInput.KeyboardInputAreaType = InputAreaType.ADD_MONITOR;
                taskAddMonitorBox.GetController("error").SetSelectedPage("false");
                inputMonitor.text = "";
                await UIUtil.BeginCaptureWebView("addMonitor");
                taskAddMonitorBox.visible = true;
            });
            // Cancel undoes the open step in reverse: it hides the box, sends keyboard input back
            // to the IDE and ends the capture begun under the same "addMonitor" key.
            taskAddMonitorCancle.onClick.Set(() =>
            {
                taskAddMonitorBox.visible = false;
                _commonQuickInput.KeyboardInputAreaType = InputAreaType.IDE;
                UIUtil.EndCaptureWebView("addMonitor");
            });
            taskAddMonitorOk.onClick.Set(AddMonitorVariable);

            ccDebugVarsContent = new CCDebugVarsContent(this, taskVarView);
        }

        private void UpdateCCDebugMonitorInput()
        {

            if (!_cppCodeCommonInfo.isEnableDebugMode ) return;
        }

        /// <summary>
        /// Validates the trimmed expression. An empty one or a duplicate shows an error and keeps
        /// the box open. For a duplicate, the trimmed text is written back to the field. A new
        /// expression is added, saved, and the full monitor list is requested from the debugger
        /// before the box closes.
        /// </summary>
        private void AddMonitorVariable()
        {
            string monitorStr = this.inputMonitor.text;
            monitorStr = monitorStr?.Trim();
            if (string.IsNullOrEmpty(monitorStr))
            {
                taskAddMonitorBox.GetController("error").SetSelectedPage("true");
                taskAddMonitorBox.GetChild("errorTxt").asTextField.text = "请输入监视表达式";
            }
            else if (ccDebugVarsContent.MonitorKeys.Contains(monitorStr))
            {
                taskAddMonitorBox.GetController("error").SetSelectedPage("true");
                taskAddMonitorBox.GetChild("errorTxt").asTextField.text = "已存在相同监视表达式";
                inputMonitor.text = monitorStr;
            }
            else
            {
                ccDebugVarsContent.MonitorKeys.Add(monitorStr);
                ccDebugVarsContent.AddMonitorItemToGTree(monitorStr);
                ccDebugVarsContent.saveMonitorKeys();
                // The whole key list is sent, not only the new expression, because each request
                // replaces the set of monitored values.
                SendCCWsGetDebugVariables(ccDebugVarsContent.MonitorKeys);
                taskAddMonitorBox.visible = false;
                _commonQuickInput.KeyboardInputAreaType = InputAreaType.IDE;
                UIUtil.EndCaptureWebView("addMonitor");
            }
        }

        //成功打开过IDE
        public void OnCCDebugTaskScratchExpand()
        {
            if (!isCCDebugMode || !_cppCodeCommonInfo.isEnableDebugMode) return;
        }

        //拿一下现在所有断点
        private void OnCCDebugSyncBreakPoints()
        {
            if (!_cppCodeCommonInfo.isEnableDebugMode) return;

            CCDebugGetBreakpoints(data => { });
        }

        /// <summary>
        /// Prepares debug mode when the IDE loads. It sets the debug toggle's visibility first, so
        /// the button is hidden even when debugging is disabled for the lesson. Then it loads the
        /// monitor settings, locks the Scratch area and restores breakpoints from the draft or from
        /// the defaults.
        /// </summary>
        private void OnCCDebugEnter()
        {
            CCDebugSetToggleDebugButtonVisible(_cppCodeCommonInfo.isEnableDebugMode);

            if (!_cppCodeCommonInfo.isEnableDebugMode) return;

            try
            {
                ccDebugVarsContent?.CCDebugSetMonitorInfo(_cppCodeCommonInfo.variableMonitorEnabled, _cppCodeCommonInfo.monitorExpressions);

                CCDebugTrackEvent("learning_class_cpp_debugmode_show");
                // Scratch content stays untouchable for the whole debug-enabled session;
                // OnCCDebugExit makes it touchable again.
                SetScratchTouchable(false);

                // 1. Parse breakpoint info
                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.draftDebugPoints))
                {
                    // The draft string fills the teacher, student and disabled lists, and the
                    // effective list is rebuilt as teacher followed by student.
                    CCDebugParseBreakpoints(_cppCodeCommonInfo.draftDebugPoints, ccDebugTeacherBreakPoints, ccDebugStudentBreakPoints, ccDebugDisableBreakPoints);
                    ccDebugValidBreakPoints.Clear();
                    //老师的断点不能删除；学生的断点可以在代码执行阶段删除
                    ccDebugValidBreakPoints.AddRange(ccDebugTeacherBreakPoints);
                    ccDebugValidBreakPoints.AddRange(ccDebugStudentBreakPoints);
                }
                else
                {
                    // Without a draft, the defaults become student breakpoints. The effective and
                    // disabled lists are left as they were.
                    ccDebugTeacherBreakPoints.Clear();
                    ccDebugStudentBreakPoints.Clear();
                    if (_cppCodeCommonInfo.defaultDebugPoints != null && _cppCodeCommonInfo.defaultDebugPoints.Count > 0)
                    {
                        ccDebugStudentBreakPoints.AddRange(_cppCodeCommonInfo.defaultDebugPoints);
                    }
                }

                // In all-line mode the web editor does not allow custom breakpoints, and no
                // breakpoint list is pushed, because every line is sent as a breakpoint at run
                // time.
                if (_cppCodeCommonInfo.isAllLineDebugMode)
                {
                    CCDebugNotifyEnableCustomBreakPoints(false);
                }
                else
                {
                    CCDebugNotifyEnableCustomBreakPoints(true);

                    //Init breakpoints
                    var breakpoint_json = CCDebugBuildBreakpointsJson(ccDebugTeacherBreakPoints, ccDebugStudentBreakPoints, ccDebugValidBreakPoints, ccDebugDisableBreakPoints);
                    CCDebugNotifyBreakpointsWhenLoadDraft(breakpoint_json);
                }

                if (isccDebugNonSb3)
                {
                    CCDebugSetStageVisibleNoneStage(false);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[CC Debug] Init exception: {ex.Message} {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Tears debug mode down in order. The monitors are cleared and the mode is turned off,
        /// which restores the layout through the setter. The controllers are then forced to 0, the
        /// toggle is hidden, touch is restored and the runtime state is disposed.
        /// </summary>
        private void OnCCDebugExit()
        {
            if (!_cppCodeCommonInfo.isEnableDebugMode) return;

            ccDebugVarsContent.MonitorKeys.Clear();
            isCCDebugMode = false;
            ccDebugTempset.Clear();

            // Setting selectedIndex directly skips VarDebugWindowsSizeMode's setter, so no extra
            // resize is triggered here.
            ccTaskAreaDebugModeController.selectedIndex= 0;
            ccVarAreaDebugModeController.selectedIndex = 0;
            CCDebugSetToggleDebugButtonVisible(false);

            SetScratchTouchable(true);
            DisposeCCDebugMode();
        }

        private void SetCCDebugContinueEnable(bool enable)
        {
            // Ignored outside debug mode, so the continue button is left alone during ordinary
            // runs.
            if (!isCCDebugMode) return;
            _cppNewCodeCommonTerminal.SetCCDebugContinueBtnEnable(enable);
        }

        private void OnCCDebugTaskStop()
        {
            _cppNewCodeCommonTerminal.SetCCDebugStatus(false);
        }

        /// <summary>
        /// Called when a debug run starts. Old run state is disposed first, so the server's
        /// effectiveBreakpoints replace the previous effective list instead of adding to it.
        /// </summary>
        private void OnCCDebugTaskStart(JsonData data)
        {
            if (!isCCDebugMode) return;
            DisposeCCDebugMode();
            if (data.ContainsKey("effectiveBreakpoints")) {
                HandleCCWsValidDebugBreakPoints(data["effectiveBreakpoints"]);
            }
            _cppNewCodeCommonTerminal.SetCCDebugStatus(true);
        }

        /// <summary>
        /// A line of 0 or below clears the row highlight and leaves the break state and continue
        /// button unchanged. A real line stores the data, enters the break state, highlights the
        /// line and requests the monitored variables.
        /// </summary>
        private async void OnHitBreakPoint(CppCloudCompilationDef.DebuggerData debuggerData)
        {
            int line = debuggerData.currentBreakPoint.pointLine;
            CustomLogCC("[BreakPoint]", $"Hit: {line} -- {debuggerData.currentBreakPoint.lineContent}");
            if (line <= 0)
            {
                CCDebugNotifyActiveRowToWEB(0);
                return;
            }

            SetCCDebugContinueEnable(true);
            currentDebuggerData = debuggerData;
            isInCCDebugBreak = true;
            CCDebugNotifyActiveRowToWEB(line);
            SendCCWsGetDebugVariables(ccDebugVarsContent.MonitorKeys);
        }

        private async void OnHitStepOrNext(CppCloudCompilationDef.DebuggerData debuggerData)
        {
            int line = debuggerData.currentBreakPoint.pointLine;
            CustomLogCC("[StepOrNext]", $"Hit: {line} -- {debuggerData.currentBreakPoint.lineContent}");

            currentDebuggerData = debuggerData;
            isInCCDebugBreak = true;
            CCDebugNotifyActiveRowToWEB(line);
            SendCCWsGetDebugVariables(ccDebugVarsContent.MonitorKeys);
        }

        private void OnVariableChanged(CppCloudCompilationDef.DebuggerData debuggerData)
        {
            UpdateCCDebugData(debuggerData);
        }

        /// <summary>
        /// A null payload is ignored. Otherwise the variable tree is refreshed from the parsed
        /// debugger data.
        /// </summary>
        public void UpdateCCDebugData(CppCloudCompilationDef.DebuggerData debuggerData)
        {
            if (debuggerData == null) return;
            ccDebugVarsContent.UpdateVars(debuggerData);
        }

        /// <summary>
        /// Sends a fixed placeholder main.cpp and then a breakpoint init for the same file. It
        /// succeeds only if both replies arrive and both carry errCode 0.
        /// </summary>
        private async FSTask<bool> InitCCDebugMode()
        {
            async FSTask<bool> SendCCWsDebugInitializedCode(string initFilePath, string fileContent)
            {
                // 1. 发代码
                var responseCode = await SendCCWsDebugInit(initFilePath, fileContent);
                // 2. 发断点
                var responseBreakpoint = await SendCCWsDebugInitBreakpoint(initFilePath, 1, 100);

                // A null response makes the lifted comparison false, so a missing reply counts as
                // failure.
                return responseCode?.errCode == 0 && responseBreakpoint?.errCode == 0;
            }

            string initFilePath = "main.cpp";
            string initCodeContentWithMonitor = 
@"#include <iostream>
#include <vector>
#include <string>
#include <thread>
#include <chrono>

int main() {
    int counter = 0;
    std::string status = ""initializing..."";
    std::vector<int> history = {}; 
    bool is_running = true;
    int run_cycle = 0;
    auto start_time = std::chrono::steady_clock::now();
    return 0;
}
";
            bool isSuccess = await SendCCWsDebugInitializedCode(initFilePath, initCodeContentWithMonitor);

            return isSuccess;
        }

        /// <summary>
        /// Clears the per-run state: the current stop, the variable blocks and the effective
        /// breakpoints. Teacher, student and disabled lists survive, so they can be reused on the
        /// next run.
        /// </summary>
        private void DisposeCCDebugMode()
        {
            currentDebuggerData = null;
            ccDebugVarBlockList.Clear();
            ccDebugValidBreakPoints.Clear();
            ccDebugVarsContent?.Dispose();
        }

        /// <summary>
        /// Drops the saved draft breakpoints and its hash, rebuilds the lists from the lesson
        /// defaults as student breakpoints, and pushes the result to the web editor.
        /// </summary>
        private void CCDebugResetCode()
        {
            if (!_cppCodeCommonInfo.isEnableDebugMode) return;
            _cppCodeCommonInfo.draftDebugPoints = "";
            _cppCodeCommonInfo.draftDebugPointsMd5 = "";
            ccDebugTeacherBreakPoints.Clear();
            ccDebugStudentBreakPoints.Clear();
            ccDebugDisableBreakPoints.Clear();
            ccDebugValidBreakPoints.Clear();
            //加载默认默认
            if (_cppCodeCommonInfo.defaultDebugPoints != null && _cppCodeCommonInfo.defaultDebugPoints.Count > 0)
            {
                ccDebugStudentBreakPoints.AddRange(_cppCodeCommonInfo.defaultDebugPoints);
                ccDebugValidBreakPoints.AddRange(_cppCodeCommonInfo.defaultDebugPoints);
            }
            // Runs after the teacher list has been cleared, so only the defaults end up in the
            // effective list.
            ccDebugValidBreakPoints.AddRange(ccDebugTeacherBreakPoints);
            CCDebugNotifyBreakpointsToWEB(CCDebugBuildBreakpointsJson(ccDebugTeacherBreakPoints, ccDebugStudentBreakPoints, ccDebugValidBreakPoints, ccDebugDisableBreakPoints));
        }

        /// <summary>
        /// Continue is allowed only while stopped at a break. It clears the row highlight
        /// immediately and disables the button until the next breakpoint hit re-enables it.
        /// </summary>
        public void OnBtnContinueClick()
        {
            if (!isCCDebugMode) return;
            CCDebugTrackEvent("learning_class_cpp_debugmode_run");

            if (!isInCCDebugBreak)
            {
                CppNewCCShowHint("当前没有命中断点，请命中后重试！");
                return;
            }


            SendCCWsDebugContinue();
            CCDebugNotifyActiveRowToWEB(0);
            SetCCDebugContinueEnable(false);
        }
        /// <summary>
        /// Step has no break-state check; it sends "(gdb)next" and clears the highlight until the
        /// reply names the new line.
        /// </summary>
        public void OnBtnStepClick()
        {
            if (!isCCDebugMode) return;
            CCDebugTrackEvent("learning_class_cpp_debugmode_step");

            SendCCWsDebugNext();
            CCDebugNotifyActiveRowToWEB(0);
        }

        /// <summary>
        /// The container and each of its direct children are set, so none of them takes input while
        /// debugging.
        /// </summary>
        private void SetScratchTouchable(bool touchable)
        {
            gContentCom.touchable = touchable;
            for (int i = 0; i < gContentCom.numChildren; i++)
            {
                gContentCom.GetChildAt(i).touchable = touchable;
            }
        }

        private void CCDebugTrackEvent(string eventName, Dictionary<string, object> prop = null)
        {
            _courseProxy.LearningProxy.TrackCCDebugEvent(eventName, prop);
        }

        /// <summary>
        /// Builds the code_run request. The student code gets a fixed 14-line header, so student
        /// line n becomes file line n+14. The request is refused while a session key or a pending
        /// run key exists. Breakpoints are added either for every line (all-line mode) or from the
        /// merged teacher and student lists plus the disabled list.
        /// </summary>
        private async void SendCCWsDebugRunCode(string code)
        {
            // The header is stored with CRLF endings and converted to LF, so each header line
            // counts as one line and the 14-line offset holds.
            code = ("#include \"dravilix.h\"\r\nnamespace dravilix \r\n{\r\n    template<typename T> void _cin(std::string type, T& val)\r\n    {    \r\n        dravilix::stdCin(val);\r\n    }\r\n\r\n    template<typename T> void _cout(const std::string type, const std::string value, const T& val)\r\n    {\r\n        dravilix::stdCout(val);\r\n    }\r\n}\r\n#define cin dravilix::dravilixCin\r\n".Replace("\r\n", "\n")) + code;

            var fileList = new LitJson.JsonData();
            fileList.Add(new LitJson.JsonData()
            {
                ["fileName"] = "main.cpp",
                ["content"] = code,
            });
            // The busy check comes after the file list is built but before the terminal state is
            // reset, so a refused run leaves the current terminal output untouched.
            if (!string.IsNullOrEmpty(sessionKey) || !string.IsNullOrEmpty(lastRunMsgKey))
            {
                CustomLogCC("RunCode", "已有任务正在执行! key: " + sessionKey + ", waitKey: " + lastRunMsgKey, null, 2);
                await ShowCCMsgBoxWithWebCapture("提示", "已有代码正在执行！", default(MsgBoxType));
                return;
            }
            SetTerminalRunState(TerminalRunState.None);

            var body = new LitJson.JsonData()
            {
                ["event"] = "code_run",
                ["content"] = new LitJson.JsonData()
                {
                    ["codeFiles"] = fileList,
                    ["language"] = 7,
                    ["runType"] = 2,
                }
            };

            // The previous variable snapshot is cleared so values from the next run are not
            // compared with the last one.
            ccDebugVarsContent.oldVarItemDataDict.Clear();

            if (_cppCodeCommonInfo.isAllLineDebugMode)
            {
                //match .cpp content
                LitJson.JsonData breakpoints = new LitJson.JsonData();
                breakpoints.SetJsonType(JsonType.Array);
                // Counts lines of the already-prefixed code. Each counted line i is sent as file
                // line i+14, for example 1 becomes "15" and 3 becomes "17".
                int lineCout = CountLinesManual(code, true);
                for (int i = 1; i <= lineCout; i++)
                {
                    int fileLine = i + 14;
                    breakpoints.Add(fileLine.ToString());
                }
                body["content"]["isAutoGetVar"] = false;
                body["content"]["breakpoints"] = new LitJson.JsonData()
                {
                    ["main.cpp"] = breakpoints
                };
                SendCCWsRunCodeCore(body);
            }
            else
            {
                // Breakpoints are first fetched from the web editor. The request is finished and
                // sent only inside the callback, so it uses the latest lists.
                CCDebugGetBreakpoints(data => {
                    body["content"]["isAutoGetVar"] = false;
                    body["content"]["breakpoints"] = new LitJson.JsonData()
                    {
                        ["main.cpp"] = CCDebugMergeBreakpointsToJsonArray(ccDebugTeacherBreakPoints, ccDebugStudentBreakPoints)
                    };
                    var disableStr = new LitJson.JsonData();
                    disableStr.SetJsonType(JsonType.Array);
                    foreach(int item in ccDebugDisableBreakPoints)
                    {
                        disableStr.Add((item+14).ToString());
                    }
                    body["content"]["disableBreakpoints"] = new LitJson.JsonData()
                    {
                        ["main.cpp"] = disableStr
                    };
                    SendCCWsRunCodeCore(body);
                });
            }
        }

        /// <summary>
        /// With no monitors, asks for the current function's and main's variables only. Otherwise
        /// the expressions are sent as a base64-encoded JSON array after a space, which
        /// HanleCCWsGbdOutput still recognises by its prefix.
        /// </summary>
        public void SendCCWsGetDebugVariables(List<string> monitorNames)
        {
            if (monitorNames == null || monitorNames.Count == 0)
            {
                SendCCWsInput($"get_global_function_var main.cpp    __current__,main     __all_vars__");
                return;
            }

            string json = JsonBase64Util.BuildJsonArrayString(monitorNames);
            string base64 = JsonBase64Util.BuildJsonArrayBase64(monitorNames);

            Debug.LogFormat("[CC Debug] GetDebugVariables: {0} -> {1}", json, base64);
            SendCCWsInput($"get_global_function_var main.cpp    __current__,main     __all_vars__ {base64}");
        }

        private void SendCCWsDebugContinue()
        {
            SendCCWsInput($"(gdb)continue");
        }

        private void SendCCWsDebugStep()
        {
            SendCCWsInput($"(gdb)step");
        }

        private void SendCCWsDebugNext()
        {
            SendCCWsInput($"(gdb)next");
        }

        /// <summary>
        /// Sends a breakpoint command in the form "&lt;cmd&gt; main.cpp:&lt;row&gt;". The row is
        /// passed through unchanged, so any header offset must already be applied by the caller.
        /// </summary>
        private void SendCCWsBreakPointChange(int row, string cmd)
        {
            SendCCWsInput($"{cmd} main.cpp:{row}");
        }

        /// <summary>
        /// Parses one debugger reply and routes it by the command that caused it. Empty or
        /// "(gdb)continue" counts as a breakpoint stop, step and next as a step stop, a variable
        /// query (exact or with a suffix) as a variable update, and break, delete, disable or
        /// enable as a breakpoint list change that is re-sent to the web editor. Anything else is
        /// logged.
        /// </summary>
        private void HanleCCWsGbdOutput(string output)
        {
            if (string.IsNullOrEmpty(output)) return;

            try
            {
                CustomLogCC($"[Normal GBD] [{seqId}] 收到GBD输出", output);
                var data = JsonMapper.ToObject(output);

                if (!CppCloudCompilationDef.IsGbdDebugInfoValid(data))
                {
                    CustomLogCC($"[BreakPoint]", "Skip invalid gdb debug output: " + output);
                    return;
                }

                // currentDebuggerData is updated in place, with the lesson's function and variable
                // blacklists applied, before the switch reads its originCmd.
                CppCloudCompilationDef.ParseGdbData(data, ref currentDebuggerData, _cppCodeCommonInfo.debugFuncBlackList, _cppCodeCommonInfo.debugVarBlackList);
                switch (currentDebuggerData.originCmd)
                {
                    // An empty originCmd is handled as a breakpoint stop, the same as continue.
                    case "":
                    case "(gdb)continue":
                        OnHitBreakPoint(currentDebuggerData);
                        break;
                    case "(gdb)step":
                    case "(gdb)next":
                        OnHitStepOrNext(currentDebuggerData);
                        break;
                    case "get_global_function_var main.cpp    __current__,main     __all_vars__":
                        OnVariableChanged(currentDebuggerData);
                        break;
                    default:
                        if(currentDebuggerData.originCmd.StartsWith("get_global_function_var main.cpp    __current__,main     __all_vars__"))
                        {
                            OnVariableChanged(currentDebuggerData);
                            break;
                        }
                        else if (CheckBreakOptOutput(currentDebuggerData.originCmd))
                        {
                            UpdateBreakpointsFromDebuggerData();
                            CCDebugNotifyBreakpointsToWEB(CCDebugBuildBreakpointsJson(ccDebugTeacherBreakPoints, ccDebugStudentBreakPoints, ccDebugValidBreakPoints, ccDebugDisableBreakPoints));
                        }
                        else
                        {
                            CustomLogCC($"[BreakPoint]", $"{currentDebuggerData.originCmd} is not supported.", null, 2);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                CustomLogCC("[BreakPoint]", "Exception: " + ex.Message + " " + ex.StackTrace, null, 2);
            }
        }

        /// <summary>
        /// Matches by prefix, so "(gdb)break main.cpp:20" and "(gdb)delete 2" both count as
        /// breakpoint operations.
        /// </summary>
        private bool CheckBreakOptOutput(string originCmd)
        {
            if(originCmd.StartsWith("(gdb)break")) return true;
            if(originCmd.StartsWith("(gdb)delete")) return true;
            if(originCmd.StartsWith("(gdb)disable")) return true;
            if(originCmd.StartsWith("(gdb)enable")) return true;
            return false;
        }

        /// <summary>
        /// Filters the teacher and student lists down to the lines the server reports as effective
        /// for main.cpp; a missing key passes null. In all-line mode the web editor gets the
        /// effective list as the student breakpoints, with no teacher list.
        /// </summary>
        private void HandleCCWsValidDebugBreakPoints(JsonData breakPoints)
        {
            if (!isCCDebugMode) return;
            CCDebugFilterBreakpointsByValidArray(breakPoints.ContainsKey("main.cpp") ? breakPoints["main.cpp"] : null, ccDebugTeacherBreakPoints, ccDebugStudentBreakPoints);
            if (_cppCodeCommonInfo.isAllLineDebugMode)
            {
                CCDebugNotifyBreakpointsToWEB(CCDebugBuildBreakpointsJson(null, ccDebugValidBreakPoints, ccDebugValidBreakPoints, ccDebugDisableBreakPoints));
            }
            else
            {
                CCDebugNotifyBreakpointsToWEB(CCDebugBuildBreakpointsJson(ccDebugTeacherBreakPoints, ccDebugStudentBreakPoints, ccDebugValidBreakPoints, ccDebugDisableBreakPoints));
            }
        }

        /// <summary>
        /// Registers the page-to-Unity callbacks. Each one reads the JSON argument array and uses
        /// its first element.
        /// </summary>
        private void InitCCDebugBrowserPC(EmbeddedBrowser browser)
        {
            browser.RegisterFunction("window.ToggleDebugMode", (args) =>
            {
                var input = args.AsJSON;
                JsonData input_data = JsonMapper.ToObject(input);
                // bool.Parse accepts only "true" or "false", ignoring case. Any other value throws
                // inside this callback.
                isCCDebugMode = bool.Parse(input_data[0].ToString());
                IL2Log.Log($"[CC Debug] window.ToggleDebugMode->{isCCDebugMode}", TAG);
            });

            browser.RegisterFunction("window.NotifyDebug", (args) =>
            {
                var input = args.AsJSON;
                JsonData input_data = JsonMapper.ToObject(input);
                // 0 stops the run, 1 runs, 2 steps and 3 continues. Other values do nothing but
                // are still logged.
                switch (int.Parse(input_data[0].ToString()))
                {
                    case 0:
                        Window_StopRunCodeClick();
                        break;
                    case 1:
                        Window_RunCodeClick();
                        break;
                    case 2:
                        OnBtnStepClick();
                        break;
                    case 3:
                        OnBtnContinueClick();
                        break;
                }
                IL2Log.Log($"[CC Debug] window.NotifyDebug->{isCCDebugMode}", TAG);
            });

            browser.RegisterFunction("window.ToastText", (args) =>
            {
                var input = args.AsJSON;
                JsonData input_data = JsonMapper.ToObject(input);
                // The page sends the toast text URI-escaped, so it is unescaped before display.
                var shareJsonStr = Uri.UnescapeDataString(input_data[0].ToString());
                CppNewCCShowHint(shareJsonStr);
                IL2Log.Log($"[CC Debug] window.ToastText->{shareJsonStr}", TAG);
            });

            browser.RegisterFunction("window.NotifyRunningBreakpointsChangeToU3D", (args) =>
            {
                var input = args.AsJSON;
                JsonData input_data = JsonMapper.ToObject(input);
                OnBreakPointChange(input_data);
                IL2Log.Log($"[CC Debug] window.NotifyRunningBreakpointsChangeToU3D->{input_data}", TAG);
            });

            // The first argument is URI-escaped JSON holding "name" and "params". Each param value
            // is stringified before tracking. Parse errors are logged, and test builds also show a
            // dialog.
            browser.RegisterFunction("window.LearningClassTrack", async (args) =>
            {
                try
                {
                    var orgin = args.AsJSON;
                    JsonData input_data = JsonMapper.ToObject(orgin);
                    var jsonStr = Uri.UnescapeDataString(input_data[0].ToString());
                    JsonData data = JsonMapper.ToObject(jsonStr);
                    if (!data.ContainsKey("name") || !data.ContainsKey("params"))
                    {
                        CustomLogCC("[CC Debug]", $"window.LearningClassTrack error: {jsonStr}", null, 2);
                        return;
                    }
                    var eventName = data.ReadString("name");
                    var paramDict = new Dictionary<string, object>();
                    foreach (string key in data["params"].Keys)
                    {
                        paramDict[key] = data["params"][key].ToString();
                    }
                    CCDebugTrackEvent(eventName, paramDict);
                    IL2Log.Log($"[CC Debug] window.LearningClassTrack-> {orgin} : {data.ToJson()}", TAG);
                }
                catch (Exception e)
                {
                    IL2Log.LogError($"[CC Debug] Exception: window.LearningClassTrack->{e.Message}", TAG);
                    if (AppDefines.IsTesting)
                    {
                        // 如果是测试环境，给弹窗提示一下测试同学
                        await ShowCCMsgBoxWithWebCapture("埋点异常", "网页埋点异常，json格式错误", default(MsgBoxType));
                    }
                }

            });
        }
       
        private void OnCCDebugNotifyMobile(string path, Dictionary<string, string> args)
        {
            if (!_cppCodeCommonInfo.isEnableDebugMode) {}
        }

        #region to WEB

        /// <summary>
        /// Passes the flag as the string "true" or "false" inside a JavaScript string literal and
        /// ignores the result.
        /// </summary>
        public void CCDebugSetToggleDebugButtonVisible(bool visible)
        {
            var visibleStr = visible ? "true" : "false";
            _ideBrowser?.EvaluateJavaScript($"window.ToggleDebugButtonVisible(\"{visibleStr}\")", (res) =>
            {
            }, false);
            IL2Log.Log($"[CC Debug] window.ToggleDebugButtonVisible->{visibleStr}", TAG);
        }

        private void CCDebugNotifyBreakpointsToWEB(string json)
        {
            // The JSON is URI-escaped so its double quotes cannot end the JavaScript string
            // literal it is placed in.
            var jsonStr = Uri.EscapeUriString(json);
            _ideBrowser?.EvaluateJavaScript($"window.NotifyBreakpointsToWEB(\"{jsonStr}\")", (res) =>
            {
            }, false);
            IL2Log.Log($"[CC Debug] window.NotifyBreakpointsToWEB->{json}", TAG);
        }

        /// <summary>
        /// Row 0 is used throughout this controller to clear the highlighted line.
        /// </summary>
        private void CCDebugNotifyActiveRowToWEB(int row)
        {
            _ideBrowser?.EvaluateJavaScript($"window.NotifyActiveRowToWEB(\"{row}\")", (res) =>
            {
            }, false);
            IL2Log.Log($"[CC Debug] window.NotifyActiveRowToWEB->{row}", TAG);
        }

        /// <summary>
        /// Loading a draft uses the same web call as any other breakpoint update.
        /// </summary>
        private void CCDebugNotifyBreakpointsWhenLoadDraft(string json) => CCDebugNotifyBreakpointsToWEB(json);

        #endregion
    }
}
