using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FairyGUI;
using UnityEngine;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// State and small helpers of the C++ IDE screen that its other pieces read and call but that
    /// none of them declares.
    /// </summary>
    public partial class CppCodeViewController
    {
        #region OJ judging state

        /// <summary>The code last sent to the judge.</summary>
        private string code;

        /// <summary>Error text reported by the page's JS engine for the current run, if any.</summary>
        private string jsErrorInfo;

        private int passCaseCount;
        private int caseCount;
        private int currentPassCaseCount;

        /// <summary>0: no stderr field; 1: non-blank stderr without "&gt;&gt; "; 2: otherwise.</summary>
        private int _NotStdErrorStatus;

        private string cpperrormsg;
        private string scratchExJudingInfoString;
        private string jsErrorExJudingInfoString;
        private string jsExJudingInfoString;
        private string jsExJudingComareInoformationInfoString;
        private string tableHeadString;

        /// <summary>Completion of a judge run; taken and cleared before it is invoked.</summary>
        public Action<string> js_Call_CS_OJRunningFinished;

        private string _CppPreGround = string.Empty;
        private string _tablename = string.Empty;
        private int _questionId;
        private string _CourseTaskId = string.Empty;
        private string _userPresetDataId = string.Empty;

        /// <summary>Set when the last run ended in an error.</summary>
        public bool isRunError;

        #endregion

        #region Screen state

        private bool _isHomeworkSaved;
        private bool _isInTest;

        /// <summary>The client H5 page shown for repeated code errors, empty when none.</summary>
        private string _currentClientH5;
        private bool _clientH5ShowByErrorCount;

        private byte[] _curProjectDataBytes;

        /// <summary>Per question: the student's custom code as split by CodeToArrayString.</summary>
        private readonly Dictionary<int, string[]> _customCodeDict = new Dictionary<int, string[]>();

        /// <summary>Per question: the file name the custom code was saved under.</summary>
        private readonly Dictionary<int, string> _customCodeFilePath = new Dictionary<int, string>();

        private GTextField _txtComplete;
        private string _gameId;
        /// <summary>The template's hidden items (each a JSON object with type and content), null when none.</summary>
        private Newtonsoft.Json.Linq.JArray hiddenContent;

        #endregion

        #region Small helpers

        /// <summary>A URL is usable when it is not blank.</summary>
        private bool CheckUrl(string url)
        {
            return !string.IsNullOrWhiteSpace(url);
        }

        /// <summary>Scratch project files end in .sb3.</summary>
        private bool IsScratchFileName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && fileName.EndsWith(".sb3", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Decodes code bytes as UTF-8 text; with <paramref name="trimBom"/> a leading BOM is dropped.</summary>
        private string CodeStringBuilder(bool trimBom, byte[] data)
        {
            if (data == null) return string.Empty;
            var text = Encoding.UTF8.GetString(data);
            if (trimBom && text.Length > 0 && text[0] == '\uFEFF')
            {
                text = text.Substring(1);
            }
            return text;
        }

        #endregion

        #region Quit and state helpers

        /// <summary>Whether the screen currently shows essay tips.</summary>
        private bool HasEssayTips { get; set; }

        /// <summary>
        /// Appends a line to the OJ output list and scrolls it to the end.
        /// </summary>
        private void AddTerminalTextAndScroll(string text)
        {
            if (text == null) return;
            var lines = new List<string>();
            if (outputMsgList != null) lines.AddRange(outputMsgList);
            lines.Add(text);
            outputMsgList = lines.ToArray();
            if (_ojOutputList == null) return;
            if (_ojRunOutputCom != null && !_ojRunOutputCom.visible) _ojRunOutputCom.visible = true;
            _ojOutputList.numItems = outputMsgList.Length;
            _ojOutputList.ResizeToFit();
            if (outputMsgList.Length > 0) _ojOutputList.ScrollToView(outputMsgList.Length - 1);
        }

        /// <summary>Records a run error so the next run starts clean.</summary>
        private void ShowErrorUI()
        {
            isRunError = true;
            if (_ojRunOutputCom != null) _ojRunOutputCom.visible = true;
        }

        #endregion

        #region Rule and focus

        /// <summary>The rule proxy, or null while none is registered.</summary>
        private RuleProxy _rule => Facade.RetrieveProxy("RuleProxy") as RuleProxy;

        /// <summary>Tells the rest of the screen that the editor gained or lost focus.</summary>
        private void TriggerOnIdeFocus()
        {
            Facade.SendNotification(isIdeFocus ? "EVT_PYTHON_IDE_FOCUS" : "EVT_PYTHON_IDE_NO_FOCUS", null, null);
        }


        /// <summary>The learning proxy of the current course.</summary>
        private MortonLearningProxy learningProxy => _courseProxy?.LearningProxy;

        /// <summary>The finish panel of the screen; null until one is attached.</summary>
        private GameFinishViewController gameFinishViewController;

        /// <summary>The standard (non-OJ) terminal of the screen: the terminal view itself.</summary>
        private GComponent _standardTerminalCom => _terminalView;

        /// <summary>The code to save: what the editor holds now.</summary>
        private async FSTask<string> GetSaveCode()
        {
            return await GetEditorString();
        }

        /// <summary>The language this screen edits.</summary>
        private string GetCodeLang()
        {
            return "cpp";
        }

        /// <summary>Waits until the block IDE reports ready, at most as long as a JS file may take to set.</summary>
        private async FSTask CheckReady()
        {
            await WaitUtilOrTimeOut(() => scratchIdeIsReady, JS_FILE_SET_TIMEOUT);
        }

        /// <summary>Whether the open file's code has changes not yet cached; nothing marks it saved yet, so every cache call runs.</summary>
        private eCodeState _nChangeCodeState = eCodeState.changed;

        /// <summary>The app-wide commit-limit flag, kept on AppProxy.</summary>
        private bool IsLimitCommitJudged
        {
            get => _appProxy.IsLimitCommitJudged;
            set => _appProxy.IsLimitCommitJudged = value;
        }

        /// <summary>
        /// Calls a page function with one object argument: the dictionary, written as JSON (which
        /// is a JS object literal), in both the IDE and the H5 page.
        /// </summary>
        public void CallJsCode(string funcName, Dictionary<string, object> args, bool enableLog = true)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(args ?? new Dictionary<string, object>());
            var call = funcName + "(" + json + ")";
            _ideBrowser?.EvaluateJavaScript(call, data => { if (enableLog) IL2Log.Log(funcName + "-----IDE-----" + json, TAG); });
            _webH5Browser?.EvaluateJavaScript(call, data => { if (enableLog) IL2Log.Log("-----webH5-----" + json, TAG); });
        }

        /// <summary>
        /// Calls a page function of the IDE with one string argument and hands back what the page
        /// returns; null when there is no IDE page.
        /// </summary>
        private FSTask<string> CallJsCodeWithResultAsync(string funcName, string value)
        {
            var source = new FSTaskCompletionSource<string>();
            if (_ideBrowser == null)
            {
                source.SetResult(null);
                return source.Task;
            }
            var literal = Newtonsoft.Json.JsonConvert.SerializeObject(value ?? string.Empty);
            _ideBrowser.EvaluateJavaScript(funcName + "(" + literal + ")", data => source.TrySetResult(data));
            return source.Task;
        }
        #endregion
    }
}
