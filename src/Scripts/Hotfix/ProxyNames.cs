namespace Scripts.Hotfix
{
    /// <summary>The registered names of the proxies (each proxy's Name, its class name).</summary>
    public static class ProxyNames
    {
        public const string AppProxy = "AppProxy";
        public const string LessonProxy = "LessonProxy";
        public const string HomepageProxy = "HomepageProxy";
        public const string FreeCreationProxy = "FreeCreationProxy";
    }
}
