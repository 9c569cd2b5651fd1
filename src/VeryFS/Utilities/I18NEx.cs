using System;
using System.Collections.Generic;

namespace VeryFS.Utilities
{
    /// <summary>
    /// The translated texts of the current language, by key. <see cref="InitLanguage"/> adds a
    /// language's texts (a second call for the same language adds to the first, later keys
    /// replacing earlier ones); <see cref="Str"/> looks a key up and gives the key itself when it
    /// has no text, so a missing translation shows its key. <c>"Key".Str()</c> is the same lookup.
    /// </summary>
    public static class I18NEx
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, Dictionary<string, string>> Languages =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The current language code (e.g. "zh"); null before any texts are loaded.</summary>
        public static string Language { get; private set; }

        /// <summary>Adds the texts of a language and makes it the current one.</summary>
        public static void InitLanguage(string language, Dictionary<string, string> texts)
        {
            if (language == null)
            {
                throw new ArgumentNullException(nameof(language));
            }
            lock (Gate)
            {
                Dictionary<string, string> table;
                if (!Languages.TryGetValue(language, out table))
                {
                    table = new Dictionary<string, string>();
                    Languages.Add(language, table);
                }
                if (texts != null)
                {
                    foreach (var pair in texts)
                    {
                        table[pair.Key] = pair.Value;
                    }
                }
                Language = language;
            }
        }

        /// <summary>The text of the key in the current language, or the key when it has none.</summary>
        public static I18NString Str(this string key)
        {
            if (key == null)
            {
                return new I18NString(string.Empty);
            }
            lock (Gate)
            {
                Dictionary<string, string> table;
                string text;
                if (Language != null && Languages.TryGetValue(Language, out table)
                    && table.TryGetValue(key, out text) && text != null)
                {
                    return new I18NString(text);
                }
            }
            return new I18NString(key);
        }
    }
}
