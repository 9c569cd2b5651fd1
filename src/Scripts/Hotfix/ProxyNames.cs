namespace Scripts.Hotfix
{
    /// <summary>The registered names of the proxies.</summary>
    public static class ProxyNames
    {
        public const string AppProxy = global::Scripts.Hotfix.AppProxy.Name;
        public const string LessonProxy = global::Scripts.Hotfix.LessonProxy.Name;
        public const string HomepageProxy = global::Scripts.Hotfix.HomepageProxy.Name;
        public const string FreeCreationProxy = global::Scripts.Hotfix.FreeCreationProxy.Name;
    }
}
