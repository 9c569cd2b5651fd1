// Stand-in for Unity's UnityEngine.Microphone (the engine is not here): the machine has one
// recording device, "Microphone", which records silence. Start gives a silent clip of the asked
// length and frequency; the record position moves on with the frame clock (unscaled time),
// wrapping round the clip when looping; a recording that does not loop ends when the clip is full.
namespace UnityEngine
{
    /// <summary>Access to the recording device.</summary>
    public static class Microphone
    {
        private static bool recording;
        private static bool looping;
        private static int samples;
        private static int sampleRate;
        private static float startTime;

        /// <summary>The recording devices: the one microphone.</summary>
        public static string[] devices
        {
            get { return new[] { "Microphone" }; }
        }

        /// <summary>Starts recording into a silent clip of <paramref name="lengthSec"/> seconds.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            recording = true;
            looping = loop;
            samples = lengthSec * frequency;
            sampleRate = frequency;
            startTime = Time.unscaledTime;
            return clip;
        }

        public static void End(string deviceName)
        {
            recording = false;
        }

        public static bool IsRecording(string deviceName)
        {
            return recording && (looping || Recorded() < samples);
        }

        /// <summary>The sample the recording has reached in its clip (0 when not recording).</summary>
        public static int GetPosition(string deviceName)
        {
            if (!IsRecording(deviceName) || samples <= 0)
            {
                return 0;
            }
            return (int)(Recorded() % samples);
        }

        private static long Recorded()
        {
            return (long)((Time.unscaledTime - startTime) * sampleRate);
        }
    }
}
