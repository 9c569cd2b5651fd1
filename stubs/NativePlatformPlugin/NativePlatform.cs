// Stand-in for the app's native platform plugin (NativePlatformPlugin.NativePlatform; the
// native side is not here): the device facts it reports, read from the engine.
namespace NativePlatformPlugin
{
    /// <summary>Facts about the device that the native plugin reports.</summary>
    public static class NativePlatform
    {
        /// <summary>The phone's operating system and version.</summary>
        public static string PhoneOS
        {
            get { return UnityEngine.SystemInfo.operatingSystem; }
        }

        /// <summary>The screen's pixels per inch.</summary>
        public static float ScreenPpi
        {
            get { return UnityEngine.Screen.dpi; }
        }
    }
}
