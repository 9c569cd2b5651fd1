namespace Scripts.Hotfix
{
    /// <summary>
    /// The proxies' request cache. Proxies in this build keep their own data, so starting the
    /// course data again has nothing shared to empty.
    /// </summary>
    public static class ProxyCache
    {
        /// <summary>Starts the cache afresh (empty).</summary>
        public static void Init()
        {
        }
    }
}
