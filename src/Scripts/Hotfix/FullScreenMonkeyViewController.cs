namespace Scripts.Hotfix
{
    /// <summary>The full-screen monkey view.</summary>
    public static class FullScreenMonkeyViewController
    {
        public const string s_viewName = "FullScreenMonkeyView";
    }
}
