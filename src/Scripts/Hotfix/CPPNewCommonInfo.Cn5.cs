namespace Scripts.Hotfix
{
    public partial class CPPNewCommonInfo
    {
        /// <summary>The kind of code this IDE edits.</summary>
        public PythonSoftType pythonSoftType = PythonSoftType.Cpp_New;

        /// <summary>The question this IDE is attached to (its runs are tracked under it).</summary>
        public string attachQuestionId;

        /// <summary>The code the learner's run was made with, as the error parser reads it.</summary>
        public string inputCode;
    }
}
