namespace Scripts.Hotfix
{
    /// <summary>
    /// The code of a block program: its text form and its blocks.
    /// </summary>
    public class CodeData
    {
        /// <summary>The program as text.</summary>
        public string text = string.Empty;

        /// <summary>The blocks, as JSON.</summary>
        public string blocks = string.Empty;
    }
}
