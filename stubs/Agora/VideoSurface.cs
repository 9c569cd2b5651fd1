// Stand-in for the Agora RTC SDK's Agora.Rtc.VideoSurface as this app extends it (the SDK is not
// here): the component that shows a user's video in a FairyGUI loader. It keeps which user and
// channel it shows and whether it is on; no video arrives, so the loader stays empty and the
// texture size never changes.
using System;
using FairyGUI;
using UnityEngine;

namespace Agora.Rtc
{
    /// <summary>Shows one user's video (none arrives here).</summary>
    public class VideoSurface : MonoBehaviour
    {
        /// <summary>Raised with (width, height) when the video size changes (never, here).</summary>
        public event Action<int, int> OnTextureSizeModify;

        /// <summary>The user shown (0: the local camera).</summary>
        public uint Uid { get; private set; }

        /// <summary>The channel of the user shown.</summary>
        public string ChannelId { get; private set; } = "";

        /// <summary>Where the video comes from.</summary>
        public VIDEO_SOURCE_TYPE SourceType { get; private set; }

        /// <summary>Whether the surface is on.</summary>
        public bool Enabled { get; private set; }

        /// <summary>The FairyGUI loader the video is shown in.</summary>
        public GLoader Loader { get; private set; }

        /// <summary>Chooses whose video to show.</summary>
        public void SetForUser(uint uid = 0, string channelId = "", VIDEO_SOURCE_TYPE sourceType = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
        {
            Uid = uid;
            ChannelId = channelId ?? "";
            SourceType = sourceType;
        }

        /// <summary>Changes whose video is shown (same as SetForUser).</summary>
        public void ChangeUserInfo(uint uid, string channelId = "", VIDEO_SOURCE_TYPE sourceType = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
        {
            SetForUser(uid, channelId, sourceType);
        }

        /// <summary>Turns the surface on or off.</summary>
        public void SetEnable(bool enable)
        {
            Enabled = enable;
        }

        /// <summary>Sets the loader the video is shown in.</summary>
        public void SetFGUILoader(GLoader loader)
        {
            Loader = loader;
        }
    }
}
