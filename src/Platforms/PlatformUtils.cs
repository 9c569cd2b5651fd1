using System.Collections.Generic;
using System.Linq;

namespace Platforms
{
    /// <summary>Helpers for the platform bridges.</summary>
    public static class PlatformUtils
    {
        /// <summary>
        /// Joins file extensions (without dots, e.g. "json") into the one string the bridges'
        /// file dialogs take: "json;py". Empty entries are left out.
        /// </summary>
        public static string BuildExtensionStr(List<string> extensions)
        {
            if (extensions == null)
            {
                return string.Empty;
            }
            return string.Join(";", extensions.Where(e => !string.IsNullOrEmpty(e)).Select(e => e.TrimStart('.', '*')));
        }

        /// <summary>The extensions of a string built by <see cref="BuildExtensionStr"/>.</summary>
        public static List<string> SplitExtensionStr(string extensions)
        {
            if (string.IsNullOrEmpty(extensions))
            {
                return new List<string>();
            }
            return extensions.Split(';').Where(e => e.Length > 0).ToList();
        }
    }
}
