/*
 * Maps the engine's runtime platform onto the app's own smaller Platform enum. The mapping is
 * recomputed each time currentPlatform is read. Any engine platform not listed in the switch
 * becomes Unknown.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The platform the app runs on, in the app's own terms.
    /// </summary>
    public static class OperationSystem
    {
        /// <summary>
        /// Unknown is the first member, so it is the zero value that an unset Platform field holds.
        /// </summary>
        public enum Platform
        {
            Unknown,
            WindowsEditor,
            Windows,
            OSXEditor,
            OSX,
            Linux,
            Android,
            IOS,
        }

        /// <summary>The current platform, read from the engine.</summary>
        public static Platform currentPlatform
        {
            get
            {
                switch (UnityEngine.Application.platform)
                {
                    case RuntimePlatform.WindowsEditor:
                        return Platform.WindowsEditor;
                    case RuntimePlatform.WindowsPlayer:
                        return Platform.Windows;
                    case RuntimePlatform.OSXEditor:
                        return Platform.OSXEditor;
                    case RuntimePlatform.OSXPlayer:
                        return Platform.OSX;
                    // Linux editor and player share one value, while Windows and macOS keep editor
                    // and player apart, so code testing for Linux cannot tell the editor from a
                    // built player.
                    case RuntimePlatform.LinuxEditor:
                    case RuntimePlatform.LinuxPlayer:
                        return Platform.Linux;
                    case RuntimePlatform.Android:
                        return Platform.Android;
                    case RuntimePlatform.IPhonePlayer:
                        return Platform.IOS;
                    default:
                        return Platform.Unknown;
                }
            }
        }
    }
}
