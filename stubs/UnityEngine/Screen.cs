// Stand-in for Unity's UnityEngine.Screen (the engine is not here): a window of fixed size
// (1920x1080 unless $HOTFIX_SCREEN is "WxH"), landscape, at 96 dpi.
using System;

namespace UnityEngine
{
    /// <summary>The display the app is shown on.</summary>
    public static class Screen
    {
        private static int widthValue;
        private static int heightValue;

        private static void EnsureSize()
        {
            if (widthValue > 0)
            {
                return;
            }
            widthValue = 1920;
            heightValue = 1080;
            string env = Environment.GetEnvironmentVariable("HOTFIX_SCREEN");
            if (!string.IsNullOrEmpty(env))
            {
                string[] parts = env.ToLowerInvariant().Split('x');
                int w;
                int h;
                if (parts.Length == 2 && int.TryParse(parts[0], out w) && int.TryParse(parts[1], out h) && w > 0 && h > 0)
                {
                    widthValue = w;
                    heightValue = h;
                }
            }
        }

        public static int width
        {
            get { EnsureSize(); return widthValue; }
        }

        public static int height
        {
            get { EnsureSize(); return heightValue; }
        }

        public static float dpi
        {
            // Always 96 here; Unity reports the display's actual DPI, or 0 when it cannot tell.
            get { return 96f; }
        }

        /// <summary>
        /// Setting this or orientation only stores the value, whereas Unity would switch the window
        /// mode or rotate the screen.
        /// </summary>
        public static bool fullScreen { get; set; }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }
    }

    /// <summary>How the screen is turned.</summary>
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }
}
