/*
 * Base type holding the loader, user id and enabled flag for an RTC video view. Every virtual
 * method here is empty, so the base does nothing, and RtcAgoraVideoSurface overrides each method.
 */
using Agora.Rtc;
using FairyGUI;

namespace Scripts.Hotfix
{
    public class RtcVideoSurface
    {
        public GLoader Loader;
        /// <summary>
        /// The Agora subclass resets this to 0 in SetNullUser and Destroy.
        /// </summary>
        public uint Uid;
        public bool Enable;

        public virtual void SetEnable(bool _enable)
        {
            
        }

        public virtual void SetFGUILoader(GLoader _loader)
        {
            
        }

        public virtual void SetForUser(uint uid = 0, string channelId = "", VIDEO_SOURCE_TYPE source_type = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
        {
            
        }

        public virtual void ChangeUserInfo(uint uid = 0, string channelId = "", VIDEO_SOURCE_TYPE source_type = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
        {
            
        }

        public virtual void SetNullUser()
        {
            
        }

        public virtual void Destroy()
        {
            
        }
    }
}
