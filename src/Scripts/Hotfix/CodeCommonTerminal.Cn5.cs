namespace Scripts.Hotfix
{
    public abstract partial class CodeCommonTerminal
    {
        /// <summary>Whether the terminal shows output of a run still going on.</summary>
        public bool IsCurrentRunning { get; set; }
    }
}
