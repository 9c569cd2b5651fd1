namespace Scripts.Hotfix
{
    /// <summary>Names of children in the popups' layouts, for <c>GetChild</c>.</summary>
    public static class UIName
    {
        public const string bgClick = "bgClick";
        public const string container = "container";
        public const string btnConnect = "btnConnect";
        public const string btnUnConnect = "btnUnConnect";
        public const string btnCheckTime = "btnCheckTime";
    }
}
