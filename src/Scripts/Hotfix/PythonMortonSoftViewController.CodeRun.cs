/*
 * Runs student Python for an IDE view and reports the results. RunCode reads the editor text from
 * the IDE browser through JavaScript and checks it against regex rules and hardware state. It then
 * wraps course code in frontCode and endCode, saves, and passes the code Base64-encoded to the
 * page's RunCode function. Run errors are mapped back to the student's own line numbers and
 * rewritten by the SystemError pattern lists, while OJ results become PythonErrorInfo, a committed
 * answer and a popup. The same class also handles title-bar layout, battery polling in Update, the
 * resume-draft prompt and a three-step tutorial kept in PlayerPrefs. RunCode sets the running
 * flags that Update and OnUpdate read.
 */
using Cysharp.Threading.Tasks;
using HardwarePlugin.PriviLio;
using HardwarePlugin.PriviLio.Common;
using Dravilix.Morton3D.Player;
using LitJson;
using Newtonsoft.Json;
using Scripts.Application;
using Scripts.Brush;
using Scripts.Hotfix.Proxies;
using Spine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using ScratchIDE.Proxy;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// 设置virtualRun完成按钮是否可点击（用于二阶段正在运行时禁用完成按钮）
        /// </summary>
        /// <param name="enabled">是否可点击</param>
        public void SetVirtualRunCompleteEnabled(bool enabled)
        {
            // Returns without effect when the window is not a FairyGUI window or has no btn_finish
            // child, so this can be called before the view is built.
            var container = (Window as FairyGUI.Window)?.contentPane;
            var finishButton = container?.GetChild("btn_finish")?.asButton;
            if (finishButton == null)
            {
                return;
            }

            // Turning off touchable blocks clicks, and the "gray" controller gives the disabled
            // look, so both are set from the same flag. That controller's page is "true" when the
            // button is disabled.
            finishButton.touchable = enabled;
            var grayController = (finishButton as GComponent)?.GetController("gray");
            grayController?.SetSelectedPage(enabled ? "false" : "true");
        }

        /// <summary>
        /// Indents every student line by studentCodeRetract so it nests inside frontCode's block.
        /// Example: with retract "    ", code "a=1\nb=2" and a non-blank frontCode, the result is
        /// "\n    a=1\n    b=2\n".
        /// </summary>
        private string RebuidRetractCode(String code)
        {
            // When frontCode and retract are both blank there is no template line to end, so the
            // leading newline is left out and the first student line starts the text.
            var isfirstLineCodeMore = string.IsNullOrWhiteSpace(frontCode + studentCodeRetract);
            if (isfirstLineCodeMore)
                return studentCodeRetract + code.Replace("\n", "\n" + studentCodeRetract) + "\n";
            else
                return "\n" + studentCodeRetract + code.Replace("\n", "\n" + studentCodeRetract) + "\n";
        }

        public void CheckVirtualKeyboardRecovery()
        {
            if (IsAvatarOrPtoS)
            {

            }
        }

        void TryToOpenVirtualKeyboard()
        {
            if (IsAvatarOrPtoS)
            {

            }
        }
        
        /// <summary>
        /// The guards run in order and any of them can abort before state changes: AIGC mode, a
        /// missing realtime board, a run in progress, IDE readiness, syntax check, stage readiness,
        /// then the UI-state flag. Only after them is the run marked busy and the editor text
        /// fetched asynchronously.
        /// </summary>
        public void RunCode(string blockName)
        {
            ResetClosedVirtualRunSessionForNormalRun();
            // Set before the AIGC branch, so AIGC runs also get a start time.
            LastRunStartTime = Time.realtimeSinceStartup;
            if (_pythonComminInfo.enableAIGC)
            {
                RunAIGC();
                return;
            }
            ShowDog(false);
            _lastWebError = null;
            if (_pythonComminInfo.hardwareMode == HARDWARE_TYPE.REALTIME)
            {
                if (HardwareManager.Instance.HardwareStatus != HardwareStatusEnum.Connected)
                {
                    Facade.ShowHint("请先连接主控板再运行代码吧");
                    return;
                }
            }
            
            if (_isRunning)
                return;
            if(!CheckIdeIsReady())
                return;
            // With the new loading flow, a run is refused until the syntax checker reports ready.
            if (!isSyntaxCheckReady && GlobalDefine.IsUseNewLoading)
            {
                Facade.ShowHint("语法判定中....");
                return;
            }
            Debug.Log("<color=#00ff00>[46013] 运行代码</color>");
            isRunCodeFinishErr = false;
            ClearCachedAnswerParamBuilder();
            if (_pythonComminInfo.isFreeCreation == false)
            {
                var param = QueryCachedCommitAnswerParamBuilder(true);
                param.SetSaveType(SaveType.AUTOSAVE); //随便给一个
                param.SetCommitEventType(EventBuilder.EventType.AutoSave); //随便给一个
                _courseProxy.LearningProxy.TrackClassPyRunCode(_isHomework);
            }
            else
            {
                var freeCreationProxy =
                    Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                UniversalEventTrack.TrackPythonSoftFreeCreationClickRun(freeCreationProxy.CurCreationModel);
            }

            if (IsAvatarOrPtoS)
            {
                if (!scratchIdeIsReady)
                {
                    Facade.ShowHint("等待舞台区加载完成....");
                    return;
                }
            }
            // _isRunning only becomes true inside the GetCodes callback, so this flag (set just
            // below) is what rejects a second click while the JavaScript round trip is still
            // pending.
            if (_isRunningUIState)
                return;
            if (_isRunning)
                return;
            runErrorUuid = "";
            _isRunningUIState = true;
            RunCodeBlockName = blockName;
            _isExecuteFinish = false;
            scratchVariables.Clear();
            // The counter is incremented before the test, so KeyEvent is sent only on the first
            // accepted run of this controller.
            runClickTimes++;
            if (StageView != null)
            {
                StageView.RequestFocus();
                StageView.SetUseDiyKeyboard(_pythonQuickInput.useDiyKeyboard);
                StageView.SetUseQuickInput(false);
            }
            if(runClickTimes <= 1) 
                PythonWebServer.Instance.KeyEvent();
            ClearConsole();
            // Clears old error highlighting so that the AddErrorLine call in ReplaceRealCodeLine
            // marks only this run's error.
            CallJsCode("ClearErrorLine", "", true);
            
            // Everything in this callback runs after the page returns the editor text.
            // RunSuccessTimes just after it counts accepted clicks, including runs that the
            // callback later stops because of a regex failure.
            GetCodes(async (code) =>
            {
                code = string.IsNullOrEmpty(code) ? "" : code;
                curRunStudentCodeStr = code;
                //如果开启实时模式，先启动实时模式
                if (_pythonComminInfo.hardwareMode == HARDWARE_TYPE.REALTIME && HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected)
                {
                    // Electricity value 3 is the same condition Update uses to record "battery
                    // low". The run is stopped and the battery window shown before realtime mode
                    // is entered.
                    if (HardwareManager.Instance.Electricity == 3)
                    {
                        StopRun(false);
                        await ShowBattery();
                        return;
                    }

                    // Each input string from the board is UTF-8 encoded and then Base64 encoded
                    // before being passed to the page's SetHardwareInputResults.
                    await HardwareManager.Instance.EnterRealTime(inputs =>
                    {
                        var bytes = System.Text.Encoding.UTF8.GetBytes(inputs);
                        var str = Convert.ToBase64String(bytes);
                        CallJsCode("SetHardwareInputResults", str, false);
                    }, true);
                    _courseProxy?.LearningProxy?.ReportHardwareInfo("clickRun", _pythonComminInfo.hardwareMode == HARDWARE_TYPE.REALTIME ? "pythonRealtime" : "pythonDownload", HardwareManager.Instance.GetBoardShowName(_pythonComminInfo.controlBoardType));
                }

                // Course code has its Chinese punctuation replaced. The editor is then set to the
                // same text, so the student sees exactly what runs.
                if (!_pythonComminInfo.isFreeCreation)
                    code = PythonSoftUtil.ReplaceChineseSymbol(code);

                //编辑器里面编辑的代码，编辑框需要也需要变
                SetEditorString(code);

                if (!isDebugMode)
                {
                    // A non-null result is an error message from the question's regex rules. The
                    // delegate receives the value on both pass and fail. On fail, the draft is
                    // saved, the error shown and tracked, and the method returns without running.
                    string valueStr = _pythonComminInfo.CheckRegBeforePlay(code);

					CheckRegBeforePlayDelegate?.Invoke(valueStr);
                    if (valueStr != null)
                    {
                        //保存一下
                        if (!_pythonComminInfo.isFreeCreation)
                        {
                            await SaveAsync(false, "AutoSave", true, "");
                        }
                        CombineErrorToTerminalAndErrorBox(valueStr);

                        // The draft URL is used only when no URL has been recorded yet.
                        if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                        {
                            OssHelper.LastOssURL = this._pythonComminInfo.draftUrl; //草稿链接
                        }

                        if (!_pythonComminInfo.isFreeCreation)
                            _courseProxy.LearningProxy.TrackClassCodeRunCodeEvent(_isHomework, false, RunCodeBlockName, "learning_class_py_runCode");

                        return;
                    }

                    // OJ questions and free creation run the raw student text, and other course
                    // code is wrapped. Debug mode skips both the regex check and the wrapping,
                    // which is why CheckSystemError treats debug like OJ when mapping line
                    // numbers.
                    if (_pythonComminInfo.ideType != PythonSoftIdeType.OJ && !_pythonComminInfo.isFreeCreation)
                    {
                        code = frontCode + this.studentCodeRetract + RebuidRetractCode(code) + endCode;
                    }
                }
                // curRunAllCodeStr holds the full executed text, while curRunStudentCodeStr holds
                // only the editor text.
                curRunAllCodeStr = code;
                string func = "RunCode";
                // Base64 lets code containing quotes or newlines sit inside the
                // "RunCode(\"...\",\"...\")" string built below without escaping.
                var value = Base64Decoder.Base64Encode(code);
                var startTime = DateTime.Now;
                // In live courses the save is awaited before the run starts. Elsewhere it runs in
                // the background, so timeDifference measures only time spent awaiting.
                if (!IsExamPaper() && !_pythonComminInfo.isFreeCreation)
                {
                    if (AppModule.IsInLiveCourse)
                    {
                        await SaveAsync(false, "AutoSave", true, "");
                    }
                    else
                    {
                        SaveAsync(false, "AutoSave", true, "");
                    }
                }
                var timeDifference = DateTime.Now - startTime;
                _isRunning = true;
                SetIdeFocused(false);
                SetEnableStageInput();
                Facade.SendNotificationImmediately("EVT_PYTHON_SOFT_START_RUN", null);
                var selectType = "";
                var jsCode = string.Empty;
                // Normal IDEs also send the code to the turtle browser, H5 questions to the web H5
                // browser, and Avatar or PtoS questions switch the stage to windowed mode. The IDE
                // browser call at the end runs in every branch, with selectType left empty for
                // Avatar, PtoS and other types.
                if (_pythonComminInfo.ideType == PythonSoftIdeType.Normal)
                {
                    selectType = "turtle";
                    jsCode = func + "(\"" + value + "\",\"" + selectType + "\")";
                    _turtleBrowser?.EvaluateJavaScript(jsCode, (data) =>
                    {
                    });
                }
                else if (_pythonComminInfo.isSupportH5)
                {
                    // The H5 view is made visible but sized to 1×1.
                    _webH5ViewCom_View.visible = true;
                    _webH5ViewCom_View.width = 1; 
                    _webH5ViewCom_View.height = 1;
                    
                    if (!_pythonComminInfo.isFreeCreation)
                    {
                        //运行状态下不需要目录树
                        Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE", false);
                    }
                    _isRunWebH5 = true;
                    selectType = "webH5";
                    jsCode = func + "(\"" + value + "\",\"" + selectType + "\")";
                    _webH5Browser?.EvaluateJavaScript(jsCode, (data) =>
                    {
                    });
                }
                else if (IsAvatarOrPtoS)
                {
                    if (_pythonComminInfo.runInWindow)
                    {
                        await SetWindowedScratchStatus(true);
                    }
                }
                // Index 0 switches the run-state UI to running. The quick-input flag is true when
                // the hardware controller is on index 2.
                gRunState.SetSelectedIndex(0);
                _pythonQuickInput.SetRunState(0, _hardwareController.selectedIndex == 2);
                jsCode = func + "(\"" + value + "\",\"" + selectType + "\")";
                TryToOpenVirtualKeyboard();
                _ideBrowser?.EvaluateJavaScript(jsCode, (data) =>
                {
                });
            });
            RunSuccessTimes++;
        }

        /// <summary>
        /// With no IDE browser, the callback fires once right away with an empty string and the
        /// evaluation below is skipped. An exception also yields an empty string, so RunCode's
        /// callback still runs.
        /// </summary>
        void GetCodes(Action<string> callback)
        {
            try
            {
                if (_ideBrowser == null)
                    callback?.Invoke(string.Empty); 
                _ideBrowser?.EvaluateJavaScript("GetEditorValue()", (codes) =>
                {
                    callback?.Invoke(codes);
                });
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetCodes exception {0}", e.ToString());
                callback?.Invoke(string.Empty);
            }
        }
        /// <summary>
        /// Waits for the page's answer by checking the done flag every 10 ms, then returns the
        /// captured text.
        /// </summary>
        public async FSTask<string> GetEditableData()
        {
            string ret = "";
            bool done = false;
            _ideBrowser?.EvaluateJavaScript("GetEditableData()", (codes) =>
            {
                ret = codes;
                done = true;
            }, false);
            while (!done)
                await FSTask.Delay(10);
            return ret;
        }

        /// <summary>
        /// Returns at once. onComplete fires later, and only when the page answers.
        /// </summary>
        public void GetEditableData(Action<string> onComplete)
        {
            string ret = "";
            bool done = false;
            _ideBrowser?.EvaluateJavaScript("GetEditableData()", (codes) =>
            {
                ret = codes;
                done = true;
                onComplete?.Invoke(ret);
            }, false);
        }

        private string ReplaceRealCodeLine(string errorMsg, bool isFromOj = false)
        {
            string pattern = @"line (\d+)";
                    
            Match match = Regex.Match(errorMsg, pattern);
                    
            if (match.Success)
            {
                string numberStr = match.Groups[1].Value; 
                int lineNumber = int.Parse(numberStr); 
                Debug.Log("匹配的数字是: " + lineNumber);

                int realLineNumber = 0;
                // For OJ, debug, or when there is no frontCode, the text keeps its number, but the
                // editor still gets the highlight.
                if (isFromOj || string.IsNullOrEmpty(frontCode))
                {
                    realLineNumber = lineNumber;
                }
                else
                {
                    var linesFront = frontCode.Split('\n');
                    realLineNumber = lineNumber - linesFront.Length;
                    pattern = @"\d+(?!.*\d)";
                    errorMsg = Regex.Replace(errorMsg, pattern, realLineNumber.ToString());
                }
                
                CallJsCode("AddErrorLine", realLineNumber.ToString(), true);
            }
            return errorMsg;
        }

        private string CheckSystemError(string errorMsg, bool isFromOj = false)
        {
            // Line mapping runs before the translations, so the patterns see student line numbers.
            // Each Replace works on the previous result, so errorListEx patterns apply before
            // errorList ones and order matters.
            errorMsg = ReplaceRealCodeLine(errorMsg, _pythonComminInfo.ideType == PythonSoftIdeType.OJ || isDebugMode);
            foreach (var item in SystemError.errorListEx)
            {
                errorMsg = Regex.Replace(errorMsg, item.pattern, item.tip);
            }

            foreach (var item in SystemError.errorList)
            {
                errorMsg = Regex.Replace(errorMsg, item.pattern, item.tip);
            }

            return errorMsg;
        }

        /// <summary>
        /// Returns true when a virtual-run callback session owns the error. If the course host is
        /// not both in a session and running, the error is dropped silently. Otherwise it is posted
        /// as EVENT_PRIVILIO_RUN_ERROR. False tells the caller to handle the error normally.
        /// </summary>
        private bool TryRouteVirtualRunError(string translatedMsg)
        {
            if (!IsVirtualRunCallbackSessionActive)
            {
                return false;
            }

            if (!PriviLioCourseHost.IsVirtualRunSessionActive || !PriviLioCourseHost.IsRunning)
            {
                return true;
            }

            VeryFacade.Instance.SendNotification(
                "EVENT_PRIVILIO_RUN_ERROR",
                new PriviLioRunErrorData("运行出错", translatedMsg));
            return true;
        }

        /// <summary>
        /// The stopwatch is handed to SubmitOJ and stopped here if still running. Elapsed ms, code
        /// and response are logged joined by "@". A null response returns the failure text, and
        /// success returns an empty string after parsing.
        /// </summary>
        async FSTask<string> SubmissionCode()
        {
            string code = await GetEditorString();
            var timer = new Stopwatch();
            var ojData = await SubmitOJ(code, timer);
            if(timer.IsRunning) timer.Stop();
            long oneTime = timer.ElapsedMilliseconds;
            AppTrackReportHelper.RadarLog("OJ_SUBMIT", "subreq", $"{oneTime}@{code}@{ojData?.ToString()}");
            if (ojData == null)
                return "提交失败";
            ParseOJResult(ojData);
            return string.Empty;
        }

        /// <summary>
        /// The result is converted first, then regex info for its error is fetched asynchronously.
        /// All committing, popups and counters happen in that callback.
        /// </summary>
        private void ParseOJResult(JsonData ojData)
        {
            if (msgbox != null)
                msgbox.visible = false;
            var pei = PythonSoftUtil.ParseOJResult(ojData);
            GetRegInfoForOjError(pei.errorInfo, (errorInfo) =>
            {
                pei.errorRegxInfo = errorInfo;
                pei.isHomework = _isHomework;
                pei.contentPiece = new List<CodeCommonPiece>();
                CodeCommonPiece piece = new CodeCommonPiece();
                piece.type = "softwareRegError";
                piece.content = errorInfo;
                pei.contentPiece.Add(piece);

                // A correct homework answer is marked right and the IDE quits with FinishHomework,
                // with no message box. Every other case commits the answer and shows the popup.
                if (_isHomework && pei.errorType == PythonErrorType.OjSuccess)
                {
                    var param = QueryCachedCommitAnswerParamBuilder(true);
                    param.SetIsRight(AnswerIsRightStatus.Right);
                    QuitIDE(ScratchViewController.ScratchExitAction.FinishHomework, false, false);
                }
                else
                {
                    var param = QueryCachedCommitAnswerParamBuilder(true);
                    bool isSucess = pei.errorType == PythonErrorType.OjSuccess;
                    var status = GetIsRightStatus(isSucess);
                    param.SetIsRight(status);
                    if (!isSucess)
                    {
                        //返回的返回json
                        var json = new JsonData()
                        {
                            ["step"] = string.IsNullOrEmpty(errorInfo) ? "compile" : "regex",
                            ["detail"] = string.IsNullOrEmpty(errorInfo) ? pei.result : errorInfo
                        };
                        param.SetErrorInfo(json.ToJson());
                        //报错类型
                        param.SetRunErrorType(string.IsNullOrEmpty(errorInfo) ?
                            EventBuilder.RunCodeErrorType.notErrorReg :
                            EventBuilder.RunCodeErrorType.errorReg
                        );
                    }

                    TryCommitCurrentQuestionAnswer(param);
                    
                    VeryFacade.Instance.ShowWindowAsync("PopupSoftPythonMsgBox.PythonIDE", pei);
                }

                // The success and wrong counters on the current code question are updated for
                // every OJ result, including the homework quit path.
                var questionTemplate = _courseProxy.CurQuestion?.template as CodeQuestionTemplate;
                if (questionTemplate != null)
                {
                    if (pei.errorType == PythonErrorType.OjSuccess)
                    {
                        questionTemplate.SuccessTimes++;
                    }
                    else
                    {
                        questionTemplate.WrongTimes++;
                    }
                }
            });
        }

        private void ShowErrorMsg(string errorMsg, List<CodeCommonPiece> contentPiece)
        {
            // Hides any open inline message box so only the popup shows.
            if (msgbox != null)
                msgbox.visible = false;
            ShowErrorMsgBox(errorMsg, contentPiece);
        }

        private void ShowErrorMsgBox(string errorMsg, List<CodeCommonPiece> contentPiece)
        {
            // Builds a NormalError record with the message passed through CheckOutStr, plus the
            // homework, teacher and prepython flags, for the PythonIDE message popup.
            PythonErrorInfo pei = new PythonErrorInfo();
            pei.errorInfo = IL2CppUtility.CheckOutStr(errorMsg);
            pei.errorType = PythonErrorType.NormalError;
            pei.isHomework = _isHomework;
            pei.contentPiece = contentPiece;
            pei.isTeacherMode = _pythonComminInfo.isTeacherMode;
            pei.isPrepython = _pythonComminInfo.isPrepython;

            VeryFacade.Instance.ShowWindowAsync("PopupSoftPythonMsgBox.PythonIDE", pei);
        }

        protected override void HandleAudioStopped(string audioName)
        {
        }

        public async FSTask SetEditorString(string str)
        {
            // JsonConvert.ToString produces a quoted, escaped string literal, so code with quotes
            // or newlines is a valid JavaScript argument, and null becomes "". RunCode does not
            // await this call, so the 100 ms delay does not hold up a run.
            _ideBrowser?.EvaluateJavaScript("SetEditorValue(" + JsonConvert.ToString(str ?? string.Empty) + ")", null);
            this.SendNotification(Statics.EVT_PYTHON_SOFT_CODE_CHANGE);
            await FSTask.Delay(100);
        }

        protected override void InitTitle()
        {
        }
        protected override void ShowParentGuide()
        {
        }

        protected override void InitUIStyle()
        {
            // Defaults are the pc style and right position 0. Exam papers switch to mobile and
            // position 1, or 2 in analysis mode. Free creation is checked last, so its pages win.
            _uiStyleController = _titleBar.GetController("uiStyle");
            _uiStyleController.SetSelectedPage("pc");
            _rightPosCtrl.SetSelectedIndex(0);
            if (IsExamPaper())
            {
                _uiStyleController.SetSelectedPage("mobile");
                _rightPosCtrl.SetSelectedIndex(_appProxy.isExamAnalyzeMode ? 2 : 1);
            }

            if (_titleBarNodeTypeController != null)
            {
                _titleBarNodeTypeController.selectedIndex = _courseProxy.IsInShareNode() ? 1 : 0;
            } 
            if (_pythonComminInfo != null)
            {
                if (_pythonComminInfo.isFreeCreation)
                {
                    _rightPosCtrl?.SetSelectedPage("freeCreation_mode");
                    _titleBarNodeTypeController?.SetSelectedPage("freeCreation");
                    //保持pc右边的布局，否则没有选代码
                    _uiStyleController.SetSelectedPage("pc");
                }
            }
        }

        public async void WebIDEOpenSystemKeyboard()
        {
            // Focuses the web view component first so the page's TriggerFocus can bring up the
            // system keyboard.
            _ideWebviewCom.RequestFocus();
            CallJsCode("TriggerFocus", "", true);
        }
        protected override void Update()
        {
            base.Update();
            // Runs the widget refresh and battery check every 30th frame. When a realtime run
            // meets Electricity value 3, the answer is committed as an error with detail "battery
            // low" before stopping. ShowBattery's own check keeps a second window from opening.
            if (Time.frameCount % 30 == 0)
            {
                _connectWidget?.Update();
                if ((_isRunning) && _pythonComminInfo.hardwareMode == HARDWARE_TYPE.REALTIME && HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected && HardwareManager.Instance.Electricity == 3)
                {
                    var param = QueryCachedCommitAnswerParamBuilder(false);
                    if (param != null)
                    {
                        param.SetIsRight(AnswerIsRightStatus.Error);
                        //返回的返回json
                        var json = new JsonData()
                        {
                            ["step"] = "result",
                            ["detail"] = "battery low"
                        };
                        param.SetErrorInfo(json.ToJson());
                        //报错类型
                        param.SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg);
                        TryCommitCurrentQuestionAnswer(param);
                    }
                    StopRun(false);
                    ShowBattery();
                }
            }

            // In download mode the MicroPython error check runs every frame.
            if (_pythonComminInfo.hardwareMode == HARDWARE_TYPE.DOWNLOAD)
            {
                OnMicroPythonError();
            }
        }

        protected async FSTask ShowBattery()
        {
            // Returns if the battery window is already showing. WaitHide is discarded, so this
            // method does not wait for the window to close.
            var view = VeryFacade.Instance.GetView(Statics.UIBundlePath.Window_SoftPythonBattery)?.Object;
            if (view != null && view.IsShowing)
                return;
            var param = new JsonData();
            param["contentType"] = JsonType.String.ToString();
            param["content"] = "主控板电量不足，\n建议充电后继续使用哦~";
            var block = await VeryFacade.Instance.ShowWindowAsync(Statics.UIBundlePath.Window_SoftPythonBattery, param);
            _ = (VeryFacade.Instance.GetView(Statics.UIBundlePath.Window_SoftPythonBattery)?.Object as PopupBatteryBox)?.WaitHide();
        }

        /// <summary>
        /// 检查是否需要重置
        /// </summary>
        void CheckIsNeedReloadIde()
        {
            // A one-shot PlayerPrefs flag. When it is 1, the IDE browser and the mission content
            // browser are destroyed and the flag is reset to 0 so the next open keeps them.
            string ISNEEDDESTROYIDE = "ISNEEDDESTROYIDE";
            if (PlayerPrefs.HasKey(ISNEEDDESTROYIDE))
            {
                if (PlayerPrefs.GetInt(ISNEEDDESTROYIDE) == 1)
                {
                    DestroyBrowser();
                    if (CodeCommonMission != null)
                    {
                        CodeCommonMission.ReallyDestroyBroswer(CodeCommonMission.missionContentWebBrowser);
                    }
                    
                    PlayerPrefs.SetInt(ISNEEDDESTROYIDE, 0);
                }
            }
        }

        bool CheckIdeIsReady(bool needTip = true)
        {
            // IDE readiness blocks a run only when isRemoveLoading is set; otherwise the check
            // always passes.
            if (GlobalDefine.isRemoveLoading)
            {
                if (!IsPythonReady)
                {
                    if (needTip)
                        Facade.ShowHint("等待IDE准备完毕....");
                    return false;
                }
                else return true;
            }
            else return true;
        }

        /// <summary>
        /// Polls the condition every 200 ms until it holds or time runs out. Elapsed time is
        /// counted as 0.2 per loop rather than measured. Example: time 1 gives at most 5 checks.
        /// callBack runs on success and timeout alike. With time 0 or less the condition is never
        /// checked and false is returned.
        /// </summary>
        async FSTask<bool> ConditionCheck(Func<bool> condition, float time = 1, Action callBack = null)
        {
            float timer = 0;
            bool isSuccess = false;
            while (timer < time)
            {
                isSuccess = condition();
                if (isSuccess)
                {
                    break;
                }
                timer += 0.2f;
                await FSTask.Delay(200);
            }
            if (callBack != null)
                callBack();
            return isSuccess;
        }

        void SetAssociateParam()
        {
            var learningProxy = _courseProxy.LearningProxy;
            var studentId = _appProxy.UserId;
            var classId = learningProxy.ClassId;
            //默认就是学生行为
            var code_behavior_type = (int)CodeBehaviorType.statement;
            var unitId = learningProxy.UnitId;
            var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            // The six fields are joined with "--" in a fixed order: user, class, behavior type as
            // an int, unit, question id and access token. This needs a current question.
            string joinStr = studentId + "--" + classId + "--" + code_behavior_type + "--" + unitId + "--" + _courseProxy.CurQuestion.id + "--" + appProxy.AccessToken;

            CallJsCode("SetCompleterIds", joinStr, true);
        }

        /// <summary>
        /// The resume prompt is skipped when there is no draft URL, the tutorial is in progress,
        /// the course is live, a share node is open, or UnitFinish is 0. In the no-draft and
        /// UnitFinish-0 cases, the close notice is sent only after a tutorial. Ok calls
        /// ResetProject(false).
        /// </summary>
        async void ShowNeedRestart(bool afterTutorial = false)
        {
            RestartBoxShow = false;
            if (string.IsNullOrEmpty(_pythonComminInfo.draftUrl))
            {
                if (afterTutorial)
                {
                    Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG");
                }
                return;
            }
            if (tutorialIndex > 0)
                return;
            if (AppModule.IsInLiveCourse)
            {
                return;
            }
            if (_courseProxy.IsInShareNode())
                return;
            if (_courseProxy.LearningProxy.UnitFinish == 0)
            {
                SetIdeFocused(false);
                if (afterTutorial)
                {
                    Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG");
                }
                return;
            }
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            RestartBoxShow = true;
            var msgboxType = MsgBoxType.Confirm;
            var ret = await UIModule.MsgBox("", "是否继续编写上次的代码？", msgboxType, "sb3");
            if (ret == (int)PopupMsgBox.DialogResult.Ok)
            {
                RestartBoxShow = false;
                Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG");
                ResetProject(false);
            }
            else
            {
                Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG");
                RestartBoxShow = false;
            }
            Debug.LogFormat("{0} 是否继续上一次编辑？ {1}", TAG, ret == (int)PopupMsgBox.DialogResult.Ok ? "重新开始" : "继续");
        }

        void InitTutorial()
        {
            // The overlay covers the whole root view, and all three next buttons share one handler
            // that advances by step.
            tutorialView = UIPackage.CreateObjectFromURL("ui://PythonIDE/PythonSoftTutorialBack").asCom;
            tutorialView.SetSize(_rootView.width, _rootView.height);
            _rootView.AddChild(tutorialView);
            tutorialView.SetXY(0, 0);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next1").asCom.onClick.Add(OnClickNextTutorial);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next2").asCom.onClick.Add(OnClickNextTutorial);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next3").asCom.onClick.Add(OnClickNextTutorial);
        }

        void UpdateRectSizeAndPos()
        {
            if (tutorialView != null)
            {
                var rect = tutorialView.GetChild("tutorial").asCom.GetChild("rect");
                GObject next = null;
                // Index 1 and 2 select rect1 and rect2, and any other value uses rect3. At step 1
                // the highlight takes the size of the loader's movie clip rather than the loader
                // itself.
                switch (tutorialIndex)
                {
                    case 1:
                        next = tutorialView.GetChild("tutorial").asCom.GetChild("rect1");
                        break;
                    case 2:
                        next = tutorialView.GetChild("tutorial").asCom.GetChild("rect2");
                        break;
                    default:
                        next = tutorialView.GetChild("tutorial").asCom.GetChild("rect3");
                        break;
                }
                rect.x = next.x;
                rect.y = next.y;
                if (tutorialIndex == 1)
                {
                    rect.width = tutorialView.GetChild("tutorial").asCom.GetChild("rect1").asLoader.movieClip.width;
                    rect.height = tutorialView.GetChild("tutorial").asCom.GetChild("rect1").asLoader.movieClip.height;
                }
                else
                {
                    rect.width = next.width;
                    rect.height = next.height;
                }
            }
        }

        void OnClickNextTutorial()
        {
            var controller = tutorialView.GetChild("tutorial").asCom.GetController("step");

            // tutorialIndex is increased before the highlight moves, so the rectangle shows the
            // step being entered.
            tutorialIndex++;
            UpdateRectSizeAndPos();
            
            var i = controller.selectedIndex;
            // Page 2 is the last step. The overlay is removed, the next tutorial stage starts
            // without being awaited, and PythonTutorialIndex 3 marks it done.
            if (i == 2)
            {
                Facade.SendNotification("EVT_PYTHON_SOFT_TUTORIAL_END");
                tutorialIndex = 0;
                _rootView.RemoveChild(tutorialView);
                CheckTutorialState(false);
                PlayerPrefs.SetInt("PythonTutorialIndex", 3);
                return;
            }
            controller.SetSelectedIndex(i + 1);
        }

        private async FSTask CheckTutorialState(bool open)
        {
            Debug.LogErrorFormat("{0} test PythonGuider_Soft CheckTutorialState  右侧点击时，调用 index = {1}!", TAG, tutorialIndex);

            if (open == false)
            {
                // If the help button cannot be clicked through the tutorial, its save-and-use
                // handlers are removed and then added again, so repeated calls keep a single
                // binding.
                if (ClickTutorial("btn_top_help"))
                {
                }
                else
                {
                    var btn1 = await GetTutorialBtn("btn_top_help");
                    if (btn1 != null)
                    {
                        btn1.onClick.Remove(OnAndroidSaveAndUse);
                        btn1.onClick.Add(OnAndroidSaveAndUse);
                        btn1.onClick.Remove(OnPcSaveAndUse);
                        btn1.onClick.Add(OnPcSaveAndUse);
                    }
                }
            }
            Debug.LogErrorFormat("{0} test PythonGuider_Soft CheckTutorialState 点击下一步， index = {1}!", TAG, tutorialIndex);
            tutorialIndex++;
            // Opening switches the UI style to index 1 and hooks save-and-use. Closing targets the
            // back button with OnQuit on exam papers, and save-and-use otherwise.
            if (open)
            {
                _uiStyleController.SetSelectedIndex(1);
                var btn = await GetTutorialBtn("btn_saveAndUse");
                if (btn != null)
                {
                    RefreshTutorialBtn(btn, OnSaveAndUse);
                }
            }
            else
            {
                if (ClickTutorial(IsExamPaper() ? "btn_title_back" : "btn_saveAndUse"))
                {
                }
                else
                {
                    var btn = await GetTutorialBtn(IsExamPaper() ? "btn_title_back" : "btn_saveAndUse");
                    if (btn != null)
                    {
                        RefreshTutorialBtn(btn, IsExamPaper() ? OnQuit : OnSaveAndUse);
                    }
                }
            }
        }

        async FSTask ShowTutorial()
        {
            //保存调整出弹窗 创建完卡片调整出弹窗 新建卡片调整出弹窗 回退调整出弹窗 恢复调整出弹窗
            if (PlayerPrefs.GetInt("PythonTutorialIndex") >= 5)
            {
                _uiStyleController.SetSelectedPage("pc");
                return;
            }
            Controller controller = null;
            controller = tutorialView.GetController("show");
            controller.selectedIndex = (int)tutorialIndex;
        }

        public void JumpTutorial()
        {
            try
            {
                // Only a stored value below 3, meaning the tutorial is not finished, is torn down,
                // using the same steps as the last tutorial page. Errors are logged instead of
                // thrown.
                if (PlayerPrefs.GetInt("PythonTutorialIndex") < 3)
                {
                    Facade.SendNotification("EVT_PYTHON_SOFT_TUTORIAL_END");
                    tutorialIndex = 0;
                    _rootView.RemoveChild(tutorialView);
                    CheckTutorialState(false);
                    PlayerPrefs.SetInt("PythonTutorialIndex", 3);
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
        }

        void OnUpdate()
        {
            // While the IDE has focus, composition text is updated with no browser target.
            // Otherwise it goes to the H5 browser, but only while that view is visible during a
            // run.
            if (isIdeFocus)
            {
                _pythonQuickInput.UpdateIDECompositionString(null);
            }
            else if (_webH5ViewCom_View != null)
            {
                if (_webH5ViewCom_View.visible && _isRunning)
                {
                    _pythonQuickInput.UpdateIDECompositionString(_webH5Browser);
                }
            }
        }

        async FSTask SendSubmitEmptyHomework()
        {
            // Only homework is sent, using the current class's school ids and the click_CodeSubmit
            // event.
            if (!_isHomework)
                return;
            _courseProxy.LearningProxy.SendHomework(_schoolProxy.CurClassSchoolId, _schoolProxy.CurClassErKeID, UniversalEventTrack.Event_ID.click_CodeSubmit);
        }
    }
}
