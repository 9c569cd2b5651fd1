namespace Scripts.Hotfix
{
    public partial class CppNewCodeCommonQuickInput
    {
        /// <summary>The kind of code whose files the quick input offers.</summary>
        public PythonSoftType ExtFileType { get; private set; } = PythonSoftType.Cpp_New;

        public void ChangeExtFileNode(PythonSoftType softType)
        {
            ExtFileType = softType;
        }
    }
}
