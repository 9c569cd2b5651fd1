namespace Scripts.Hotfix
{
    /// <summary>The server's answer to copying a sample project: the new project's course and where its files are.</summary>
    public class AISampleResult
    {
        /// <summary>The course of the new project; -1 when nothing was copied.</summary>
        public long courseId = -1;

        /// <summary>The base URL of the copied project's files ("/Zip.zip" is its archive).</summary>
        public string projectCode;
    }
}
