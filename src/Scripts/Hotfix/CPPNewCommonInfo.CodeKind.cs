namespace Scripts.Hotfix
{
    public partial class CPPNewCommonInfo
    {
        /// <summary>The kind of code this IDE edits.</summary>
        public PythonSoftType pythonSoftType = PythonSoftType.Cpp_New;
    }
}
