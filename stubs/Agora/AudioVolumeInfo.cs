// Stand-in for the Agora RTC SDK's Agora.Rtc.AudioVolumeInfo (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>The volume of one speaker.</summary>
    public class AudioVolumeInfo
    {
        public uint uid;
        public uint volume;
        public uint vad;
        public double voicePitch;

        public AudioVolumeInfo()
        {
        }

        public AudioVolumeInfo(uint uid, uint volume, uint vad, double voicePitch)
        {
            this.uid = uid;
            this.volume = volume;
            this.vad = vad;
            this.voicePitch = voicePitch;
        }
    }
}
