using System.IO;

namespace VeryFS.Framework.App
{
    /// <summary>The app's folders shared with its native side.</summary>
    public static class App
    {
        /// <summary>The folder the native side caches downloaded data in (homework papers and the like).</summary>
        public static string NativeCacheRoot
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "NativeCache"); }
        }
    }
}
