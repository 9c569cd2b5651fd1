// Stand-in for Unity's UnityEngine.AudioSettings (the engine is not here): the audio output settings.
namespace UnityEngine
{
    /// <summary>Audio output settings.</summary>
    public static class AudioSettings
    {
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
    }

    /// <summary>Speaker layouts.</summary>
    public enum AudioSpeakerMode
    {
        Mono = 1,
        Stereo = 2,
        Quad = 3,
        Surround = 4,
        Mode5point1 = 5,
        Mode7point1 = 6,
        Prologic = 7
    }
}
