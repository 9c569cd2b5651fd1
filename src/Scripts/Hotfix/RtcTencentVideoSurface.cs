/*
 * Draws a TRTC video stream into a FairyGUI loader by attaching a TRTCUnityVideoRender to the
 * loader's game object. SetForUser and ChangeUserInfo record the user id and channel and mark the
 * surface changed. SetEnable then starts the remote view and binds the render, using the current
 * Tencent player's group engine for gc channels and the shared TRTC instance otherwise. A static
 * list of the renders added here lets GetRender find the one showing a given user. Destroy removes
 * the render and restores the loader's horizontal scale.
 */
using System;
using System.Collections.Generic;
using Agora.Rtc;
using FairyGUI;
using trtc;
using UnityEngine;
using VeryFS.Framework.App;
using UnityEngine.Profiling;
using UnityEngine.UI;

namespace Scripts.Hotfix
{
    public class RtcTencentVideoSurface : RtcVideoSurface
    {
        /// <summary>
        /// Stream type requested when the view starts; it defaults to the big stream.
        /// </summary>
        private TRTCVideoStreamType m_type = TRTCVideoStreamType.TRTCVideoStreamTypeBig;
        /// <summary>
        /// Set whenever the user, channel or stream type changes so the next enable restarts the
        /// view. Cleared after a successful start.
        /// </summary>
        private bool m_changed = false;
        /// <summary>
        /// The loader's scaleX from before it was forced to 1, restored by Destroy. It stays -1
        /// until a loader is set.
        /// </summary>
        private float m_last_scale_x = -1;
        private string m_channel_id = "";
        
        public TRTCUnityVideoRender Video;
        /// <summary>
        /// Renders added by any surface, shared across instances. GetRender removes destroyed
        /// entries as it meets them.
        /// </summary>
        static List<TRTCUnityVideoRender> m_renders = new List<TRTCUnityVideoRender>();

        public bool Changed
        {
            get => m_changed;
            set => m_changed = value;
        }


        public RtcTencentVideoSurface()
        {
            // uint.MaxValue marks "no user"; SetEnable refuses to show video while it is set.
            Uid = uint.MaxValue;
        }

        public override void SetEnable(bool _enable)
        {
            // A surface without a render tries to build one from the stored loader first. If that
            // still leaves none, the method returns.
            if (Video == null && _enable) SetFGUILoader(Loader);
            if (Video == null) return;

            // With no user, an enable request turns the render off instead and leaves Enable
            // false.
            if (Uid == UInt32.MaxValue && _enable)
            {
                Video.SetEnable(false);
                Enable = false;
                return;
            }

            if (_enable)
            {
                // Already enabled and unchanged, so there is nothing to restart.
                if (!m_changed && Enable) return;
                // Uid 0 binds the render to an empty user id and starts no remote view.
                if (Uid==0)
                {
                    Video.SetRenderStreamInfo(string.Empty, m_type, null);
                }
                else
                {
                    // Channels whose id starts with "gc" are served by the current Tencent
                    // player's group engine; if that engine is null nothing is started and the
                    // render stays off so a later enable tries again.
                    if(m_channel_id.StartsWith("gc") 
                       && LivePlayerManager.Instance.CurLivePlayer != null 
                       && LivePlayerManager.Instance.CurLivePlayer is LivePlayerTencentBase)
                    {
                        var player = LivePlayerManager.Instance.CurLivePlayer as LivePlayerTencentBase;
                        if (player.RtcEngineGroup != null)
                        {
                            player.RtcEngineGroup.startRemoteView(Uid.ToString(), m_type, null);
                            Video.SetRenderStreamInfo(Uid.ToString(), m_type, player.RtcEngineGroup);
                        }
                        else
                        {
                            Video.SetEnable(false);
                            Enable = false;
                            return;
                        }
                    }
                    else
                    {
                        ITRTCCloud.getTRTCShareInstance().startRemoteView(Uid.ToString(), m_type, null);
                        Video.SetRenderStreamInfo(Uid.ToString(), m_type, null);
                    }
                    
                }
                // Reset only after a stream was bound. The early return above leaves it set, so
                // the next enable tries again.
                m_changed = false;
            }

            // Disabling only switches the render and the flag; no remote view is stopped here.
            Video.SetEnable(_enable);
            Enable = _enable;
        }

        public override void SetFGUILoader(GLoader _loader)
        {
            if (_loader == null || _loader.displayObject == null || _loader.displayObject.gameObject == null)
            {
                UnityEngine.Debug.LogErrorFormat("RtcTencentVideoSurface SetFGUILoader null {0} {1} {2}", _loader == null,
                    _loader?.displayObject == null, _loader?.displayObject?.gameObject == null);
                return;
            }

            // Reuses a render already on the game object; only a newly added one goes into the
            // static list.
            Video = _loader.displayObject.gameObject.GetComponent<TRTCUnityVideoRender>();
            if (Video == null)
            {
                Video = _loader.displayObject.gameObject.AddComponent<TRTCUnityVideoRender>();
                m_renders.Add(Video);
            }

            Loader = _loader;
            // The loader is held at scale 1 while video draws, and the previous scale is kept for
            // Destroy.
            m_last_scale_x = Loader.scaleX;
            Loader.scaleX = 1;

            Video.SetFGUILoader(_loader);
        }

        /// <summary>
        /// Only records the user and channel and marks the surface changed; the view starts on the
        /// next SetEnable(true).
        /// </summary>
        public override void SetForUser(uint uid = 0, string channelId = "",
            VIDEO_SOURCE_TYPE source_type = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
        {
            if (Video == null) SetFGUILoader(Loader);

            Uid = uid;

            m_changed = true;

            // A null channel id is stored as empty, so the StartsWith check in SetEnable always
            // has a string to test.
            m_channel_id = channelId ?? "";
        }

        public override void ChangeUserInfo(uint uid = 0, string channelId = "",
            VIDEO_SOURCE_TYPE source_type = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
        {
            // A uid equal to the current one is ignored, even if the channel differs.
            if (uid == Uid) return;
            SetForUser(uid, channelId, source_type);
        }

        public override void SetNullUser()
        {
            // Only clears the uid; the render stays as it is until the next SetEnable(true) turns
            // it off.
            Uid = UInt32.MaxValue;
        }

        /// <summary>
        /// Turns off and immediately destroys the render, drops it from the static list and
        /// restores the loader's scale. The uid and the changed flag are reset even when no render
        /// existed.
        /// </summary>
        public override void Destroy()
        {
            if (Video != null)
            {
                Video.SetEnable(false);
                m_renders.Remove(Video);
                UnityEngine.Object.DestroyImmediate(Video);
                Video = null;
                
                if (Loader != null)
                {
                    Loader.scaleX = m_last_scale_x;
                }
            }

            Uid = UInt32.MaxValue;
            m_changed = false;
        }

        /// <summary>
        /// Takes effect at the next SetEnable(true), which restarts the view with the new type.
        /// </summary>
        public void SetVideoStreamType(TRTCVideoStreamType _type)
        {
            m_type = _type;
            m_changed = true;
        }

        /// <summary>
        /// Scans from the end so that removing destroyed renders does not shift entries not yet
        /// visited. Returns the first live render found that reports rendering the user, or null if
        /// none does.
        /// </summary>
        public static TRTCUnityVideoRender GetRender(string _user)
        {
            int i = m_renders.Count - 1;
            while (i >= 0)
            {
                if(m_renders[i] == null)
                {
                    m_renders.RemoveAt(i);
                }
                else if(m_renders[i].IsRenderEnable(_user))
                {
                    return m_renders[i];
                }
                --i;
            }
            return null;
        }
    }
}
