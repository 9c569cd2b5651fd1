/*
 * Handles the mobile browser bridge for the C++ code IDE. BroswerMobile receives a path string and
 * a parameter dictionary from the embedded page and routes each known path to a handler. The
 * handlers update shared controller state such as focus, the compile lock, the finish flag and the
 * grammar-file and value readiness flags, call back into the page's JavaScript, and finish runs
 * and commit answers. ParseErrorResult4Js turns raw compiler output lines into ParsedError entries
 * and a printable message. The remaining helpers query DOM info for AirTest, build answer
 * parameters, upload a capture with the project, and copy editor code into memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FairyGUI;
using UnityEngine.UI;
using LitJson;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using System.Net.Http;
using PureMVC.Interfaces;
using ScratchIDE.Proxy;
using System.Text.RegularExpressions;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D;
using PureMVC.Patterns.Facade;
using ZenFulcrum.EmbeddedBrowser;
using Scripts.Hotfix;
using System.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using Hotfix;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Creation.Runtime;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Names of facade notifications that this controller lists as its interests.
        /// </summary>
        public static readonly string[] notificationInterests = new string[]
        {
            "EVT_MAGIC_PYTHON_NOTICE_RESULT",
            "EVT_IDE_ENTERED",
            "EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW",
            "EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE",
            "IDE_QUIT"
        };

        /// <summary>
        /// Matches the literal text "main.c:" anywhere in a line.
        /// </summary>
        private static readonly Regex MainCppErrorRegex = new Regex("main\\.c:");
        /// <summary>
        /// Matches "int main()", allowing whitespace before "(" and inside the empty parentheses.
        /// </summary>
        private static readonly Regex IntMainRegex = new Regex("int\\s+main\\(\\s*\\)");
        /// <summary>
        /// Matches the English "global scope:" marker or its Chinese counterpart.
        /// </summary>
        private static readonly Regex GlobalScopeRegex = new Regex("(global\\s+scope\\s*:)|(在全局域)");
        /// <summary>
        /// Matches a " note:" or " warning:" marker with surrounding whitespace.
        /// </summary>
        private static readonly Regex NoteWarningRegex = new Regex("\\s+note:\\s*|\\s+warning:\\s*");
        /// <summary>
        /// Matches include-chain lines and /usr/include paths, including the rest of the line after
        /// them.
        /// </summary>
        private static readonly Regex RemoveContentRegex = new Regex("\\s+In file included from.*|\\s+from /usr/include/.*|\\s+/usr/include/.*|/usr/include/.*");

        /// <summary>
        /// Dispatches messages from the page by exact path match. Parameters arrive as "param1" and
        /// "param2". Branches that use args["param1"] throw KeyNotFoundException when the key is
        /// absent, while the TryGetValue branches skip or default instead. Because the method is
        /// async void, callers cannot await the awaiting branches (OnCloseDirectly, ChapterPassed,
        /// JSFileStatus).
        /// </summary>
        private async void BroswerMobile(string path, Dictionary<string, string> args)
        {
            // Maps the V1 output path onto the same branch as SetOutput.
            if (path == "window.SetOutputV1") {
                path = "window.SetOutput";
            }
            if (path == "window.SetOutput")
            {
                if (args.TryGetValue("param1", out var info))
                {
                    // The payload is URL-escaped by the page, so it is unescaped before the prefix
                    // test.
                    info = Uri.UnescapeDataString(info);
                    //判断是否是oj 输出
                    if (info.StartsWith("::edu_result")) {
                        // Output starting with "::edu_result" is treated as a judge result instead
                        // of terminal text.
                        OnResult(info);
                    } else {
                        PrintToTerminal(info, false);
                    }
                }
            }
            else if (path == "window.EditorFocus")
            {
                isIdeFocus = true;
                Facade.SendNotification("EVT_PYTHON_IDE_FOCUS");
                _commonQuickInput?.OnEditorFocus();
                // A pending judge-input request re-requests focus on the webview, and the flag is
                // always cleared after a focus event.
                if(isOJInput){
                    _ideWebviewCom.RequestFocus();
                }
                isOJInput = false;
            }
            else if (path == "window.EditorDisabled")
            {
                isIdeFocus = false;
            }
            else if (path == "window.GetVariable") {
                // Missing param1 throws here rather than returning an empty value.
                string key = args["param1"].ToString();
                    //传入参数key，获取编辑器中的变量值
                string value = StageView?.GetVariableValue(key);
                // A null or empty variable is normalized to "" so the JS call always receives a
                // string literal.
                value = string.IsNullOrEmpty(value)? "" : value;
                string funcName = "ScratchRunEnd";
                // JsonConvert.ToString quotes and escapes the value, so a value of a"b produces
                // the call ScratchRunEnd("a\"b").
                _ideBrowser?.EvaluateJavaScript(funcName + "(" + JsonConvert.ToString(value) + ")", (data) => { }, false);
            }
            else if (path == "window.SetVariable"){
                string key = args["param1"].ToString();
                string value = args["param2"].ToString();
                //传入参数key，value，给变量赋值
                StageView?.SetVariableValue(key,value);
                string funcName = "SetFuncIsReturn";
                // Tells the page that the SetVariable call has returned, passing the path back
                // inside double quotes.
                _ideBrowser?.EvaluateJavaScript(funcName + $"(\"{path}\")", (data) => { }, false);
            }
            else if (path == "window.RunProject") {
                IL2Log.LogOnline("window.RunProject", TAG);
                StageView?.Run();
                // Starts the stage first, then runs the controller's own run bookkeeping.
                OnStageRun();
            }
            else if (path == "window.ClearConsole") {
                IL2Log.LogOnline("window.ClearConsole", TAG);
                ClearConsole();
            }
            else if(path == "window.ResetOutput") {
                IL2Log.LogOnline("window.ResetOutput", TAG);
                ClearConsole();
            }
            else if (path == "window.WaitInput") {
                IL2Log.LogOnline("window.WaitInput", TAG);
                // The presence of param1 gates the wait, but its value is not used.
                if (args.TryGetValue("param1", out var varName)) {
                    isWaitingInput = true;
                    WaitInput();
                }
            }
            else if (path == "window.SetError")//接收Cpp的错误返回
            {
                IL2Log.LogOnline("window.SetError", TAG);
                // Error reports are ignored unless the UI is in the running state.
                if (!_isRunningUIState) return;
                // isOJCompileIng works as a lock: a second SetError that arrives while it is set
                // is logged and dropped. Each early exit below releases it, but the branch that
                // evaluates JavaScript does not reset it in this method.
                if (isOJCompileIng) {
                    IL2Log.LogError("window.SetError 并发触发，跳过", TAG);
                    return;
                }
                isOJCompileIng = true;
                // （可能）由Typescript报回来的错误,经过转译后发送给Unity
                if (args.TryGetValue("param1", out var jsonData)) {
                    string tempErrorMsg = string.Empty;
                    // In a fake run, the error is discarded and the lock released.
                    if (this.cppCommonInfo.fakeRun) {
                        isOJCompileIng = false;
                        return;
                    }
                    if (_ideBrowser == null) {
                        IL2Log.LogError("window.SetError _ideBrowser 为 null，释放锁", TAG);
                        isOJCompileIng = false;
                        return;
                    }
                    // Asks the page for the error type, unescapes the reply, and passes it with
                    // the original JSON to the combiner. The combiner runs only when the callback
                    // fires.
                    _ideBrowser?.EvaluateJavaScript($"window.GetCPPErrorType()", (data) => {
                        tempErrorMsg = Uri.UnescapeDataString(data);
                        CombineCppSoftErrorToTerminalAndErrorBox(jsonData, true, true, tempErrorMsg);
                    } , true);
                } else {
                    IL2Log.LogError("window.SetError param1 不存在，释放锁", TAG);
                    isOJCompileIng = false;
                }
            }
            else if(path == "window.ListDir")
            {
                IL2Log.LogOnline($"window.ListDir", TAG);
                string dirName = args["param1"].ToString();
                ListDir(dirName);
            }
            else if (path == "window.SetGutterWidth") {
                IL2Log.LogOnline($"window.SetGutterWidth", TAG);
                string width = args["param1"].ToString();
                // The gutter width is forwarded as the raw string payload.
                Facade.SendNotification("EVT_PYTHON_GUTTER_WIDTH", width);
            }
            else if(path == "window.OnEditorBlur"){
                isIdeFocus = false;
                _commonQuickInput.OnEditorBlur();
            }
            else if(path == "window.ShowKeyboardTip")
            {
                _commonQuickInput.ShowKeyboardTip();
            }
            else if(path == "window.UpdateSnapshot"){
                string url = args["param1"].ToString();
                // The snapshot URL arrives escaped and is unescaped before use.
                url = Uri.UnescapeDataString(url);
                SetWebH5Snapshot(url);
            }
            else if(path == "window.AlertContent"){
                IL2Log.LogOnline($"window.AlertContent", TAG);
                if(args.TryGetValue("param1", out var alertContent))
                {
                    // The alert text is shown only if present, but execution is finished and
                    // "Kill" is sent either way.
                    CombineErrorToTerminalAndErrorBox(alertContent);
                }
                ExcutePythonFinish();
                CallJsCode("Kill");
            }
            else if(path == "window.ExcuteFinish"){
                IL2Log.LogOnline($"window.ExcuteFinish", TAG);
                // With H5 support, the finish step runs only while the H5 view is hidden. In both
                // cases it is skipped while the compile lock is held.
                _isExecuteFinish = true;
                if (_cppCodeCommonInfo.isSupportH5) {
                    if (!_webH5ViewCom.visible) {
                        if (!isOJCompileIng) ExcutePythonFinish();
                    }
                } else {
                    if (!isOJCompileIng) ExcutePythonFinish();
                }
                if (string.IsNullOrEmpty(OssHelper.LastOssURL)) {
                    OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
                }
                OssHelper.LastOssURL = "";
                // Closes the scratch and virtual-keyboard windows after any finish message.
                CloseWindowsScratchAndVirtualKeyboard();
            }
            else if(path == "window.onH5Ready"){
                IL2Log.LogOnline($"window.onH5Ready", TAG);
                Vector3 newPos = Vector3.zero;
                // Simulates a mouse click at (0,0) once the H5 page reports ready.
                PythonWebServer.Instance.SimulateMouseClick((int)newPos.x, (int)newPos.y);
            }
            else if (path == "window.OnCloseDirectly") {
                IL2Log.LogOnline("window.OnCloseDirectly", TAG);

                // Sends "Kill" to the H5 page and finishes and hides the view when the reply
                // comes. If no reply has set the flag within 200 ms, the same finish and hide runs
                // directly.
                if (_cppCodeCommonInfo.isSupportH5) {
                    bool isWebH5Kill = false;
                    ///等3d软件kill执行完成后再关闭webview
                    CallWebH5JsWithCallBack("Kill", "", (data) => 
                    {
                        isWebH5Kill = true;
                        ExcutePythonFinish();
                        SetWebH5Visiable(false);
                    }); 
                    ///等200ms，如果3d软件没有执行回调
                    ///1-直接触发关闭webh5
                    await FSTask.Delay(200);
                    if (!isWebH5Kill) {
                        isWebH5Kill = true;
                        ExcutePythonFinish();
                        SetWebH5Visiable(false);
                    }

                    // Both branches commit the cached answer marked as pass.
                    AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(true);
                    asb.SetIsRight((int)AnswerIsRightEnum.pass);
                    TryCommitCurrentQuestionAnswer(asb, true);
                } else {
                    ExcutePythonFinish();
                    AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(true);
                    asb.SetIsRight((int)AnswerIsRightEnum.pass);
                    TryCommitCurrentQuestionAnswer(asb, true);
                }
			}
            else if (path == "window.ChapterPassed") {
                IL2Log.LogOnline("window.ChapterPassed", TAG);
                // Judge or homework sessions kill the program, auto-save, then commit a pass.
                // Other sessions show the pass UI and commit without setting the right flag.
                if(_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ || _cppCodeCommonInfo.isHomework) {
                    //爱动画、风格化图形 软件直接关闭-默认通过-修复已经提交正确，软件关闭后生成为错误的问题
                    if (_cppCodeCommonInfo.isSupportH5) {
                        bool isKillRet = false;
                        ///等3d软件kill执行完成后再关闭webview
                        CallWebH5JsWithCallBack("Kill", "", (data) => 
                        {
                            isKillRet = true;
                            ExcutePythonFinish();
                            SetWebH5Visiable(false);
                        });
                        ///等200ms，如果3d软件没有执行回调
                        ///1-直接触发关闭webh5
                        await FSTask.Delay(200);
                        if (!isKillRet) {
                            isKillRet = true;
                            ExcutePythonFinish();
                            SetWebH5Visiable(false);
                        }

                        // The save is awaited before committing, so the committed answer follows
                        // the saved state.
                        await SaveAsync(false, "AutoSave", true);
                        AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(true);
                        asb.SetIsRight((int)AnswerIsRightEnum.pass);
                        TryCommitCurrentQuestionAnswer(asb, true);
                    } else {
                        ExcutePythonFinish();
                        CallJsCode("Kill");
                        await SaveAsync(false, "AutoSave", true);
                        AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(true);
                        asb.SetIsRight((int)AnswerIsRightEnum.pass);
                        TryCommitCurrentQuestionAnswer(asb, true);
                    }
                } else {
                    ExcutePythonFinish();
                    CallJsCode("Kill");
                    await ShowPass();
                    AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(true);
                    TryCommitCurrentQuestionAnswer(asb, true);
                }
                // Run duration is whole seconds since LastRunStartTime, truncated; for example,
                // 12.7 s becomes 12. A blank board type is reported as "none".
                _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, "", true, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - LastRunStartTime), string.IsNullOrWhiteSpace(cppCommonInfo.controlBoardType)?"none":cppCommonInfo.controlBoardType, VeryFS.Utilities.Singleton<Scripts.Application.HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected);
            }else if (path == "window.OnClickOrInput") {
                IL2Log.LogOnline("window.OnClickOrInput", TAG);
                Facade.SendNotification("EVT_PYTHON_IDE_HAS_INTERACTION");
            }
            else if (path == "window.JSFileStatus") {
                if (args.TryGetValue("param1", out var content)) {
                    IL2Log.LogOnline("window.JSFileStatus=" + content, TAG);
                    // Any status containing the character "1" counts as ready, so "10" also
                    // passes.
                    if (content.Contains("1")) {
                        _jsFileStatus = true;
                    } else {
                        // Retries fetching the grammar file up to five times. An attempt succeeds
                        // only if the JSON has a "noticeDict" key. A non-matching attempt waits
                        // 500 ms before the next try, while a throwing attempt moves on without a
                        // delay.
                        int maxRetryCount = 5;
                        int index = 0;
                        string jsonResult = "";
                        while(index < maxRetryCount) {
                            try{
                                jsonResult = await this._cppCodeCommonInfo.GetJsRegexFromWebJson(this._cppCodeCommonInfo.grammarJudgementUrl);
                                JsonData jsJson =  JsonMapper.ToObject(jsonResult);
                                if(jsJson.ContainsKey("noticeDict")){
                                    // The fetched text is kept only when non-empty.
                                    if(!string.IsNullOrEmpty(jsonResult))
                                    {
                                        this._cppCodeCommonInfo.grammarJsonContent = jsonResult;
                                    }
                                    _jsFileStatus = true;
                                    break;
                                }
                                
                                await FSTask.Delay(500);
                                index++;
                            }
                            catch(Exception e)
                            {
                                index++;
                                IL2Log.LogError(e.Message, "window.JSFileStatus=");
                            }
                        }
                        // If all attempts fail, the class exit token is cancelled and the class is
                        // force-exited with the message.
                        if(!_jsFileStatus)
                        {
                            IL2Log.LogError("浏览器-后端解析语法判定文件-均异常-"+ jsonResult, TAG);

                             if(!_jsFileStatus)
                            {
                                IL2Log.LogError("浏览器-后端解析语法判定文件-均异常-"+ jsonResult, TAG);
                                errorExitMessage = "解析语法判定文件异常，请退出重试";
                                exitClassTokenSource?.Cancel();
                                // 强制退出语数英编程
                                ExceptionForceExitClass(errorExitMessage);
                            }
                        }
                        // This tracking event is sent whenever the status lacked "1", even when a
                        // retry later succeeded.
                        WebAPI.Instance.TrackU3D(this._appProxy.BuildTrackU3DData("js_Regex_Error", this._cppCodeCommonInfo.grammarJudgementUrl, 0));
                        IL2Log.LogError("Cpp浏览器版本解析正则失败->进行后端转Json", TAG);
                    }
                }
            } else if (path == "window.VerifyValue") {
                if (args.TryGetValue("param1", out var content))
                {
                    // A missing param1 stores "" rather than null, so IsValueReady turns true once
                    // any VerifyValue message arrives.
                    _jsValueContent = content;
                }
                else {
                    _jsValueContent = "";
                }
            } else if (path == "window.OnEditorKeyDown")
            {
                IL2Log.LogOnline("window.OnEditorKeyDown", TAG);
                _commonQuickInput?.OnEditorKeyDown();
            } else if (path == "window.OnCppEvent") {
                // Missing parameters default to empty strings. The third argument tags the message
                // as coming from code ("code.param") or from H5 ("h5.param").
                var eventName = args.TryGetValue("param1", out var p1) ? p1 : string.Empty;
                var param = args.TryGetValue("param2", out var p2) ? p2 : string.Empty;
                IL2Log.LogOnline($"window.OnCppEvent eventName={eventName} param={param}", TAG);
                CheckSpecialMagic(eventName, param, "code.param");
            }else if (path == "window.SendMessageToU3d") {
                var eventName = args.TryGetValue("param1", out var p1) ? p1 : string.Empty;
                var param = args.TryGetValue("param2", out var p2) ? p2 : string.Empty;
                IL2Log.LogOnline($"window.SendMessageToU3d event={eventName} param={param}", TAG);
                CheckSpecialMagic(eventName, param, "h5.param");
            }
        }

        private bool Sentive_HideUILINEINFO()
        {
            // Returns false when no quick-input component exists.
            return _commonQuickInput?.IsShown ?? false;
        }

        private void TestSetCodeFromU3dToJs(string txt)
        {
            // Text is pushed to the editor only when the custom keyboard is not in use.
            if(!_commonQuickInput.useDiyKeyboard)SetEditorString(txt);
        }

        /// <summary>
        /// Base64-encodes the XPath and wraps it in quotes to form a JS string argument. The target
        /// browser is chosen by name, and any other name leaves it null, so the wait times out and
        /// an empty string is decoded.
        /// </summary>
        private async Task<string> PlayerAirTestGetDomInfo(string xPath, string browserName, int iframe){
            xPath = Base64Decoder.Base64Encode(xPath);
            xPath = "\"" + xPath + "\"";
            string domInfo = string.Empty;
            bool isfinish = false;
            int waitTime = 0;

            EmbeddedBrowser hitEmbeddedBrowser = null;
            switch(browserName){
                case "ide":
                    hitEmbeddedBrowser = _ideBrowser; 
                    break;
                case "popupH5":
                    hitEmbeddedBrowser = _webH5Browser;
                    break;
                case "task":
                    hitEmbeddedBrowser = CodeCommonMission.missionContentWebBrowser;
                    break;
            }

            // The delegate is cleared first so a handler from an earlier query cannot answer this
            // one. Iframe results arrive through it, and are unescaped only on non-mobile
            // platforms.
            setIframeDomInfoDelegate = null;
            if(iframe == 1)
            {
                setIframeDomInfoDelegate = (string data) => {
                    if (!UnityEngine.Application.isMobilePlatform) {
                        data = Uri.UnescapeDataString(data);
                    }
                        domInfo = data;
                        isfinish = true;
                };
            }
            if (hitEmbeddedBrowser != null){
                // For iframe 0, the JavaScript callback itself delivers the result. For iframe 1,
                // that callback is ignored.
                hitEmbeddedBrowser.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", (string data) => {
                    if(iframe == 0)
                    {
                        domInfo = data;
                        isfinish = true;
                    }
                }, true);
            }

            
            // Polls every 200 ms until a result arrives or the counter reaches 3000, which is at
            // most 15 waits.
            while(!isfinish && waitTime < 3000){
                waitTime+=200;
                await FSTask.Delay(200);
            }

            // The timeout is judged only by the counter reaching 3000.
            if(!(waitTime < 3000)){
                Debug.Log("AirTest GetDomInfo time out");
            }

            // Decodes the Base64 reply, or an empty string if nothing arrived.
            return Base64Decoder.Decode(domInfo);
        }
        private bool IsJudgeReady()
        {
            // Judging is ready whenever no JS verification is in progress.
            return !isJsVerifyIng;
        }

        private bool IsFileReady()
        {
            return _jsFileStatus;
        }
        private bool IsValueReady()
        {
            // Null means no VerifyValue message yet, while an empty string counts as ready.
            return _jsValueContent != null;
        }

        /// <summary>
        /// Consumes errorRet from the front, one group per pass. A group is the first entry with
        /// its line number, followed by entries without the prefix as continuation lines, up to the
        /// next prefixed entry. For example, with prefix "p:" and entry "p:5:3: error: x", the line
        /// is 5, the column is 3, the data is " error: x", and Info gains "5行3列 error: x" plus the
        /// split character.
        /// </summary>
        static void ParseErrorResult4Js(List<string>errorRet,ref OJParserErrorParam param)
        {
            List<string> list;
            while (errorRet.Count > 0) {
                list = new List<string>() {};
                // The text after the prefix starts with "line:col:". A missing column leaves
                // colNum null, which later becomes -1.
                string s = errorRet[0].Substring(errorRet[0].IndexOf(param.warningErrorPrex,StringComparison.Ordinal) + param.warningErrorPrex.Length);
                string lineNum = s.Split(':')[0];
                string[] split = s.Split(':');
                string colNum =  split.Length > 1 ? split[1] : null;

                bool headLineAdded = false;
                for(int j = 0; j < errorRet.Count;j++){
                    var errorInfo = errorRet[j];
                    var lineItem = new LineItem();
                    if(errorInfo.Contains(param.warningErrorPrex)){
                        string s2 = errorInfo.Substring(errorInfo.IndexOf(param.warningErrorPrex,StringComparison.Ordinal) + param.warningErrorPrex.Length);
                        lineItem.LineNumber = s2.Split(':')[0];
                        // Drops the line and column fields and rejoins the rest, keeping any
                        // colons inside the message.
                        lineItem.LineData =  string.Join(":", s2.Split(':').Skip(2));
                    }else{
                        lineItem.LineNumber = null;
                        lineItem.LineData = errorInfo;
                    }
                    // The first entry always qualifies, because a prefixed first entry has the
                    // same line number and an unprefixed one counts as continuation. So every pass
                    // removes at least one entry and the loop ends.
                    if (!headLineAdded && lineItem.LineNumber != null && lineItem.LineNumber == lineNum)
                    {
                        list.Add(lineItem.LineData);
                        headLineAdded = true;
                    }
                    else if (lineItem.LineNumber == null)
                    {
                        list.Add(lineItem.LineData);
                    }
                    else
                    {
                        break;
                    }
                }
                var warningMsgStr = string.Join("\n", list.Select(item => item));
                // Removes exactly the entries that went into the group.
                errorRet.RemoveRange(0, list.Count);
                if(!int.TryParse(lineNum, out var line)){
                    line = -1;
                }
                if(!int.TryParse(colNum, out var col)){
                    col = -1;
                }
                var parsedError = new ParsedError()
                {
                    LineNumber = line,
                    ColumnNumber = col,
                    WarningMsgStrs = warningMsgStr,
                };
                param.errorResult.ParsedErrors.Add(parsedError);
                var printLine = parsedError.LineNumber == -1 ? "" : param.isJsToOJMode ? (parsedError.LineNumber - param.lineCount).ToString() : parsedError.LineNumber.ToString();
                var printCol =  parsedError.ColumnNumber == -1 ? "" : parsedError.ColumnNumber.ToString();
                // "行" separates line and column only when both are present, while "列" is always
                // appended.
                var splitStr = !string.IsNullOrEmpty(printLine) && !string.IsNullOrEmpty(printCol) ? "行":"";
                // Messages that are empty or only whitespace are not added to Info.
                if(!string.IsNullOrEmpty(parsedError.WarningMsgStrs) && !String.IsNullOrWhiteSpace(parsedError.WarningMsgStrs))
                    param.errorResult.Info += printLine + splitStr + printCol + "列" + parsedError.WarningMsgStrs + param.splitChar;
            }
        }

        // 创建文件成功
        private async void OnCreateFileSuccess(bool jsSuccess) {
            // Nothing runs unless the JS side reported success.
            if (!jsSuccess) return;
            var frontCodeStr = string.IsNullOrEmpty(frontCode) ? "" : frontCode;
            var rearCodeStr = string.IsNullOrEmpty(endCode) ? "" : endCode;
            var frontRearStr = frontCodeStr + rearCodeStr;
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt || _cppCodeCommonInfo.ideType == PythonSoftIdeType.PtoS) {
                if (!string.IsNullOrEmpty(frontRearStr)) {
                    // For these IDE types, H5 support is on when the combined front and rear code
                    // contains the webview iframe call.
                    _cppCodeCommonInfo.isSupportH5 = IL2CppUtility.IsContaintsTargetStr(frontRearStr, "walnut_webview.createIframe(");
                    if (_cppCodeCommonInfo.isTeacherMode) {
                        if (_cppCodeCommonInfo.isSupportH5) {
                            bool webH5recordChecker = await CheckWebH5();
                            // 为了不抢占3D的响应，创建H5
                            await FSTask.Delay(20);
                        }
                        else {
                            // In teacher mode without H5, the H5 view is hidden.
                            _webH5ViewCom_View.visible = false;
                        }
                    }
                }
            }
            // Syntax checking is marked ready after every successful creation, whatever the IDE
            // type.
            isSyntaxCheckReady = true;
        }
        
        // 测试校验正则
        private void TestCheckParser(bool isSuccess){
            // Stops the run without using the success flag.
            StopRun(false);
        }

        /// <summary>
        /// 用来处理JS end的运行完成的签名处理逻辑
        /// </summary>
        /// <param name="eventType"></param>
        /// <returns></returns>
        protected async FSTask<AnswerBuildParam.Builder> GetAnswerBuilderForEvent(EventBuilder.EventType eventType)
        {
            // Builds on the cached answer parameters and adds the project URL only when a draft
            // URL exists.
            AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder(true); 
            asb.SetSaveType((int)EventBuilder.SaveType.Save);  
            asb.SetCommitEventType(eventType);
            if (!string.IsNullOrEmpty( _cppCodeCommonInfo.draftUrl)) {
                asb.SetProjectUrl(_cppCodeCommonInfo.draftUrl);
            }   
            return asb;
        }

        /// <summary>
        /// 把场景中的capture截屏，和project文件，共同提交 到答案中
        /// </summary>
        /// <param name="isFinish"></param>
        private async FSTask CommitCaptureAnswer(bool isFinish, byte[] captureData = null, int retryTimes=-1)
        {
            IL2Log.LogOnline("zhangsan--- save one CPP soft answer", TAG);

            var captureUrl = "";

            // Format "N" gives 32 hex digits with no hyphens, used as the upload name.
            var subName = System.Guid.NewGuid().ToString("N");
            var uploadUrlTask = UploadFileToServer(subName);

            //上传 captureData 截屏到服务器，并生成url，获取是否有结果
            if (captureData!=null)
            {
                // Both uploads start before any waiting, so they run concurrently, and the wait
                // ends when both are complete.
                var captureUrlTask = _courseProxy.LearningProxy.UploadFile(".jpg", captureData, null, null, "");
                
                await FSTask.When(()=>uploadUrlTask.IsCompleted&& captureUrlTask.IsCompleted);
                captureUrl =  captureUrlTask.Result;
            }
            else
            {
                // Without capture data, only the project upload is awaited and the capture URL
                // stays empty.
                await uploadUrlTask;
            }
            
            UnityEngine.Debug.LogFormat("zhangsan--- save one answer with url {0} and capture url {1}", uploadUrlTask.Result, captureUrl);

            //获取所有cpp lua python的工程文件，构成一个可编辑的信息
            string saveSoftProjectStr = await GetEditableData();

            // Commits a snapshot marked as passing, with the project and capture URLs, the
            // editable project data and the run-click count.
            AnswerBuildParam.Builder asb = AnswerBuildParam.Builder.NewBuilder();
            asb.SetProjectUrl(uploadUrlTask.Result).SetCaptureUrl(captureUrl)
            //软件工程文件赋值到答案中
                .SetEditableData(saveSoftProjectStr, _cppCodeCommonInfo.projectExtendJsonMD5, null)
                .SetSaveType((int)EventBuilder.SaveType.Snapshot)
                .SetRunTimes(this.runClickTimes)  // 设置运行次数
                .SetIsRight((int)AnswerIsRightEnum.passing)
                .SetCommitEventType(EventBuilder.EventType.None);
            TryCommitCurrentQuestionAnswer(asb, false);
        }

        // 把编辑器中当前文件的代码同步到内存
        private async FSTask SaveCurrentEditorCodeToMem()
        {
            // Reads the editor text and stores it under the currently open file name.
            string code = await GetEditorString(-1L);
            AddCodeToMemByName(curOpenFileName, code);
        }
    }
}
