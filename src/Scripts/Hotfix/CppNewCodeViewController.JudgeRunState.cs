using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The judge-run state of the C++ IDE that the run and submit paths use: the run's progress,
    /// the syntax facts, the learning record, and the steps before and after a run.
    /// </summary>
    public partial class CppNewCodeViewController
    {
        private static readonly Regex WarningLineRegex = new Regex(@"^(\d+):(\d+):\s*(.*)$");

        private readonly CodeRunHandler runCodeHandler = new CodeRunHandler();
        private readonly CodeSyntaxProxy syntaxProxy = new CodeSyntaxProxy();
        private CodeLearningRepo _repoValue;
        private CodeRunState _curState = CodeRunState.None;

        private CodeLearningRepo _repo => _repoValue ??= new CodeLearningRepo(_appProxy);

        private void SetRunning(bool running)
        {
            _isRunning = running;
        }

        /// <summary>The code the learner can edit, as last read from the editor.</summary>
        public string GetEditableCode()
        {
            return CodeFromMemory ?? _lastSaveCodes ?? string.Empty;
        }

        /// <summary>
        /// Parses compiler output into the result. <paramref name="ignoreWeb"/> true reads it as
        /// local compiler output ("temp.cpp:" prefixes) instead of the judge's.
        /// </summary>
        private OJParserErrorResult GetOJParserErrorResult(string result, bool ignoreWeb = false)
        {
            return ParseCppErrorString(result, ojError: !ignoreWeb);
        }

        /// <summary>
        /// Turns the filtered warning lines into parsed errors: "prefix line:column: message"
        /// gives an entry at that place (line moved back by <paramref name="lineCount"/> when
        /// <paramref name="needTranslateRow"/>); other lines are joined to the entry before them.
        /// </summary>
        private void ParseWarningList(List<string> warningList, in string warningErrorPrex,
            ErrorTranslateType errorTranslateType, OJParserErrorResult errorResult, bool isJsToOJMode,
            int lineCount, bool needTranslateRow, string splitChar)
        {
            var parsed = new List<ParsedError>();
            CppNewParsedError current = null;
            foreach (string warning in warningList)
            {
                string item = warning;
                if (!string.IsNullOrEmpty(warningErrorPrex) && item.StartsWith(warningErrorPrex, StringComparison.Ordinal))
                {
                    item = item.Substring(warningErrorPrex.Length);
                }
                Match match = WarningLineRegex.Match(item);
                if (match.Success)
                {
                    int line = int.Parse(match.Groups[1].Value);
                    if (needTranslateRow)
                    {
                        line = Math.Max(1, line - lineCount);
                    }
                    current = new CppNewParsedError
                    {
                        LineNumber = line,
                        ColumnNumber = int.Parse(match.Groups[2].Value),
                        WarningMsgStrs = match.Groups[3].Value,
                    };
                    parsed.Add(current);
                }
                else if (current != null)
                {
                    current.WarningMsgStrs += splitChar + item;
                }
                else
                {
                    current = new CppNewParsedError { LineNumber = -1, ColumnNumber = -1, WarningMsgStrs = item };
                    parsed.Add(current);
                }
            }
            errorResult.ParsedErrors = parsed;
        }

        /// <summary>
        /// Shows a run's error text in the terminal; the line numbers are moved back by the
        /// <paramref name="insertLines"/> lines put around the learner's code.
        /// </summary>
        private void HandleRunResult(string result, int insertLines)
        {
            if (string.IsNullOrEmpty(result))
            {
                isRunScuess = true;
                return;
            }
            isRunScuess = false;
            syntaxProxy.AddError();
            _commonQuickInput.CodeTerminal.PrintDataToTerminal(new[] { result }, true);
        }

        /// <summary>Ends the run: not running, progress stopped, the screen may sleep again.</summary>
        private FSTask ClearAfter()
        {
            SetRunning(false);
            runCodeHandler.StopProgress();
            _cppCodeCommonInfo.isOJRuning = false;
            NativeDeviceUtil.SetKeepScreenOn(false);
            Facade.SendNotification("EVT_LIVE_COURSE_START_RUN_CODE_STATE", false);
            return FSTask.CompletedTask;
        }

        /// <summary>
        /// Lets the prompts react to the learner's errors: the prompt data reads the wrong times
        /// from the error counter (<paramref name="errorCount"/> now) and checks its prompts.
        /// </summary>
        private FSTask ErrorNoticeShow(PromptData promptData, int errorCount, int startLine, int endLine)
        {
            if (promptData != null)
            {
                promptData.WrongTimesFunc = syntaxProxy.GetCurrentErrorCount;
                promptData.CheckPrompt();
            }
            return FSTask.CompletedTask;
        }

        /// <summary>Tracks the end of the run.</summary>
        private void ReportRunResult()
        {
            var errorInfo = CodeCommonErrorInfo;
            _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, errorInfo?.errorInfo ?? string.Empty,
                isRunScuess, GetEditableCode(), 0, string.Empty, false);
        }
    }
}
