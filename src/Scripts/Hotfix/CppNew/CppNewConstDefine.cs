namespace Scripts.Hotfix
{
    /// <summary>
    /// Constants of the new C++ IDE, laid out like <see cref="CppConstDefine"/> of the old one:
    /// its web code's type, bundle and version files, where the web code is fetched from (this
    /// machine), its cache folder and the version tag of its projects.
    /// </summary>
    public static class CppNewConstDefine
    {
        /// <summary>Type of the IDE's web code served by the local web server.</summary>
        public const string WebCodeType = "CppNewWeb";
        public const string CodeSuffix = ".cpp";
        /// <summary>Bundle file of the IDE's web code.</summary>
        public const string CodeBundlePath = "json/cppnewwebcode.bytes";
        /// <summary>Version file of the bundled web code.</summary>
        public const string CodeBundleVersionpath = "json/cppnewwebcodeversion.txt";
        public const string JsCodeZipUrl = "http://127.0.0.1:8080/u3d/cppnew/dist.zip";
        public const string JsCodeTimestampTxt = "http://127.0.0.1:8080/u3d/cppnew/config.txt";
        /// <summary>Cache folder of the IDE's files.</summary>
        public static readonly string CppNewCachePath = UnityEngine.Application.persistentDataPath + "/CppNewCache/";
        /// <summary>Script the IDE evaluates to run code, kept in the cache folder.</summary>
        public const string CppNewEvalJSRunFile = "evalRun.js";
        /// <summary>Entry of a saved project archive that holds the code.</summary>
        public const string CodeFile = "code";
        /// <summary>Version tag of projects made with this IDE.</summary>
        public const string Version = "cppnew";
        /// <summary>Shown in place of the HTTP error of a failed compile request.</summary>
        public const string FailToNetRequest = "网络请求失败，请检查网络后重试";
    }
}
