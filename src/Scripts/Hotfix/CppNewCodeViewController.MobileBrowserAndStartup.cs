/*
 * Handles the mobile IDE web page's messages, the pass and submit message box, view setup and the
 * long IDE load sequence. BroswerMobile receives each page call as a path plus a param1/param2
 * dictionary and sends it to terminal output, editor focus, run and stop, error reporting, answer
 * commits or hardware writes. Several branches share state with the rest of the controller, such
 * as isOJCompileIng, _jsFileStatus, _alertContent and _cppCodeCommonInfo. OnRegister relies on
 * views that OnCreate looked up. It resets per-lesson fields, brings up the web IDE, loads code
 * and grading data, and then polls through ConditionCheck until the IDE reports ready before
 * running OnIDEReady.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using FairyGUI;
using DG.Tweening;
using LitJson;
using UnityEngine;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using ScratchIDE.Proxy;
using System.IO.Compression;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using Dravilix.Morton3D.Runtime;
using VerySheepEngine.Framework.Model;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController,ICodeIdeViewController
    {
        // Start-up state kept by this part.
        private CancellationTokenSource _checkTokenSource;
        private CancellationTokenSource _logTaskTokenSource;
        private bool ideIsAlreadyTriger;
        private bool _isOpenFullScreen;
        private bool _isSameDay;
        /// <summary>
        /// Alert text built from the latest JS-engine error in the SetError branch; it is appended
        /// to the message sent to the terminal and error box.
        /// </summary>
        private string _alertContent;
        private GLoader courseIcon;
        private GObject bgImage;

        /// <summary>
        /// Picks the branch by exact path string. Branches that index args directly, such as
        /// ListDir, SetGutterWidth, UpdateSnapshot or TrackEvent's param1, need that key present or
        /// the lookup throws; branches using TryGetValue simply do nothing when the key is missing.
        /// </summary>
        private async void BroswerMobile(string path, Dictionary<string, string> args)
        {

            // The V1 name is renamed before the next check, so both forms of the output call take
            // the same branch.
            if (path == "window.SetOutputV1")
            {
                path = "window.SetOutput";
            }
            if (path == "window.SetOutput")
            {
                if (args.TryGetValue("param1",out var jsonData))
                {
                    // The page sends output URL-escaped, so it is unescaped before the prefix
                    // test; otherwise an escaped prefix would not match.
                    jsonData = Uri.UnescapeDataString(jsonData);
                    // Output beginning with "::edu_result" is a question-bank result and goes to
                    // OnResult instead of the terminal.
                    if (jsonData.StartsWith("::edu_result")) //返回调用题库的结果
                    {
                        OnResult(jsonData);
                    }
                    else
                    {
                        PrintToTerminal(jsonData, false);
                    }
                    IL2Log.LogOnline("window.SetOutput->" + jsonData,TAG);
                }
            }else if (path == "window.RowLocking")
            {
            } else if (path == "window.EditorFocus")
            {
                IL2Log.LogOnline("window.EditorFocus",TAG);
                isIdeFocus = true;
                Facade.SendNotification("EVT_PYTHON_IDE_FOCUS", null);
                _commonQuickInput?.OnEditorFocus();
                // isOJInput asks for one focus hand-off to the webview component; it is cleared
                // below, so only the first focus event after it is set acts on it.
                if (isOJInput)
                {
                    _ideWebviewCom.RequestFocus();
                }
                _cppNewCodeCommonTerminal?.OnEditorFocus();
                isOJInput = false;
            }
            else if (path == "window.EditorDisabled")
            {
                isIdeFocus = false;
                // Focus is pulled back, and the page told through IdeFocus, only when the quick
                // input is shown on input area type 0 and the custom keyboard is off.
                if (_commonQuickInput.KeyboardInputAreaType == 0 && _commonQuickInput.IsShown && !_commonQuickInput.showDiyKeyboard)
                {
                    _ideWebviewCom.RequestFocus();
                    //unity 丢失焦点回调JS
                    CallJsCode(_ideBrowser, "IdeFocus", "");
                }
            }else if (path == "window.GetVariable")
            {
                var key = args["param1"].ToString();
                var value = Window_GetVariable(key);
                var funcName = "ScratchRunEnd";
                // The value goes inside a double-quoted JS string literal. Backslashes are escaped
                // first so the later escapes are not doubled: the value a"b becomes "a\"b", and
                // null becomes an empty string.
                _ideBrowser?.EvaluateJavaScript(funcName+"(\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\")", (ret) =>
                {
                }, false);
            }else if (path == "window.SetVariable")
            {
                var key = args["param1"].ToString();
                var value = args["param2"].ToString();
                Window_SetVariable(key, value);
                // The page is answered with the path itself, as the acknowledgement that the
                // variable was set.
                var funcName = "SetFuncIsReturn";
                _ideBrowser?.EvaluateJavaScript( funcName + "(\"" + path + "\")", (ret) =>
                {
                }, false);
            }else if (path == "window.RunProject")
            {
                Window_RunScratchProject();
            }
            else if (path == "window.OpenQuickInput")
            {
                // Quick input opens only once the IDE is ready; before that, a request closes the
                // quick input view instead.
                if (CheckIdeIsReady(true))
                {
                    _commonQuickInput?.WebBtnQuickInputCallBack();
                }
                else
                {
                    _commonQuickInput?.CloseQuickInputView(true);
                }
            }else if (path == "window.ClearConsole")
            {
                IL2Log.LogOnline("window.ClearConsole",TAG);
                ClearConsole();
            }else if (path == "window.ResetOutput")
            {
                IL2Log.LogOnline("window.ResetOutput",TAG);
                // ResetOutput and ClearConsole have the same effect here: both empty the console.
                ClearConsole();
            }
            else if (path == "window.WaitInput")
            {
                IL2Log.LogOnline("window.WaitInput",TAG);
                if (args.TryGetValue("param1",out var jsonData))
                {
                    var str = jsonData.ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (str != "cin")
                        {
                            
                        }
                    }
                    // The waiting state starts only when the page sent param1.
                    isWaitingInput = true;
                    WaitInput();
                }
            }
            else if (path == "window.SetError")
            {
                // In any hardware mode other than None, engine errors are not handled by this
                // branch.
                if (_cppCodeCommonInfo.hardwareMode != GameDef.HardwareMode.None) return;
                IL2Log.LogOnline("window.SetError",TAG);
                if (args.TryGetValue("param1",out var jsonData))
                {
                    var tempErrorMsg = string.Empty;
                    IsJSEngineError = true;
                    // An error that arrives when the UI is not in its running state is dropped,
                    // and the engine-error flag is cleared again.
                    if (_isRunningUIState==false)
                    {
                        IsJSEngineError = false;
                        return;
                    }
                    // Set before the page is asked for the error type. While it is set, the
                    // ExcuteFinish branch skips ExcutePythonFinish, so the error path decides how
                    // the run ends.
                    isOJCompileIng = true;
                    // The callback gets the page's error kind and builds the full message from it
                    // together with the error text in jsonData.
                    _ideBrowser?.EvaluateJavaScript("window.GetCPPErrorType()", (errorType) =>
                    {
                        IL2Log.LogError(jsonData,TAG);
                        tempErrorMsg += Cpp_ErrorMatchMsgBox.Instance.GetPyErrorText(errorType,jsonData);
                        // A hardware detection error carries JSON. It is deserialized, and both
                        // the command error info and the homework OJ error info are reset and
                        // rebuilt from it before the alert text is read.
                        if (errorType=="Dravilix_Detect_Error")
                        {
                            HardwareFunc_Error_Base errorInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<HardwareFunc_Error_Base>(jsonData);
                            CppCommandErrorInfo.Instance.ResetCppCommandErrorInfo(errorInfo);
                            CppCommandErrorInfo.Instance.CreateCppCommandErrorInfo(errorInfo);
                            CppHomeWorkErrorInfo.Instance.ResetCppCommandOJErrorInfo();
                            CppHomeWorkErrorInfo.Instance.CreateCppCommandOJErrorInfo(errorInfo);
                            _alertContent = PyConfigHttp.ReadFromErrorText(errorType,jsonData,tempErrorMsg);
                        }
                        else
                        {
                            if (IsAIDogFuncError(errorType,jsonData))
                            {
                                _alertContent = Cpp_ErrorMatchMsgBox.Instance.GetPyErrorText(errorType,jsonData);
                                // For this kind the message is replaced, not appended. Newtonsoft
                                // writes the pair as {"Key":true,"Value":...}, and the alert text
                                // is then appended after that JSON at the next step.
                                tempErrorMsg=Newtonsoft.Json.JsonConvert.SerializeObject(new KeyValuePair<bool, string>(true, _alertContent));
                            }
                            else
                            {
                                var data = PyConfigHttp.ReadFromErrorText(errorType,jsonData,tempErrorMsg);
                                _alertContent = data.Print();
                            }
                        }
                        tempErrorMsg += _alertContent;
                        // One call sends the combined text to both the terminal and the error box.
                        CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineError, tempErrorMsg, true, true);

                    },true);
                }
            }
            else if (path == "window.ListDir")
            {
                IL2Log.LogOnline("window.ListDir",TAG);
                var dirName = args["param1"].ToString();
                ListDir(dirName);
            }
            else if (path == "window.SetGutterWidth")
            {
                IL2Log.LogOnline("window.SetGutterWidth",TAG);
                var width = args["param1"].ToString();
                Facade.SendNotification("EVT_PYTHON_GUTTER_WIDTH", width);
            }else if (path == "window.OnEditorBlur")
            {
                IL2Log.LogOnline("window.OnEditorBlur",TAG);
                isIdeFocus = false;
                _commonQuickInput.OnEditorBlur();
            }else if (path == "window.ShowKeyboardTip")
            {
                _commonQuickInput.ShowKeyboardTip();
            }else if (path == "window.UpdateSnapshot")
            {
                var url = args["param1"].ToString();
                url = Uri.UnescapeDataString(url);
                SetWebH5Snapshot(url);
            } else if (path == "window.AlertContent")
            {
                IL2Log.LogOnline("window.AlertContent",TAG);
                if (args.TryGetValue("param1",out var info))
                {
                // The alert is shown only when param1 came, but the run is finished and the page
                // told to Kill in every case.
                CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineOutput,info,true,false,null,true);
                }
                ExcutePythonFinish();
                CallJsCode("Kill", "",true);
            }else if (path == "window.ExcuteFinish")
            {
                IL2Log.LogOnline("window.ExcuteFinish",TAG);
                // Recorded before the finish handling, so other code can see that the page
                // reported the end of execution.
                _isExecuteFinish = true;
                if (_cppCodeCommonInfo.isSupportH5)
                {
                    if (_webH5ViewCom.visible)
                    {
                        //不进行监听处理，因为webH5不停止，就无法进行录制和触发截图
                    }else
                    {
                        
                        // ExcutePythonFinish is skipped while isOJCompileIng is set, as the
                        // SetError branch and the judge run set it.
                        if (!isOJCompileIng)  ExcutePythonFinish();
                    }
                }else
                {
                    
                    if (!isOJCompileIng)  ExcutePythonFinish();
                }
                // With no uploaded URL from this run, the draft URL stands in for the report. It
                // is cleared after reporting, so the next run starts with none.
                if (string.IsNullOrEmpty(OssHelper.LastOssURL)) {
                    OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
                }
                  
                    VeryFacade.Instance.SendNotification("EVT_CODE_JS_EXECUTE_FINISH");
                // Duration is whole seconds since LastRunStartTime, truncated: a start at 100.7
                // and a finish at 105.2 report 4. A blank board type is reported as "none".
                _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, "", true, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - LastRunStartTime),
                    string.IsNullOrWhiteSpace(_cppCodeCommonInfo.controlBoardType) ? "none" : _cppCodeCommonInfo.controlBoardType,
                    HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected);
                OssHelper.LastOssURL = "";
                CloseWindowsScratchAndVirtualKeyboard();
            }else if (path == "window.onH5Ready")
            {
                IL2Log.LogOnline("window.onH5Ready",TAG);
                Vector3 newPos=Vector3.zero;
            }
            else if (path == "window.OnCloseDirectly")
            {
                IL2Log.LogOnline("window.OnCloseDirectly",TAG);
                if (_cppCodeCommonInfo.isSupportH5)
                {
                    // This local shadows the isWebH5Kill field. If the page's Kill callback does
                    // not fire within the 200 ms wait, the run is finished and the H5 view hidden
                    // from here; if it fires later, the flag it sets is no longer read.
                    var isWebH5Kill = false;
                    CallJsCodeCallback("Kill", "", (ret) =>
                    {
                        isWebH5Kill = true;
                    });
                    await FSTask.Delay(200);
                    if (!isWebH5Kill)
                    {
                        isWebH5Kill = true;
                        ExcutePythonFinish();
                        SetWebH5Visiable(false);
                    }
                    // The autosave is awaited before the answer is committed, and the commit marks
                    // the answer right (SetIsRight(1)).
                    await SaveAsync(false,"AutoSave",true, "");
                    
                    var asb = QueryCachedCommitAnswerParamBuilder(true);
                    asb.SetIsRight(1);
                    TryCommitCurrentQuestionAnswer(asb,true,false);
                }
                else
                {
                    // Without H5 there is no Kill hand-shake: the run is finished and stopped
                    // directly, then saved and committed as above.
                    ExcutePythonFinish();
                    StopRun(false);
                    await SaveAsync(false,"AutoSave",true, "");
                    var asb = QueryCachedCommitAnswerParamBuilder(true);
                    asb.SetIsRight(1);
                    TryCommitCurrentQuestionAnswer(asb,true,false);
                }
                
            }else if (path=="window.ChapterPassed")
            { 
                IL2Log.LogOnline("window.ChapterPassed",TAG);
                // OJ exercises and homework commit the answer as right. Other IDE types stop the
                // run and show the pass flow instead.
                if (_cppCodeCommonInfo.ideType==PythonSoftIdeType.OJ ||
                    _cppCodeCommonInfo.isHomework)
                {
                    if (_cppCodeCommonInfo.isSupportH5)
                    {
                        var isKillRet = false;
                        CallJsCodeCallback("Kill", "", (ret) =>
                        {
                            isKillRet = true;
                        });
                        await FSTask.Delay(200);
                        if (!isKillRet)
                        {
                            isKillRet = true;
                            ExcutePythonFinish();
                            SetWebH5Visiable(false);
                        }

                        await SaveAsync(false,"AutoSave",true, "");
                        
                        var  asb = QueryCachedCommitAnswerParamBuilder(true);
                        asb.SetIsRight(1);
                        TryCommitCurrentQuestionAnswer(asb,true,false);
                    }
                    else
                    {
                        // Kill is sent without waiting for an answer before the run is finished
                        // locally.
                        CallJsCode("Kill", "",true);
                        ExcutePythonFinish();
                        await SaveAsync(false,"AutoSave",true, "");
                        var  asb = QueryCachedCommitAnswerParamBuilder(true);
                        asb.SetIsRight(1);
                        TryCommitCurrentQuestionAnswer(asb,true,false);
                    }
                }
                else
                {
                    ExcutePythonFinish();
                    StopRun(false);
                    await ShowPass();
                }
                
            }else if (path=="window.OnClickOrInput")
            {
                IL2Log.LogOnline("window.OnClickOrInput",TAG);
                Facade.SendNotification("EVT_PYTHON_IDE_HAS_INTERACTION");
            }else if (path=="window.JSFileStatus")
            {
                if (args.TryGetValue("param1",out var result))
                {
                    IL2Log.LogOnline($"window.JSFileStatus={result}",TAG);
                    // Any "1" in the status counts as the page having parsed its grammar regex
                    // file. Otherwise the grammar JSON is fetched from the server.
                    if(result.Contains("1")){
                        _jsFileStatus = true;
                    }
                        // 浏览器js解析Regex异常 寻求后端jsonRegex进行配置
                        else
                    {
                        // Up to 5 tries. A reply containing noticeDict is stored and ends the
                        // loop. A reply without it waits 500 ms before the next try. An exception
                        // counts as a try without waiting, so 5 quick failures end the loop at
                        // once.
                        int maxRetryCount = 5;
                        int index = 0;
                        string jsonResult = "";
                        while (index < maxRetryCount)
                        {
                            try
                            {
                                jsonResult = await _cppCodeCommonInfo.GetJsRegexFromWebJson(_cppCodeCommonInfo.grammarJudgementUrl);
                                JsonData jsJson =  JsonMapper.ToObject(jsonResult);
                                if (jsJson.ContainsKey("noticeDict"))
                                {
                                    if (!string.IsNullOrEmpty(jsonResult))
                                    {
                                        //下载Regexjs成功
                                        _cppCodeCommonInfo.grammarJsonContent = jsonResult;
                                    }
                                    _jsFileStatus = true;
                                    break;
                                }else
                                {
                                    await FSTask.Delay(500);
                                    index++;
                                }
                            }
                            catch (Exception e)
                            {
                                index++;
                                IL2Log.LogError(e.Message,"window.JSFileStatus=");
                            }
                        }
                        // When all tries fail, the lesson exit token is cancelled and the learner
                        // is forced out of the lesson with the set message.
                        if (!_jsFileStatus)
                        {
                            IL2Log.LogError("浏览器-后端解析语法判定文件-均异常-" + jsonResult,TAG);
                            if (!_jsFileStatus)
                            {
                                IL2Log.LogError("浏览器-后端解析语法判定文件-均异常-"+jsonResult,TAG);
                                errorExitMessage = "解析语法判定文件异常，请退出重试";
                                exitClassTokenSource?.Cancel();
                                ExceptionForceExitClass(errorExitMessage);
                            }
                        }
                       
                        // This event is tracked whenever the page reported a failed parse, even
                        // when the server fetch then succeeded.
                        WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("js_Regex_Error", _cppCodeCommonInfo.grammarJudgementUrl, 0));
                        IL2Log.LogError("Cpp浏览器版本解析正则失败->进行后端转Json",TAG);
                        
                    } 
                }
            }else if (path=="window.VerifyValue")
            {
                if (args.TryGetValue("param1",out var result))
                {
                    // A missing param1 leaves an empty value, so the previous verify result is
                    // never kept.
                    _jsValueContent = result;
                }
                else
                {
                    _jsValueContent = "";
                }
            }else if (path=="window.OnEditorKeyDown") 
            {
                IL2Log.LogOnline("window.OnEditorKeyDown",TAG);
                _commonQuickInput?.OnEditorKeyDown();
            }else if (path== "window.RunCodeClick")
            {
                Window_RunCodeClick();
            }else if (path== "window.ResetClick")
            {
                IL2Log.LogOnline("window.Mobile-ResetClick--------",TAG);
                OnClickReset();
            }else if (path=="window.StopRunClick")
            {
                Window_StopRunCodeClick();
            }else if (path=="window.QuickInputClick")
            {
                
            }else if (path=="window.TrackEvent")
            {
                // param1 is required; param2 is optional and defaults to an empty string.
                var key = args["param1"].ToString();
                var value = string.Empty;
                if (args.TryGetValue("param2",out var jsContent))
                {
                    value = jsContent;
                }
                TrackEventFromWeb(key,value);
            }else if (path == "window.NotifyImitation")
            {
                if (args.TryGetValue("param1", out var content))
                {
                    // The content is forwarded unchanged to the imitation browser's
                    // window.ReceiveFromCode.
                    CallJsCode(this.CppNewCodeCommonMission.imitationContentWebBrowser, "window.ReceiveFromCode", content);
                }
            }
            else if (path == "window.OnWebNeedReload")
            {
                //需要使用缓存路径方案，重载浏览器
                CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload = true;
            }
            else if (path == "window.OnWebError")
            {
                // With param1 the error log decides between reloading the IDE and closing the
                // browser; without it each argument value is only logged.
                if (args.TryGetValue("param1", out var errorLog))
                {
                    //在里面处理错误  判断是要重新加载ide 还是退出浏览器
                    HandleJsWebErrorLog(errorLog);
                }else
                {
                    if (args!=null)
                    {
                        try
                        {
                            foreach (var arg in args) {
                                IL2Log.LogOnlineTag("CppHandleJsWebErrorLog->"+arg.Value);
                            }
                        }
                        catch (Exception e)
                        {
                            IL2Log.LogOnlineTag(e.Message, "CppNewCodeViewControllerwindow.OnWebError"); 
                        }
                    }
                } 
            }else if (path == "window.MobileScan")
            {
                Window_MobileScanClick();
            }

            else if (path == "window.WriteHardwareRegister")
            {
                Debug.LogFormat("hwlog--- WriteHardwareRegister {0}", args.ToJsonString()); 
                try
                { 
                    // param2 is a comma-separated list of decimal bytes, for example "1,2,255"
                    // gives {1, 2, 255}, and param1 is the register. A value such as 256 makes
                    // Convert.ToByte throw, which lands in the catch, so nothing is written.
                    string[] byteStrList = args["param2"].Split(",");
                    var paramBytes = new byte[byteStrList.Length];
                    for (int i = 0; i < byteStrList.Length; i++)
                    { 
                        paramBytes[i] = Convert.ToByte(byteStrList[i]);
                    }
                    HardwareManager.Instance.WriteHardwareRegister(Convert.ToByte(args["param1"]), paramBytes);
                }
                
                catch (Exception e)
                {
                    Debug.LogWarningFormat("hwlog--- python func WriteHardwareRegister has e {0}", e.StackTrace);
                }
            }
            else
            {
                // Any path not listed above is handed to the CC debug handler.
                OnCCDebugNotifyMobile(path, args);
            }
        }

        /// <summary>
        /// Shows the pass box. Nothing happens in an exam paper, while editing homework, or when
        /// the box was already shown or is still visible.
        /// </summary>
        protected override void ShowResultSuccess()
        {
            if (IsExamPaper())
            {
                return;
            }
            if (_isEditHomework)
                return;
            if (_hasMsgBoxShown)
                return;
            if (msgbox.visible)
                return;

            _hasShownReward = true;
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX"); 
            Facade.SendNotification("EVT_POPUP_MSGBOX_OPEN");
            msgbox.visible = true;
            // Cleared so the message box buttons accept one click again; each guarded handler sets
            // it on its first click.
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(8);
            AudioModule.PlaySound("audio/sb3Pass.mp3");

            LoadDravilixChenggong();
            msgbox.GetChild("prompt").asTextField.text = "恭喜完成挑战\n太棒啦，继续向前闯关吧！";

            // The countdown is not awaited, so this method returns while the countdown runs.
            Countdown(false);
        }
        // 底板消失，恭喜完成挑战转圈圈进度条
        protected override async FSTask Countdown(bool isHomework=false)
        {
            // This local shadows the msgbox field: it is the inner "msgbox" child of the message
            // box.
            var msgbox = this.msgbox.GetChild("msgbox").asCom;
            var loading = msgbox.GetChild("progress").asTextField;
            var percent = msgbox.GetChild("percent").asTextField;
            var sound= msgbox.GetChild("sound").asTextField;
            // i goes from 2.5 down in 0.1 steps, about 25 passes of 100 ms, so about 2.5 s in all.
            // At the start 2.5 * 10 / 2.5 gives 10 for the time text and 100 for the percent, and
            // both fall toward zero.
            var second = 2.5f;
            for (var i = second; i > 0; i -= 0.1f)
            {
                loading.text = (i*10/second).ToFloat()+ "s";
                var value=((i*10/second)*100/10).ToInt();
                percent.text = value.ToString();
                // i never exceeds 2.5, so this holds on every pass and the sound text is emptied
                // on the first tick.
                if (i<=4)
                {
                    sound.text = "";
                }
                await FSTask.Delay(100);
            }

            // After the countdown the correct-answer handler runs with no sender.
            OnClickCorrect(null);
        }

        /// <summary>
        /// Shows the submit success box, unless a box was already shown.
        /// </summary>
        protected override async void ShowSubmitSuccess()
        {
            if (_hasMsgBoxShown)
                return;

            _hasShownReward = true;
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            Facade.SendNotification("EVT_POPUP_MSGBOX_OPEN");
            msgbox.visible = true;
            btnHasClicked = false;
            AudioModule.PlaySound("audio/sb3Pass.mp3");
            LoadDravilixChenggong();
            // When editing homework, the box shows mode 10 with ribbons and waits for the middle
            // button, which closes it and passes the question. Any other submission shows mode 8
            // and runs the countdown.
            if (_isEditHomework)
            {
                LoadCaidai();
                UniversalEventTrack.TrackMyWorkSubmitHomeworkSuccess(_appProxy.editHomeworkContext?.homeworkInfo);
                msgboxMode.SetSelectedIndex(10);
                MiddleBtnCallback = () =>
                {
                    msgbox.visible = false;
                    DestroySpine();
                    FinishQuestion(FinishType.FinishType_Pass);
                };
            }
            else
            {
                msgboxMode.SetSelectedIndex(8);
                msgbox.GetChild("prompt").asTextField.text = "恭喜完成挑战\n恭喜你，又完成了一个新的作品！";
                Countdown(true);
            }
        }

        /// <summary>
        /// A homework that was already marked is submitted again directly. The click is tracked
        /// first, with the button type "submit".
        /// </summary>
        protected override void ShowSubmitRemarked()
        {
            EnsureSetSubmitBtnSaving(false);
            JsonData param = new JsonData();
            param["buttonType"] = "submit";
            _appProxy.TrackSensorsEvent("u3d_class_homework_submit_repeatedPopup_click", param);
            //已经批改了 直接提交
            OnSubmit(true);
        }

        /// <summary>
        /// Wires the message box buttons. Right, middle and left share btnHasClicked, so only the
        /// first click of any of them runs until the flag is cleared again. The left button also
        /// hides the box and removes the animation; the close button only hides it and ignores the
        /// flag.
        /// </summary>
        protected override void InitMsgBox(GComponent com)
        {
            msgbox = com.GetChild("msgbox").asCom;
            msgboxMode = msgbox.GetController("mode");
            msgbox.visible = false;

            caidaiLoader = msgbox.GetChild("caidai").asLoader3D;
            dravilixLoader = msgbox.GetChild("dravilix").asLoader3D;

            btnRight = msgbox.GetChild("btnRight").asButton;
            btnRight.onClick.Set(() =>
            {
                if (btnHasClicked)
                    return;

                btnHasClicked = true;
                RightBtnCallback?.Invoke();
            });

            btnLeft = msgbox.GetChild("btnLeft").asButton;
            btnLeft.onClick.Set(() =>
            {
                if (btnHasClicked)
                    return;

                btnHasClicked = true;
                LeftBtnCallback?.Invoke();
                msgbox.visible = false;
                DestroySpine();
            });

            btnMiddle = msgbox.GetChild("btnMiddle").asButton;
            btnMiddle.onClick.Set(() =>
            {
                if (btnHasClicked)
                    return;

                btnHasClicked = true;
                MiddleBtnCallback?.Invoke();
            });

            GButton btnClose = msgbox.GetChild("btnClose").asButton;
            btnClose.onClick.Set(() =>
            {
                msgbox.visible = false;
            });
        }
        /// <summary>
        /// Copies size, position and pivot, ties the target's width and height to the source's
        /// parent, and inserts it into that parent.
        /// </summary>
        public void SimpleCopyImage(GImage source, GImage target)
        {
            target.size = source.size;
            target.xy = source.xy;
            target.position = source.position;
            target.AddRelation(source.parent, RelationType.Width);
            target.AddRelation(source.parent, RelationType.Height);
            target.AddRelation(source.parent, RelationType.Size);
            target.pivot = source.pivot;
            target.pivotAsAnchor = source.pivotAsAnchor;
            // Index plus one puts the target right after the source in the child order, so it is
            // drawn above it.
            source.parent.AddChildAt(target, source.parent.GetChildIndex(source) + 1);
        }

        /// <summary>
        /// Looks up every view the controller uses and sets the task, title, code and editor
        /// controllers to the PC page. OnRegister later uses these references, so this must run
        /// first.
        /// </summary>
        public override void OnCreate()
        {
            UIUtil.isNewCppIDE = true;
            CommonWebIdeUtil.LastServerPath = CppNewConstDefine.WebCodeType;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            _rootView = ((Window)(ViewComponent as PopupWindow)).contentPane;
            _classViewCom = _rootView.GetChild("classView").asCom;
            taskArea = _rootView.GetChild("Task-Area") as GComponent;
            taskTitleBar = taskArea.GetChild("Task-TitleBar") as GComponent;
            taskMissionWebView = taskArea.GetChild("Task-MissionWebView") as GComponent;
            taskImitationWebView = taskArea.GetChild("Task-ImitationView") as GComponent;
            taskScratch = taskArea.GetChild("Task-Scratch") as GComponent;
            scratchFoldBtn = taskScratch.GetChild("fold").asButton;

            tipsBtn = taskTitleBar.GetChild("TipsBtn").asButton;
            tipsBtn.onClick.Add(OnBtnTipsClick);

            gContentCom = taskScratch.GetChild("ScratchContent").asCom;
            diffculty = taskTitleBar.GetChild("difficulty").asCom;
            if (diffculty != null)
                courseTitleTxt = diffculty.GetChild("title").asTextField;

            var taskTitleBarPlatform = taskTitleBar.GetController("platform");
            var taskAreaPlatform = taskArea.GetController("platform");
            taskTitleBarPlatform.selectedIndex = 0; // PC
            taskAreaPlatform.selectedIndex = 0; // PC

            codeArea = _rootView.GetChild("Code-Area") as GComponent;
            codeEditor = codeArea.GetChild("CodeEditor") as GComponent;
            codeTerminal = codeArea.GetChild("CodeTerminal") as GComponent;
            codeTitleBar = codeArea.GetChild("CodeTitleBar") as GComponent;

            _btnMenu = codeTitleBar.GetChild("SelectLevelBtn").asButton;
            _btnMenu.onClick.Add(async () =>
            {
                // Menu clicks closer than clickInternal seconds to the last accepted one are
                // ignored.
                if (Time.time - lastOjClickTime > clickInternal)
                {
                    lastOjClickTime = Time.time;
                    ShowSceneMenuAsync();
                }
            });

            var codeAreaPlatform = codeArea.GetController("platform");
            var editorTheme = codeEditor.GetController("theme");
            editorTheme.selectedIndex = 0; //默认色值
            codeAreaPlatform.selectedIndex = 0; //PC

            headBarBtn = codeTerminal.GetChild("headBar") as GButton;

            codeEditor.GetController("platform").SetSelectedPage("pc");
            _ideWebviewCom = (codeEditor.GetChild("contentbgPC").asImage);
            _ideViewComSource = (codeEditor.GetChild("contentbgPC").asImage);
            // In no-loading mode the shared browser image is aligned to the editor background and
            // takes its place as _ideWebviewCom, while _ideViewComSource keeps the original image.
            // Otherwise the shared image is only aligned and kept hidden.
            if (GlobalDefine.isRemoveLoading)
            {
                if (CommonWebIdeUtil.newCppBroswerImg != null)
                {
                    _ideWebviewCom.visible = false;
                    SimpleCopyImage(_ideWebviewCom, CommonWebIdeUtil.newCppBroswerImg);
                    CommonWebIdeUtil.newCppBroswerImg.visible = true;
                    _ideWebviewCom = CommonWebIdeUtil.newCppBroswerImg;
                }
            }
            else
            {
                if (CommonWebIdeUtil.newCppBroswerImg != null)
                {
                    CommonWebIdeUtil.newCppBroswerImg.visible = false;
                    SimpleCopyImage(_ideWebviewCom, CommonWebIdeUtil.newCppBroswerImg);
                }
            }

            var comp = codeEditor.GetChild("body_bg");
            if (comp != null)
            {
                GGraph background = comp as GGraph;
                if (background != null)
                {
                    background.color = new Color(252, 252, 252);
                }
            }

            _webH5ViewCom_View = _rootView.GetChild("web_view").asCom;
            _webH5ViewCom_View.GetController("platform").SetSelectedPage("pc");
            _webH5ViewCom = _webH5ViewCom_View.GetChild("webH5_PC").asImage;
            // The H5 view's design size, truncated to whole units, is kept before the view is
            // hidden.
            webH5DefaultWidth = (int) _webH5ViewCom.width;
            webH5DefaultHeight = (int) _webH5ViewCom.height;
            _webH5ViewCom.visible = false;
            _webH5ViewCom_View.visible = true;

            // Width in screen pixels: a width of 800 with a scale factor of 1.5 gives 1200.
            ideCreateWebScaleWidth = _ideWebviewCom.width * GRoot.contentScaleFactor;

            _commonQuickInput = CppNewCodeCommonQuickInput.NewQuickInput(this, _rootView, _ideWebviewCom,_codeCommonMediator);

            // The message box is set up here, before any pass or submit handler can show it.
            InitMsgBox(_rootView);
            InitFinishShareButton(_rootView);
            InitLiveCourse();
            OnCreateCCDebug(_rootView);
        }

        /// <summary>
        /// 加载Code
        /// </summary>
        /// <param name="args">参数</param>
        public override async void OnRegister(params object[] args)
        {
            try
            {
                _classViewCom.GetChild("imEntry").visible = false; //C++的消息队列入口 不开启消息队列入口
                //监测新版ide中
                UIUtil.isNewCppIDE = true;
                // A fresh token per registration, so cancelling a previous lesson exit does not
                // carry over.
                exitClassTokenSource = new CancellationTokenSource();
                // args[0] must be a CPPNewCommonInfo; any other type throws here and goes to the
                // error prompt.
                _cppCodeCommonInfo = (CPPNewCommonInfo)args[0];
                // Read before base.OnRegister, which runs with the new common info already in
                // place.
                _isHomework = _cppCodeCommonInfo.isHomework;
                base.OnRegister(args);
                CodeTimer.Start("CppNewCodeViewController Loading");
                // These fields survive between lessons on the same controller, so each is reset
                // before the new load starts.
                createWebBroswrState = CreateWebBroswrState.None;
                _isIdeRegisterReady = false;
                scratchIdeIsReady = true;
                _courseProxy.UseWebView = true;
                InitExamButton();
                SetIDEFocusCallback();

                PythonWebServer.ServerPath = CppNewConstDefine.WebCodeType;
                isShowKeyboard = false;
                lastClickRunCodeTime = 0;
                lastClockStopRunTime = 0;
                runClickTimes = 0;
                RunSuccessTimes = 0;
                _runTimes = 0;
                isOJCompileIng = false;
                pcLockEnglishNotice = false;
                _lastUploadSuccessTime = 0;
                isNot404DraftUrl = false;
                hasSetCursorDefault = false;
                isReseting = false;
                PrintCourseInfo();
                // Clears the run info from any earlier lesson before loading.
                _cppCodeCommonInfo.cppCodeRunInfo.Reset();
                // The loading popup is shown unless one is already visible, or unless the
                // no-loading mode is on outside a live course with preload complete; the
                // no-loading mode still forces it when the IDE web page hit a null error and must
                // reload.
                if (!(PopupLoadingMediator.IsVisible == true || ( GlobalDefine.isRemoveLoading && !AppModule.IsInLiveCourse
                  && (!GlobalDefine.isRemoveLoading || CommonWebIdeUtil.Instance.IsPreloadCompete))) || (GlobalDefine.isRemoveLoading && CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload))
                {
                    // The FunnyC variant uses its own loading popup.
                    if (_cppCodeCommonInfo.isFunnyC)
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupCommonCodeLoading.Common", null, true);
                    }
                    else
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
                    }
                }
                isFullWebLoaded = false;
                // A new cache per registration, so popups recorded in an earlier lesson are not
                // handled again.
                popupCaches = new Dictionary<UIPopup, bool>();
                // Popups shown during loading are recorded in popupCaches and handled after the
                // full web load by CacheHandlePopupShow.
                UIPopup.OnPopupShow += HandlePopupShow;

                await AVGStage.Instance.WaitMobileFading();
                // Low-memory iPhones drop the render resolution scale to 1.
                if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) Utils.SetResolution(1f);

                isMobilePause = false;
                _isHintShowing = false;
                isDebugMode = false;
                _lastSaveCodes = string.Empty;
                skulptZipName = string.Empty;
                userDraftCode = string.Empty;
                _nextSceneId = -1;

                // In no-loading mode the browser placeholder image is always attached; otherwise
                // only when one exists.
                if (GlobalDefine.isRemoveLoading)
                {
                    GImage loadingImg = codeEditor.GetChild("contentbgPC").asImage;
                    CommonWebIdeUtil.Instance.AddToParent(loadingImg, CommonWebIdeUtil.newCppBroswerImg);
                    loadingImg = null;
                }
                else
                {
                    if (CommonWebIdeUtil.newCppBroswerImg != null)
                    {
                        GImage loadingImg = codeEditor.GetChild("contentbgPC").asImage;
                        CommonWebIdeUtil.Instance.AddToParent(loadingImg, CommonWebIdeUtil.newCppBroswerImg);
                        loadingImg = null;
                    }
                }



                // The result is not read; the call is repeated after InitWebIde below.
                bool checkResult = await CommonWebIdeUtil.Instance.CheckIDELoadedStatus(this, _ideBrowser, CodeIDEServer, CppNewConstDefine.WebCodeType, CppNewConstDefine.CodeBundlePath, CodeCommonMission,
                                                                                        TAG, nameof(GHTMLComponent.pageStatus), "ide.html");
                // The skip-compare denominator is added only outside homework.
                if (!_cppCodeCommonInfo.isHomework) AddSkipProjectCompareDenominator();
                if (_courseProxy.Player != null)
                {
                    _cppCodeCommonInfo.courseName = _courseProxy.Player.Course.CurrentNode.nodeName;
                }
                // The title is set through the common controller only when it is a
                // CppNewCommonController. With no controller, the text field is set directly.
                if (codeCommonController != null)
                {
                    if (codeCommonController is CppNewCommonController commonCtr)
                    {
                        commonCtr.SetTitleText(courseTitleTxt, _cppCodeCommonInfo.courseName);
                    }
                }
                else
                {
                    courseTitleTxt.text = _cppCodeCommonInfo.courseName;
                }
                UpdateShareNodeStatus();
                VeryFacade.Instance.SendNotification(EventNames.TECH_KEY_ENTER, null, null);

                //延期作业且还在作答时间，置为可提交
                if (_isHomework)
                {
                    // A homework already submitted gets commit button style 2; any other homework
                    // gets the blue style.
                    if (_courseProxy.Player != null && _questionTemplate is CodeQuestionTemplate template && template.HasAlreadySubmitHomework)
                    {
                        // A homework already submitted gets commit button style 2; any other
                        // homework gets the blue style.
                        _cppNewCodeCommonTerminal.SetCommitBtnStyle(2);
                    }
                    else
                    {
                        _cppNewCodeCommonTerminal.SetCommitBtnStyle(QuestionCommitBtnCommon.QuestionCommitBtnType.Blue);
                    }
                }

                //重置js解析answer的方法
                AnswerBuider = BuildAnswer;
                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    // A URL without the "https:" start is prefixed with it, so a value starting
                    // with "//" becomes "https:" followed by that value. Teacher mode leaves the
                    // URL unchanged.
                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJudgementUrl) && !_cppCodeCommonInfo.grammarJudgementUrl.StartsWith("https:"))
                    {
                        _cppCodeCommonInfo.grammarJudgementUrl = "https:" + _cppCodeCommonInfo.grammarJudgementUrl;
                    }
                }

                VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_TEXT, "初始化IDE...");
                VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_PROGRESS, 20);

                CodeTimer.Start("Cpp InitWebIde");
                await FSTask.Delay(20);
                // The result is checked only after the browser has been made visible and the load
                // status re-checked.
                bool isInitWebIde = await InitWebIde();
                // The browser is made visible at alpha zero, so it stays unseen until the reveal
                // steps below.
                SetBrowserShowAlpha(false);
                await FSTask.Delay(15);
                // OJ exercises turn the floating run menu off; every other IDE type turns it on.
                CallJsCode(_ideBrowser, "window.ToggleFloatMenuRunning", _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ ? "false" : "true");
                _ideBrowser?.SetVisible(true);
                await CommonWebIdeUtil.Instance.CheckIDELoadedStatus(this, _ideBrowser, CodeIDEServer, CppNewConstDefine.WebCodeType, CppNewConstDefine.CodeBundlePath, CodeCommonMission,
                                                     TAG, nameof(GHTMLComponent.pageStatus), "ide.html");
                // Returning here skips the catch block, so a failed browser init leaves the
                // loading popup and registration state as they are and shows no error box.
                if (!isInitWebIde)
                {
                    IL2Log.LogError("CPP  web  浏览器初始化失败", TAG);
                    return;
                }

                if (GlobalDefine.isCppJsCCReplaceScratchJudging) //CC初始化，JS评测可选，仅接入CC
                {
                    InitJsCCExJudging();
                }


                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_TEXT, "下载项目文件...");
                    VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_PROGRESS, 60);
                    CodeTimer.Start("Cpp InitDefaultCode");
                    // Starter code, like the grading data below, loads only outside teacher mode.
                    await InitDefaultCode();
                    CodeTimer.Stop("Cpp InitDefaultCode");
                }

                // In no-loading mode outside a live course, the popup is hidden and the browser
                // revealed once the starter code is in, before grading data loads.
                if (GlobalDefine.isRemoveLoading && !AppModule.IsInLiveCourse && CommonWebIdeUtil.Instance.IsPreloadCompete && !CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload)
                {
                    Facade.SendNotification(EventNames.EVT_HIDE_POPUP_LOADING);
                    _ideBrowser?.SetVisible(true);
                    SetBrowserShowAlpha(true);
                }

                CodeTimer.Stop("Cpp InitWebIde");

                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_TEXT, "加载判题代码...");
                    VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_PROGRESS, 40);
                    CodeTimer.Start("Cpp InitProjectData");
                    isSyntaxCheckReady = true;
                    bool isSyntaxDataReady = false;
                    // Grading data comes either from the server-parse route or from
                    // InitProjectData, chosen by the global flag.
                    if (GlobalDefine.isUseNewJsLogic)
                    {
                        isSyntaxDataReady = await ParseJSDataByServer();
                    }
                    else
                    {
                        isSyntaxDataReady = await InitProjectData();
                    }
                    CodeTimer.Stop("Cpp InitProjectData");
                    // A false result is turned into an exception so the catch block shows the
                    // re-enter prompt.
                    if (!isSyntaxDataReady)
                    {
                        throw new TimeoutException("Cpp->浏览器获取JS语法判定文件失败->超时");
                    }

                    // The imitation content must be registered before the mission web content, and
                    // the common info is set only if no earlier one exists.
                    if (_cppCodeCommonInfo.IsCodeImitation)
                        CodeCommonMission.RegisterImitationWebContent(CppNewConstDefine.WebCodeType);
                    if (CodeCommonMission._codeComminInfo == null)
                        CodeCommonMission._codeComminInfo = _cppCodeCommonInfo;
                    await CodeCommonMission.RegisterMissionWebContent(CppNewConstDefine.WebCodeType);
                }


                // The debug mode starts only when the CC mode and debug are both enabled; a failed
                // start throws into the catch.
                if (_cppCodeCommonInfo.ptoSUseCCMode && _cppCodeCommonInfo.isEnableDebugMode)
                {
                    bool isInitDebug = await InitCCDebugMode();
                    if (!isInitDebug)
                    {
                        throw new Exception("Cpp-> NewIDE 调试模式初始化失败！");
                    }
                }

                //说明是支持H5视图-> 不支持的话就直接取消H5视图
                if (_cppCodeCommonInfo.isSupportH5)
                {
                    //检测是否要弹框提示h5正在生成
                    CodeTimer.Start("Cpp CheckWebH5");
                    bool checkH5Success = await CheckWebH5();
                    CodeTimer.Stop("Cpp CheckWebH5");
                    //如果返回false，说明生成h5失败-> 直接结束加载
                    if (!checkH5Success)
                    {
                        // A failed H5 check ends loading the same way, without the error prompt
                        // and without reaching the hide-loading notification below.
                        return;
                    }
                }
                else
                {
                    // Without H5 support the H5 view is hidden for this lesson.
                    _webH5ViewCom_View.visible = false;
                }

                Facade.SendNoLogNotification(nameof(EventNames.EVT_PYTHON_SOFT_IDE_WEB_LOADED));
                if (_isEditHomework)
                {
                    // For homework editing, the editor's starting code is kept once the web
                    // content is loaded.
                    _originCodes = await GetEditorString(-1);
                }

                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url) && !_cppCodeCommonInfo.isTeacherMode)
                {
                    // The fake debug sb3 URL skips the stage player but still shows the task stage
                    // area.
                    if (_cppCodeCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url)
                    {
                        await FSTask.Delay(30);
                        VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_TEXT, "加载舞台区...");
                        VeryFacade.Instance.SendNotificationImmediately(EventNames.UI_LOADING_PROGRESS, 80);

                        // The HTTP prefix is added before the stage player loads the project.
                        _cppCodeCommonInfo.sb3Url = WebAPI.AddHttpPrefix(_cppCodeCommonInfo.sb3Url); //添加http前缀
                        LoadSB3Player(_cppCodeCommonInfo.sb3Url, false);
                    }

                    taskScratch.visible = true;
                }
                else
                {
                    taskScratch.visible = false;
                }

                Facade.SendNotification(EventNames.EVT_HIDE_POPUP_LOADING);
                CodeTimer.Stop("CppNewCodeViewController Loading");

                //应用当前的主题
                HandleEvtUpdateSoftTheme(PlayerPrefs.GetInt("CppNewTheme", 0) == 1);

                _appProxy.CodeIdeType = CodeIDEType.CPPNew;
                _appProxy.Status = AppStatus.InIDE;
                // Per-frame updates are hooked only after the IDE state is set, so OnUpdate never
                // runs during loading.
                AppModule.onUpdate += OnUpdate;

                if (!GlobalDefine.isRemoveLoading)
                {
                    SetBrowserShowAlpha(false);
                }
                HandleBrowserState(false);
                _ideBrowser?.SetAutoResize(false);
                CodeCommonMission.missionContentWebBrowser?.SetAutoResize(false);
                VeryFacade.Instance.SendNotificationImmediately(EventNames.CMD_SHOW_MISSION_WEB);
                NotifyJsWebPort();
                // Set before the cached popups are handled, marking that the full web load is
                // complete.
                isFullWebLoaded = true;
                await CacheHandlePopupShow();
                // Quick input gets the code templates, the same theme setting, the English-lock
                // flag and the default-use flag.
                _commonQuickInput?.InitOnRegister(_cppCodeCommonInfo.codeTemplates, PlayerPrefs.GetInt("CppNewTheme", 0) == 1, _cppCodeCommonInfo.lockEnglishInput, _cppCodeCommonInfo.UseQuickInputDefault);
                UpdateOJKeyboardInput();

                if (!_cppCodeCommonInfo.isTeacherMode)
                {
                    SetAssociateParam();
                }

                // In CC mode the CC entry handles the rest. Otherwise the commit button is enabled
                // by removing its gray state.
                if (_cppCodeCommonInfo.ptoSUseCCMode)
                {
                    OnCCEnter();
                }
                else
                {
                    _cppNewCodeCommonTerminal.SetCommitBtnGray(false);
                }

                Facade.SendNotification(EventNames.EVT_PYTHON_IDE_LOAD_SUCCESS);
                Facade.SendNotification(EventNames.EVT_IDE_LOAD_SUCCESS);
                if (!_cppCodeCommonInfo.isTeacherMode && _courseProxy.CurQuestion?.template is CodeQuestionTemplate codeQuestionTemplate)
                {
                    codeQuestionTemplate.LoadFinish = true;
                }
                // The project path and the workspace name are joined as plain strings.
                string currentProjectPath = ProjectPath + workspace;
                // Hash of the workspace directory at load time, a baseline for later change
                // checks.
                _workspaceHash = FileSystemOperationUtils.GetDirectoryHashString(currentProjectPath);
                _ideBrowser?.SetVisible(true);
                SetBrowserShowAlpha(true);
                SetIdeLocalInput();
                // Polls CheckIdeIsReady for up to 180 seconds at one-second steps; the ready
                // notification, the scene jump hook and OnIDEReady run only if it turns true in
                // that window. The returned bool is not awaited, so registration continues without
                // waiting.
                ConditionCheck(() => CheckIdeIsReady(),
                180, () =>
                {
                    VeryFacade.Instance.SendNotification(EventNames.CMD_IDE_READY);
                    if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate codeQuestion)
                    {
                        // Before jumping, the current examination is marked finished and end
                        // events are forced for both it and the current scene, so reporting closes
                        // out before the scene changes.
                        _courseProxy.LearningProxy.offlineClassData.JumpToSceneAction = (sId) =>
                        {
                            _courseProxy.CurQuestion.examination.IsFinish = true;
                            _courseProxy.Player.ForceReportEndEvent(_courseProxy.CurQuestion.examination);
                            var scene = _courseProxy.Player.Course.GetScene(_courseProxy.Player.CurrentSceneId);
                            _courseProxy.Player.ForceReportEndEvent(scene);

                            Jump2Scene(sId);
                        };
                        codeQuestion.OnQuestionViewAppear();
                    }

                    OnIDEReady();
                },
                "OnRegister-ConditionCheck-CheckIdeIsReady");
                // Set here, before the ready check above has passed, so it marks that the load
                // sequence finished rather than that the IDE reported ready.
                _isIdeRegisterReady = true;
            }
            catch (Exception e)
            {
                // Any failure in the load sequence lands here, including the timeout thrown when
                // grading data is not ready and the debug mode init failure.
                Debug.LogError("CppNewCodeViewControllermessage" + e.Message + e.StackTrace);
                SetBrowserShowAlpha(false);
                //退出课程
                if (_appProxy.Status != AppStatus.InIDE || e.Message == "IDE_LOAD_EXCEPTION")
                {
                    Facade.SendNotification(EventNames.IDE_QUIT_FROM_ERR);
                    Debug.LogError("onregister IDE退出 完成 -- 非IDE状态，不弹提示框");
                    return;
                }

                int result = await UIModule.MsgBox("提示", "加载数据出现错误，请重新进入课程", MsgBoxType.ConfirmOnly, "ideLoadErr", null);
                // Only a result of 0 sends the quit notification; any other answer leaves the IDE
                // as it is.
                if (result == 0)
                {
                    Facade.SendNotification(EventNames.IDE_QUIT_FROM_ERR);
                    Debug.LogError(" onregister IDE退出 完成 ");
                }
            }
        }

        /// <summary>
        /// Hooks the editor's body background as the browser's pointer area and turns on local
        /// input for it.
        /// </summary>
        private void SetIdeLocalInput()
        {
            var bodyBg = codeEditor.GetChild("body_bg");
            IdeBrowser?.InitGUIPointObject(bodyBg);
            IdeBrowser?.SwitchLocalInput(true, "body_bg");
        }

        /// <summary>
        /// On Android and iPhone the back button is locked with the menu; on other platforms only
        /// the menu is.
        /// </summary>
        public override List<GObject> GetLockViewClickObjects()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return new List<GObject> { _btnBack, _btnMenu };
            }
            return new List<GObject> { _btnMenu };
        }
        #region 条件检查运行

        /// <summary>
        /// 等待条件达成，跳出本函数
        /// </summary>
        /// <param name="condition">表达式方法 </param>
        /// <param name="time">设置多久没达成视为失败</param>
        /// <param name="callBack">成功CallBack</param>
        /// <param name="funcName">事件名字-用于debug打印检测</param>
        /// <returns>是否成功</returns>
        protected async FSTask<bool> ConditionCheck(Func<bool> condition, float time = 5f, Action callBack = null, string funcName = "")
        {
            //多少时长处理
            float startTime = Time.realtimeSinceStartup;
            // Elapsed time uses real time, so it is not slowed or paused by Time.timeScale. With
            // time 0 or less the condition is never checked and false is returned.
            float elapsed = 0f;
            // With time 180, a condition that becomes true at 2.5 s is seen at the check about 3 s
            // in, and the callback runs before true is returned.
            while (elapsed < time)
            {
                bool temp = condition.Invoke();
                if (temp)
                {
                    callBack?.Invoke();
                    return true;
                }
                // The one-second delay means the condition may be seen up to a second late, and
                // the last check can land slightly past the limit.
                await FSTask.Delay(1000);
                elapsed = Time.realtimeSinceStartup - startTime;
            }
            // Reached only when the time ran out; the callback is not called.
            return false;
        }
        #endregion

        #region 获取日志
        /// <summary>
        /// 错误反馈需要统计课程
        /// </summary>
        private void PrintCourseInfo()
        {
            // Builds "^key:value" segments for the pieces that exist. With only question id 42
            // available the text is "^QuestionID:42". With no course proxy nothing is stored or
            // logged.
            var result = string.Empty;
            if (_courseProxy!=null)
            {
                if (_courseProxy.LearningProxy!=null)
                {
                    if (_courseProxy.LearningProxy.ChapterData!=null)
                    {
                        result += "^课包:" + _courseProxy.LearningProxy.ChapterData.name;
                    }
                }

                if (_courseProxy!=null && _courseProxy.Player!=null)
                {
                    if (_courseProxy.Player.Course!=null)
                    {
                        if (_courseProxy.Player.Course.CurrentNode!=null)
                        {
                            result += "^关卡名称:"+_courseProxy.Player.Course.CurrentNode.nodeName;
                        }
                    }
                }
                if (_courseProxy!=null&&_courseProxy.CurQuestion!=null)
                {
                    result+="^QuestionID:"+_courseProxy.CurQuestion.id.ToString();
                }
                _cppCodeCommonInfo.cureentNodeInfo=result;
                IL2Log.LogOnline("IDENODE:"+ result,TAG);
            }
        }
        #endregion

        /// <summary>
        /// Shows an OK-only box with the message and quits the IDE when it is confirmed; outside
        /// the IDE status it quits without a box.
        /// </summary>
        private async void ExceptionForceExitClass(string exceptionMsg)
        {
            SetBrowserShowAlpha(false);
            if (_appProxy.Status != AppStatus.InIDE)
            {
                Facade.SendNotification("IDE_QUIT_FROM_ERR");
                Debug.LogError("onregister IDE退出 完成 -- 非IDE状态，不弹提示框");
                return;
            }
            var ret = await UIModule.MsgBox("提示",exceptionMsg,MsgBoxType.OnlyOk,"ideLoadErr");
            if (ret==0)
            {
                Facade.SendNotification("IDE_QUIT_FROM_ERR");
                Debug.LogError(" ExceptionForceExitClass IDE退出 完成 ");
                return;
            }
        }
        protected override async void OnIDEReady()
        {
            // The camera is requested when expression recognition or face input is needed; the
            // microphone is requested on its own flag.
            bool camera = this._cppCodeCommonInfo.needExpressionRecognition || this._cppCodeCommonInfo.needFaceInput;
            bool mic = this._cppCodeCommonInfo.needMicrophone;
            
            // The mobile browser stays hidden while authorization is awaited and is shown again
            // after it.
            SetMobileBrowserVisiable(false);
            await AIDogProxy.Instance.CheckAuthorization(camera, mic);
            SetMobileBrowserVisiable(true);
        }
    }
}
