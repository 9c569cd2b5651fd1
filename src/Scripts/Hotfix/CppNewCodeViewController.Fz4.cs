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
        /// Text typed through the quick input while a program waits for input: handed on to the
        /// running program as its next input line.
        /// </summary>
        protected void InputCallback(string input)
        {
            SendInputCC(input);
        }
    }
}
