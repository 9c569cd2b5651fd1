using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The texts that popups show, by key, in the current language (the key itself when the
    /// language table has none).
    /// </summary>
    public class WindowContentText : Singleton<WindowContentText>
    {
        /// <summary>The text of <paramref name="key"/>.</summary>
        public string Content(string key)
        {
            return key.Str();
        }
    }
}
