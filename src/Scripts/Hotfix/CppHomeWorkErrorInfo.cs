/*
 * Keeps one shared list of hardware-function errors, which ResetCppCommandOJErrorInfo empties and
 * CreateCppCommandOJErrorInfo appends to.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The hardware-function errors of the last homework (OJ) run.</summary>
    public class CppHomeWorkErrorInfo
    {
        public static readonly CppHomeWorkErrorInfo Instance = new CppHomeWorkErrorInfo();

        public readonly List<HardwareFunc_Error_Base> ojErrors = new List<HardwareFunc_Error_Base>();

        public void ResetCppCommandOJErrorInfo()
        {
            ojErrors.Clear();
        }

        public void CreateCppCommandOJErrorInfo(HardwareFunc_Error_Base error)
        {
            // Null errors are skipped rather than stored.
            if (error != null)
            {
                ojErrors.Add(error);
            }
        }
    }
}
