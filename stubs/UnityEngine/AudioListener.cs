// Stand-in for Unity's UnityEngine.AudioListener (the engine is not here): the ears of the scene,
// with the global volume and pause flags kept.
namespace UnityEngine
{
    /// <summary>Receives sound in the scene; holds the global volume.</summary>
    public sealed class AudioListener : Behaviour
    {
        private static float globalVolume = 1f;

        public static float volume
        {
            get { return globalVolume; }
            set { globalVolume = Mathf.Clamp01(value); }
        }

        public static bool pause { get; set; }

        public static void GetOutputData(float[] samples, int channel)
        {
            System.Array.Clear(samples, 0, samples.Length);
        }

        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            System.Array.Clear(samples, 0, samples.Length);
        }
    }
}
