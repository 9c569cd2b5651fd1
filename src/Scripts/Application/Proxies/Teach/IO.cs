namespace Scripts.Application.Proxies.Teach
{
    /// <summary>Reads of local files.</summary>
    public static class IO
    {
        /// <summary>The whole text of the file at <paramref name="path"/> (UTF-8); null when there is no such file.</summary>
        public static string ReadText(string path)
        {
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;
        }
    }
}
