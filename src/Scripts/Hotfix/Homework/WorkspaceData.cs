namespace Scripts.Hotfix
{
    /// <summary>
    /// What a code editor held: the text code and the blocks (as JSON).
    /// </summary>
    public class WorkspaceData
    {
        /// <summary>The text code.</summary>
        public string textCode;

        /// <summary>The blocks, as JSON.</summary>
        public string blocklyCode;
    }
}
