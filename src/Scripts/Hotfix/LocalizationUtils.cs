using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>Marks a text for translation and gives its text in the current language.</summary>
    public static class LocalizationUtils
    {
        /// <summary>The translation of <paramref name="text"/> (the text itself when there is none).</summary>
        public static string __(string text)
        {
            return I18NEx.Str(text);
        }
    }
}
