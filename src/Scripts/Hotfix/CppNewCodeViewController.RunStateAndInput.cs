using System;
using Common;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController
    {
        /// <summary>Run state of the code screen's panel, set back to none when a judging stops.</summary>
        public RunState runState = RunState.none;

        /// <summary>Whether the JS engine that judges the code is still running.</summary>
        public bool isJsEngineRuning;

        /// <summary>
        /// Clears the terminal and prints an OJ message there in the error colour, so that only
        /// the latest judging message shows.
        /// </summary>
        private void ClearAndPrintToTerminal(string text)
        {
            _commonQuickInput?.CodeTerminal?.ClearTerminal();
            PrintToTerminal(text, true);
        }

        /// <summary>
        /// Text typed through the quick input while a program waits for input: handed on to the
        /// running program as its next input line.
        /// </summary>
        protected void InputCallback(string input)
        {
            SendInputCC(input);
        }
    }
}
