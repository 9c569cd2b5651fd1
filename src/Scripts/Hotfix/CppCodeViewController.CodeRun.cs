/*
 * Runs, stops and reports student code in an IDE hosted in embedded browsers, and records each run
 * in a cached answer builder that gets committed. RunCode reads the editor text through GetCodes
 * and checks it against the pre-run regex rules. It then wraps the code with front and end code,
 * saves, and sends the code Base64-encoded to a JS RunCode function, or hands it to RunOJCode in
 * OJ mode. Failures go through CombineErrorToTerminalAndErrorBox, which writes error info into the
 * builder, prints to the terminal, applies post-run regex rules and opens the error popup. StopRun
 * and SetStopState clear the run flags that RunCode checks before starting. The remaining helpers
 * call JS functions, poll for browser results, set up AirTest hooks and build grammar JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScratchIDE.Proxy;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using Object = UnityEngine.Object;

using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CPP;
using static Dravilix.Morton3D.Player.EventBuilder;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using IEnumerator = System.Collections.IEnumerator;
using Touch = UnityEngine.Touch;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using System.IO.Compression;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController,ICodeIdeViewController
    {
        /// <summary>
        /// Reports a failed run. isCheckAfter true means the error came from running, so post-run
        /// regex rules are applied to the editor code; false means the pre-run check already failed
        /// and errorMsg is shown as is. The method is async void, so callers such as RunCode carry
        /// on without waiting for it.
        /// </summary>
        private async void CombineErrorToTerminalAndErrorBox(string errorMsg, bool isCheckAfter = true, bool isSysError = false, string defaultCheckAfterMsg = null, bool isAutoSave = true)
        {
            IL2Log.LogOnline($"[46013][ERROR_MSG] 输出运行错误信息: {errorMsg} \n是否系统错误：[{isSysError}] 当前缓存Builder数量：[{_answerParamBuilders.Count}]", TAG);
            // The snapshot builder is requested with AutoSave when isAutoSave is true and with
            // Submit otherwise; every later step writes into this one builder.
            AnswerBuildParam.Builder asb = await ForcePrepareSnapshotAnswer(isAutoSave ? EventBuilder.EventType.AutoSave : EventBuilder.EventType.Submit);
            var isRight = GetIsRightStatus(false);
            asb.SetIsRight(isRight);
            // The step is "compile" for system errors, otherwise "result" after play and "regex"
            // before it. With isSysError false and isCheckAfter false, the step is "regex" and the
            // error type is errorReg.
            var errorInfo = new JsonData { ["step"] = isSysError ? "compile" : isCheckAfter ? "result" : "regex", ["detail"] = errorMsg };
            asb.SetErrorInfo(errorInfo.ToJson());
            // These values are provisional when isCheckAfter is true: the GetCodes callback below
            // overwrites both once the post-run check is known.
            asb.SetRunErrorType(isCheckAfter ? RunCodeErrorType.notErrorReg : RunCodeErrorType.errorReg);
            RunCodeErrorTips(errorMsg);
            // Falls back to the draft URL when no OSS URL was recorded, so tracking always gets a
            // URL. The URL is cleared right after tracking so the next run does not report it
            // again.
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                OssHelper.LastOssURL = this._cppCodeCommonInfo.draftUrl;
            }
            // The duration is seconds since the last run click, truncated to int. The board type
            // is "none" when blank, and the last argument is whether the hardware status is Run.
            _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, errorMsg, false, OssHelper.LastOssURL, (int)(Time.time - this.lastClickRunTime), string.IsNullOrWhiteSpace(this.cppCommonInfo.controlBoardType) ? "none" : this.cppCommonInfo.controlBoardType, Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Run);

            OssHelper.LastOssURL = "";
            // isClick is false, so StopRun only resets the run state and does not commit a "stop"
            // answer over the error being built here.
            StopRun(false);
            OnCodeResultFail();
            // The popup pieces always start with the raw errorMsg as a softwareRegError piece; a
            // second piece is added only when a post-run rule matches.
            List<CodeCommonPiece> contentPiece = new List<CodeCommonPiece>();
            {
                CodeCommonPiece commonPiece = new CodeCommonPiece
                {
                    type = "softwareRegError", content = errorMsg
                };
                contentPiece.Add(commonPiece);
            }

            SetOJCompileState(OJCompileRunState.none);
            // The OJ branch leaves the output page as it is; every other IDE type hides it.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {
            }
            else
            {
                _output_area_input.SetSelectedPage("none");
            }

            // WrongTimes is counted only when the current question's template is a
            // CodeQuestionTemplate.
            var question = _courseProxy.CurQuestion?.template as CodeQuestionTemplate;
            if (question != null)
                question.WrongTimes++;
            if (isCheckAfter)
            {
                // The editor code is read back from the browser, and everything up to the commit
                // happens in this callback.
                GetCodes(code =>
                {
                    //用于针对Python代码输出之前的报错信息
                    PrintToTerminal(errorMsg);

                    // A null or empty result means no post-run rule matched.
                    string checkErrorMsg = ExtractGeneSetParam(_cppCodeCommonInfo.CheckRegAfterPlay(code, isSysError));
                    //用于针对Python代码输出之前的报错信息
                    
                    if (!isSysError && !string.IsNullOrEmpty(defaultCheckAfterMsg) && string.IsNullOrEmpty(checkErrorMsg))
                    {
                        checkErrorMsg = defaultCheckAfterMsg;
                    }

                    // When a rule matches, the error type becomes errorReg, and the step becomes
                    // "compile" for system errors or "regex" otherwise, replacing the provisional
                    // values.
                    if (!string.IsNullOrEmpty(checkErrorMsg))
                    {
                        PythonSoftContentPiece commonPiece = new PythonSoftContentPiece();
                        if (isSysError)
                        {
                            commonPiece.type = "TransferError";
                        }
                        else
                        {
                            commonPiece.type = "softwareRegError";
                        }
                        commonPiece.content = checkErrorMsg;
                        contentPiece.Add(commonPiece);
                        // CheckOutStr is applied only to the terminal and combined text; the popup
                        // piece added above keeps the unprocessed rule message.
                        checkErrorMsg = IL2CppUtility.CheckOutStr(checkErrorMsg);

                        PrintToTerminal(checkErrorMsg);
                        // For example, errorMsg "E1" and rule message "C1" give "E1\nC1", which is
                        // shown in the popup, stored in the builder and kept as run info.
                        checkErrorMsg = errorMsg + "\n" + checkErrorMsg;
                        var errorJson = new JsonData { ["step"] = isSysError ? "compile" : "regex", ["detail"] = checkErrorMsg };
                        asb?.SetErrorInfo(errorJson.ToJson());
                        asb?.SetRunErrorType(RunCodeErrorType.errorReg);

                        //用于针对Python代码输出之后的报错信息
                        ShowErrorMsg(checkErrorMsg, contentPiece);
                        //用于针对Python代码输出之后的报错信息
                    }
                    else
                    {
                        //用于针对Python代码输出之后的报错信息
                        ShowErrorMsg(errorMsg, contentPiece);
                        //用于针对Python代码输出之后的报错信息
                        
                        var errorJson = new JsonData { ["step"] = "result", ["detail"] = errorMsg };
                        asb?.SetErrorInfo(errorJson.ToJson());
                        asb?.SetRunErrorType(RunCodeErrorType.notErrorReg);
                    }

                    // The run info message is the combined text when a rule matched and the plain
                    // errorMsg otherwise.
                    this._cppCodeCommonInfo.cppCodeRunInfo.SetData(cppCommonInfo, CppCodeRunState.Error,
                        string.IsNullOrEmpty(checkErrorMsg) ? errorMsg : checkErrorMsg, CppCodeMessageType.RegexAfterPlayError);
                    // The commit sits inside the callback so it carries the final error info
                    // rather than the provisional values set before GetCodes.
                    this.TryCommitCurrentQuestionAnswer(asb, true);
                });
            }
            else
            {
                //用于针对Python代码输出之前的报错信息
                PrintToTerminal(errorMsg);
                //用于针对Python代码输出之前的报错信息
                
                //用于针对Python代码输出之后的报错信息
                ShowErrorMsg(errorMsg, contentPiece);
                //用于针对Python代码输出之后的报错信息
                
                this._cppCodeCommonInfo.cppCodeRunInfo.SetData(cppCommonInfo, CppCodeRunState.Error, errorMsg, CppCodeMessageType.CombineError);
                // On the pre-run path the editor is not read again, and the builder is committed
                // with the "regex" step and errorReg set above.
                this.TryCommitCurrentQuestionAnswer(asb, true);
            }
        }
        
        
        /// <summary>
        /// Builds funcName("value") and sends it to both the IDE and the H5 browser, skipping
        /// whichever is null. The value is placed between double quotes unchanged. For example,
        /// "SetListDirResult" with "a_+=b" becomes SetListDirResult("a_+=b").
        /// </summary>
        public void CallJsCode(string funcName, string value = "",bool enableLog = true)
        {
            _ideBrowser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", data => { IL2Log.Log(funcName + "-----IDE-----" + value, TAG); });
            _webH5Browser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", data => { IL2Log.Log("-----webH5-----" + value , TAG); });
        }

        /// <summary>
        /// 调用编辑器IDE的JS函数（sample中的代码文件结合js代码获得）
        /// </summary>
        public void CallIDEJsWithCallBack(string funcName, string value, Action<string> callback)
        {
            IL2Log.Log($"CallIDEJsWithCallBack:{funcName}----- {value}", TAG);
            // With no IDE browser the callback is never invoked, so a caller waiting on it gets no
            // result.
            if (this._ideBrowser == null) return;
            try
            {
                _ideBrowser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", ret => { callback.Invoke(ret); }, false);
            }
            catch (System.Exception e) {
                Debug.LogErrorFormat("CallIDEJsWithCallBack exception {0}", e.ToString());
            }

        }

        /// <summary>
        /// Same call pattern as CallIDEJsWithCallBack, but aimed at the H5 browser.
        /// </summary>
        public void CallWebH5JsWithCallBack(string funcName, string value, Action<string> callback)
        {
            IL2Log.Log($"CallWebH5JsWithCallBack:{funcName}----- {value}", TAG);
            if (this._webH5Browser == null) return;
            try
            {
                _webH5Browser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", ret => { callback.Invoke(ret); }, false);
            }
            catch (System.Exception e) {
                Debug.LogErrorFormat("CallWebH5JsWithCallBack exception {0}", e.ToString());
            }

        }


        /// <summary>
        /// Notifies onClearConsole subscribers, if any, before a run starts.
        /// </summary>
        private void ClearConsole()
        {
            if(onClearConsole!=null)
            {
                onClearConsole();
            }
        }

        /// <summary>
        /// Handles a normal end of execution. When no save is in progress, an IsRight still at -1
        /// becomes 2, the same value RunCode and StopRun set. Editable data is attached with its
        /// MD5 only when projectExtendJson is present; otherwise it is set empty.
        /// </summary>
        private void ExcutePythonFinish()
        {
            AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(false);
            if (asb != null)
            {
                if (!_saving)
                {
                    if (-1 == asb.IsRight)
                    {
                        asb.SetIsRight(2);
                    }

                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectExtendJson))
                    {
                        // The editable data arrives through a browser callback, so it can land in
                        // the builder after the stop steps below have already run.
                        GetEditableData(editableData =>
                        {
                            asb.SetEditableData(editableData, _cppCodeCommonInfo.projectExtendJsonMD5);
                        });
                    }
                    else
                    {
                        asb.SetEditableData("", "");
                    }
                }
            }

            SetStopState();
            StopExcutePython();
            isWaitingInput = false;
        }

        /// <summary>
        /// Clears Scratch variables, stops both the Python and Scratch execution, and clears the
        /// waiting, UI-running and OJ-compiling flags so RunCode can start again. Only a user click
        /// (isClick) commits a "stop" answer with IsRight 2 and notErrorReg. Outside OJ mode, a
        /// click also triggers OnCodeResultFail.
        /// </summary>
        public override void StopRun(bool isClick = false)
        {
            IL2Log.LogOnline("StopRun",TAG);
            scratchVariables.Clear();
            SetStopState();
            
            StopExcutePython(true);
            StopExcuteScratch();
            
            isWaitingInput = false;
            _isRunningUIState = false;
            isOJCompileIng = false;
            CloseWindowsScratchAndVirtualKeyboard();
            SetWebH5Visiable(false);
            if (isClick)
            {
                AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(false);
                if (asb != null)
                {
                    asb.SetIsRight(2);
                    var errorJson = new JsonData { ["step"] = "stop", ["detail"] = "" };
                    asb.SetErrorInfo(errorJson.ToJson());
                    asb.SetRunErrorType(RunCodeErrorType.notErrorReg);
                    this.TryCommitCurrentQuestionAnswer(asb);
                }

                if (_cppCodeCommonInfo.ideType != PythonSoftIdeType.OJ)
                {
                    OnCodeResultFail();
                }
            }
        }

        /// <summary>
        /// _runTimes grows only when a run was active, so repeated stops count a run once. Index 1
        /// on gRunState and the quick input is the stopped state; RunCode sets 0 for running.
        /// </summary>
        private void SetStopState()
        {

            if (this._isRunning)
            {
                _runTimes++;
            }
           
            gRunState.SetSelectedIndex(1);
            _commonQuickInput.SetRunState(1);
            _isRunning = false;
            _isExecuteFinish = false;
            _isRunningUIState = false;
            OnCodeRunStop();
            // The stop notification is sent immediately, while the keyboard-close notification
            // goes through the normal queue with false as its body.
            Facade.SendNotificationImmediately(NotificationEnum.EVT_PYTHON_SOFT_STOP_RUN);
            Facade.SendNotification(NotificationEnum.EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD, false);
        }

        /// <summary>
        /// Lists files only for the Skulpt IDE type. The path is ProjectPath + workspace, plus "/"
        /// + dir when dir is given. Names are joined with "_+=", so ["a.py", "b.txt"] gives
        /// "a.py_+=b.txt" and an empty list gives "". The result goes to the JS SetListDirResult
        /// function.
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
                path += "/" + dir;
            }
            List<string> fileList = PythonSoftUtil.ListDir(path);
            string fileListStr = string.Empty;
            foreach (string name in fileList)
            {
                if (!string.IsNullOrEmpty(fileListStr))
                {
                    fileListStr += "_+=" + name;
                }
                else
                {
                    fileListStr = name;
                }
            }
            CallJsCode("SetListDirResult", fileListStr);
        }

        /// <summary>
        /// Puts studentCodeRetract after every newline and wraps the whole code in newlines. With
        /// the indent "  " and the code "a\nb", the result is "\n  a\n  b\n".
        /// </summary>
        private string RebuidRetractCode(string code)
        {
            return "\n" + studentCodeRetract + code.Replace("\n", "\n" + studentCodeRetract) + "\n";
        }

        public void CheckVirtualKeyboardRecovery()
        {
            if (_cppCodeCommonInfo.ideType != PythonSoftIdeType.PtoS)
            {
                return;
            }
        }

        private void TryToOpenVirtualKeyboard()
        {
            if (_cppCodeCommonInfo.ideType != PythonSoftIdeType.PtoS)
            {
                return;
            }
        }
        
        /// <summary>
        /// Hides the third-party answer window if it is open, awaits submission, then starts an
        /// AutoSave without awaiting it.
        /// </summary>
        async FSTask SendSubmitEmptyHomework()
        {
            if (this._thirdPartCorrectWindow != null && VeryFacade.Instance.IsOpenWindow(InnerConst._assetBundleName, InnerConst.NEW_HOMEWORK_THIRD_PART_ANSWER_QUESTION_VIWE))
            {
                await VeryFacade.Instance.HideWindowAsync(InnerConst._assetBundleName, InnerConst.NEW_HOMEWORK_THIRD_PART_ANSWER_QUESTION_VIWE);
            }

            await SubmitAnswerAndFinishQuestion();
            SaveAsync(false, "AutoSave");
        }

        /// <summary>
        /// Starts a run only when no run or run UI is active, no question finish is pending and the
        /// IDE is ready. These cases return silently. A syntax check still loading, or a Scratch
        /// stage still loading when sb3Url is set, shows a hint instead.
        /// </summary>
        public void RunCode(string blockName)
        {
            if (_isRunning)
            {
                return;
            }

            if (_isRunningUIState)
            {
                return;
            }
            
            if (_pendingFinishQuestion)
            {
                return;
            }

            if (!CheckIdeIsReady())
            {
                return;
            }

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

            IL2Log.LogOnline("运行代码-"+ blockName,null);
            LastRunStartTime = Time.realtimeSinceStartup;
            //更新记录
            ClearCachedAnswerParamBuilder();
            //获取新记录
            AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder();
            // Outside free creation, the fresh builder is marked as save type 1 with the AutoSave
            // event and a run is tracked. In free creation, only a click event is tracked with the
            // current creation model.
            if (!this._cppCodeCommonInfo.isFreeCreation)
            {
                //打点+答案新增
                asb.SetSaveType(1);
                asb.SetCommitEventType(EventBuilder.EventType.AutoSave);
                //打点
                var proxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
                proxy?.LearningProxy.TrackClassCppRunCode(this._isHomework);
            }
            else
            {
                var proxy = Facade.RetrieveProxy(FreeCreationProxy.NAME) as FreeCreationProxy;
                UniversalEventTrack.TrackPythonSoftFreeCreationClickRun(proxy.CurCreationModel);
            }

            // Set before the asynchronous editor read so a second click is rejected by the
            // _isRunningUIState check above. It is cleared by StopRun, SetStopState or the debug
            // early exit below.
            _isRunningUIState = true;
            runErrorUuid = "";
            RunCodeBlockName = blockName;
            scratchVariables.Clear();
            runClickTimes++;
            
            if (this.StageView != null)
            {
                this.StageView.RequestFocus();
                this.StageView.SetUseDiyKeyboard(this._commonQuickInput.useDiyKeyboard);
                this.StageView.SetUseQuickInput(false);
            }
            this._cppCodeCommonInfo.cppCodeRunInfo.Reset();
            ClearConsole();
            CallJsCode("ClearErrorLine");
            GetCodes(async code =>
            {
                // A null result from the browser is treated as empty code.
                code = string.IsNullOrEmpty(code) ? "" : code;

                // Code containing "DebugClearFiredRecords" only clears the rule proxy's fired
                // records and ends the run attempt without executing anything.
                if (code.Contains("DebugClearFiredRecords"))
                {
                    RuleProxy ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
                    ruleProxy?.DebugClearFiredRecords();
                    _isRunningUIState = false;

                    return;
                }
                
                // Keeps the student code before punctuation conversion and wrapping;
                // StartJsCcExJudging below receives this text.
                this.curRunStudentCodeStr = code;
                
                var template = _courseProxy.CurQuestion?.template;
                if (template is CPPQuestionTemplate cppTmp)
                {
                    // Punctuation conversion applies only to CPP templates that ask for it, and
                    // the converted code is then written back into the editor. SetEditorString is
                    // not awaited.
                    if (cppTmp.needAutoTranslatePunctuation)
                    {
                        code = IL2CppUtility.ReplaceChineseSymbolCpp(code);
                    }
                }
                SetEditorString(code);
                // Debug mode skips the pre-run rules and all wrapping, so the raw editor code is
                // sent.
                if (!isDebugMode)
                {
                    //检查预置代码
                    string valueStr = ExtractGeneSetParam(this._cppCodeCommonInfo.CheckRegBeforePlay(code));
                    // Only a null result passes here, so an empty string still counts as a failed
                    // pre-check. A failure saves first (except in exam papers and free creation),
                    // reports with isCheckAfter false, and returns before anything is sent to JS.
                    if (valueStr != null)
                    {
                        if (!IsExamPaper()&&!this._cppCodeCommonInfo.isFreeCreation)
                        {
                            //代码预检查不通过 隐式保存一份
                            await SaveAsync(false, "AutoSave", true);
                        }
                        CombineErrorToTerminalAndErrorBox(valueStr, false);
                        if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                        {
                            OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
                        }

                        if (!_cppCodeCommonInfo.isFreeCreation)
                        {
                            _courseProxy.LearningProxy.TrackClassCodeRunCodeEvent(_isHomework, false,
                                RunCodeBlockName, "learning_class_cpp_runCode");
                        }
                        this._cppCodeCommonInfo.cppCodeRunInfo.SetData(cppCommonInfo, CppCodeRunState.Error, valueStr, CppCodeMessageType.RegexBeforePlayError);
                        return;
                    }

                    if (_cppCodeCommonInfo.ideType != PythonSoftIdeType.OJ)
                    {
                        // fakeRun replaces the student code with an empty main. It appends one
                        // newline per line of JSExcludeStudentCode, so "a\nb\nc" adds three
                        // newlines. Outside OJ mode the code is placed between frontCode and
                        // endCode with the indent applied.
                        if (cppCommonInfo.fakeRun)
                        {
                            string mainCode = "int main(){ return 0;}";
                            if(!string.IsNullOrEmpty(this._cppCodeCommonInfo.JSExcludeStudentCode))
                            {
                                var lineCount = this._cppCodeCommonInfo.JSExcludeStudentCode.Split('\n').Length;
                                mainCode += new string('\n', lineCount);
                            }
                            code = frontCode + studentCodeRetract + RebuidRetractCode(mainCode) + endCode;
                        }
                        else
                        {
                            code = frontCode + studentCodeRetract + RebuidRetractCode(code) + endCode;
                        }
                      
                    }
                    
                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.JsRunPreRuleCode))
                    {
                        // The pre-rule JS code is inserted after wrapping, so it becomes part of
                        // curRunAllCodeStr.
                        code = IL2CppUtility.IneertCode(code, _cppCodeCommonInfo.JsRunPreRuleCode);
                    }
                }

                curRunAllCodeStr = code;
                
                string funcName = "RunCode";
                // The code is Base64-encoded so it can sit inside the double-quoted JS argument.
                string value = Base64Decoder.Base64Encode(code);

                DateTime startTime = DateTime.Now;
                if (!IsExamPaper()&&!this._cppCodeCommonInfo.isFreeCreation)
                {
                    // 隐式保存一份数据
                    if (VeryFS.Framework.App.AppModule.IsInLiveCourse)
                    {
                        // await还是有必要的，因为如果同时做两个轨迹的上传会覆盖本地文件
                        await SaveAsync(false, "AutoSave", true);
                    }
                    else
                    {
                        SaveAsync(false, "AutoSave",true);
                    }
                }

                TimeSpan timeDifference = DateTime.Now - startTime; 
                
                // _isRunning is set only after the save, so there is a window where only
                // _isRunningUIState blocks a new run.
                _isRunning = true;
                OnCodeRunStart();
                SetIdeFocused(false);
                SetEnableStageInput();
                Facade.SendNotificationImmediately(NotificationEnum.EVT_PYTHON_SOFT_START_RUN);
                
                string type = "";
                string jsCode = string.Empty;
                // The type argument is "turtle" for Normal and "webH5" when H5 is supported; for
                // H5 the call also goes straight to the H5 browser. PtoS with runInWindow opens
                // the windowed Scratch view, and other types pass an empty type.
                if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Normal)
                {
                    type = "turtle";
                    jsCode = funcName + "(\"" + value + "\",\"" + type + "\")";
                }
                else if (_cppCodeCommonInfo.isSupportH5)
                {
                    _webH5ViewCom_View.visible = true;
                    ShowWebH5();
                    Facade.SendNotification(NotificationEnum.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE, false);
                    type = "webH5";
                    jsCode = funcName + "(\"" + value + "\",\"" + type + "\")";
                    _webH5Browser?.EvaluateJavaScript(jsCode, data => {}, true);
                }
                else if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.PtoS)
                {
                    if (_cppCodeCommonInfo.runInWindow)
                    {
                        await SetWindowedScratchStatus(true);
                    }
                }

                // Index 0 is the running state, the counterpart of SetStopState's index 1.
                gRunState.SetSelectedIndex(0);
                _commonQuickInput.SetRunState(0);
                jsCode = funcName + "(\"" + value + "\",\"" + type + "\")";
                TryToOpenVirtualKeyboard();

                // OJ mode prints the compiling message, keeps the wrapped code in the code field
                // and awaits RunOJCode. Its callback stops the run without a click commit and, in
                // free creation, tracks the finish.
                if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
                {
                    _output_area_input.SetSelectedPage("input");
                    PrintToTerminal("编译中...",false);
                    this.code = code;
                    await RunOJCode(x =>
                    {
                        StopRun(false);
                        
                        if (this._cppCodeCommonInfo.isFreeCreation)
                        {
                            var proxy = VeryFacade.Instance.RetrieveProxy(FreeCreationProxy.NAME) as FreeCreationProxy;
                            UniversalEventTrack.TrackPythonSoftFreeCreationRunFinish(proxy.CurCreationModel, "");
                        }
                    });

                }
                else
                {
                    // In the other modes, JsCc judging runs first when it is valid, then the
                    // RunCode script is sent to the IDE browser.
                    if(_cppCodeCommonInfo.IsJsCCScratchUseOJJudgingValid)
                    {
                        await StartJsCcExJudging(curRunStudentCodeStr);
                    }
                    _output_area_input.SetSelectedPage("none");
                    _ideBrowser?.EvaluateJavaScript(jsCode, data => {}, true);
                }
            });
            // These steps run as soon as GetCodes has been called, not when execution ends.
            // RunSuccessTimes counts started runs, and an error path in the callback can later
            // overwrite the Success run info and commit again.
            RunSuccessTimes++;

            this._cppCodeCommonInfo.cppCodeRunInfo.SetData(cppCommonInfo, CppCodeRunState.Success, "", CppCodeMessageType.Normal);
            asb.SetIsRight(2);
            //答案提交
            asb.SetSaveType(1);
            asb.SetCommitEventType(EventBuilder.EventType.AutoSave);
            TryCommitCurrentQuestionAnswer(asb, true, true);
        }

        /// <summary>
        /// The callback gets an empty string when there is no IDE browser or when starting the
        /// evaluation throws; otherwise it gets the browser's GetEditorValue result.
        /// </summary>
        private void GetCodes(Action<string> callback)
        {
            try
            {
                if (this._ideBrowser == null) callback?.Invoke(string.Empty);
                _ideBrowser?.EvaluateJavaScript("GetEditorValue()", codes => { callback?.Invoke(codes); });
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("GetCodes exception {0}", e.ToString());
                callback?.Invoke(string.Empty);
            }
        }
        /// <summary>
        /// Polls every 200 ms until the browser callback sets the flag; there is no timeout.
        /// </summary>
        public async FSTask<string> GetEditableData()
        {
            string result = "";
            bool waitGetCodes = false;
            _ideBrowser?.EvaluateJavaScript("GetEditableData()", codes => { result = codes; waitGetCodes = true; });
            while (!waitGetCodes)
            {
                await Task.Delay(200);
            }
            return result;
        }
        
        /// <summary>
        /// Passes the browser result straight to onComplete. Nothing is invoked when there is no
        /// IDE browser.
        /// </summary>
        public void GetEditableData(Action<string> onComplete)
        {
            string result = "";
            bool waitGetCodes = false;
            _ideBrowser?.EvaluateJavaScript("GetEditableData()", codes => 
            { 
                result = codes; 
                waitGetCodes = true; 
                onComplete?.Invoke(codes);
            });
        }
        
        /// <summary>
        /// timeOut is in milliseconds, and a negative value waits without limit. Waiting goes in
        /// 200 ms steps, so a timeOut of 500 loops at 0, 200 and 400 and gives up after 600 ms,
        /// returning an empty string.
        /// </summary>
        public async FSTask<string> GetEditorString(long timeOut = -1)
        {
            string result = "";
            bool waitGetCodes = false;
            _ideBrowser?.EvaluateJavaScript("GetEditorValue()", codes => { result = codes; waitGetCodes = true; });
            var waitTime = 0;
            while (!waitGetCodes && (timeOut < 0 || waitTime < timeOut))
            {
                await Task.Delay(200);
                waitTime += 200;
            }

            if (!waitGetCodes)
            {
                Debug.Log("GetEditorString time out");
            }
            return result;
        }
        /// <summary>
        /// True when the cache exists and holds at most one entry, which includes an empty cache.
        /// </summary>
        public bool HasCachePopUpOnlySelf
        {
            get
            {
                return this.popupCaches != null && this.popupCaches.Count <= 1;
            }
        }
        
        /// <summary>
        /// Hides the inline message box before opening the popup, so the error does not show in
        /// both places.
        /// </summary>
        private void ShowErrorMsg(string errorMsg, List<CodeCommonPiece> contentPiece)
        {
            if (this.msgbox != null) this.msgbox.visible = false;

            ShowErrorMsgBox(errorMsg, contentPiece);
        }

        /// <summary>
        /// The text passes CheckOutStr and then CppUBBTextConvert. The popup data is also kept in
        /// CodeCommonErrorInfo.
        /// </summary>
        private void ShowErrorMsgBox(string errorMsg, List<CodeCommonPiece> contentPiece)
        {
            string errMsg = IL2CppUtility.CheckOutStr(errorMsg);
            errMsg = IL2CppUtility.CppUBBTextConvert(errMsg);

            CPPErrorInfo data = new CPPErrorInfo();
            data.errorInfo = errMsg;
            data.errorType = PythonErrorType.NormalError;
            data.isHomework = this._isHomework;
            data.contentPiece = contentPiece;
            data.isTeacherMode = _cppCodeCommonInfo.isTeacherMode;
            this.CodeCommonErrorInfo = data;
            VeryFacade.Instance.ShowWindowAsync("PopupCppIDEMsgBox.PythonIDE",data, false);
        }

        protected override void HandleAudioStopped(string audioName)
        {
        }

        /// <summary>
        /// 设置编辑器的代码
        /// </summary>
        public async FSTask SetEditorString(string str)
        {
            // Null or whitespace-only input becomes "", which clears the editor. A failing JS call
            // is logged and not rethrown.
            if (string.IsNullOrWhiteSpace(str))
            {
                str = "";
            }
                
            Debug.Log($"SetEditorString:{str.Length}");
            try
            {
                await CallJsCodeWithResultAsync("SetEditorValue", str);
            }
            catch (Exception e)
            {
                Debug.LogError($"SetEditorString:{e.Message}");
            }
        }
        
        

        protected override void InitTitle()
        {
             
        }

        protected override void ShowParentGuide()
        {
             
        }

        /// <summary>
        /// Defaults to the "pc" style and right position 0. Exam papers switch to "mobile" with
        /// position 2 in analyze mode or 1 otherwise. A share node sets title index 1. Free
        /// creation is applied last, so its pages override the exam settings.
        /// </summary>
        protected override void InitUIStyle()
        {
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
                _titleBarNodeTypeController.selectedIndex = _courseProxy.IsInShareNode()?1:0;
            }


            if (_cppCodeCommonInfo != null && _cppCodeCommonInfo.isFreeCreation)
            {
                _rightPosCtrl?.SetSelectedPage("freeCreation_mode");
                _titleBarNodeTypeController?.SetSelectedPage("freeCreation");
                _uiStyleController.SetSelectedPage("pc");
            }
 
        }

        #region webIDE特有
        /// <summary>
        /// Focuses the webview component first, then asks the IDE page to focus its editor through
        /// TriggerFocus.
        /// </summary>
        public async void WebIDEOpenSystemKeyboard()
        {
            _ideWebviewCom.RequestFocus();
            CallJsCode("TriggerFocus");
        }
        #endregion
        
        /// <summary>
        /// Connects the AirTest Poco listener if one exists in the scene. Text input goes to the
        /// editor unless the DIY keyboard is in use, and the DOM info delegate queries one of three
        /// browsers by name.
        /// </summary>
        protected override void InitAirTestDelegate()
        {
            PocoCustomListener airTestPocoCustomListener = Object.FindObjectOfType<PocoCustomListener>();
            if (airTestPocoCustomListener == null)
            {
                return;
            }
            
            airTestPocoCustomListener.SetTextDelegate = (txt) =>
            {
                if (!_commonQuickInput.useDiyKeyboard)
                    SetEditorString(txt);
            };
            airTestPocoCustomListener.GetDomInfoDelegate = async (xPath, browserName, iframe) =>
            {
                // The XPath is Base64-encoded and quoted so it can be passed as a JS string
                // literal.
                xPath = Base64Decoder.Base64Encode(xPath);
                xPath = $@"""{xPath}""";
                string domInfo = string.Empty;
                bool waitGetDomInfo = false;
                int waitTime = 0;
                VeryFS.Framework.Runtime.EmbeddedBrowser targetBrowser = null;
                // An unknown browserName leaves targetBrowser null, so nothing is evaluated and
                // the wait below runs the full 3 seconds before returning the decoded empty
                // string.
                switch (browserName)
                {
                    case "ide":
                        targetBrowser = _ideBrowser;
                        break;
                    case "popupH5":
                        targetBrowser = _webH5Browser;
                        break;
                    case "task":
                        targetBrowser = CodeCommonMission.missionContentWebBrowser;
                        break;
                }

                setIframeDomInfoDelegate = null;
                // For iframe 1, the answer arrives through setIframeDomInfoDelegate rather than
                // the evaluate callback, and it is URL-unescaped on non-mobile platforms. For
                // iframe 0, the evaluate callback supplies the answer.
                if (iframe == 1)
                {
                    setIframeDomInfoDelegate = data =>
                    {
                        if (!UnityEngine.Application.isMobilePlatform)
                        {
                            data = Uri.UnescapeDataString(data);
                        }
                        domInfo = data; 
                        waitGetDomInfo = true;
                    };
                }
                
                targetBrowser?.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", data =>
                {
                    if (iframe == 0)
                    {
                        domInfo = data;
                        waitGetDomInfo = true;
                    }
                }, true);

                

                // Polls in 200 ms steps for up to 3000 ms, then returns the Base64-decoded DOM
                // info, which is empty on timeout.
                while (!waitGetDomInfo && waitTime < 3000)
                {
                    waitTime += 200;
                    await Task.Delay(200);
                }

                if (waitTime >= 3000)
                {
                    Debug.Log("AirTest GetDomInfo time out");
                }
                return Base64Decoder.Decode(domInfo);
            };

            AirTestEntry airTestEntry = Object.FindObjectOfType<AirTestEntry>();
            if (airTestEntry != null)
            {
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserCreated += airTestEntry.OnAnyBrowserCreated;
                // Removing the destroy handler before adding it keeps a single subscription across
                // repeated calls.
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed -= airTestEntry.OnAnyBrowserDestroyed;
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed += airTestEntry.OnAnyBrowserDestroyed;
            }
        }

        /// <summary>
        /// When the PlayerPrefs flag is 1, the IDE browser and the mission browser are destroyed.
        /// The flag is reset to 0 so this happens once per request.
        /// </summary>
        private void CheckIsNeedReloadIde()
        {
            string isNeedDestroyIDE = "ISNEEDDESTROYIDE";
            if (PlayerPrefs.HasKey(isNeedDestroyIDE) && PlayerPrefs.GetInt(isNeedDestroyIDE) == 1)
            {
                DestroyBrowser();
                if(CodeCommonMission != null)
                    CodeCommonMission.ReallyDestroyBroswer(CodeCommonMission.missionContentWebBrowser);
                PlayerPrefs.SetInt(isNeedDestroyIDE,0);
            }
        }

        /// <summary>
        /// Returns two objects. grammarConfigInfo maps each syntax level key to 1 or 0.
        /// scratchAdvanceSyntaxLevel maps each key that also appears as a rule name to that rule's
        /// text. For example, the map {"L1": false} with the rule {name "L1", text "T"} gives
        /// grammarConfigInfo.L1 = 0 and scratchAdvanceSyntaxLevel.L1 = "T". With no info or an
        /// empty map, both objects stay empty.
        /// </summary>
        public async FSTask<JsonData> GetGrammarJsonData()
        {
            var grammarJsonData = new JsonData
            {
                ["grammarConfigInfo"] = new JsonData(),
                ["scratchAdvanceSyntaxLevel"] = new JsonData()
            };
            if (this._cppCodeCommonInfo == null || this._cppCodeCommonInfo.syntaxLevelPauseMap.Count == 0)
            {
                return grammarJsonData;
            }
            Dictionary<string, bool> syntaxLevelMap = new Dictionary<string, bool>();
            
            foreach (var item in this._cppCodeCommonInfo.syntaxLevelPauseMap)
            {
                syntaxLevelMap[item.Key] = item.Value;
                grammarJsonData["grammarConfigInfo"][item.Key] = item.Value ? 1 : 0;
            }

            string alias = LMSBlockImpl.GrammaticalAlias;
            string ruleInfo;
            // scratchRuleProxy只能是1,2级别
            if (alias == "CppScratchExWeb")
            {
                string scratchConfig = "SyntaxLevel_pause";// syntaxLevel_1,syntaxLevel_2,syntaxLevel_3,syntaxLevel_4,syntaxLevel_5,syntaxLevel_6,syntaxLevel_pause
                // The alias is switched to "CppScratchEx" only while the SyntaxLevel_pause rules
                // are fetched, then restored.
                LMSBlockImpl.GrammaticalAlias = "CppScratchEx";
                ruleInfo = IL2CppUtility.TryGetRuleInfo(scratchConfig);
                LMSBlockImpl.GrammaticalAlias = alias;
            }
            else
            {
                ruleInfo = IL2CppUtility.TryGetRuleInfo();
            }

            // The rule info is read as a JSON array whose items each have "name" and "text"
            // fields.
            JsonData ruleInfoData = JsonMapper.ToObject(ruleInfo);
            foreach (JsonData ruleItem in (IEnumerable) ruleInfoData)
            {
                var name = ruleItem["name"].ToString();
                if (syntaxLevelMap.ContainsKey(name))
                {
                    grammarJsonData["scratchAdvanceSyntaxLevel"][name] = ruleItem["text"].ToString();
                }
            }
            
            return grammarJsonData;
        }
    }
}
