using System;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController
    {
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
