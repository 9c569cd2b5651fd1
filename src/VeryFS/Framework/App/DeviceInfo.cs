using System;
using UnityEngine;

namespace VeryFS.Framework.App
{
    /// <summary>What the app knows of the device it runs on.</summary>
    public static class DeviceInfo
    {
        /// <summary>Memory below which a device counts as low-memory, in MB.</summary>
        public const int LowMemoryMB = 3072;

        /// <summary>Whether the device has little memory (lighter textures, sounds and fonts).</summary>
        public static bool LowMemoryDevice
        {
            get
            {
                int memory = SystemInfo.systemMemorySize;
                return memory > 0 && memory < LowMemoryMB;
            }
        }

        /// <summary>Whether textures are kept compressed.</summary>
        public static bool CompressTexture { get; set; }

        /// <summary>Whether multi-touch input is on.</summary>
        public static bool IsMultiTouchEnable { get; set; }

        /// <summary>Whether the app started in its compatibility mode (older graphics and video paths).</summary>
        public static bool IsCompatibleStarup { get; set; }

        /// <summary>Whether the process is 32-bit.</summary>
        public static bool Is32Bit
        {
            get { return IntPtr.Size == 4; }
        }

        /// <summary>The operating system's name.</summary>
        public static string OS
        {
            get { return UnityEngine.Application.platform.ToString(); }
        }

        /// <summary>The operating system's version text.</summary>
        public static string OSVersion
        {
            get { return SystemInfo.operatingSystem; }
        }

        /// <summary>The device model.</summary>
        public static string Model
        {
            get { return SystemInfo.deviceModel; }
        }

        /// <summary>The device maker (the model's first word).</summary>
        public static string Brand
        {
            get
            {
                string model = SystemInfo.deviceModel ?? string.Empty;
                int space = model.IndexOf(' ');
                return space < 0 ? model : model.Substring(0, space);
            }
        }

        /// <summary>The app's version text.</summary>
        public static string AppVersion
        {
            get { return AppModule.GetVersionString(); }
        }

        /// <summary>All of the above in one line, for reports.</summary>
        public static string DetailInfo
        {
            get
            {
                return "OS=" + OS + ";OSVersion=" + OSVersion + ";Model=" + Model + ";Memory=" + SystemInfo.systemMemorySize
                    + ";LowMemory=" + LowMemoryDevice + ";Is32Bit=" + Is32Bit + ";AppVersion=" + AppVersion;
            }
        }
    }
}
