using System;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The build's settings: version, channel and the kind of build. A standalone release build by
    /// default; the host may set them before <c>Entry.Initialize()</c>.
    /// </summary>
    public static class AppDefines
    {
        private static Version _appVersion;

        /// <summary>Whether this is a test build (test servers, test-only switches).</summary>
        public static bool IsTesting { get; set; }

        /// <summary>Whether the app runs under the automated UI test (no blocking dialogs).</summary>
        public static bool IsAirTest { get; set; }

        /// <summary>Whether this is the offline build (course content unlocked locally).</summary>
        public static bool IsOfflineVersion { get; set; }

        /// <summary>Whether web content is loaded from bundles shipped with the app.</summary>
        public static bool IsUseBundleWeb { get; set; }

        /// <summary>Whether uploads use the older storage SDK.</summary>
        public static bool isOldSDKUpload { get; set; }

        /// <summary>Whether uploads use the newer upload path.</summary>
        public static bool isNewUpload { get; set; }

        /// <summary>Whether HTTP responses are written to the log.</summary>
        public static bool isLogHttpResponse { get; set; }

        /// <summary>The app's version (from the player's version text unless set).</summary>
        public static Version AppVersion
        {
            get
            {
                if (_appVersion == null)
                {
                    Version parsed;
                    if (Version.TryParse(UnityEngine.Application.version, out parsed))
                    {
                        _appVersion = parsed;
                    }
                }
                return _appVersion;
            }
            set { _appVersion = value; }
        }

        /// <summary>The lowest version number that test builds carry; release versions are below it.</summary>
        public static Version AppTestVersionMin { get; set; } = new Version(99, 0, 0);

        /// <summary>The distribution channel, one of <see cref="Channels"/> as text.</summary>
        public static string Channel { get; set; } = Channels.standalone.ToString();

        /// <summary>The installation's identification text.</summary>
        public static string Identification { get; set; } = string.Empty;

        /// <summary>The operating system the app runs on.</summary>
        public static string CurrentOS
        {
            get { return UnityEngine.Application.platform.ToString(); }
        }
    }
}
