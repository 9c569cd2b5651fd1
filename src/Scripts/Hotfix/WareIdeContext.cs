namespace Scripts.Hotfix
{
    /// <summary>What the hardware IDE works on: the id of the code file on the board.</summary>
    public static class WareIdeContext
    {
        /// <summary>The id of the board's main code file.</summary>
        public static string codeFileId = "main";
    }
}
