namespace Scripts.Hotfix
{
    /// <summary>A hardware-function error that the C++ page detects in a program (its JSON).</summary>
    public class HardwareFunc_Error_Base
    {
    }
}
