/*
 * Binds an Agora VideoSurface component to the GameObject behind a FairyGUI GLoader. The component
 * is attached lazily from the stored Loader when enabling, setting or changing a user, and removed
 * in Destroy.
 */
using Agora.Rtc;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class RtcAgoraVideoSurface : RtcVideoSurface
    {
        public VideoSurface Video;

        public override void SetEnable(bool _enable)
        {
            // Enabling without a surface first attaches one to the stored Loader. Disabling
            // without one does nothing and leaves Enable unchanged.
            if (Video == null && _enable)
                SetFGUILoader(Loader);
            if (Video == null)
                return;
            Video.SetEnable(_enable);
            Enable = _enable;
        }

        public override void SetFGUILoader(GLoader _loader)
        {
            if (_loader == null || _loader.displayObject == null || _loader.displayObject.gameObject == null)
            {
                Debug.LogErrorFormat("RtcAgoraVideoSurface SetFGUILoader null {0} {1} {2}", _loader == null, _loader?.displayObject == null, _loader?.displayObject?.gameObject == null);
                return;
            }

            // Reuses a VideoSurface already on the GameObject rather than adding a second one.
            Video = _loader.displayObject.gameObject.GetComponent<VideoSurface>();
            if (Video == null)
            {
                Video = _loader.displayObject.gameObject.AddComponent<VideoSurface>();
            }

            Loader = _loader;
            Video.SetFGUILoader(_loader);
        }

        public override void SetForUser(uint uid = 0, string channelId = "",
            VIDEO_SOURCE_TYPE source_type = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
        {
            if (Video == null)
                SetFGUILoader(Loader);
            // Uid is recorded before it is handed to the surface.
            Uid = uid;
            Video.SetForUser(uid, channelId, source_type);
        }

        public override void ChangeUserInfo(uint uid = 0, string channelId = "",
            VIDEO_SOURCE_TYPE source_type = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
        {
            if (Video == null)
                SetFGUILoader(Loader);
            Uid = uid;
            Video.ChangeUserInfo(uid, channelId, source_type);
        }

        public override void SetNullUser()
        {
            // Clears only the recorded Uid; the surface keeps its current binding.
            Uid = 0;
        }

        public override void Destroy()
        {
            Uid = 0;
            if (Video != null)
            {
                Video.SetEnable(false);
                // DestroyImmediate removes the component at once, so a later SetFGUILoader adds a
                // fresh one instead of finding the one pending destruction.
                GameObject.DestroyImmediate(Video);
                Video = null;
            }
        }
    }
}
