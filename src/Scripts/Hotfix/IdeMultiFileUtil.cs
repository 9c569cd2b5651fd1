namespace Scripts.Hotfix
{
    /// <summary>Paths of a multi-file code project.</summary>
    public static class IdeMultiFileUtil
    {
        /// <summary>The project's main file (relative path).</summary>
        public const string MainFile = "main" + ".cpp";

        /// <summary>
        /// The main file of the project: the synced copy, or with <paramref name="isSynced"/>
        /// false the local copy kept under "local/".
        /// </summary>
        public static string GetMultifileManFile(bool isSynced = true)
        {
            return isSynced ? MainFile : "local/" + MainFile;
        }
    }
}
