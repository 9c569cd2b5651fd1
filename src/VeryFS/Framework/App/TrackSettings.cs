namespace VeryFS.Framework.App
{
    /// <summary>
    /// Settings of the analytics events: the product name sent with every event and the
    /// addresses of the analytics servers. The addresses are empty until the app is given
    /// them; with none, events are only kept locally.
    /// </summary>
    public static class TrackSettings
    {
        /// <summary>The product name sent with every event (set at start-up).</summary>
        public static string ProductName = string.Empty;

        /// <summary>The analytics server of production.</summary>
        public static string ServerUrl = string.Empty;

        /// <summary>The analytics server of the test environment.</summary>
        public static string TestServerUrl = string.Empty;
    }
}
