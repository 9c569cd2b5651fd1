namespace Scripts.Hotfix
{
    /// <summary>Where the app keeps its local data.</summary>
    public static class LocalDataManager
    {
        /// <summary>The folder of the local copies of the web pages (the IDE's "code/index.html", …).</summary>
        public static string LocalHtmlPath
        {
            get { return UnityEngine.Application.persistentDataPath + "/html"; }
        }
    }
}
