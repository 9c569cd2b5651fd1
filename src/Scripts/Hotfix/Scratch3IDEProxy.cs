namespace Scripts.Hotfix
{
    /// <summary>The Scratch 3 IDE's names.</summary>
    public static class Scratch3IDEProxy
    {
        /// <summary>The log source of the Python error explanations.</summary>
        public const string PYTHON_DES_SOURCEER03 = "PYTHON_DES_SOURCEER03";
    }
}
