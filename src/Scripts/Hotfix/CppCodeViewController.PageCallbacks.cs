/*
 * Handles the calls that the embedded browser page hosting the C++ editor makes into the
 * controller, and also prepares the stage player and reads the editor text as bytes. Most handlers
 * parse the page's argument array with LitJson, read its elements by position, and pass them to
 * controller methods, facade notifications or the stage view. Shared flags link the handlers:
 * isIdeFocus and isOJInput follow editor focus, isOJCompileIng keeps error handling from running
 * twice and holds back OnExcuteFinish, and scratchIdeIsReady is false while the stage loads. The
 * run-end paths lead into ExcutePythonFinish, and the pass paths then save and commit the answer
 * as right.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FairyGUI;

using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine.UI;
using VeryFS.Utilities.Async;
using DG.Tweening;
using VeryFS.Creation.Common;

using ScratchIDE;
using VeryFS;
using VeryFS.Creation;
using VeryFS.Utilities;
using ScratchIDE.Proxy;
using Scripts.Application;
using LitJson;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Returns the editor text as UTF-8 bytes. The page is queried only when a file is open or
        /// the IDE type is not Skulpt; otherwise, or when the page returns null or an empty string,
        /// the result is a zero-length array.
        /// </summary>
        async FSTask<byte[]> GetEditorContentBytesAsync()
        {
            string content = "";
            if (!string.IsNullOrEmpty(curOpenFileName) || _cppCodeCommonInfo.ideType != PythonSoftIdeType.Skulpt)
            {
                string editorString = await GetEditorString();
                if (!string.IsNullOrEmpty(editorString))
                {
                    content = editorString;
                }
            }
            return Encoding.UTF8.GetBytes(content);
        }

        /// <summary>
        /// Clears scratchIdeIsReady first so readers see the stage as not ready during loading, and
        /// sets it again only after WaitForInitialized completes. When unloadLast is true, the old
        /// player is disposed and a new one is built. Sizing runs only when a player is created, so
        /// a reused player keeps its earlier layout.
        /// </summary>
        async FSTask InitStageViewAsync(string sb3Url, bool unloadLast)
        {
            scratchIdeIsReady = false;
            if (unloadLast)
            {
                StageView?.Dispose();
                StageView = null;
            }
            if (this.StageView == null)
            {
                this.StageView = new StageViewIDEPlayer(true);
                this.StageView.AttachTo(this.gContentCom);
                gContentCom.sortingOrder = 100;
                float stageWidth = stageAndTernimal.width;
                // A 4:3 stage: for a width of 400, stageHeight is 400 / 1.33 ≈ 300.75, so the
                // outer view becomes about 370.75 and the content component 300.75.
                float stageHeight = stageWidth / 1.33f;
                _stageView.height = stageHeight + 70;
                gContentCom.height = stageHeight;
                StageView.Width = gContentCom.width;
                StageView.Height = gContentCom.height;
            }

            gContentCom.visible = true;
            // The proxy hookups and the TTS cache clear run on every call, even when an existing
            // player is reused.
            IDEProxy.AiDog = AIDogProxy.Instance;
            AIDogProxy.Instance.ClearTtsCache();
            StageView.Init(new IDEPlayerInitContext
            {
                url = sb3Url
            });
            await StageView.WaitForInitialized();
            scratchIdeIsReady = true;
            // The player asks this predicate whether the on-screen keyboard is up; it returns
            // false when there is no quick-input component.
            IDEProxy.IsKeyBoardShown = () => _commonQuickInput?.IsShown ?? false;
        }

        /// <summary>
        /// Focus event from the page. If isOJInput was set, the webview is asked for focus again;
        /// the flag is then cleared, so each setting triggers at most one refocus.
        /// </summary>
        private void OnIdeFocus(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            this.isIdeFocus = true;
            this.Facade.SendNotification("EVT_PYTHON_IDE_FOCUS", null, null);
            this._commonQuickInput?.OnEditorFocus();
            if (this.isOJInput)
            {
                this._ideWebviewCom.RequestFocus();
            }
            this.isOJInput = false;
        }

        /// <summary>
        /// Sends the no-focus notification immediately, then, only on the PC browser with a native
        /// instance, sends a Left Shift release so no Shift press stays held in the page after
        /// focus leaves.
        /// </summary>
        private void OnIdeNoFocus(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            this.Facade.SendNotificationImmediately("EVT_PYTHON_IDE_NO_FOCUS", null, null);
            this.isIdeFocus = false;
            PCEmbeddedBrowser pcBrowser = this.IdeBrowser as PCEmbeddedBrowser;
            if (pcBrowser != null && pcBrowser.NativeBrowser != null)
                pcBrowser.NativeBrowser.PressKey(KeyCode.LeftShift, KeyAction.Release);
        }

        private void OnJsWebErrorLog(JSONNode args)
        {
            // The page passes the log text as the first element of its argument array.
            this.HandleJsWebErrorLog(LitJson.JsonMapper.ToObject(args.AsJSON)[0].ToString());
        }

        /// <summary>
        /// Returns a stage variable's value to the page by calling ScratchRunEnd with the value as
        /// a JavaScript string literal. A missing stage or an empty value sends "".
        /// </summary>
        private void OnScratchRunEnd(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string funcName = "ScratchRunEnd";
            string varName = jsonData[0].ToString();
            string value = this.StageView?.GetVariableValue(varName);
            value = string.IsNullOrEmpty(value) ? "" : value;
            // Backslashes are escaped first; doing it later would double the backslashes added for
            // quotes. For example a"b becomes a\"b, and a line break becomes the two characters
            // \n.
            string escaped = value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
            this.IdeBrowser?.EvaluateJavaScript(funcName + "(\"" + escaped + "\")", (Action<string>)(data => { }), false);
        }

        private void OnSetScratchVariable(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            // Both elements are cast with LitJson's explicit string conversion, so the page must
            // send JSON strings; a number or other type makes the cast throw.
            string name = (string)jsonData[0];
            string value = (string)jsonData[1];
            this.StageView?.SetVariableValue(name, value);
        }

        private void OnRunProject(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            global::IL2Log.LogOnline("window.RunProject", (string)null);
            // The stage runs first, then OnStageRun updates the controller's run state.
            this.StageView?.Run();
            this.OnStageRun();
        }

        private void OnClearConsole(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            global::IL2Log.LogOnline("window.ClearConsole", (string)null);
            this.ClearConsole();
        }

        /// <summary>
        /// Resetting the output clears the console just as OnClearConsole does.
        /// </summary>
        private void OnResetOutput(JSONNode args)
        {
            global::IL2Log.LogOnline("window.ResetOutput", (string)null);
            this.ClearConsole();
        }

        private void OnWaitInput(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            global::IL2Log.LogOnline("window.WaitInput", TAG);
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string prompt = jsonData[0].ToString();

            // The waiting flag is set before WaitInput so that it is already true when the input
            // UI starts.
            isWaitingInput = true;
            WaitInput();
        }

        private void OnSetOutput(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            global::IL2Log.LogOnline("window.SetOutput", TAG);
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string output = jsonData[0].ToString();
            // Output starting with the "::edu_result" marker is a result message. It goes to
            // OnResult and is not printed.
            if (output.StartsWith("::edu_result"))
            {
                OnResult(output);
                return;
            }
            PrintToTerminal(output,false);
        }

        private void OnSetGutterWidth(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            IL2Log.LogOnline("window.SetGutterWidth", null);
           LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string width = jsonData[0].ToString();
            // The gutter width is passed on as the page's string, without being parsed.
            Facade.SendNotification("EVT_PYTHON_GUTTER_WIDTH", width, null);
        }

        /// <summary>
        /// Error report from the page. It is ignored unless the run UI is active, and
        /// isOJCompileIng stops a second report from being handled while one is still in progress.
        /// The flag is set before the asynchronous query and cleared on the fake-run path, the
        /// null-browser path and for any error type other than a syntax error.
        /// </summary>
        private void OnSetError(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            global::IL2Log.LogOnline("window.SetError", TAG);
            if (!this._isRunningUIState)
                return;
            if (this.isOJCompileIng)
            {
                global::IL2Log.LogError("window.SetError 并发触发，跳过", TAG);
                return;
            }
            this.isOJCompileIng = true;
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string tempErrorMsg = string.Empty;
            if (this._cppCodeCommonInfo.fakeRun)
            {
                this.isOJCompileIng = false;
                return;
            }
            if (this.IdeBrowser == null)
            {
                global::IL2Log.LogError("window.SetError browser 为 null，释放锁", TAG);
                this.isOJCompileIng = false;
                return;
            }
            // The error type is only known on the page, so the handling continues in the callback.
            // Only "syntax_error" is handled; any other type just releases the lock.
            this.IdeBrowser.EvaluateJavaScript("window.GetCPPErrorType()", (Action<string>)(errorType =>
            {
                if (errorType == "syntax_error")
                {
                    global::IL2Log.LogOnline($"window.SetError语法错误", TAG);
                    this.PrintToTerminal("语法错误：", false);
                    // "value" goes into tempErrorMsg, while "alert_display_start" and then
                    // "token_value" are printed under the header, each only if present.
                    if (((IDictionary<string, JsonData>)jsonData).TryGetValue("value", out JsonData data))
                        tempErrorMsg = data.ToString();
                    if (((IDictionary<string, JsonData>)jsonData).TryGetValue("alert_display_start", out data))
                        this.PrintToTerminal(data.ToString());
                    if (((IDictionary<string, JsonData>)jsonData).TryGetValue("token_value", out data))
                        this.PrintToTerminal(data.ToString());
                    this.isRunError = true;
                    this.StopRun(false);
                    // The tracked code joins this prefix with the page's Error_code: an Error_code
                    // of 12 gives "error.python.cpp.syntax12"; with no Error_code the prefix is
                    // sent alone.
                    string ecode = "error.python.cpp.syntax";
                    if (((IDictionary<string, JsonData>)jsonData).TryGetValue("Error_code", out JsonData errorCode))
                        ecode += errorCode.ToString();
                    // Run duration is the seconds since LastRunStartTime, truncated: a run started
                    // at 10.2 s and failing at 13.9 s is tracked as 3.
                    this._courseProxy.LearningProxy.TrackRunErrorCode(this._isHomework, ecode, (int)((double)Time.realtimeSinceStartup - (double)this.LastRunStartTime), this.CreationMode, false, this.cppCommonInfo.isUseBlockMode);
                    this.ShowErrorUI();
                    // The line and tip lookups use TryGetValue on the object, so they run only
                    // when the page sent a JSON object.
                    if (jsonData.IsObject)
                    {
                        JsonData errorLineStart;
                        jsonData.TryGetValue("err_line_start", out errorLineStart);
                        JsonData errorLineEnd;
                        jsonData.TryGetValue("err_line_end", out errorLineEnd);
                        if (errorLineStart != null && errorLineEnd != null)
                        {
                            // Failures in the tip or highlight calls are logged here and not
                            // rethrown, so the compile tip and ExcutePythonFinish below still run.
                            try
                            {
                                this.Live2dTips("OJ_TIPS_SYNTAX_ERROR", -1, false);
                                int line = (int)errorLineStart + 1;
                                HighLightLine(line, Color.red); // Color.red
                                H5Highlight(line);
                            }
                            catch (Exception e)
                            {
                                global::IL2Log.LogOnline("一键运行失败。用户node cppkeditor.setLineHighlight出错了", TAG);
                                global::IL2Log.LogExcept(e.Message, TAG);
                            }
                        }
                        if (jsonData.TryGetValue("Error_code", out JsonData compileErrorCode))
                        {
                            // The compile-error table turns the page's code into tip text, which
                            // is shown only when it is not empty.
                            CompileError compileError = CppEduProxy.Instance.GetCompileError(compileErrorCode.ToString());
                            if (!string.IsNullOrEmpty(compileError.Tips))
                                this.CombineErrorToTerminalAndErrorBox(compileError.Tips, true, false, null, true);
                        }
                    }
                    this.ExcutePythonFinish();
                }
                else
                    this.isOJCompileIng = false;
            }), true);
        }

        /// <summary>
        /// The outcome flag is not passed on; every run stop goes through StopRun(false).
        /// </summary>
        private void OnRunStopped(bool isSuccess)
        {
            this.StopRun(false);
        }

        /// <summary>
        /// Marks execution as finished. ExcutePythonFinish runs only when no error handling is in
        /// progress and, when H5 is supported, only while the H5 view is hidden.
        /// </summary>
        private void OnExcuteFinish(JSONNode args)
        {
            global::IL2Log.LogOnline("window.ExcuteFinish", TAG);
            this._isExecuteFinish = true;
            if (this._cppCodeCommonInfo.isSupportH5)
            {
                if (!this._webH5ViewCom.visible)
                {
                    if (!this.isOJCompileIng)
                        this.ExcutePythonFinish();
                }
            }
            else
            {
                if (!this.isOJCompileIng)
                    this.ExcutePythonFinish();
            }
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                OssHelper.LastOssURL = this._cppCodeCommonInfo.draftUrl;
            }
            OssHelper.LastOssURL = "";
            // The scratch window and the virtual keyboard are closed on every finish, whichever
            // branch ran above.
            CloseWindowsScratchAndVirtualKeyboard();
        }

        private void OnListDir(JSONNode args)
        {
            global::IL2Log.LogOnline("window.ListDir", (string)null);
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string dir = jsonData[0].ToString();
            // The directory path is the first element of the page's arguments.
            ListDir(dir);
        }

        private void OnSetWebH5Snapshot(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string url = jsonData[0].ToString();
            this.SetWebH5Snapshot(url);
        }

        /// <summary>
        /// Close request from the page. With H5 support, the H5 program is asked to stop; a "pass"
        /// reply finishes the run, and otherwise the run is finished anyway after 200 ms.
        /// isWebH5Kill is shared by the reply callback and the timeout so that finishing runs only
        /// once. Both paths then save and commit the answer as right.
        /// </summary>
        private async void OnCloseDirectly(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            global::IL2Log.LogOnline("window.OnCloseDirectly", TAG);
            if (this._cppCodeCommonInfo.isSupportH5)
            {
                bool isWebH5Kill = false;
                this.CallWebH5JsWithCallBack("Kill", "", (Action<string>)(result =>
                {
                    if (!(result == "pass") || isWebH5Kill)
                        return;
                    isWebH5Kill = true;
                    this.ExcutePythonFinish();
                    this.SetWebH5Visiable(false);
                }));
                await FSTask.Delay(200);
                if (!isWebH5Kill)
                {
                    isWebH5Kill = true;
                    this.ExcutePythonFinish();
                    this.SetWebH5Visiable(false);
                }
                // The save is awaited before the answer is committed, so the commit follows the
                // autosave.
                await this.SaveAsync(false, "AutoSave", true);
                AnswerBuildParam.Builder param = this.QueryCachedCommitAnswerParamBuilder();
                param.SetIsRight(1);
                this.TryCommitCurrentQuestionAnswer(param);
            }
            else
            {
                this.ExcutePythonFinish();
                await this.SaveAsync(false, "AutoSave", true);
                AnswerBuildParam.Builder param = this.QueryCachedCommitAnswerParamBuilder();
                param.SetIsRight(1);
                this.TryCommitCurrentQuestionAnswer(param);
            }
        }

        /// <summary>
        /// Chapter-pass report. For OJ or homework, it finishes the run, stops the page program,
        /// saves and commits the answer as right, with the same 200 ms H5 fallback as
        /// OnCloseDirectly. Other modes do not save; they await the pass display before committing.
        /// The tracking call at the end runs in every mode.
        /// </summary>
        private async void OnChapterPassed(JSONNode args)
        {
            global::IL2Log.LogOnline("window.ChapterPassed", TAG);
            if (this._cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ || this._cppCodeCommonInfo.isHomework)
            {
                if (this._cppCodeCommonInfo.isSupportH5)
                {
                    bool isKillRet = false;
                    this.CallWebH5JsWithCallBack("Kill", "", (Action<string>)(result =>
                    {
                        if (!(result == "pass") || isKillRet)
                            return;
                        isKillRet = true;
                        this.ExcutePythonFinish();
                        this.SetWebH5Visiable(false);
                    }));
                    await FSTask.Delay(200);
                    if (!isKillRet)
                    {
                        isKillRet = true;
                        this.ExcutePythonFinish();
                        this.SetWebH5Visiable(false);
                    }
                    await this.SaveAsync(false, "AutoSave", true);
                    AnswerBuildParam.Builder param = this.QueryCachedCommitAnswerParamBuilder();
                    param.SetIsRight(1);
                    this.TryCommitCurrentQuestionAnswer(param);

                }
                else
                {
                    this.ExcutePythonFinish();
                    this.CallJsCode("Kill", "", true);
                    await this.SaveAsync(false, "AutoSave", true);
                    AnswerBuildParam.Builder param = QueryCachedCommitAnswerParamBuilder();
                    param.SetIsRight(1);
                    TryCommitCurrentQuestionAnswer(param);
                }
            }
            else
            {
                this.ExcutePythonFinish();
                this.CallJsCode("Kill", "", true);
                // The answer parameters are built before ShowPass is awaited and committed after
                // it.
                AnswerBuildParam.Builder param = QueryCachedCommitAnswerParamBuilder();
                param.SetIsRight(1);
                await ShowPass();
                TryCommitCurrentQuestionAnswer(param);
            }
            // A blank board type is tracked as "none", and the last argument records whether
            // hardware is connected at this moment.
            this._courseProxy.LearningProxy.TrackClassRunCodeFinish(this._isHomework, "", true, OssHelper.LastOssURL, (int)((double)Time.realtimeSinceStartup - (double)this.LastRunStartTime), string.IsNullOrWhiteSpace(cppCommonInfo.controlBoardType) ? "none" : cppCommonInfo.controlBoardType, VeryFS.Utilities.Singleton<HardwareManager>.Instance.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.HARDWARE_CONNECT);
        }

        private void OnAlertContent(JSONNode args)
        {
            global::IL2Log.LogOnline("window.AlertContent", TAG);
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            if (jsonData != null && jsonData[0] != null)
            {
                // An alert text in the first element is shown in the terminal and error box;
                // finishing and stopping the page program follow in either case.
                this.CombineErrorToTerminalAndErrorBox(jsonData[0].ToString());
            }
            ExcutePythonFinish();
            CallJsCode("Kill", "", true);
        }

        private void OnSetJsValue(JSONNode args)
        {
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            // The first element is stored as is, replacing any earlier value.
            this._jsValueContent = jsonData[0].ToString();
        }

        private void OnUpdateCursorPos(JSONNode args)
        {
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string contentJson = jsonData[0].ToString();
            // The cursor position comes as a JSON string in the first element and is parsed
            // further by UpdateEditorCursorPos.
            UpdateEditorCursorPos(contentJson);
        }

        private void OnCppEvent(JSONNode args)
        {
            string s = args.AsJSON;
            global::IL2Log.LogOnline("window.OnCppEvent args=" + s, TAG);
            JsonData jsonData = LitJson.JsonMapper.ToObject(s);
            string eventName = jsonData[0].ToString();
            // The second element is optional and defaults to an empty string; the third argument
            // to CheckSpecialMagic tags the event as coming from the code editor.
            string p2 = jsonData.Count > 1 ? jsonData[1].ToString() : string.Empty;
            CheckSpecialMagic(eventName, p2, "code.param");
        }

        private void OnSendMessageToU3d(JSONNode args)
        {
            JsonData jsonData = LitJson.JsonMapper.ToObject(args.AsJSON);
            string eventName = jsonData[0].ToString();
            string p2 = jsonData.Count > 1 ? jsonData[1].ToString() : string.Empty;
            global::IL2Log.LogOnline("window.SendMessageToU3d event=" + eventName + " param=" + p2, TAG);
            // Same event handling as OnCppEvent, except that the event is tagged "h5.param" as
            // coming from the H5 view.
            CheckSpecialMagic(eventName, p2, "h5.param");
        }
    }
}
