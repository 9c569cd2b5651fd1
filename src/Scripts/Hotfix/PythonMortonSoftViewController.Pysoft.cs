using System;
using System.Collections.Generic;
using System.IO;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of the Python IDE screen that its other pieces call but that no piece held:
    /// the in-memory file map, saving the open file, browser title and visibility.
    /// </summary>
    public partial class PythonMortonSoftViewController
    {
        /// <summary>
        /// Returns null for an empty map or an unknown name; callers treat null and an empty
        /// string alike.
        /// </summary>
        private string GetCodeFromMemByFileName(string fileName)
        {
            if (nameAndCodeDic == null || nameAndCodeDic.Count == 0 || fileName == null)
            {
                return null;
            }
            string code;
            return nameAndCodeDic.TryGetValue(fileName, out code) ? code : null;
        }

        /// <summary>Stores (or replaces) a file's code in the in-memory map; empty names are ignored.</summary>
        private void AddCodeToMemByName(string fileName, string codes)
        {
            if (nameAndCodeDic == null)
            {
                nameAndCodeDic = new Dictionary<string, string>();
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            nameAndCodeDic[fileName] = codes;
        }

        /// <summary>
        /// Reads the default open file from the unpacked project folder; null when it is missing.
        /// </summary>
        private string GetSkulptCode(string zipName)
        {
            var fileName = _pythonComminInfo.defaultOpenFile;
            var filePath = ProjectPath + zipName + "/" + fileName;
            if (!File.Exists(filePath))
            {
                return null;
            }
            return File.ReadAllText(filePath);
        }

        /// <summary>
        /// Reads the editor text into the map and writes it to the workspace file. An empty name
        /// means the open file, then the default open file.
        /// </summary>
        private async FSTask SaveCodeToFile(string fileName = "")
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = string.IsNullOrEmpty(curOpenFileName) ? _pythonComminInfo.defaultOpenFile : curOpenFileName;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            var code = await GetEditorString();
            if (code == null)
            {
                return;
            }
            AddCodeToMemByName(fileName, code);
            PythonSoftUtil.SaveTextFileToLocal(ProjectPath + workspace + "/" + fileName, code);
        }

        private void SetBrowserTitle(EmbeddedBrowser browser, string title)
        {
            UIUtil.SetBrowserTitle(browser, title);
        }

        /// <summary>Shows or hides every browser of the screen (IDE, turtle, H5).</summary>
        private void SetBrowserVisible(bool visible)
        {
            _ideBrowser?.SetVisible(visible);
            _turtleBrowser?.SetVisible(visible);
            _webH5Browser?.SetVisible(visible);
        }

        /// <summary>Hides every browser of the screen.</summary>
        public void HideBrowser()
        {
            SetBrowserVisible(false);
        }
    }
}
