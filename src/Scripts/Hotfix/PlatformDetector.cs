using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The operating systems the app tells apart, numbered from one in the order of
    /// GlobalSettings' per-OS tables (Windows, macOS, Android, iOS); Unknown is zero.
    /// </summary>
    public enum OperatingSystemKind
    {
        Unknown = 0,
        Windows = 1,
        MacOS = 2,
        Android = 3,
        IOS = 4,
    }

    /// <summary>
    /// Tells which operating system the app runs on, from the engine's runtime platform.
    /// </summary>
    public static class PlatformDetector
    {
        /// <summary>The current operating system; editors count as their desktop system.</summary>
        public static OperatingSystemKind CurrentOS
        {
            get
            {
                switch (UnityEngine.Application.platform)
                {
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        return OperatingSystemKind.Windows;
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor:
                        return OperatingSystemKind.MacOS;
                    case RuntimePlatform.Android:
                        return OperatingSystemKind.Android;
                    case RuntimePlatform.IPhonePlayer:
                        return OperatingSystemKind.IOS;
                    default:
                        return OperatingSystemKind.Unknown;
                }
            }
        }
    }
}
