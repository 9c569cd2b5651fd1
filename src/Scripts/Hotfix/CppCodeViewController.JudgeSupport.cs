using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LitJson;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of the C++ IDE screen that its pieces call but none of them declares.
    /// </summary>
    public partial class CppCodeViewController
    {
        /// <summary>
        /// Checks the grammar rule script in the page: the form that takes the browser, the
        /// script path and the script bytes.
        /// </summary>
        private FSTask<bool> InitGrammarConfig(EmbeddedBrowser embeddedBrowser, string jsPath, byte[] jsContent)
        {
            return JsFileContentIsValid(embeddedBrowser, jsPath, jsContent);
        }

        /// <summary>
        /// Reads the grammar configuration JSON back from the IDE page (empty when the page gives
        /// none in time).
        /// </summary>
        private async FSTask<string> GetJSonByJs()
        {
            string json = await GetJsValue(_ideBrowser, "(\"grammar_config\")", null);
            return json ?? string.Empty;
        }

        /// <summary>
        /// Loads the grammar configuration (the rule file's JSON form) from the server and applies
        /// it. False when it cannot be fetched or holds no "noticeDict".
        /// </summary>
        private async FSTask<bool> InitGrammarConfigByServer()
        {
            if (string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJudgementUrl))
            {
                return false;
            }
            try
            {
                string json = await _cppCodeCommonInfo.GetJsRegexFromWebJson(_cppCodeCommonInfo.grammarJudgementUrl);
                if (string.IsNullOrEmpty(json))
                {
                    return false;
                }
                JsonData data = JsonMapper.ToObject(json);
                if (!data.IsObject || !data.ContainsKey("noticeDict"))
                {
                    return false;
                }
                _cppCodeCommonInfo.grammarJsonContent = json;
                _cppCodeCommonInfo.SetDataFromJson(json);
                string[] frontRear = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode;
                if (frontRear != null)
                {
                    if (frontRear.Length >= 1) frontCode = frontRear[0];
                    if (frontRear.Length >= 2) endCode = frontRear[1];
                    if (frontRear.Length >= 3) studentCodeRetract = frontRear[2];
                }
                return true;
            }
            catch (Exception e)
            {
                IL2Log.LogError("InitGrammarConfigByServer: " + e.Message, TAG);
                return false;
            }
        }

        /// <summary>
        /// Opens the file double-clicked in the file tree (the notification body is its name) as
        /// the current code page.
        /// </summary>
        private void HandleEvtDoubleClickFileTreeItem(INotification notification)
        {
            string fileName = notification?.Body as string;
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            if (!openCodePages.Contains(fileName))
            {
                openCodePages.Add(fileName);
            }
            OnSelectCode(fileName);
        }

        /// <summary>
        /// Shows an error the page reported (its JSON, with the error type the page gave) in the
        /// terminal and the error box, then releases the compile-error lock.
        /// </summary>
        private void CombineCppSoftErrorToTerminalAndErrorBox(string errorJson, bool isCheckAfter, bool isSysError, string errorType)
        {
            string message = errorJson ?? string.Empty;
            try
            {
                JsonData data = JsonMapper.ToObject(message);
                if (data.IsObject && data.ContainsKey("value"))
                {
                    message = data["value"].ToString();
                }
            }
            catch (Exception)
            {
                // Not JSON: the text is shown as it came.
            }
            if (!string.IsNullOrEmpty(errorType))
            {
                PrintToTerminal(errorType, true);
            }
            CombineErrorToTerminalAndErrorBox(message, isCheckAfter, isSysError);
            isOJCompileIng = false;
        }

        /// <summary>
        /// The creation mode that run tracking reports: "free_creation", "homework" or "challenge".
        /// </summary>
        private string CreationMode
        {
            get
            {
                if (_cppCodeCommonInfo != null && _cppCodeCommonInfo.isFreeCreation)
                {
                    return "free_creation";
                }
                return _isHomework ? "homework" : "challenge";
            }
        }

        /// <summary>
        /// Asks the guide character to show the tip <paramref name="tipKey"/> (its step
        /// <paramref name="index"/>, -1 for the whole tip; looped or once).
        /// </summary>
        private void Live2dTips(string tipKey, int index, bool loop)
        {
            Facade.SendNotification("EVT_LIVE2D_TIPS", new object[] { tipKey, index, loop }, null);
        }

        /// <summary>Highlights the one-based <paramref name="line"/> of the editor in <paramref name="color"/>.</summary>
        private void HighLightLine(int line, UnityEngine.Color color)
        {
            _ideBrowser?.EvaluateJavaScript("cppkeditor.setLineHighlight(" + line + ", \"#" + UnityEngine.ColorUtility.ToHtmlStringRGB(color) + "\")");
        }

        /// <summary>Highlights the one-based <paramref name="line"/> in the H5 view as well, when it is open.</summary>
        private void H5Highlight(int line)
        {
            _webH5Browser?.EvaluateJavaScript("window.setLineHighlight(" + line + ")");
        }

        /// <summary>The window where a third party corrects the answer, while it is open (else null).</summary>
        private FairyGUI.GComponent _thirdPartCorrectWindow;

        /// <summary>Submits the current answer and finishes the question.</summary>
        private FSTask SubmitAnswerAndFinishQuestion()
        {
            return FinishQuestion(ScratchViewController.FinishType.FinishType_Submit);
        }

        /// <summary>The filter operations named with a snapshot's code upload (none).</summary>
        private readonly string[] _snapshotFilterOperations = new string[0];

        /// <summary>The outcome of the last free-creation save (null before one).</summary>
        private FreeCreationSaveInfo pendingFreeCreationSaveInfo;

        /// <summary>
        /// Saves the free-creation project: uploads its code and keeps the outcome as the pending
        /// save info.
        /// </summary>
        private async FSTask<FreeCreationSaveInfo> SaveFreeCreationProject(bool isAuto, bool isSnapSaved, byte[] captureData, string[] operations)
        {
            var info = new FreeCreationSaveInfo();
            try
            {
                string codes = await GetSaveCode();
                info.projectUrl = await _cppCodeCommonInfo.projectUrlDal.UploadProjectAsync(codes, 2, operations);
                info.success = !string.IsNullOrEmpty(info.projectUrl);
                info.code = info.success ? 0 : -1;
            }
            catch (Exception e)
            {
                IL2Log.LogError("SaveFreeCreationProject: " + e.Message, TAG);
                info.code = -1;
            }
            pendingFreeCreationSaveInfo = info;
            return info;
        }

        /// <summary>
        /// A png snapshot of the IDE screen; null, since nothing is rendered here to capture.
        /// </summary>
        private byte[] TakeSnapshot()
        {
            return null;
        }

        private static readonly Regex ErrorLinePattern = new Regex(@":(\d+):(\d+):\s*(.*)$");

        /// <summary>The last judged run: its code, pass and case counts, stderr status and error flag.</summary>
        private (string code, int passCaseCount, int caseCount, int currentPassCaseCount, int notStdErrorStatus, bool isRunError) _sixTuple;

        /// <summary>
        /// Reads compiler error lines ("file:line:column: message") into the parsed errors; a line
        /// without a position gets -1 for both.
        /// </summary>
        private static void ParseErrorLines(List<string> errorLines, ref OJParserErrorResult errorResult)
        {
            if (errorResult.ParsedErrors == null)
            {
                errorResult.ParsedErrors = new List<ParsedError>();
            }
            var info = new System.Text.StringBuilder();
            foreach (string line in errorLines)
            {
                Match m = ErrorLinePattern.Match(line);
                var error = new ParsedError { LineNumber = -1, ColumnNumber = -1, WarningMsgStrs = line.Trim() };
                if (m.Success)
                {
                    error.LineNumber = int.Parse(m.Groups[1].Value);
                    error.ColumnNumber = int.Parse(m.Groups[2].Value);
                    error.WarningMsgStrs = m.Groups[3].Value.Trim();
                }
                errorResult.ParsedErrors.Add(error);
                info.AppendLine(line);
            }
            if (string.IsNullOrEmpty(errorResult.Info))
            {
                errorResult.Info = info.ToString();
            }
        }

        /// <summary>Reads a run's request JSON back: its settings and what it printed ("stdout").</summary>
        private OJCommitCodeResult ParserCommitCodeResult(string requestResult)
        {
            var result = new OJCommitCodeResult();
            JsonData data = JsonMapper.ToObject(string.IsNullOrEmpty(requestResult) ? "{}" : requestResult);
            if (!data.IsObject)
            {
                return result;
            }
            if (data.ContainsKey("stdout") && data["stdout"] != null)
            {
                result.stdoutString = data["stdout"].ToString();
            }
            OJRunConfig config = default;
            if (data.ContainsKey("language") && data["language"] != null) config.language = data["language"].ToString();
            if (data.ContainsKey("timeLimit") && data["timeLimit"] != null && data["timeLimit"].IsInt) config.timeLimit = (int)data["timeLimit"];
            if (data.ContainsKey("memoryLimit") && data["memoryLimit"] != null && data["memoryLimit"].IsInt) config.memoryLimit = (int)data["memoryLimit"];
            if (data.ContainsKey("stdin") && data["stdin"] != null) config.stdin = data["stdin"].ToString();
            result.ojRunConfig = config;
            return result;
        }

        /// <summary>Whether judged errors are shown in the new form (as the judge gives them, not parsed here).</summary>
        private bool EnableNewError(OJJudgeResult judged)
        {
            return _cppCodeCommonInfo != null && _cppCodeCommonInfo.IsNewOJJudge;
        }

        /// <summary>Reports the judged result of a committed run.</summary>
        private void Send_JudgeCodeCommitResult(string committedCode, OJParserResult result)
        {
            var prop = new Dictionary<string, object>();
            prop["code_length"] = committedCode != null ? committedCode.Length : 0;
            prop["status"] = result.parsedResult != null ? result.parsedResult.status : -1;
            prop["case_count"] = result.parsedResult != null ? result.parsedResult.resultCases.Length : 0;
            SensorsAnalytics.SensorsDataAPI.Track("oj_judge_commit_result", prop);
        }

        /// <summary>Keeps the last judged run's six values.</summary>
        private void UpdateSixTuple(string judgedCode)
        {
            _sixTuple = (judgedCode, passCaseCount, caseCount, currentPassCaseCount, _NotStdErrorStatus, isRunError);
        }

        /// <summary>Shows the wait while a run is judged.</summary>
        private void ShowProgree()
        {
            UIModule.ShowModalWait();
        }

        /// <summary>Closes the wait shown while a run is judged.</summary>
        private void CloseOJRunningProgree()
        {
            UIModule.CloseModalWait();
        }

        /// <summary>Shows the OJ run output panel.</summary>
        private void ShowOJLocalRunner()
        {
            if (_ojRunOutputCom != null)
            {
                _ojRunOutputCom.visible = true;
            }
        }

        /// <summary>The signed-in user's id (0 when none).</summary>
        private long GetUserId(bool isRefresh)
        {
            return _appProxy != null ? _appProxy.UserId : 0;
        }

        /// <summary>Sends the code to the judge once more and prints its answer.</summary>
        private async FSTask CommitCodeAndGetResult(string committedCode)
        {
            string result = await OJ2CSSendMediator.SendCodeAndConfigData(new object[] { committedCode }, isLocalMode, committedCode, _CppPreGround);
            if (!string.IsNullOrEmpty(result))
            {
                AddTerminalTextAndScroll(result);
            }
        }

        /// <summary>Tracks how the run's passed cases compare with the total.</summary>
        private void SendStatisticsComparatetive()
        {
            var prop = new Dictionary<string, object>();
            prop["pass_case_count"] = passCaseCount;
            prop["case_count"] = caseCount;
            prop["current_pass_case_count"] = currentPassCaseCount;
            SensorsAnalytics.SensorsDataAPI.Track("oj_statistics_comparative", prop);
        }

        /// <summary>
        /// Ends a judged run: prints the page data's output or error and tells
        /// <paramref name="runComplete"/> whether the run passed without an error.
        /// </summary>
        private void OJRunningFinishedMainFunction(Action<bool> runComplete, string resultJson)
        {
            bool passed = false;
            if (!string.IsNullOrEmpty(resultJson))
            {
                try
                {
                    JsonData data = JsonMapper.ToObject(resultJson);
                    if (data.IsObject && data.ContainsKey("output") && data["output"] != null)
                    {
                        AddTerminalTextAndScroll(data["output"].ToString());
                    }
                    string err = data.IsObject && data.ContainsKey("errInfo") && data["errInfo"] != null ? data["errInfo"].ToString() : string.Empty;
                    if (!string.IsNullOrEmpty(err))
                    {
                        AddTerminalTextAndScroll(err);
                    }
                    passed = string.IsNullOrEmpty(err) && data.IsObject && data.ContainsKey("status") && data["status"].IsInt && (int)data["status"] == OJStatusInfo.AcStatusCode;
                }
                catch (Exception e)
                {
                    IL2Log.LogError("OJRunningFinishedMainFunction: " + e.Message, TAG);
                }
            }
            runComplete?.Invoke(passed);
        }
    }
}
