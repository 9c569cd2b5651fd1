using System;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeCommonQuickInput
    {
        /// <summary>
        /// Set by the hardware IDE when it registers: where text typed through the quick input is
        /// handed on (the spelling is the callers').
        /// </summary>
        public Action<string> inputCalback;
    }
}
