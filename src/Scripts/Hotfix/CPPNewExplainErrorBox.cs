namespace Scripts.Hotfix
{
    /// <summary>The box that explains a C++ error: the error it shows.</summary>
    public class CPPNewExplainErrorBox
    {
        public CPPNewErrorInfo CodeCommonErrorInfo;
    }
}
