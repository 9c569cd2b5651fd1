using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of the C++ IDE controller that its pieces call but no piece holds: the windowed
    /// stage's keyboard and console helpers, the sandbox hand-off of script data and the OJ
    /// submit step.
    /// </summary>
    public partial class CppNewCodeViewController
    {
        /// <summary>Set once the web editor answers window.CheckIsReady(): its methods are loaded.</summary>
        private bool IsLoadMethodsFinish;

        /// <summary>Shows or hides the custom keyboard of the quick input.</summary>
        private void ShowDiyKeyboard(bool show)
        {
            if (_commonQuickInput == null)
            {
                return;
            }
            _commonQuickInput.showDiyKeyboard = show;
            if (_commonQuickInput.diyKeyboard != null)
            {
                _commonQuickInput.diyKeyboard.visible = show;
            }
        }

        /// <summary>Moves the keyboard focus to or away from the stage's input field.</summary>
        private void SetScratchInputFocus(bool focus)
        {
            CallJsCode("SetScratchInputFocus", focus ? "true" : "false");
        }

        /// <summary>Empties the console and tells whoever listens for it.</summary>
        private void OnClearConsole()
        {
            ClearConsole();
            onClearConsole?.Invoke();
        }

        /// <summary>
        /// Hands the encoded script data to the sandbox. The verifying flag stays up until the
        /// sandbox answers (the answer clears it).
        /// </summary>
        private async FSTask VerifyJsResult(string jsValueContent)
        {
            isJsVerifyIng = true;
            CallJsCode("VerifyJsResult", jsValueContent ?? string.Empty);
            await FSTask.CompletedTask;
        }

        /// <summary>
        /// The prelude that goes before the learner's code. No error prelude is known here, so it
        /// is empty (GetProjectData still adds its ";" and line break).
        /// </summary>
        private string GetWrongString()
        {
            return string.Empty;
        }

        /// <summary>Judges the current OJ code: runs the submit with the terminal's output.</summary>
        private void OnumpOJCodeOperation()
        {
            CallJsCode("OJSubmit", CppNewCodeCommonTerminal?.rawText ?? string.Empty);
        }
    
        /// <summary>
        /// Posts the parameters as JSON to the URL and reads the answer as T. A token, when given,
        /// goes in the Authorization header. Failures come back as an unsucceeded response (shown
        /// as a tip when showError is set).
        /// </summary>
        private async FSTask<ResponseHelper> Post<T>(string url, Dictionary<string, string> header, string token,
            Dictionary<string, object> paramDictionary, bool showError) where T : class
        {
            var result = new ResponseHelper();
            var headers = header != null ? new Dictionary<string, string>(header) : new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(token))
            {
                headers["Authorization"] = token;
            }
            try
            {
                string body = JsonConvert.SerializeObject(paramDictionary ?? new Dictionary<string, object>());
                string answer = await HttpHelper.Post(url, body, headers);
                result.text = answer;
                result.response = string.IsNullOrEmpty(answer) ? null : JsonConvert.DeserializeObject<T>(answer);
                result.isSucceeded = result.response != null;
            }
            catch (Exception e)
            {
                result.isSucceeded = false;
                result.text = e.Message;
                if (showError)
                {
                    AppBridge.Instance.ShowTip(e.Message);
                }
            }
            return result;
        }
    }
}
