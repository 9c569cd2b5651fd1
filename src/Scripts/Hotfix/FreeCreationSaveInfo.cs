namespace Scripts.Hotfix
{
    /// <summary>The outcome of saving a free-creation project.</summary>
    public class FreeCreationSaveInfo
    {
        /// <summary>Whether the project was saved.</summary>
        public bool success;

        /// <summary>The result code (0 on success, -1 when the upload failed).</summary>
        public int code;

        /// <summary>The saved project's URL.</summary>
        public string projectUrl;
    }
}
