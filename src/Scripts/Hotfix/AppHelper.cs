namespace Scripts.Hotfix
{
    /// <summary>Questions about the kind of app build that runs.</summary>
    public static class AppHelper
    {
        /// <summary>
        /// Whether this build is the middleware version (the app embedded in another host app),
        /// which loads its course data later. A standalone build is not.
        /// </summary>
        public static bool IsMidwareVersion()
        {
            return false;
        }
    }
}
