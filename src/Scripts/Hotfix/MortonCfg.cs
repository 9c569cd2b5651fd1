namespace Scripts.Hotfix
{
    /// <summary>Fixed settings of the course player's IDEs.</summary>
    public static class MortonCfg
    {
        /// <summary>
        /// The version of the Python IDE project package the server hands out; a local package
        /// of another version is downloaded again.
        /// </summary>
        public const string ServerPythonIDEVersion = "2.0.1";
    }
}
