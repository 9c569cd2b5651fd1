namespace Scripts.Hotfix
{
    /// <summary>Paths of files on a board.</summary>
    public static class FileHelper
    {
        /// <summary>The board path of the Python file with the given id.</summary>
        public static string GetPath(string fileId)
        {
            return "/" + fileId + ".py";
        }
    }
}
