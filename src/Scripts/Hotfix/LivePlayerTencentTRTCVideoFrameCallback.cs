using trtc;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Handles the local camera frames of the live room before they are sent, where the beauty
    /// effects are put on. No effect engine draws here, so each frame goes on as it came.
    /// </summary>
    public class LivePlayerTencentTRTCVideoFrameCallback : ITRTCVideoFrameCallback
    {
        /// <summary>Fills <paramref name="dstFrame"/> from <paramref name="srcFrame"/>; 0 is success.</summary>
        public int onProcessVideoFrame(TRTCVideoFrame srcFrame, TRTCVideoFrame dstFrame)
        {
            if (srcFrame == null || dstFrame == null)
            {
                return -1;
            }
            dstFrame.videoFormat = srcFrame.videoFormat;
            dstFrame.bufferType = srcFrame.bufferType;
            dstFrame.data = srcFrame.data;
            dstFrame.textureId = srcFrame.textureId;
            dstFrame.length = srcFrame.length;
            dstFrame.width = srcFrame.width;
            dstFrame.height = srcFrame.height;
            dstFrame.timestamp = srcFrame.timestamp;
            dstFrame.rotation = srcFrame.rotation;
            return 0;
        }
    }
}
