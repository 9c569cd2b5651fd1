using UnityEngine;

namespace Scripts.Application.Proxies.Teach
{
    /// <summary>Which kind of device the app runs on.</summary>
    public static class PlatformUtility
    {
        /// <summary>True on a desktop computer (Windows, macOS or Linux, player or editor).</summary>
        public static bool IsPCPlatform
        {
            get
            {
                RuntimePlatform p = UnityEngine.Application.platform;
                return p == RuntimePlatform.WindowsPlayer || p == RuntimePlatform.WindowsEditor
                    || p == RuntimePlatform.OSXPlayer || p == RuntimePlatform.OSXEditor
                    || p == RuntimePlatform.LinuxPlayer || p == RuntimePlatform.LinuxEditor;
            }
        }
    }
}
