using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The hardware-function errors of the last C++ run.</summary>
    public class CppCommandErrorInfo
    {
        public static readonly CppCommandErrorInfo Instance = new CppCommandErrorInfo();

        public readonly List<HardwareFunc_Error_Base> errors = new List<HardwareFunc_Error_Base>();

        /// <summary>Clears the errors of an earlier run before <paramref name="error"/> is added.</summary>
        public void ResetCppCommandErrorInfo(HardwareFunc_Error_Base error)
        {
            errors.Clear();
        }

        public void CreateCppCommandErrorInfo(HardwareFunc_Error_Base error)
        {
            if (error != null)
            {
                errors.Add(error);
            }
        }
    }
}
