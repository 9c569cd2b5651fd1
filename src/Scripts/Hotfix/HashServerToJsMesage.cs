using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The message that asks the web code editor to turn the student's code back into the form
    /// the server hashes, and carries what the check found: the terminal text, the JS error and
    /// whether the hidden test failed. The callbacks pass the editor's output on to the screen.
    /// </summary>
    public class HashServerToJsMesage
    {
        public bool isHomework;
        /// <summary>The editor command that performs the revert ("revertJsToServer" or the homework form).</summary>
        public string action;
        public PythonSoftIdeType ideType;

        public Action<string, bool> onTerminalPrint;
        public Action<string> onErrorLine;
        public Action onWaitingInput;
        public Action<string> onBrocPython;
        public Func<string> getCodeLang;
        public Func<int, int> setDebugCodeType;

        /// <summary>True when the hidden test of the reverted code failed.</summary>
        public bool JSTestFail;
        /// <summary>Terminal output gathered during the check.</summary>
        public string realTerminalPrintStr = string.Empty;
        /// <summary>Error message of the JS engine, if any.</summary>
        public string JSErrorMessage = string.Empty;
        /// <summary>Input rules of the hidden test, separated by "%%".</summary>
        public string testInputRules = string.Empty;

        public HashServerToJsMesage(bool isHomework, string action, PythonSoftIdeType ideType,
            Action<string, bool> onTerminalPrint, Action<string> onErrorLine, Action onWaitingInput,
            Action<string> onBrocPython, Func<string> getCodeLang, Func<int, int> setDebugCodeType)
        {
            this.isHomework = isHomework;
            this.action = action;
            this.ideType = ideType;
            this.onTerminalPrint = onTerminalPrint;
            this.onErrorLine = onErrorLine;
            this.onWaitingInput = onWaitingInput;
            this.onBrocPython = onBrocPython;
            this.getCodeLang = getCodeLang;
            this.setDebugCodeType = setDebugCodeType;
        }
    }
}
