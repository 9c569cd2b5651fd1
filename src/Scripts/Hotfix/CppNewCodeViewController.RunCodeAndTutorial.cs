/*
 * Runs student code in the C++ code view and drives its first-use tutorial. It talks to embedded
 * browser pages, the editor IDE and an optional H5 page, by building JavaScript calls of the form
 * funcName("value") and evaluating them, with results returned through callbacks. RunCode reads
 * the editor text through GetCodes, checks it, wraps it with frontCode/endCode and base64-encodes
 * it, then hands it to the H5 page, the IDE page or the CC runner. StopRun and ExcutePythonFinish
 * both go through SetStopState to reset the shared running flags. Run, stop and submit paths fill
 * in the cached AnswerBuildParam builder and pass it to TryCommitCurrentQuestionAnswer. The
 * tutorial steps a FairyGUI "step" controller and keeps its progress in the PythonTutorialIndex
 * player pref, where 3 means finished.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CppNew;
using static Dravilix.Morton3D.Player.EventBuilder;
using LitJson;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Browser = ZenFulcrum.EmbeddedBrowser.Browser;
using Debug = UnityEngine.Debug;
using EventType = Dravilix.Morton3D.Player.EventBuilder.EventType;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace Scripts.Hotfix {
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Sends the same call to both the IDE browser and the H5 browser, if each exists, so
        /// callBack can fire up to twice, once per page. A missing browser is only logged. The
        /// script text is funcName("value"); for example, funcName ClearErrorLine with the default
        /// value gives ClearErrorLine("").
        /// </summary>
        public void CallJsCodeCallback(string funcName, string value = "", Action<string> callBack = null)
        {
            if (_ideBrowser != null)
            {
                _ideBrowser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", (data) =>
                {
                    callBack?.Invoke(data);
                    IL2Log.Log(funcName+"-----IDE-----" + value, TAG);
                },false);
            }
            else
            {
                IL2Log.LogOnlineTag("IDE is NULL", TAG);
            }
            
            if (_webH5Browser != null)
            {
                _webH5Browser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", (data) =>
                {
                    callBack?.Invoke(data);
                    IL2Log.Log("-----webH5-----" + value, TAG);
                },false);
            }
            else
            {
                IL2Log.LogOnlineTag("webH5 is NULL", TAG);
            }
        }
        

        /// <summary>
        /// Needs both the browser and its Img. If either is null, the call is dropped and a
        /// diagnostic is logged with the two null states and the Img visibility. The page's return
        /// value is only logged and never passed back to the caller.
        /// </summary>
        public void CallJsCode(EmbeddedBrowser browser, string funcName, string value = "")
        {
                if (browser == null || browser!.Img == null)
                {
                    IL2Log.LogOnlineTag(string.Format("browser为空->{0}--{1}--{2}",browser==null,browser?.Img==null, browser?.Img?.visible),TAG);
                }
                else
                {
                    browser.EvaluateJavaScript(funcName + "(\"" + value + "\")", (data) =>
                    {
                        IL2Log.LogOnline(funcName+"---" + data);
                    });
                }
        }

        /// <summary>
        /// The Img check above only logs. The call still goes ahead whenever _ideBrowser itself is
        /// non-null, so only a null browser stops it.
        /// </summary>
        public void CallIDEJsWithCallBack(string funcName, string value, Action<string> callback = null)
        {
            if (_ideBrowser == null || _ideBrowser!.Img == null)
            {
                IL2Log.LogOnlineTag(string.Format("browser为空->{0}--{1}--{2}",_ideBrowser==null,_ideBrowser?.Img==null, _ideBrowser?.Img?.visible),TAG);
            }
            IL2Log.Log("CallIDEJsWithCallBack:" + funcName + "----- " + value, TAG);
            if (_ideBrowser == null)
            {
                IL2Log.LogOnlineTag("CallIDEJsWithCallBack: Broswer is  NULL", TAG);
                return;
            }

            try
            {
                // If EvaluateJavaScript throws, the exception is logged and callback is never
                // invoked. Callers waiting on callback get no reply in that case.
                _ideBrowser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", (ret) => { callback?.Invoke(ret); },false);
            }
            catch (Exception e)
            {
                IL2Log.LogError("CallIDEJsWithCallBack exception " + e, null);
            }
        }

        /// <summary>
        /// Same pattern as CallIDEJsWithCallBack, but aimed at the H5 page. A null H5 browser
        /// returns silently, and callback is then never called.
        /// </summary>
        public void CallWebH5JsWithCallBack(string funcName, string value, Action<string> callback)
        {
            IL2Log.Log("CallWebH5JsWithCallBack:" + funcName + "----- " + value, TAG);
            if (_webH5Browser == null)
            {
                return;
            }

            try
            {
                _webH5Browser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", (ret) => { callback?.Invoke(ret); },false);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("CallWebH5JsWithCallBack exception {0}", e);
            }
        }

        protected void ClearConsole()
        {
            if (onClearConsole != null)
            {
                onClearConsole.Invoke();
            }
        }

        /// <summary>
        /// Called when a run ends normally. Unless a save is in progress, it fills the cached
        /// answer builder: an IsRight of -1 is replaced by 2 and other values are kept, then
        /// editable data is attached. After that it resets the run state.
        /// </summary>
        private void ExcutePythonFinish()
        {
            AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder();
            if (asb != null)
            {
                if (!_saving)
                {
                    if (-1 == asb.IsRight)
                    {
                        asb.SetIsRight(2);
                    }

                    // With a project extend JSON present, the editable data comes back from the
                    // IDE asynchronously. asb is updated inside that callback, after the rest of
                    // this method has already run.
                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectExtendJson))
                    {
                        GetEditableData(editableData =>
                        {
                            asb.SetEditableData(editableData, _cppCodeCommonInfo.projectExtendJsonMD5,
                                _cppCodeCommonInfo);
                        });
                    }
                    else
                    {
                        asb.SetEditableData("", "");
                    }
                }
            }

            // SetStopState must come before StopExcutePython. It still sees _isRunning as true, so
            // the finished run is counted in _runTimes.
            SetStopState();
            StopExcutePython();
            isWaitingInput = false;
            if (_cppNewCodeCommonTerminal != null)
            {
                _cppNewCodeCommonTerminal.SetTerminalRunEnd();
            }
        }


        /// <summary>
        /// Full stop for every run mode. It clears Scratch variables, resets the shared flags,
        /// stops the Python engine (with true), Scratch and, in CC mode, the CC runner, and hides
        /// the H5 page. Only a user click also records and commits a stopped answer.
        /// </summary>
        public override void StopRun(bool isClick)
        {
            IL2Log.LogOnline("StopRun", TAG);
            scratchVariables.Clear();
            SetStopState();
            StopExcutePython(true);
            StopExcuteScratch();
            isWaitingInput = false;
            _isRunningUIState = false;
            isOJCompileIng = false; // 是否reg判定中
            CloseWindowsScratchAndVirtualKeyboard();
            SetWebH5Visiable(false);
            if (_cppNewCodeCommonTerminal != null)
            {
                _cppNewCodeCommonTerminal.StopRun();
            }

            if (_cppCodeCommonInfo.ptoSUseCCMode)
                StopRunCC();

            // A click-stop marks the builder IsRight 2 and stores error info
            // {"step":"stop","detail":""} with notErrorReg as the error type, so a stopped run is
            // not reported as a code error.
            if (isClick)
            {
                AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder();
                if (asb != null)
                {
                    asb.SetIsRight(2);
                    var stopInfo = new JsonData()
                    {
                        ["step"] = "stop",
                        ["detail"] = ""
                    };
                    asb.SetErrorInfo(stopInfo.ToJson());
                    asb.SetRunErrorType(RunCodeErrorType.notErrorReg);
                    TryCommitCurrentQuestionAnswer(asb);
                }
            }
        }


        /// <summary>
        /// _runTimes increases only while a run is active. Repeated stops therefore count a run
        /// once: the first call increments and clears _isRunning, and a second call sees false and
        /// skips the increment.
        /// </summary>
        protected virtual void SetStopState()
        {
            if (_isRunning)
            {
                _runTimes++;
            }
            _commonQuickInput?.SetRunState(1, false);
            _isRunning = false;
            _isExecuteFinish = false;
            _isRunningUIState = false;
            Window_ToggleRunningStatus(false);

            // The stop notification goes out through SendNotificationImmediately. The virtual
            // keyboard close is sent through SendNotification with false as its body.
            Facade.SendNotificationImmediately("EVT_PYTHON_SOFT_STOP_RUN");
            Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD", false);
        }

        /// <summary>
        /// Only works for the Skulpt IDE type. It lists the workspace folder, or a subfolder of it
        /// when dir is given, and sends the entries to the page as one string.
        /// </summary>
        private void ListDir(string dir = "")
        {
            if (_cppCodeCommonInfo.ideType != PythonSoftIdeType.Skulpt)
            {
                return;
            }

            string path = ProjectPath + workspace;
            if (!string.IsNullOrEmpty(dir))
            {
                path = path + "/" + dir;
            }

            var list = PythonSoftUtil.ListDir(path);
            string lsString = string.Empty;
            // Entries are joined with "_+=" and no trailing separator. For example, a.py and b.txt
            // give "a.py_+=b.txt", and an empty folder sends "".
            foreach (var child in list)
            {
                if (!string.IsNullOrEmpty(lsString))
                {
                    lsString = lsString + "_+=" + child;
                }
                else
                {
                    lsString = child;
                }
            }

            CallJsCode("SetListDirResult", lsString);
        }

        /// <summary>
        /// Indents every line of code by the retract string and wraps the result in newlines. For
        /// example, code "a\nb" with retract "  " gives "\n  a\n  b\n". A null or empty
        /// retractString falls back to studentCodeRetract.
        /// </summary>
        protected string RebuidRetractCode(string code, string retractString = null)
        {
            if (string.IsNullOrEmpty(retractString))
            {
                // 这里用studentCodeRetract是因为包了frontCode和endCode两段代码,需要增加格式缩进
                return "\n" + studentCodeRetract + code.Replace("\n", "\n" + studentCodeRetract) + "\n";
            }
            else
            {
                return "\n" + retractString + code.Replace("\n", "\n" + retractString) + "\n";
            }
        }

        public void CheckVirtualKeyboardRecovery()
        {
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.PtoS)
            {
            }
        }

        protected void TryToOpenVirtualKeyboard()
        {
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.PtoS)
            {
            }
        }

        /// <summary>
        /// Random.Next(4) yields 0 to 3. That index is passed to the submit delegate with the
        /// "default" tag and success true.
        /// </summary>
        private async FSTask SendSubmitEmptyHomework()
        {
            int intRand = new System.Random().Next(4);
            _submitHomeWorkCommitDelegate?.Invoke(true, "default", intRand);
            await FSTask.Completed;
        }

        /// <summary>
        /// Entry point for the Run button. It refuses to start when the IDE is not ready, a run is
        /// active, or the running UI state is already set. It also waits for the syntax check
        /// (under new loading) and for the Scratch stage when an sb3Url exists.
        /// </summary>
        public virtual void RunCode(string blockName)
        {
            if (!CheckIdeIsReady())
            {
                return;
            }

            if (_isRunning)
            {
                return;
            }

            if (_isRunningUIState)
            {
                return;
            }

            // Clears the JS engine error flag and the run info from the previous run before any
            // check can return.
            IsJSEngineError = false;
            _cppCodeCommonInfo.cppCodeRunInfo.Reset();
            if (!isSyntaxCheckReady && GlobalDefine.IsUseNewLoading)
            {
                Facade.ShowHint("语法判定中....");
                return;
            }

            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url))
            {
                if (!scratchIdeIsReady)
                {
                    Facade.ShowHint("等待舞台区加载完成....");
                    return;
                }
            }

            Debug.Log("<color=#00ff00>[46013] 运行代码</color>");
            LastRunStartTime = UnityEngine.Time.realtimeSinceStartup;
            // The cached builder is cleared and then fetched again with true. The rest of this
            // run, including the GetCodes callback, fills this asb.
            ClearCachedAnswerParamBuilder();
            // Cancels any pending error translation and explanation from an earlier run, so their
            // results don't land on this run's output.
            errorTranslateCancelToken?.Cancel();
            errorExplainCancelToken?.Cancel();
            var asb = QueryCachedCommitAnswerParamBuilder(true);
            // Normal lessons mark the builder as an auto-save and track the run. Free creation
            // only tracks the click against the current creation model.
            if (!_cppCodeCommonInfo.isFreeCreation)
            {
                asb.SetSaveType(1);
                asb.SetCommitEventType(EventType.AutoSave);
                var flashCardLessons = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                if (flashCardLessons != null)
                {
                    flashCardLessons.LearningProxy.TrackClassCppRunCode(_isHomework);
                }
            }
            else
            {
                var freeProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                UniversalEventTrack.TrackPythonSoftFreeCreationClickRun(freeProxy.CurCreationModel);
            }

            // Set before the asynchronous GetCodes call, so a second click is rejected by the
            // guard above while the editor text is being fetched.
            _isRunningUIState = true;
            runErrorUuid = "";
            RunCodeBlockName = blockName;
            scratchVariables.Clear();
            runClickTimes++;
            _cppNewCodeCommonTerminal.SwitchTranslateExplainMode(true);
            ClearConsole();
            CallJsCode("ClearErrorLine");
            // 添加自动保存
            GetCodes(async (code) =>
            {
                // A null reply becomes "", so the replacement, wrapping and base64 steps below
                // always get a string.
                if (string.IsNullOrEmpty(code))
                {
                    code = "";
                }
                // Keeps the student's text as typed, before punctuation conversion and wrapping.
                // This is the text StartJsCcExJudging gets later.
                curRunStudentCodeStr = code;

                var q =  _courseProxy.CurQuestion?.template;
                // Chinese punctuation is converted only for CPPNewQuestionTemplate questions that
                // ask for it. The converted text is then written back to the editor, so the editor
                // shows what actually runs.
                if(q is CPPNewQuestionTemplate pt)
                {
                    if (pt.needAutoTranslatePunctuation)
                    {
                        code = code.ReplaceChineseSymbolCpp();
                    }
                }
                
                SetEditorString(code);
                
                // Debug and CC-debug runs skip both the pre-run regex check and the
                // frontCode/endCode wrapping, so they send the editor text as is.
                if (!isDebugMode && !isCCDebugMode)
                {
                    // A non-null result means the code failed the pre-run check. The code is
                    // auto-saved (except in exam papers and free creation), the error goes to the
                    // terminal and error box, LastOssURL falls back to draftUrl, a run event is
                    // tracked, and the run never starts.
                    var valueStr = _cppCodeCommonInfo.CheckRegBeforePlay(code);
                    if (valueStr != null)
                    {
                        if (!this.IsExamPaper() && !_cppCodeCommonInfo.isFreeCreation)
                        {
                            //自动保存
                            await SaveAsync(false, "AutoSave", true);
                        }
                        CombineErrorToTerminalAndErrorBox(CppCodeMessageType.RegexBeforePlayError, valueStr);

                        if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                        {
                            OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
                        }

                        if (!_cppCodeCommonInfo.isFreeCreation)
                        {
                            _courseProxy.LearningProxy.TrackClassCodeRunCodeEvent(_isHomework, false,
                                RunCodeBlockName, "learning_class_cpp_runCode");
                        }
                        return;
                    }

                    // OJ questions run the code unwrapped. CC mode concatenates directly.
                    // Otherwise the code is indented, for example "x=1" with retract "  " becomes
                    // frontCode + "  " + "\n  x=1\n" + endCode.
                    if (_cppCodeCommonInfo.ideType != PythonSoftIdeType.OJ)
                        code = _cppCodeCommonInfo.ptoSUseCCMode
                            ? frontCode + code + endCode
                            : frontCode + studentCodeRetract + RebuidRetractCode(code) + endCode;
                }

                curRunAllCodeStr = code;
                string funcName = "RunCode";
                // The code is base64-encoded, so it can be placed between the double quotes of the
                // RunCode("...") call.
                string value = Base64Decoder.Base64Encode(code);
                var time = DateTime.Now;
                // Exam papers never auto-save here. In a live course the save finishes before the
                // run starts; otherwise it is started and the run continues without waiting for
                // it.
                if (!this.IsExamPaper())
                {
                    if (AppModule.IsInLiveCourse)
                    {
                        await SaveAsync(false, "AutoSave", true);
                    }
                    else
                    {
                        SaveAsync(false, "AutoSave", true);
                    }
                }

                var timeDifference = (DateTime.Now - time);
                
                
                _isRunning = true;
                SetEnableStageInput(true);
                Facade.SendNotification("EVT_PYTHON_SOFT_START_RUN");
                string type = "";
                string jsCode = string.Empty;
                // With H5 support, the H5 page is shown, its hardware mode toggled off and the
                // file tree hidden, and RunCode(value,"webH5") is sent to it. type stays "webH5",
                // so the IDE call built below carries the same type.
                if (_cppCodeCommonInfo.isSupportH5)
                {
                    _webH5ViewCom_View.visible = true;
                    SetWebH5Visiable(true);
                    _webH5Browser?.EvaluateJavaScript("window.ToggleHardwareH5('false')",(data)=>{});
                    Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE", false);
                    type = "webH5";
                    jsCode = funcName + "(\"" + value + "\",\"" + type + "\")";
                    _webH5Browser?.EvaluateJavaScript(jsCode, (data) => { });
                }
                else if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.PtoS)
                {
                    // PtoS questions set to run in a window open the windowed Scratch view before
                    // the code is sent.
                    if (_cppCodeCommonInfo.runInWindow)
                    {
                        await SetWindowedScratchStatus(true);
                    }
                }

                _commonQuickInput?.SetRunState(0, false);
                jsCode = funcName + "(\"" + value + "\",\"" + type + "\")";
                TryToOpenVirtualKeyboard();

                // When a judge problem id is set on a non-OJ question, judging runs on the
                // student's unwrapped text and is awaited before the code itself runs. In CC mode
                // the terminal UI switches to running first.
                if (_cppCodeCommonInfo.ideType != PythonSoftIdeType.OJ && _cppCodeCommonInfo.ojProblemId > 0)
                {
                    if(_cppCodeCommonInfo.ptoSUseCCMode) Window_ToggleRunningStatus(true); // 开始判题之前，先统一处理终端UI
                    await StartJsCcExJudging(curRunStudentCodeStr);
                }

                // CC mode runs the full wrapped code through RunCodeCC. Other modes send jsCode to
                // the IDE page and then switch the window to running.
                if (_cppCodeCommonInfo.ptoSUseCCMode)
                {
                    RunCodeCC(curRunAllCodeStr);
                }
                else
                {
                    _ideBrowser?.EvaluateJavaScript(jsCode, (data) =>
                    {
                        
                    });
                    Window_ToggleRunningStatus(true);
                }
            });
            // These lines don't wait for the GetCodes callback. They record a Success run state
            // and commit the builder as an auto-save with IsRight 2, whatever the callback later
            // finds.
            RunSuccessTimes++;
            _cppCodeCommonInfo.cppCodeRunInfo.SetData(_cppCodeCommonInfo, CppCodeRunState.Success, "", CppCodeMessageType.Normal);
            asb.SetIsRight(2);
            asb.SetSaveType(1);
            asb.SetCommitEventType(EventType.AutoSave);
            TryCommitCurrentQuestionAnswer(asb);
        }

        /// <summary>
        /// With no IDE browser the callback gets "" at once, and the ?. call below then does
        /// nothing. An exception from EvaluateJavaScript also yields "".
        /// </summary>
        protected void GetCodes(Action<string> callback)
        {
            try
            {
                if (_ideBrowser == null) callback?.Invoke(string.Empty);
                _ideBrowser?.EvaluateJavaScript("GetEditorValue()", ((codes) => { callback?.Invoke(codes); }), false);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetCodes exception {0}", e);
                callback?.Invoke(string.Empty);
            }
        }


        /// <summary>
        /// Yields every frame until the page's reply sets isComplete, with no time limit, then
        /// returns the reply.
        /// </summary>
        public async FSTask<string> GetEditableData()
        {
            string ret = "";
            bool isComplete = false;
            _ideBrowser?.EvaluateJavaScript("GetEditableData()", ((codes) =>
            {
                ret = codes;
                isComplete = true;
            }), false);

            while (!isComplete)
            {
                await FSTask.Yield();
            }

            return ret;
        }

        /// <summary>
        /// Callback form of GetEditableData. onComplete runs inside the page's reply, and nothing
        /// is called when the IDE browser is null.
        /// </summary>
        public void GetEditableData(Action<string> onComplete)
        {
            string ret = "";

            bool isComplete = false;
            _ideBrowser?.EvaluateJavaScript("GetEditableData()", ((codes) =>
            {
                ret = codes;
                isComplete = true;
                onComplete?.Invoke(codes);
            }), false);
        }

        /// <summary>
        /// timeOut is in milliseconds, and a negative value waits for the reply with no limit. For
        /// example, with timeOut 500 and no reply, the loop stops after about 500 ms and "" is
        /// returned.
        /// </summary>
        public async FSTask<string> GetEditorString(long timeOut = -1)
        {
            string ret = "";
            bool isComplete = false;
            _ideBrowser?.EvaluateJavaScript("GetEditorValue()", ((codes) =>
            {
                ret = codes;
                isComplete = true;
            }), false);

            var startTime = DateTime.Now;
            while (!isComplete && (timeOut < 0 || (DateTime.Now - startTime).TotalMilliseconds < timeOut))
            {
                await FSTask.Yield();
            }

            return ret;
        }

        public bool HasCachePopUpOnlySelf
        {
            // True only when the cache exists and holds zero or one entries. A null cache gives
            // false.
            get { return popupCaches != null && popupCaches.Count <= 1; }
        }

        /// <summary>
        /// Hides the existing message box before the new error info is built.
        /// </summary>
        private void ShowErrorMsg(string errorMsg, List<CodeCommonPiece> contentPiece)
        {
            if (msgbox != null)
            {
                msgbox.visible = false;
            }
            ShowErrorMsgBox(errorMsg, contentPiece);
        }

        /// <summary>
        /// Converts the raw message to the displayable UBB form and stores it, with the homework
        /// and teacher-mode flags and the content pieces, as CodeCommonErrorInfo.
        /// </summary>
        private void ShowErrorMsgBox(string errorMsg,List<CodeCommonPiece> contentPiece)
        {
            // 翻译报错的英语（把转出来的国际化解码）
            string info = errorMsg.CheckOutStr();
            // 把英文形式的ubb转为正常形式的ubb
            info = info.CppUBBTextConvert();
            var errorInfo = new CPPNewErrorInfo()
            {
                errorInfo = info,
                errorType = PythonErrorType.NormalError,
                isHomework = this._isHomework,
                contentPiece = contentPiece,
                isTeacherMode = _cppCodeCommonInfo.isTeacherMode
            };
            this.CodeCommonErrorInfo = errorInfo;
        }

        /// <summary>
        /// Overrides the base handling with a no-op, so a stopped audio clip triggers nothing in
        /// this view.
        /// </summary>
        protected override void HandleAudioStopped(string audioName)
        {
            return;
        }
        
        /// <summary>
        /// Sends the text base64-encoded to the page's BackfillStudentCode. The body has no await,
        /// so the call is issued before the returned task completes.
        /// </summary>
        public async FSTask SetEditorString(string str)
        {
            CallJsCode("BackfillStudentCode", Base64Decoder.Base64Encode(str));
        }

        protected override void InitTitle()
        {
        }

        protected override void ShowParentGuide()
        {
        }

        protected override void InitUIStyle()
        {
        }
        

        /// <summary>
        /// Focuses the web view on the Unity side first, then asks the page to focus its editor
        /// through TriggerFocus.
        /// </summary>
        public async void WebIDEOpenSystemKeyboard()
        {
            _ideWebviewCom.RequestFocus();
            CallJsCode("TriggerFocus");
        }

        /// <summary>
        /// Only acts when a PocoCustomListener exists in the scene. It gives the listener a way to
        /// set editor text and a way to read DOM info from one of four named browsers.
        /// </summary>
        protected override void InitAirTestDelegate()
        {
            // 给airtest传set text方法
            PocoCustomListener listener = UnityEngine.Object.FindObjectOfType<PocoCustomListener>();
            if (listener == null)
            {
                return;
            }

            listener.SetTextDelegate = txt =>
            {
                // Text is backfilled only when the custom on-screen keyboard is not in use.
                if (!_commonQuickInput.useDiyKeyboard) SetEditorString(txt);
            };
            // 给airtest传getDomInfo方法
            listener.GetDomInfoDelegate = async (xPath, browserName, iframe) =>
            {
                // The XPath is base64-encoded and quoted, so the script reads
                // GetDomInfo("<base64>",iframe).
                xPath = Base64Decoder.Base64Encode(xPath);
                xPath = "\"" + xPath + "\"";
                var domInfo = string.Empty;
                bool isComplete = false;
                int waitTime = 0;
                EmbeddedBrowser targetBrowser = null;
                // The name picks the browser; an unknown name leaves targetBrowser null. Then no
                // script runs, and the wait below ends at its time limit with domInfo still empty.
                switch (browserName)
                {
                    case "ide":
                        targetBrowser = this._ideBrowser;
                        break;
                    case "popupH5":
                        targetBrowser = this._webH5Browser;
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

                // For iframe 1 the reply arrives through setIframeDomInfoDelegate, not the
                // evaluate callback, and is URL-unescaped off mobile. For iframe 0 the evaluate
                // callback supplies it directly.
                setIframeDomInfoDelegate = null;
                if (iframe == 1)
                {
                    setIframeDomInfoDelegate = (data) =>
                    {
                        if (!UnityEngine.Application.isMobilePlatform)
                        {
                            data = System.Uri.UnescapeDataString(data);
                        }
                        domInfo = data;
                        isComplete = true;
                    };
                }

                targetBrowser?.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", (data) =>
                {
                    if (iframe == 0)
                    {
                        domInfo = data;
                        isComplete = true;
                    }
                });

                // Polls in 200 ms steps up to 3000 ms, so at most 15 waits. After a timeout the
                // empty domInfo is still decoded and returned.
                while (isComplete == false && waitTime < 3000) // 超时处理 3S
                {
                    waitTime += 200;
                    await FSTask.Delay(200);
                }

                if (!(waitTime < 3000))
                {
                    UnityEngine.Debug.Log($"AirTest GetDomInfo time out");
                }

                return Base64Decoder.Decode(domInfo);
            };
            // The destroyed handler is removed before being added again, so repeated calls keep
            // one subscription for it.
            AirTestEntry ctl = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
            if (ctl != null)
            {
                Browser.onAnyBrowserCreated +=ctl.OnAnyBrowserCreated;
                Browser.onAnyBrowserDestroyed -= ctl.OnAnyBrowserDestroyed;
                Browser.onAnyBrowserDestroyed += ctl.OnAnyBrowserDestroyed;
            }
        }


        /// <summary>
        /// Sets the same IsClose flag on the IDE browser, the H5 browser and the mission content
        /// browser.
        /// </summary>
        public void HandleBrowserState(bool isClose)
        {
            if (_ideBrowser != null) _ideBrowser.IsClose = isClose;
            if (_webH5Browser != null) _webH5Browser.IsClose = isClose;
            if (CodeCommonMission.missionContentWebBrowser != null)
                CodeCommonMission.missionContentWebBrowser.IsClose = isClose;
        }

        public CodeCommonController CodeCommonController { get; set; }

        /// <summary>
        /// Joins the user id, class id, the fixed lesson id 21, unit id, current question id and
        /// access token with "--". For example, user 5, class 7, unit 9, question 100 and token tok
        /// give "5--7--21--9--100--tok". The result is sent to SetCompleterIds.
        /// </summary>
        private void SetAssociateParam()
        {
            var LearningProxy = _courseProxy.LearningProxy;
            var userId = _appProxy.UserId;
            var classId = LearningProxy.ClassId;
            var lessonId = 21;
            var unitId = LearningProxy.UnitId;
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            string param = userId.ToString() + "--" + classId.ToString() + "--" + lessonId.ToString() + "--"
                           + unitId.ToString() + "--" + _courseProxy.CurQuestion.id.ToString() + "--" +
                           appProxy.AccessToken;
            CallJsCode("SetCompleterIds", param);
        }


        /// <summary>
        /// Asks whether to continue the last draft only when all of these hold: a draft URL exists,
        /// no tutorial is showing, not in a live course or share node, and the unit is finished.
        /// Each early exit before the dialog leaves RestartBoxShow false.
        /// </summary>
        private async void ShowNeedRestart(bool afterTutorial = false)
        {
            RestartBoxShow = false;
            if (string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl))
            {
                if (afterTutorial)
                {
                    Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG", null);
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
                    Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG", null);
                }

                return;
            }


            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX", null);
            RestartBoxShow = true;
            // A return of 0 means restart: the project is reset with ResetProject(false). Any
            // other value keeps the current code. Both paths close the restart message and clear
            // RestartBoxShow.
            int ret = await UIModule.MsgBox("", "是否继续编写上次的代码？", MsgBoxType.YesNo,
                "sb3");
            if (ret == 0)
            {
                RestartBoxShow = false;
                Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG", null);
                ResetProject(false);
            }
            else
            {
                Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_RESTART_MSG", null);
                RestartBoxShow = false;
            }

            Debug.LogFormat("{0} 是否继续上一次编辑？ {1}", TAG, ret == 0 ? "重新开始" : "继续");
        }

        /// <summary>
        /// Creates the tutorial overlay at full root size at the origin. All three next buttons
        /// share OnClickNextTutorial, which reads the step controller to decide what to do.
        /// </summary>
        private void InitTutorial()
        {
            tutorialView = UIPackage.CreateObjectFromURL("ui://PythonIDE/PythonSoftTutorialBack").asCom;
            tutorialView.SetSize(_rootView.width, _rootView.height);
            _rootView.AddChild(tutorialView);
            tutorialView.SetXY(0, 0);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next1").asCom.onClick.Add(OnClickNextTutorial);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next2").asCom.onClick.Add(OnClickNextTutorial);
            tutorialView.GetChild("tutorial").asCom.GetChild("btn_next3").asCom.onClick.Add(OnClickNextTutorial);
        }

        /// <summary>
        /// Moves the highlight rect onto rect1, rect2 or rect3 according to tutorialIndex; any
        /// index other than 1 or 2, including 0, uses rect3. For index 1 the size comes from
        /// rect1's loader movie clip instead of the component size.
        /// </summary>
        private void UpdateRectSizeAndPos()
        {
            if (tutorialView != null)
            {
                GObject rect = tutorialView.GetChild("tutorial").asCom.GetChild("rect");
                GObject tutorialRect = null;
                switch (tutorialIndex)
                {
                    case 1:
                        tutorialRect = tutorialView.GetChild("tutorial").asCom.GetChild("rect1");
                        break;
                    case 2:
                        tutorialRect = tutorialView.GetChild("tutorial").asCom.GetChild("rect2");
                        break;
                    default:
                        tutorialRect = tutorialView.GetChild("tutorial").asCom.GetChild("rect3");
                        break;
                }

                rect.x = tutorialRect.x;
                rect.y = tutorialRect.y;
                if (tutorialIndex == 1)
                {
                    rect.width = tutorialView.GetChild("tutorial").asCom.GetChild("rect1").asLoader.movieClip.width;
                    rect.height = tutorialView.GetChild("tutorial").asCom.GetChild("rect1").asLoader.movieClip.height;
                }
                else
                {
                    rect.width = tutorialRect.width;
                    rect.height = tutorialRect.height;
                }
            }
        }

        /// <summary>
        /// tutorialIndex is incremented before repositioning, so the highlight moves to the next
        /// target. For example, from step 1 at index 1 a click gives index 2, rect2 and step 2. The
        /// next click at step 2 ends the tutorial, resets the index to 0 and saves progress 3.
        /// </summary>
        private void OnClickNextTutorial()
        {
            Controller c = tutorialView.GetChild("tutorial").asCom.GetController("step");
            tutorialIndex++;
            UpdateRectSizeAndPos();
            int step = c.selectedIndex;
            if (step == 2)
            {
                Facade.SendNotification("EVT_PYTHON_SOFT_TUTORIAL_END");
                tutorialIndex = 0;
                _rootView.RemoveChild(tutorialView);
                CheckTutorialState(false);
                PlayerPrefs.SetInt("PythonTutorialIndex", 3);
            }
            else
            {
                c.SetSelectedIndex(step + 1);
            }
        }

        /// <summary>
        /// Only open does anything, so the calls with false just return a completed task.
        /// </summary>
        private async FSTask CheckTutorialState(bool open)
        {
            if (open) await ShowTutorial();
        }

        /// <summary>
        /// Progress 0 moves to step 1 and saves 1; progress 1 moves to step 2 and saves 2. Any
        /// progress below 3 first waits 500 ms and sends the tutorial start notification, so
        /// progress 2 sends only that notification.
        /// </summary>
        private async FSTask ShowTutorial()
        {
            if (PlayerPrefs.GetInt("PythonTutorialIndex") < 3)
            {
                await FSTask.Delay(TimeSpan.FromMilliseconds(500));
                Facade.SendNotification("EVT_PYTHON_SOFT_TUTORIAL_START");
            }

            if (PlayerPrefs.GetInt("PythonTutorialIndex") < 1)
            {
                UpdateRectSizeAndPos();
                Controller c = tutorialView.GetChild("tutorial").asCom.GetController("step");
                tutorialIndex = 1;
                c.SetSelectedIndex(1);
                PlayerPrefs.SetInt("PythonTutorialIndex", 1);
                return;
            }

            if (PlayerPrefs.GetInt("PythonTutorialIndex") < 2)
            {
                Controller c = tutorialView.GetChild("tutorial").asCom.GetController("step");
                tutorialIndex = 2;
                c.SetSelectedIndex(2);
                PlayerPrefs.SetInt("PythonTutorialIndex", 2);
                return;
            }
        }

        /// <summary>
        /// Skips the rest of the tutorial with the same end steps as the last next click. It does
        /// nothing once progress is 3 or more, and any exception is logged instead of thrown.
        /// </summary>
        public void JumpTutorial()
        {
            try
            {
                if (PlayerPrefs.GetInt("PythonTutorialIndex") >= 3)
                    return;

                Facade.SendNotification("EVT_PYTHON_SOFT_TUTORIAL_END");
                tutorialIndex = 0;
                _rootView.RemoveChild(tutorialView);
                CheckTutorialState(false);
                PlayerPrefs.SetInt("PythonTutorialIndex", 3);
            }
            catch (System.Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
        }

        /// <summary>
        /// Marks the cached builder as a commit save, with a FreeTry event for uncommitted lesson
        /// answers. It uploads the sb3 work or reports through the delegate, attaches the editor
        /// text, submits through PythonSoftProxy and always ends by committing the builder.
        /// </summary>
        private async FSTask OnClickBtnHomeWork(Action<bool> submissionComplete = null)
        {
            
            AnswerBuildParam.Builder capb = QueryCachedCommitAnswerParamBuilder();
            if (capb != null)
            {
                if (!capb.IsCommitted && !_cppCodeCommonInfo.isFreeCreation)
                {
                    capb.SetSaveType((int)SaveType.CommitState);
                    capb.SetCommitEventType(EventType.FreeTry);
                }
                else if (_cppCodeCommonInfo.isFreeCreation)
                {
                    capb.SetSaveType((int)SaveType.CommitState);
                }
            }
            if (_cppCodeCommonInfo.isFreeCreation)
            {
                var freeProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                UniversalEventTrack.TrackPythonSoftFreeCreationClickSubmit(freeProxy.CurCreationModel);
                _cppNewIdeBridge.RevertSubmitLabel();
            }
            // 画布保存和sb3保存 
            bool isSbCommit = string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url) == false;
            // Projects with an sb3 file either upload it through CommitWork, or, when the run
            // window screen is saved instead, report success through the delegate with a text
            // index.
            if (isSbCommit)
            {
                if (!_cppCodeCommonInfo.saveRunWindowScreen)
                {
                    _cppNewIdeBridge.CommitWork(_cppCodeCommonInfo.sb3Url, _cppCodeCommonInfo.sb3UploadUrl,
                        _cppCodeCommonInfo.sb3Token);
                }
                else
                {
                    _submitHomeWorkCommitDelegate?.Invoke(true, "reg", RegTextManager.GetTextIndex("IDE_SimpleWork1"));
                }
            }

            //提交作业代码
            var frontCode = await GetEditorString();
            // When raw code is needed, the text is parsed into a MotionBook, and its JSON replaces
            // the plain text as the front data.
            if (_cppCodeCommonInfo.needRawCode)
            {
                ExecutionController ctl = new ExecutionController();
                ctl.RawCodeBook = new MotionBook();
                ctl.HandleRawCode(frontCode);
                frontCode = ctl.RawCodeBook.ToJsonString();
            }

            // Manual work skips marking and submitting, but still reaches the final commit below.
            if (!isManulWork)
            {
                if (capb != null)
                {
                    capb.SetIsRight((int)StudentQuestionState.Wrong);
                    capb.SetFrontData(frontCode);
                }
                // 归档提交逻辑
                if (!_cppCodeCommonInfo.isFreeCreation)
                {
                    TeaCatKeyEventCollect.TrackSubmitCommitEvent(_isHomework,frontCode);
                    // commitResult is false when the proxy is missing, so submissionComplete still
                    // gets a result.
                    bool commitResult = Facade.RetrieveProxy(PythonSoftProxy.NAME) is PythonSoftProxy proxy && await proxy.SubmitCppCode(capb);
                    submissionComplete?.Invoke(commitResult);
                }
            }
            TryCommitCurrentQuestionAnswer(capb);
        }


        /// <summary>
        /// 截图本地
        /// </summary>
        /// <returns>FSTask</returns>
        protected async FSTask CaptureScreen()
        {
            // Hides the share-sensitive components through PreShareOfficial, captures the screen
            // to a file, uploads through OnClickCaptureScreen and then restores the components.
            // The two lists carry what was hidden from the first call to the restoring call.
            List<OfficialProxy.GraphicsShineComponents> disableComponents = new List<OfficialProxy.GraphicsShineComponents>();
            List<OfficialProxy.CanvasGroupComponents> disableCanvasGroup = new List<OfficialProxy.CanvasGroupComponents>();
            OfficialProxy officialProxy = Facade.RetrieveProxy(typeof(OfficialProxy).Name) as OfficialProxy;
            officialProxy.PreShareOfficial(disableComponents, disableCanvasGroup);
            string fileName = "main_tex";
            string path;
            // On Android the path is UserPersistentDataPath with its extension changed to .png, so
            // fileName is not part of it. iOS and all other platforms use
            // persistentDataPath/main_tex.png.
            if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                var un = VeryFS.Utilities.Misc.IO.Path.UserPersistentDataPath;
                path = VeryFS.Utilities.Misc.IO.Path.ChangeExtension(un, ".png");
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                path = UnityEngine.Application.persistentDataPath + "/" + fileName + ".png";
            }
            else
            {
                path = UnityEngine.Application.persistentDataPath + "/" + fileName + ".png";
            }

            // Unity writes the screenshot at the end of the frame, so the yield lets that frame
            // finish before the upload step.
            ScreenCapture.CaptureScreenshot(path);
            await FSTask.Yield();
            
            Log($"CppNewCode  {path}");
            // The uploads after a capture send _lastCapture as the capture picture, taken, like the
            // file, while the components are hidden.
            await OnClickCaptureScreen();
            // Restores the hidden components only after the upload step, so both the file and the
            // capture sent by the upload are taken without them.
            officialProxy.PostShareOfficial(ref disableComponents, ref disableCanvasGroup);

        }
    }
}
