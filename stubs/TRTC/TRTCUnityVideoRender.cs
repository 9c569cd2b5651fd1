// Stand-in for Tencent's TRTC SDK component trtc.TRTCUnityVideoRender as this app extends it (the
// SDK is not here): draws a user's video stream into a FairyGUI loader. No video arrives, so there
// is no frame and no pixels.
using FairyGUI;
using UnityEngine;

namespace trtc
{
    /// <summary>Shows one user's video stream (none arrives here).</summary>
    public class TRTCUnityVideoRender : MonoBehaviour
    {
        /// <summary>The user whose stream is shown ("" for the local camera).</summary>
        public string UserId { get; private set; } = "";

        /// <summary>Which stream of the user.</summary>
        public TRTCVideoStreamType StreamType { get; private set; }

        /// <summary>Whether rendering is on.</summary>
        public bool Enabled { get; private set; }

        /// <summary>The loader the video is drawn in.</summary>
        public GLoader Loader { get; private set; }

        /// <summary>The texture format matching a TRTC pixel format.</summary>
        public static TextureFormat TRTCVideoFormatToTextureFormat(TRTCVideoPixelFormat format)
        {
            return format == TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32 ? TextureFormat.BGRA32 : TextureFormat.RGBA32;
        }

        /// <summary>Chooses the stream to show and the cloud it comes from.</summary>
        public void SetRenderStreamInfo(string userId, TRTCVideoStreamType streamType, ITRTCCloud cloud)
        {
            UserId = userId ?? "";
            StreamType = streamType;
        }

        /// <summary>Whether this render is on and shows <paramref name="userId"/>.</summary>
        public bool IsRenderEnable(string userId)
        {
            return Enabled && UserId == (userId ?? "");
        }

        public void SetEnable(bool enable)
        {
            Enabled = enable;
        }

        public void SetFGUILoader(GLoader loader)
        {
            Loader = loader;
        }

        /// <summary>The last frame's pixels (null: no frame has arrived).</summary>
        public byte[] GetTextureByte()
        {
            return null;
        }

        /// <summary>The last frame (an empty frame: none has arrived).</summary>
        public TRTCVideoFrame GetTRTCVideoFrame()
        {
            return new TRTCVideoFrame();
        }
    }
}
