namespace Scripts.Hotfix
{
    /// <summary>
    /// Folders of the app's local store (<see cref="AppLocalStorageUtil"/>).
    /// </summary>
    public static class InternalStoragePath
    {
        public const string LIVE_MODE_INFO = "LiveModeInfo";
        public const string QUESTION = "Question";
    }
}
