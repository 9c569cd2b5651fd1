namespace Scripts.Hotfix
{
    /// <summary>
    /// The server environment the app talks to (WebAPI.Environment).
    /// </summary>
    public enum ServerEnvironment
    {
        /// <summary>A testing environment (WebAPI.IsTesting).</summary>
        Testing,
        /// <summary>Production.</summary>
        Product,
    }
}
