using VeryFS.Utilities.Async;

namespace Scripts.Application
{
    /// <summary>
    /// App-wide switches that experiments and the device decide at start-up.
    /// </summary>
    public class AppConfig
    {
        /// <summary>The one configuration of the app.</summary>
        public static AppConfig Instance { get; } = new AppConfig();

        /// <summary>Whether the ultra rendering mode (the Gold experiment) is on.</summary>
        public static bool EnableUltraRenderingMode { get; set; }

        /// <summary>
        /// Whether Python runs in software on this device (no board needed). Off until the
        /// device's Python runtime reports itself.
        /// </summary>
        public static bool SoftPythonAvailable { get; set; }

        /// <summary>Whether works upload from several clients at once.</summary>
        public bool isOpenMultiClientUpload;

        /// <summary>Whether Python can run in software on this device.</summary>
        public static FSTask<bool> IsSoftPythonAvailable()
        {
            return FSTask.FromResult(SoftPythonAvailable);
        }
    }
}
