using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Where the app's files are: resources shipped with the app (under the streaming-assets
    /// folder) and those downloaded since (under the persistent-data folder, which wins), with
    /// the asset bundles of this platform under <see cref="BundlesPathRelative"/> in each.
    /// </summary>
    public static class ResourceModule
    {
        /// <summary>
        /// Where a resource was found: downloaded to this device (<see cref="Persistent"/>, which
        /// the app's code also calls Local) or shipped with the app.
        /// </summary>
        public enum ResourceLocation
        {
            None = 0,
            Persistent,
            Local = Persistent,
            PersistentDataPath = Persistent,
            LocalPersistance = Persistent,
            StreamingAssets,
        }

        /// <summary>The protocol prefix of local file URLs.</summary>
        public const string FileProtocol = "file://";

        /// <summary>
        /// The root URL of the local resource server that desktop players read course files
        /// from (set by the host; 127.0.0.1 by default).
        /// </summary>
        public static string LocalServer { get; set; } = "http://127.0.0.1:8080";

        /// <summary>The version of the downloaded asset set (0: only what shipped with the app).</summary>
        public static long AssetVersion { get; set; }

        /// <summary>Whether assets are read straight from the editor's project (never in a player).</summary>
        public static bool IsEditorLoadAsset
        {
            get { return false; }
        }

        /// <summary>Asset file names by content hash to the URL each is downloaded from.</summary>
        public static Dictionary<string, string> HashName2UrlDict { get; } = new Dictionary<string, string>();

        /// <summary>The persistent-data folder, ending in "/".</summary>
        public static string PersistentDataPath
        {
            get { return WithSlash(UnityEngine.Application.persistentDataPath); }
        }

        /// <summary>The folder of the resources shipped with the app, ending in "/".</summary>
        public static string StreamingAssetsPath
        {
            get { return WithSlash(UnityEngine.Application.streamingAssetsPath); }
        }

        /// <summary>The platform's name in asset paths: "Android", "iOS", "Windows", "MacOS" or "Linux".</summary>
        public static string PlatformName
        {
            get
            {
                switch (UnityEngine.Application.platform)
                {
                    case RuntimePlatform.Android:
                        return "Android";
                    case RuntimePlatform.IPhonePlayer:
                        return "iOS";
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor:
                        return "MacOS";
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        return "Windows";
                    default:
                        return "Linux";
                }
            }
        }

        /// <summary>The asset bundles' folder inside either root, ending in "/".</summary>
        public static string BundlesPathRelative
        {
            get { return "Bundles/" + PlatformName + "/"; }
        }

        /// <summary>
        /// Finds the resource <paramref name="relativePath"/>: in the persistent-data folder first,
        /// then among the shipped resources. <paramref name="fullPath"/> is its full path (as a
        /// file URL with <paramref name="isWww"/>), or null if it is in neither.
        /// </summary>
        public static ResourceLocation GetResourceFullPath(string relativePath, bool isWww, out string fullPath)
        {
            fullPath = null;
            if (string.IsNullOrEmpty(relativePath))
            {
                return ResourceLocation.None;
            }
            string persistent = PersistentDataPath + relativePath;
            if (File.Exists(persistent))
            {
                fullPath = isWww ? FileProtocol + persistent : persistent;
                return ResourceLocation.Persistent;
            }
            string local = StreamingAssetsPath + relativePath;
            if (File.Exists(local))
            {
                fullPath = isWww ? FileProtocol + local : local;
                return ResourceLocation.StreamingAssets;
            }
            return ResourceLocation.None;
        }

        /// <summary>Whether the asset bundle file named <paramref name="hashName"/> was downloaded.</summary>
        public static bool IsResourceExist(string hashName)
        {
            return !string.IsNullOrEmpty(hashName) && File.Exists(PersistentDataPath + BundlesPathRelative + hashName);
        }

        /// <summary>The size in bytes of the downloaded file named <paramref name="hashName"/>, or 0 when there is none.</summary>
        public static long GetResourceSize(string hashName)
        {
            if (!IsResourceExist(hashName))
            {
                return 0;
            }
            return new FileInfo(PersistentDataPath + BundlesPathRelative + hashName).Length;
        }

        /// <summary>Writes a file, making its folder first.</summary>
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllBytes(path, bytes ?? new byte[0]);
        }

        /// <summary>Reads a file (null if there is none).</summary>
        public static byte[] ReadAllBytes(string path)
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        private static string WithSlash(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return string.Empty;
            }
            folder = folder.Replace('\\', '/');
            return folder.EndsWith("/") ? folder : folder + "/";
        }

        /// <summary>Resolves asset names to the paths they load from.</summary>
        public sealed class PathResolver
        {
            /// <summary>The full path of <paramref name="relativePath"/> (see <see cref="GetResourceFullPath"/>).</summary>
            public string GetPath(string relativePath)
            {
                GetResourceFullPath(relativePath, false, out var fullPath);
                return fullPath;
            }
        }

        /// <summary>Loads assets stored as JSON lists under the resource paths.</summary>
        public sealed class AssetStore
        {
            /// <summary>
            /// The list of <typeparamref name="T"/> stored in the asset <paramref name="name"/>;
            /// empty when the asset is not there.
            /// </summary>
            public List<T> LoadAsset<T>(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    return new List<T>();
                }
                GetResourceFullPath(name, false, out var fullPath);
                if (!File.Exists(fullPath))
                {
                    return new List<T>();
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(fullPath)) ?? new List<T>();
            }
        }

        /// <summary>The default resource set and its asset store.</summary>
        public sealed class ResourceSet
        {
            /// <summary>The asset store of the set.</summary>
            public AssetStore Resource { get; } = new AssetStore();
        }

        /// <summary>The path resolver of the resources.</summary>
        public static PathResolver Instance { get; } = new PathResolver();

        /// <summary>The default resource set.</summary>
        public static ResourceSet DefaultResource { get; } = new ResourceSet();
    }
}
