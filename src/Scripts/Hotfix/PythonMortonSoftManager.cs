using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holder of the Python IDE's local web files (unpacked under the app's data folder in
    /// "PythonWeb", see PythonMortonSoftViewController.ForceDownloadJsCode).
    /// </summary>
    public class PythonMortonSoftManager
    {
        private static PythonMortonSoftManager _o;

        /// <summary>The one instance.</summary>
        public static PythonMortonSoftManager o
        {
            get { return _o ?? (_o = new PythonMortonSoftManager()); }
        }

        /// <summary>Name of the Python runtime script inside the web folder (a guess: the real name is not in the code).</summary>
        public const string PythonJsFileName = "python.js";

        /// <summary>Full path of the Python runtime script in the local web folder.</summary>
        public string GetPythonJsPath()
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, "PythonWeb", PythonJsFileName).Replace('\\', '/');
        }
    }
}
