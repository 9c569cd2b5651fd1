namespace Scripts.Hotfix
{
    /// <summary>Hands out the registered <see cref="AppProxy"/>.</summary>
    public static class AppProxyFactory
    {
        /// <summary>The app proxy registered with the facade (null before it is registered).</summary>
        public static AppProxy instance
        {
            get { return AppProxy.Instance; }
        }
    }
}
