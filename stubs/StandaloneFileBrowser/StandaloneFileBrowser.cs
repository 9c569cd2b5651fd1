// Stand-in for the Standalone File Browser plugin's SFB.StandaloneFileBrowser (the plugin is not
// here): there is no desktop to show a file dialog on, so a dialog answers at once with the file
// a setting names, as if the user chose it: HOTFIX_OPEN_FILE for an open dialog (an existing file
// whose extension one of the filters takes), HOTFIX_SAVE_FILE for a save dialog. Without the
// setting (or with a file the open dialog would not offer) it answers as cancelled.
using System;
using System.IO;

namespace SFB
{
    /// <summary>Native open and save file dialogs, answered from settings.</summary>
    public static class StandaloneFileBrowser
    {
        /// <summary>Asks for files to open; the callback gets HOTFIX_OPEN_FILE, or an empty list (cancelled).</summary>
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string file = Environment.GetEnvironmentVariable("HOTFIX_OPEN_FILE");
            bool chosen = !string.IsNullOrEmpty(file) && File.Exists(file) && Offers(extensions, file);
            if (cb != null)
            {
                cb(chosen ? new[] { file } : new string[0]);
            }
        }

        /// <summary>Asks where to save a file; the callback gets HOTFIX_SAVE_FILE, or an empty path (cancelled).</summary>
        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            if (cb != null)
            {
                cb(Environment.GetEnvironmentVariable("HOTFIX_SAVE_FILE") ?? "");
            }
        }

        private static bool Offers(ExtensionFilter[] filters, string file)
        {
            if (filters == null || filters.Length == 0)
            {
                return true;
            }
            string extension = Path.GetExtension(file).TrimStart('.');
            foreach (ExtensionFilter filter in filters)
            {
                foreach (string offered in filter.Extensions ?? new string[0])
                {
                    if (offered == "*" || string.Equals(offered.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
