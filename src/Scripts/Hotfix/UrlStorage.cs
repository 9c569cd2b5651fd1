namespace Scripts.Hotfix
{
    /// <summary>The URLs of a course's web pages.</summary>
    public class UrlStorage
    {
        /// <summary>The C++ IDE's H5 page.</summary>
        public string cppH5Url = string.Empty;
    }
}
