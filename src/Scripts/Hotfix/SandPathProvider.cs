namespace Scripts.Hotfix
{
    /// <summary>The app's sandbox folders.</summary>
    public static class SandPathProvider
    {
        /// <summary>The folder that stays between runs (the engine's persistent data path).</summary>
        public static string persistentDataPath
        {
            get { return UnityEngine.Application.persistentDataPath; }
        }
    }
}
