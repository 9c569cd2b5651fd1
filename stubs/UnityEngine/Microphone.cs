// Stand-in for Unity's UnityEngine.Microphone (the engine is not here): this machine offers no
// recording device to the stand-in, so the device list is empty and Start records nothing.
namespace UnityEngine
{
    /// <summary>Access to recording devices (none here).</summary>
    public static class Microphone
    {
        public static string[] devices
        {
            get { return new string[0]; }
        }

        /// <summary>No device: logs the failure and returns null, as the engine does.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Debug.LogError("Microphone.Start: no microphone device is available");
            return null;
        }

        public static void End(string deviceName)
        {
        }

        public static bool IsRecording(string deviceName)
        {
            return false;
        }

        public static int GetPosition(string deviceName)
        {
            return 0;
        }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }
    }
}
