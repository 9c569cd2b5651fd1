// Stand-in for the Agora RTC SDK's Agora.Rtc.VideoDimensions (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Width and height of the encoded video.</summary>
    public class VideoDimensions
    {
        public int width = 640;
        public int height = 360;

        public VideoDimensions()
        {
        }

        public VideoDimensions(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
