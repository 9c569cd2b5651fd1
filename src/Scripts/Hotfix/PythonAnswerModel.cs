namespace Scripts.Hotfix
{
    /// <summary>
    /// A cloud draft of the Python-with-Scratch IDE: the Python project, the Scratch project
    /// (base64) and flag bits in <c>returnCode</c> (0x1: the draft's code replaces the local
    /// file, 0x2: <c>actionCount</c> is restored).
    /// </summary>
    public class PythonAnswerModel
    {
        public int returnCode;
        public int actionCount;
        public string scratchInfo;
        public PythonConfigModel python;
    }
}
