// Stand-in for Unity's UnityEngine.SystemInfo (the engine is not here): facts about this machine
// read from .NET (OS, processors, memory, machine name); there is no graphics device, so the
// graphics values name a plain software stand-in.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Hardware and operating system information.</summary>
    public static class SystemInfo
    {
        private static string uniqueId;

        public static string operatingSystem
        {
            get { return Environment.OSVersion.VersionString; }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static string processorType
        {
            // Gives the process architecture name, such as X64, rather than the processor model
            // name that Unity reports.
            get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        /// <summary>Physical memory in megabytes.</summary>
        public static int systemMemorySize
        {
            // Uses the memory the .NET garbage collector may use, which can be lower than physical
            // memory when a limit is set, whereas Unity reports installed memory.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return "PC"; }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        /// <summary>A stable id for this machine: a hash of its name and the data folder, kept in a file.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueId == null)
                {
                    string file = Application.persistentDataPath + "/device-id.txt";
                    if (File.Exists(file))
                    {
                        uniqueId = File.ReadAllText(file).Trim();
                    }
                    if (string.IsNullOrEmpty(uniqueId))
                    {
                        using (SHA1 sha = SHA1.Create())
                        {
                            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Application.DataRoot));
                            StringBuilder sb = new StringBuilder();
                            foreach (byte b in hash)
                            {
                                sb.Append(b.ToString("x2"));
                            }
                            uniqueId = sb.ToString();
                        }
                        File.WriteAllText(file, uniqueId);
                    }
                }
                return uniqueId;
            }
        }

        public static string graphicsDeviceName
        {
            get { return "Software"; }
        }

        public static string graphicsDeviceVendor
        {
            get { return "None"; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "Software 1.0"; }
        }

        public static GraphicsDeviceType graphicsDeviceType
        {
            get { return GraphicsDeviceType.Null; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static int graphicsShaderLevel
        {
            get { return 0; }
        }

        public static bool graphicsUVStartsAtTop
        {
            get { return false; }
        }

        public static bool graphicsDeviceUnsupported
        {
            get { return false; }
        }

        public static int maxTextureSize
        {
            get { return 16384; }
        }

        public static bool supportsComputeShaders
        {
            get { return false; }
        }

        public static bool supportsVibration
        {
            get { return false; }
        }

        /// <summary>A desktop has no battery: level -1 and status Unknown.</summary>
        public static float batteryLevel
        {
            get { return -1f; }
        }

        public static BatteryStatus batteryStatus
        {
            get { return BatteryStatus.Unknown; }
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            // Always true here for every format, whereas Unity answers false for formats the
            // graphics device cannot render to.
            return true;
        }
    }

    /// <summary>Kinds of devices.</summary>
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    /// <summary>Battery charging state.</summary>
    public enum BatteryStatus
    {
        Unknown = 0,
        Charging = 1,
        Discharging = 2,
        NotCharging = 3,
        Full = 4
    }
}
