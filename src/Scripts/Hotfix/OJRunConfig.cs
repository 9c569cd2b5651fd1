namespace Scripts.Hotfix
{
    /// <summary>The limits and input a judged run used.</summary>
    public struct OJRunConfig
    {
        public string language;
        public int timeLimit;
        public int memoryLimit;
        public string stdin;
    }
}
