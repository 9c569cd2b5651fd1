namespace Scripts.Hotfix
{
    /// <summary>Names of the code editor page's functions.</summary>
    public static class CodeConstDefine
    {
        /// <summary>Tells the page that a file is to be opened in a tab.</summary>
        public const string SetNeedOpenFile = "SetNeedOpenFile";
    }
}
