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

        /// <summary>Judges the current OJ code: submits it to the judge (OnOJCompleteClicked).</summary>
        private async void OnumpOJCodeOperation()
        {
            await OnOJCompleteClicked();
        }
    }
}
