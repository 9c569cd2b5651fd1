// Stand-in for the Standalone File Browser plugin's SFB.StandaloneFileBrowser (the plugin is not
// here): there is no desktop to show a file dialog on, so every dialog answers at once as if the
// user cancelled (no files chosen).
using System;

namespace SFB
{
    /// <summary>Native open and save file dialogs (none here: each one is cancelled).</summary>
    public static class StandaloneFileBrowser
    {
        /// <summary>Asks for files to open; the callback gets an empty list (cancelled).</summary>
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            if (cb != null)
            {
                cb(new string[0]);
            }
        }

        /// <summary>Asks where to save a file; the callback gets an empty path (cancelled).</summary>
        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            if (cb != null)
            {
                cb("");
            }
        }
    }
}
