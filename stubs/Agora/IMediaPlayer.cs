// Stand-in for the Agora RTC SDK's Agora.Rtc.IMediaPlayer (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>A media player of the engine.</summary>
    public interface IMediaPlayer
    {
        int GetId();

        int InitEventHandler(IMediaPlayerSourceObserver engineEventHandler);

        int Open(string url, long startPos);

        int Play();

        int Pause();

        int Resume();

        int Seek(long newPos);

        int AdjustPlayoutVolume(int volume);

        int SetPlaybackSpeed(int speed);

        int GetPlayPosition(ref long pos);

        int GetDuration(ref long duration);

        int SetPlayerOption(string key, int value);

        void Dispose();
    }
}
