using System;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Text configuration lookups.
    /// </summary>
    public static class ConfigurationExt
    {
        /// <summary>
        /// A lookup (key, fallback) → text: the localized text of the key when there is one,
        /// else the fallback. <paramref name="useFallback"/> false gives the key itself when no
        /// text is found.
        /// </summary>
        public static Func<string, string, string> CreateMergedConfiguration(bool useFallback)
        {
            return (key, fallback) =>
            {
                string text = key.Str();
                if (!string.IsNullOrEmpty(text) && text != key)
                {
                    return text;
                }
                return useFallback ? fallback : key;
            };
        }
    }
}
