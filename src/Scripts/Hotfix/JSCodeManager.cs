using System.IO;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Keeps the IDE's JS code (the Python runtime's web side) on disk and fetches updates.</summary>
    public class JSCodeManager
    {
        /// <summary>The folder of the IDE's JS code.</summary>
        public string SkulptIdePath = Path.Combine(UnityEngine.Application.persistentDataPath, "SkulptIde");

        /// <summary>The main JS file's name.</summary>
        public string MainJsName = "main.js";

        /// <summary>Writes the downloaded main JS file; false when the code is empty or can't be written.</summary>
        public bool SaveRemoteJsCode(string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            try
            {
                Directory.CreateDirectory(SkulptIdePath);
                File.WriteAllText(Path.Combine(SkulptIdePath, MainJsName), code);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>Downloads the zipped JS code of a version from the IDE's source server.</summary>
        public FSTask<byte[]> RequestCodeZoomFile(string name, string version)
        {
            string url = IdeWorld.Instance.Get<ScratchIDEConfig>().sourceServerUrl + version + "/" + (string.IsNullOrEmpty(name) ? "code.zip" : name);
            return WebRequestUtil.DownLoadFile(url);
        }
    }
}
