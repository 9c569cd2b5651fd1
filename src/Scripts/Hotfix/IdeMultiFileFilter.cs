namespace Scripts.Hotfix
{
    /// <summary>Picks the files of a multi-file code project that a lesson works on.</summary>
    public class IdeMultiFileFilter
    {
        /// <summary>The project's main file (relative path).</summary>
        public string GetMultifileManFile()
        {
            return IdeMultiFileUtil.GetMultifileManFile(true);
        }
    }
}
