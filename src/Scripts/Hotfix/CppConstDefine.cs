using UnityEngine;

namespace Scripts.Hotfix
{
    public partial class CppConstDefine
    {
        public static readonly string Launguage = "C++";
        /// <summary>Whether the IDE works on files over FTP (off: the local copy is kept in sync).</summary>
        public static bool IsFTP = false;
        public const string WebCodeType = "CppWeb";
        public static readonly string CodeSuffix = ".cpp";
        //PersistentDataPath目录中记录解压版本的文件
        public static readonly string CodeBundlePath = "json/cppwebcode.bytes";
        //StreamingAssets目录中热更包版本文件
        public static readonly string CodeBundleVersionpath = "json/cppwebcodeversion.txt";       
        //cpp代码js文件
        public static readonly string JsCodeUrl = "https://cdn.example/u3d/test/cpp/page/ide.html?sss=222s2";
        public static readonly string JsCodeZipUrl = "https://cdn.example/u3d/test/cpp/dist.zip";
        public static readonly string JsCodeTimestampTxt = "https://cdn.example/u3d/test/cpp/config.txt";

        //cpp js代码地址
        public static readonly string CppCachePath = UnityEngine.Application.persistentDataPath + "/CppCache/";

        // Names used for a project's stage files when the project library gives none.
        public static readonly string DefaultJsonName = "default.json";
        public static readonly string DefaultSvgName = "default.svg";
        public static readonly string DefaultZipName = "default.zip";

        /// <summary>The project file of a saved draft, in the draft's folder.</summary>
        public static readonly string FileName = "project.yaml";

        /// <summary>The project server's address that project paths are appended to (the app's gateway).</summary>
        public static string IP => Scripts.Application.Models.GlobalSettings.HttpGatewayUrl;

    }
}
