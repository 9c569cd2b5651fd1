/*
 * Connects the embedded browser's JavaScript editor to the Unity-side Python IDE controller.
 * InitBrowserEx registers window.* functions that the page calls with a JSON array of positional
 * arguments. Each handler parses args.AsJSON with LitJson and routes the values to the console,
 * input waiting, stage variables, hardware commands, error reporting or end-of-run handling.
 * Replies go back through EvaluateJavaScript, with every value escaped by ToJsStringLiteral. An
 * error goes through CombineErrorToTerminalAndErrorBox, which commits a failed answer and then
 * calls StopRun, while a normal finish goes through ExcutePythonFinish, which commits and then
 * calls SetStopState; flags such as isIdeFocus, isWaitingInput, _isRunning, _jsFileStatus and
 * isRunCodeFinishErr are shared between these paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Newtonsoft.Json;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ScratchIDE.Proxy;
using ZenFulcrum.EmbeddedBrowser;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using System.Text.RegularExpressions;
using Hetu.IDE;
using System.Linq;
using System.IO;
using LitJson;
using static Dravilix.Morton3D.Player.EventBuilder;
using Scripts.Application;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// 初始化浏览器
        /// </summary>
        /// <param name="browser"></param>
        public void InitBrowserEx(EmbeddedBrowser browser)
        {
            browser.RegisterFunction("window.SetInput", delegate (JSONNode args)
            {
            });

            // Marks the editor as focused, notifies listeners and the quick-input panel, and then,
            // only for a PC browser with a live native instance, sends a LeftShift release into
            // the page.
            browser.RegisterFunction("window.EditorFocus", delegate (JSONNode args)
            {
                isIdeFocus = true;
                Facade.SendNotification("EVT_PYTHON_IDE_FOCUS");
                _pythonQuickInput?.OnEditorFocus();

                if (browser is PCEmbeddedBrowser PcBrowser && PcBrowser.NativeBrowser != null)
                {
                    PcBrowser.NativeBrowser.PressKey(KeyCode.LeftShift, KeyAction.Release);
                }
            });

            browser.RegisterFunction("window.OnEditorBlur", delegate (JSONNode args)
            {
                // The notification is sent before isIdeFocus is cleared, so a listener that runs
                // during dispatch still reads the flag as true.
                Facade.SendNotificationImmediately("EVT_PYTHON_IDE_NO_FOCUS");
                isIdeFocus = false;
            });

            browser.RegisterFunction("window.SetGutterWidth",delegate (JSONNode args)
            {
                // Arguments from JS arrive as a JSON array and jd[0] is the first one; for
                // example, SetGutterWidth(42) gives AsJSON "[42]", so width is the string "42".
                string jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                string width = jd[0].ToString();
                Facade.SendNotification("EVT_PYTHON_GUTTER_WIDTH", width);
            });
            browser.RegisterFunction("window.OnWebError", delegate (JSONNode args)
            {
                string jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                string e = jd[0].ToString();
                HandleJsWebErrorLog(e);
            });
            
            // The value is sent back by calling ScratchRunEnd in the page. A null result (no
            // StageView or no such variable) becomes an empty JS string, so the page always
            // receives a string, and logging is turned off for this call.
            browser.RegisterFunction("window.GetVariable", delegate (JSONNode args)
            {
                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                var func = "ScratchRunEnd";
                String key = jd[0].ToString();

                string result = StageView?.GetVariableValue(key);

                browser?.EvaluateJavaScript($"{func}({ToJsStringLiteral(result)})", data => { }, false);
            });

            browser.RegisterFunction("window.SetVariable", delegate (JSONNode args)
            {

                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                // The key is element 0 and the value is element 1; both go through ToString, so a
                // numeric value arrives on the stage as text.
                String key = jd[0].ToString();
                String value = jd[1].ToString();

                StageView?.SetVariableValue(key, value);
            });

            browser.RegisterFunction("window.RunProject", delegate (JSONNode args)
            {
                StageView?.Run();
            });

            browser.RegisterFunction("window.ClearConsole", delegate (JSONNode args)
            {
                // While a virtual-run callback session is active, console clearing is suppressed;
                // the same guard in WaitInput, SetOutput and ExcuteFinish keeps that run's I/O and
                // finish handling away from the IDE terminal.
                if (IsVirtualRunCallbackSessionActive)
                {
                    return;
                }

                ClearConsole();
            });
            
            browser.RegisterFunction("window.WaitInput", delegate (JSONNode args)
            {
                if (IsVirtualRunCallbackSessionActive)
                {
                    return;
                }

                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                String message = jd[0].ToString();
                // A prompt is printed only if it is non-empty, and isWaitingInput is set before
                // WaitInput so that code reached from WaitInput already sees the waiting state.
                if (!string.IsNullOrEmpty(message)) {
                    PrintToTerminal(message, false);
                }
                isWaitingInput = true;
                WaitInput();
            });

            browser.RegisterFunction("window.SetOutput", delegate (JSONNode args)
            {
                if (IsVirtualRunCallbackSessionActive)
                {
                    return;
                }

                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                String message = jd[0].ToString();
                // Output lines that begin with the ::edu_result marker go to OnResult as result
                // data and are never printed.
                if (message.StartsWith("::edu_result")) {
                    OnResult(message);
                } else {
                    PrintToTerminal(message, false);
                }
            });

            browser.RegisterFunction("window.SetError", delegate (JSONNode args)
            {
                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                // SetError has no session guard. The prefixed message is first offered to
                // TryRouteVirtualRunError, and only an unrouted error is shown and ends the run,
                // with isSysError true, so the committed step is "compile".
                string error = "报错信息：" + CheckSystemError(jd[0].ToString(), false);
                bool routed = TryRouteVirtualRunError(error);
                if (!routed)
                {
                    CombineErrorToTerminalAndErrorBox(error,true,true);
                    CloseWindowsScratchAndVirtualKeyboard();
                }
            });

            browser.RegisterFunction("window.ExcuteFinish", delegate (JSONNode args)
            {
                // In a virtual session the finish is only reported to the course host; the IDE's
                // own stop and commit logic is skipped.
                if (IsVirtualRunCallbackSessionActive)
                {
                    HardwarePlugin.PriviLio.Common.PriviLioCourseHost.NotifyVirtualRunFinished();
                    return;
                }

                // _isExecuteFinish is set to true here, but SetStopState, reached through
                // ExcutePythonFinish, resets it to false before this handler returns.
                _isExecuteFinish = true;
                ExcutePythonFinish();
                CloseWindowsScratchAndVirtualKeyboard();
            });

            browser.RegisterFunction("window.ListDir", delegate (JSONNode args)
            {
                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                String path = jd[0].ToString();
                ListDir(path);
            });

            browser.RegisterFunction("window.UpdateSnapshot", delegate (JSONNode args)
            {
                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                String snapshotData = jd[0].ToString();
                UnityEngine.Debug.Log("UpdateSnapshot+-------- - " + snapshotData);
                SetWebH5Snapshot(snapshotData);
            });

            browser.RegisterFunction("window.OpenH5", delegate (JSONNode args)
            {
                ResizeWebH5();
            });

            browser.RegisterFunction("window.SendHardwareCmd", delegate (JSONNode args)
            {
                // Outside MicroPython mode the page is answered at once with
                // SendHardwareCmdEnd("error"), and nothing reaches the hardware.
                if(!Singleton<HardwareManager>.Instance.IsMicropython)
                {
                    string func = "SendHardwareCmdEnd";
                    browser?.EvaluateJavaScript($"{func}(\"error\")", data => { }, true);
                    return;
                }
                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                String cmd = jd[0].ToString();

                Singleton<HardwareManager>.Instance.PushRealTimeCommand(cmd, null, result => {

                    var func = "SendHardwareCmdEnd";
                    // The reply joins the command and its result with "-+-"; for example, cmd
                    // "print(1)" with result "1" gives the string "print(1)-+-1".
                    browser?.EvaluateJavaScript($"{func}({ToJsStringLiteral($"{cmd}-+-{result}")})", data => { }, true);
                });
            });

            browser.RegisterFunction("window.WriteHardwareRegister", delegate (JSONNode args)
            {
                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                // Element 0 is a single number and element 1 is an array of numbers. Each value is
                // cast through int to byte without a range check, so 300 wraps to 44.
                var outputData = jd[1];
                byte[] data = new byte[outputData.Count];
                for (int i = 0; i < outputData.Count; i++)
                {
                    data[i] = (byte)(int)outputData[i];
                }
                Singleton<HardwareManager>.Instance.WriteHardwareRegister((byte)(int)jd[0], data);
            });

            browser.RegisterFunction("window.WriteHardwareRegisterV2", delegate (JSONNode args)
            {
                String jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
            });

            browser.RegisterFunction("window.JSFileStatus",async delegate (JSONNode args)
                {
                    string jsonValue = args.AsJSON;
                    JsonData jd = JsonMapper.ToObject(jsonValue);
                    string r = jd[0].ToString();
                    Debug.Log("window.JSFileStatus=" + r);
                    // Any status string that contains "1" counts as success; otherwise the event
                    // is tracked and the grammar rules are fetched from grammarJudgementUrl.
                    if (r.Contains("1"))
                    {
                        _jsFileStatus = true;
                    } else
                    {
                        Debug.LogError("Python浏览器解析正则失败->进行后端解析");

                        WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("js_Regex_Error", _pythonComminInfo.grammarJudgementUrl));
                        string jsonResult = await _pythonComminInfo.GetJsRegexFromWebJson(_pythonComminInfo.grammarJudgementUrl);
                        if(!string.IsNullOrEmpty(jsonResult))
                        {
                            // An empty fetch result leaves the existing grammarJsonContent
                            // unchanged.
                            _pythonComminInfo.grammarJsonContent = jsonResult;
                        }
                        // _jsFileStatus becomes true in both branches, but on failure only after
                        // the await, so code that waits on the flag also waits for the fetch.
                        _jsFileStatus = true;
                    }
                });

            browser.RegisterFunction("window.VerifyValue", delegate (JSONNode args)
            {
                string jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                // The latest value reported by JS is stored in _jsValueContent for other parts of
                // the controller to read.
                _jsValueContent = jd[0].ToString();
            });

            browser.RegisterFunction("window.UpdateEditorCursorPos", delegate (JSONNode args)
            {
                string jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                UpdateEditorCursorPos(jd[0].ToString());
            });

            browser?.RegisterFunction("window.GetUserInfoFromJS", delegate (JSONNode args)
            {
                string jsonValue = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonValue);
                GetUserInfoFromJS(jd);
            });

            browser.RegisterFunction(PriviLioJsToUnityFunction, delegate (JSONNode args)
            {
                try
                {
                    // Null args become an empty JSON string, and the try/catch logs any parse or
                    // forwarding failure so it does not escape the browser callback.
                    var message = ExtractFirstJsArg(args?.AsJSON ?? string.Empty);
                    ForwardPriviLioJsMsg(message);
                }
                catch (Exception ex)
                {
                    Debug.LogError("[PythonMortonSoftViewController] PriviLio JS->Unity handler error: " + ex);
                }
            });

            // InitBrowserAI registers its functions after all of the above on the same browser.
            InitBrowserAI(browser);
        }

        /// <summary>
        /// Takes "x,y" as fractions of the webview size, converts them to local coordinates
        /// measured from its centre, and sets the IME composition cursor at the global position.
        /// For example, a width of 800 and x = 0.25 gives 200 - 400 = -200. Any input that does not
        /// split into exactly two parts is ignored.
        /// </summary>
        private void UpdateEditorCursorPos(string pos)
        {
                string[] arr = pos.Split(',');
                if (arr.Length == 2)
                {
                    float x = float.Parse(arr[0]), y=float.Parse(arr[1]);
                    var pp = _ideWebviewCom.LocalToGlobal(new Vector2((x * _ideWebviewCom.width) - _ideWebviewCom.width / 2, (y * _ideWebviewCom.height) - _ideWebviewCom.height / 2));
                UnityEngine.Input.compositionCursorPos = pp;
                }
        }

        /// <summary>
        /// Sends the same ScratchRunEnd reply as the GetVariable handler, but always through
        /// _ideBrowser and with logging turned on.
        /// </summary>
        private void ReturnScratchVariable(string key)
        {
            string result = StageView?.GetVariableValue(key);
            var func = "ScratchRunEnd";
            _ideBrowser?.EvaluateJavaScript($"{func}({ToJsStringLiteral(result)})", data => { }, true);
        }

        /// <summary>
        /// JsonConvert.ToString returns a double-quoted, escaped JSON string, which is also a valid
        /// JS string literal; for example, He said "hi" becomes "He said \"hi\"", and null becomes
        /// "".
        /// </summary>
        private static string ToJsStringLiteral(string value)
        {
            return JsonConvert.ToString(value ?? string.Empty);
        }

        /// <summary>
        /// Builds the text for an OJ error: the message is prefixed, the File "..." , part is
        /// removed, and the output of the post-run regex check on the current code is appended. The
        /// result reaches the caller only through callback, from inside GetCodes.
        /// </summary>
        private void GetRegInfoForOjError(string errorMsg, Action<string> callback)
        {
            string info = string.Empty;
            bool isError = false;
            if (!string.IsNullOrEmpty(errorMsg))
            {
                isError = true;
                errorMsg = "报错信息：" + CheckSystemError(errorMsg,true);
            }

			string matchError1 = @"File\s*"".*""\s*,";
			errorMsg = Regex.Replace(errorMsg, matchError1, "");

            GetCodes(code =>
            {
                string info1 = _pythonComminInfo.CheckRegAfterPlay(code, isError);
                if (!string.IsNullOrEmpty(info1))
                {
                    info1 = info1.CheckOutStr(false);
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        info1 = errorMsg + "\n" + info1;
                    }
                    info = info1;
                }
                else
                {
                    info = errorMsg;
                }
				info = info.CheckOutStr(false);
				callback.Invoke(info);
            });
        }

        /// <summary>
        /// Records the error as the answer and ends the run. The step label is "compile" for system
        /// errors, otherwise "result" when isCheckAfter is true and "regex" when it is false. The
        /// answer is committed and tracked before StopRun(false), and the terminal and error box
        /// are filled afterwards.
        /// </summary>
        private void CombineErrorToTerminalAndErrorBox(string errorMsg, bool isCheckAfter=true,bool isSysError=false)
        {
            UnityEngine.Debug.Log($"[46013][ERROR_MSG] 输出运行错误信息: {errorMsg} \n是否系统错误：[{isSysError}] 当前缓存Builder数量：[{_answerParamBuilders.Count}]");

            AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder();
            int isRight = GetIsRightStatus(false);
            asb.SetIsRight(isRight);
            JsonData jd = new JsonData();
            jd["step"] = isSysError ? "compile" : (isCheckAfter ? "result":"regex");
            jd["detail"] = errorMsg;
            asb.SetErrorInfo(jd.ToJson());
            asb.SetRunErrorType(isCheckAfter ? RunCodeErrorType.notErrorCpp : RunCodeErrorType.notErrorReg);

			RunCodeErrorTips(errorMsg);
			TryCommitCurrentQuestionAnswer(asb);

			if (!_pythonComminInfo.isFreeCreation)
            {
                // A draft URL stands in when no OSS URL has been recorded. isRunCodeFinishErr
                // makes the delayed success tracking in ExcutePythonFinish skip this run, and the
                // duration is whole seconds, so 12.7 becomes 12.
                if (string.IsNullOrEmpty(OssHelper.LastOssURL)) OssHelper.LastOssURL = _pythonComminInfo.draftUrl;
                isRunCodeFinishErr = true;
                _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, errorMsg, false, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - LastRunStartTime), string.IsNullOrWhiteSpace(_pythonComminInfo.controlBoardType) ? "none" : _pythonComminInfo.controlBoardType,
                   Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.IDE_HARDWARE_STATUS_RUNNING);
            }
            else
            {
                FreeCreationProxy _freeCreationProxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                UniversalEventTrack.TrackPythonSoftFreeCreationRunFinish(_freeCreationProxy.CurCreationModel, errorMsg);
            }
            // isClick is false, so StopRun does not also commit a "manual stop" answer over the
            // error just committed.
            StopRun(false);

            // The first piece is always the raw error. When the post-run check finds more, a
            // second piece is added, typed TransferError for system errors and softwareRegError
            // otherwise.
            List<CodeCommonPiece> contentPiece = new List<CodeCommonPiece>();
            CodeCommonPiece codePiece = new CodeCommonPiece();
            codePiece.type = "softwareRegError";
            codePiece.content = errorMsg;
            contentPiece.Add(codePiece);
            if (isCheckAfter)
            {
                // In this branch the error is printed and shown only inside the GetCodes callback,
                // after StopRun has already run.
                GetCodes(code=> {

                    PrintToTerminal(errorMsg, true);
                string info = _pythonComminInfo.CheckRegAfterPlay(code, isSysError);

                if (!string.IsNullOrEmpty(info))
                {
                    var codePiece1 = new CodeCommonPiece();
                    if (isSysError)
                    {
                        codePiece1.type = "TransferError";
                    }
                    else
                    {
                        codePiece1.type = "softwareRegError";
                    }
                    codePiece1.content = info;
                    contentPiece.Add(codePiece1);

                    info = info.CheckOutStr(false);
                    PrintToTerminal(info, true);
                    info = errorMsg + "\n" + info;
                    ShowErrorMsg(info, contentPiece);
                   
                }
                else
                {
                    ShowErrorMsg(errorMsg, contentPiece);
                }
                });
            }
            else
            {
                PrintToTerminal(errorMsg, true);
                ShowErrorMsg(errorMsg, contentPiece);
            }

            // WrongTimes counts every error that reaches this method, but only for questions whose
            // template is a CodeQuestionTemplate.
            var CodeQuestionTemplate = _courseProxy.CurQuestion?.template as CodeQuestionTemplate;
            if (CodeQuestionTemplate != null)
            {
                CodeQuestionTemplate.WrongTimes++;
            }
        }

        /// <summary>
        /// Caches data under PythonCachePath using the last segment of the URL path; a path ending
        /// in /a/b/lib.js gives lib.js, so two URLs with the same file name share one entry. An
        /// existing file is rewritten only when overriderCache is true, and any exception is logged
        /// and swallowed.
        /// </summary>
        private void WriteFileCacheToDisk(string url, byte[] data, bool overriderCache = false)
        {
            if (string.IsNullOrEmpty(url)) return;
            try
            {
                Uri uri = new Uri(url);
                string fileName = Path.GetFileName(uri.LocalPath);
                string toPath = PythonCachePath + fileName;
                if (!Directory.Exists(PythonCachePath)) Directory.CreateDirectory(PythonCachePath);
                if (!File.Exists(toPath))
                {
                    UnityEngine.Debug.Log("缓存文件到" + toPath);
                    File.WriteAllBytes(toPath, data);
                }
                else if (overriderCache)
                {
                    UnityEngine.Debug.Log("覆盖缓存" + toPath);
                    File.WriteAllBytes(toPath, data);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("WriteFileCacheToDisk exception: " + e);
            }
        }

        private byte[] CheckLocalFIle(string url)
        {
            // This uses the same naming rule as WriteFileCacheToDisk and returns the cached bytes,
            // or null when no such file exists. url must be an absolute URI, because new Uri
            // throws otherwise and there is no catch here.
            Uri uri = new Uri(url);
            string fileName = Path.GetFileName(uri.LocalPath);
            string toPath = PythonCachePath + fileName;
            if (File.Exists(toPath)) {
                UnityEngine.Debug.Log("当前文件已缓存：" + toPath + "   直接读取");
                byte[] bytes = File.ReadAllBytes(toPath);
                return bytes;
            }
            else
            {
                return null;
            }
        }

        public async FSTask ParseJSDataByServer()
        {
            byte[] fileDataJs = await GetDataFromServer("file:///" + PythonMortonSoftManager.o.GetPythonJsPath());
            InitProjectData(null);
        }

        public void CallJsCode(string funcName, string value = "", bool enableLog = true)
        {
            // The same call, with the value escaped, goes to every browser that exists; for
            // example, ("SetListDirResult", "a.py_+=b.txt") runs SetListDirResult("a.py_+=b.txt").
            string arg = ToJsStringLiteral(value);
            _ideBrowser?.EvaluateJavaScript($"{funcName}({arg})", data => { }, enableLog);
            _turtleBrowser?.EvaluateJavaScript($"{funcName}({arg})", data => { }, enableLog);
            _webH5Browser?.EvaluateJavaScript($"{funcName}({arg})", data => { }, enableLog);
        }

        public void CallJsCode2Value(string funcName, string value1, string value2)
        {
            string arg1 = ToJsStringLiteral(value1);
            string arg2 = ToJsStringLiteral(value2);
            // Only the IDE browser's completion logs the two values; the other browsers get empty
            // callbacks.
            _ideBrowser?.EvaluateJavaScript($"{funcName}({arg1}, {arg2})", data => {
                Debug.Log($"{funcName}-----{value1},{value2}");
            }, true);
            _turtleBrowser?.EvaluateJavaScript($"{funcName}({arg1}, {arg2})", data => { }, true);
            _webH5Browser?.EvaluateJavaScript($"{funcName}({arg1}, {arg2})", data => { }, true);
        }

        public void CallIDEJsWithCallBack(string funcName, string value, Action<string> callback)
        {
            Debug.Log($"CallIDEJsWithCallBack:{funcName}----- {value}");
            // When there is no IDE browser, this returns without ever calling callback, so callers
            // must not depend on it firing. The try catches only exceptions thrown synchronously
            // by EvaluateJavaScript.
            if (_ideBrowser==null) return;
            try
            {
                _ideBrowser?.EvaluateJavaScript($"{funcName}({ToJsStringLiteral(value)})", data => { callback.Invoke(data); }, true);
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("CallIDEJsWithCallBack exception {0}", ex.ToString());
            }
        }

        private void ClearConsole()
        {
            if (onClearConsole != null)
            {
                onClearConsole.Invoke();
            }
        }

        private void ExcutePythonFinish()
        {
            // This overload can return null, and in that case no answer is committed for the run.
            AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(false);
            if (asb != null)
            {
                // -1 means no verdict has been recorded yet, so the run is treated as stopped: OJ
                // mode gives 3, otherwise 1 when no web error was seen and 0 when one was.
                if (-1 == asb.IsRight)
                {
                    JsonData jd = new JsonData();
                    jd["step"] = "stop";
                    jd["detail"] = string.IsNullOrEmpty(_lastWebError)? "自动停止运行" : _lastWebError;
                    // Python编程板OJ模式下，自动（手动）停止运行的判对逻辑
                    asb.SetIsRight(_pythonComminInfo.ideType == PythonSoftIdeType.OJ ? 3 : string.IsNullOrEmpty(_lastWebError) ? 1 : 0);
                    asb.SetErrorInfo(jd.ToJson());
                    asb.SetRunErrorType(RunCodeErrorType.notErrorReg);
                }
                // When the project has extend JSON, the commit waits until the editable data has
                // been gathered and attached with its MD5.
                if (!string.IsNullOrEmpty(_pythonComminInfo.projectExtendJson))
                {
                    GetEditableData((editableData) =>
                    {
                        asb.SetEditableData(editableData, _pythonComminInfo.projectExtendJsonMD5);
                        TryCommitCurrentQuestionAnswer(asb);
                    });
                }
                else TryCommitCurrentQuestionAnswer(asb);
            }
            if (_pythonComminInfo.isFreeCreation)
            {
                FreeCreationProxy _freeCreationProxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                UniversalEventTrack.TrackPythonSoftFreeCreationRunFinish(_freeCreationProxy.CurCreationModel, "");
            }

            // Course run-finish tracking is delayed by 2 seconds and skipped when an error path
            // has set isRunCodeFinishErr.
            var ginter = GTween.DelayedCall(2f);
            ginter.OnComplete(() => {
                if (!_pythonComminInfo.isFreeCreation)
                {
                    if (string.IsNullOrEmpty(OssHelper.LastOssURL)) OssHelper.LastOssURL = _pythonComminInfo.draftUrl;
                    if (!isRunCodeFinishErr)
                    {
                        _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, "", true, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - LastRunStartTime), string.IsNullOrWhiteSpace(_pythonComminInfo.controlBoardType) ? "none" : _pythonComminInfo.controlBoardType,
                           Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.IDE_HARDWARE_STATUS_RUNNING);
                    }
                }
            });
           
            // SetStopState runs before StopExcutePython, and the waiting-input flag is cleared
            // last.
            SetStopState();
            StopExcutePython(false);
            isWaitingInput = false;
        }

        /// <summary>
        /// Clears the scratch variables, stops both the Python and Scratch execution, and resets
        /// the run and input flags. Only a click commits the answer, with IsRight 2 and the "manual
        /// stop" detail (or the last web error) as a stop.
        /// </summary>
        public override void StopRun(bool isClick)
        {
            scratchVariables.Clear();
            SetStopState();
            StopExcutePython();
            StopExcuteScratch();
            isWaitingInput = false;
            _isRunningUIState = false;

            CloseWindowsScratchAndVirtualKeyboard();

            if (isClick)
            {
                AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(false);
                if (asb != null)
                {
                    asb.SetIsRight(2);
                    JsonData jd = new JsonData();
                    jd["step"] = "stop";
                    jd["detail"] = string.IsNullOrEmpty(_lastWebError)? "手动停止运行" : _lastWebError;
                    asb.SetErrorInfo(jd.ToJson());
                    asb.SetRunErrorType(RunCodeErrorType.None);
                    TryCommitCurrentQuestionAnswer(asb);
                }
            }

            ShowDog(false);
            StopRunAvatar();
        }

        private void SetStopState()
        {
            // fromRunning is captured before _isRunning is reset, so the asynchronous ExitRealTime
            // callback still knows a run was active. _runTimes counts only real running-to-stopped
            // transitions, so calling this again does not count twice.
            bool fromRunning = _isRunning;
            if (_isRunning) _runTimes++;
            // TurtleGraphics服务含实物功能时按硬件模式显示运行按钮状态
            gRunState.SetSelectedIndex(this.CodeCommonInfo.hardwareMode == 2 ? 2 : 1);
            _pythonQuickInput.SetRunState(1, _hardwareController.selectedIndex == 2);
            _isRunningUIState = false;
            _isRunning = false;
            _isExecuteFinish = false;
            ShowDog(false);

            Facade.SendNotificationImmediately("EVT_PYTHON_SOFT_STOP_RUN");
            // 通知输入法关闭数字键盘
            Facade.SendNotification("EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD", false);
            if (_pythonComminInfo.hardwareMode == 1)
            {
                // Only hardware mode 1 leaves realtime mode. The callback does nothing once the
                // controller is disposed, and it reports a stop only when a run was actually
                // active.
                Singleton<HardwareManager>.Instance.ExitRealTime(true, false, true, () =>
                {
                    if (_disposed)
                    {
                        return;
                    }
                    if (fromRunning)
                    {
                        _courseProxy?.LearningProxy?.ReportHardwareInfo("stopRun", "pythonRealtime", Singleton<HardwareManager>.Instance.GetBoardShowName(_pythonComminInfo.controlBoardType));
                    }
                });
            }
        }

        private void ListDir(string dir = "")
        {
            // Works only for Skulpt IDEs. The listed folder is ProjectPath + workspace, with "/" +
            // dir added when dir is not empty.
            if (_pythonComminInfo.ideType != PythonSoftIdeType.Skulpt) return;
            string path = ProjectPath + workspace;
            if (!string.IsNullOrEmpty(dir)) path = path + "/" + dir;

            List<string> res = PythonSoftUtil.ListDir(path);

            string fileList = string.Empty;
            // Entries are joined with "_+="; for example, ["a.py", "b.txt"] gives "a.py_+=b.txt",
            // and an empty folder sends an empty string.
            foreach (string e in res)
            {
                if (!string.IsNullOrEmpty(fileList)) fileList = fileList + "_+=" + e;
                else fileList = e;
            }
            CallJsCode("SetListDirResult", fileList);
        }

        /// <summary>
        /// Null becomes an empty string, and Chinese symbols are replaced except in free creation.
        /// OJ and free-creation code is returned as it is; other code is re-indented and placed
        /// between frontCode plus studentCodeRetract and endCode.
        /// </summary>
        public string BuildFullCodeForVirtual(string studentCode)
        {
            studentCode = string.IsNullOrEmpty(studentCode) ? "" : studentCode;
            if (!_pythonComminInfo.isFreeCreation)
            {
                studentCode = PythonSoftUtil.ReplaceChineseSymbol(studentCode);
            }
            if (_pythonComminInfo.ideType == PythonSoftIdeType.OJ || _pythonComminInfo.isFreeCreation)
            {
                return studentCode;
            }

            return frontCode + studentCodeRetract + RebuidRetractCode(studentCode) + endCode;
        }

        /// <summary>
        /// Applies the same normalization as BuildFullCodeForVirtual, without the wrapping, and
        /// returns the result of the pre-run regex check.
        /// </summary>
        public string CheckRegBeforeVirtualRun(string studentCode)
        {
            var studentCodeWithRetract = string.IsNullOrEmpty(studentCode) ? "" : studentCode;
            if (!_pythonComminInfo.isFreeCreation)
            {
                studentCodeWithRetract = PythonSoftUtil.ReplaceChineseSymbol(studentCodeWithRetract);
            }
            return _pythonComminInfo.CheckRegBeforePlay(studentCodeWithRetract);
        }

        public void ShowVirtualRunRegErrorBox(string errorMsg)
        {
            // Shows the normal Python error popup, with the message passed through CheckOutStr and
            // tagged with the homework, teacher and prepython flags.
            var errorInfo = new PythonErrorInfo();
            errorInfo.errorInfo = errorMsg.CheckOutStr(false);
            errorInfo.errorType = PythonErrorType.NormalError;
            errorInfo.isHomework = _isHomework;
            errorInfo.isTeacherMode = _pythonComminInfo.isTeacherMode;
            errorInfo.isPrepython = _pythonComminInfo.isPrepython;
            VeryFacade.Instance.ShowWindowAsync("PopupSoftPythonMsgBox.PythonIDE", new object[] { errorInfo }, false);
        }

        public bool IsVirtualRunCompleteEnabled
        {
            get
            {
                // True only when btn_finish exists as a button and is touchable; any missing link
                // in the chain gives false.
                var btnFinish = (Window as Window)?.contentPane?.GetChild("btn_finish")?.asButton;
                return btnFinish != null && btnFinish.touchable;
            }
        }
    }
}
