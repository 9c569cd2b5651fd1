namespace Scripts.Hotfix
{
    /// <summary>The names of the app shell's (Flutter side) pages and calls.</summary>
    public static class FlutterUtil
    {
        /// <summary>The shell's call that goes to a scene.</summary>
        public const string _gotoScene = "gotoScene";
    }
}
