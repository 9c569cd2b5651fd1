/*
 * Wraps one Agora RTC engine for an audio-only live room. Init creates and initializes the engine,
 * registers the nested handler and, on iOS, pins the audio session. JoinLiveRoom enters a channel
 * as broadcaster, and UnInit leaves the channel and disposes the engine. Every public method first
 * checks Inited, so calls before a successful Init or after UnInit do nothing and GetMicDevice
 * returns null. The nested UserEventHandler turns engine callbacks into VeryFacade notifications
 * and uses its owner only to read MineUserId. JoinLiveRoom does not report whether the join
 * succeeded; that arrives later through OnJoinChannelSuccess.
 */
using Agora.Rtc;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class LivePlayerAgoraAudio
    {
        /// <summary>
        /// Becomes true only at the end of a successful Init and false again in UnInit, and it is
        /// the gate every other method checks.
        /// </summary>
        public bool Inited { get; set; } = false;

        /// <summary>
        /// Null until Init runs and null again after UnInit; Init creates it even when Initialize
        /// then fails.
        /// </summary>
        private IRtcEngine m_rtcEngine;

        /// <summary>
        /// Compared in OnAudioVolumeIndication against the connection's localUid. It is not
        /// assigned in this class, so callers set it before volume reports are needed.
        /// </summary>
        public long MineUserId;

        public void Init(string _appId)
        {
            // Calls made after a successful Init are ignored, so each Init/UnInit cycle creates
            // the engine once.
            if (Inited) return;

            try
            {
                m_rtcEngine = RtcEngine.CreateAgoraRtcEngine();
                // The context passes the app id, the live-broadcasting channel profile and the
                // default audio scenario; the zero and empty-string arguments are passed as they
                // are.
                RtcEngineContext eventHandler = new RtcEngineContext(_appId, 0, CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING,
                    "", AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT);
                int result = m_rtcEngine.Initialize(eventHandler);
                // A non-zero return means initialization failed. The method returns before the
                // handler is registered and leaves Inited false.
                if (result != 0)
                {
                    Debug.LogErrorFormat("LivePlayerAgoraAudio Init Error {0}", result);
                    Inited = false;
                    return;
                }
            
                //设置事件监听
                UserEventHandler handler = new UserEventHandler(this);
                // Registered only after Initialize succeeds; from this point the handler's
                // overrides receive the engine's callbacks.
                m_rtcEngine.InitEventHandler(handler);

                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // 配置独立的状态机，实现不受其他应用影响下保持录音功能不被其他音频打断。
                    // 请保证参数名和值的正确性，错误的设置将导致应用被系统终止运行。
                    m_rtcEngine.SetParameters("{\"che.audio.keep.audiosession\":true}");
                    // 开启 AudioSession 自动管理，当 AudioSession 被意外更改时，SDK 会主动做恢复操作，确保 AudioSession 类型不会被其他应用影响。
                    // 请保证参数名和值的正确性，错误的设置将导致应用被系统终止运行。
                    m_rtcEngine.SetParameters("{\"che.audio.auto_restore_category\":true}");
                    // Stops the SDK from deactivating the iOS audio session itself, which works
                    // together with the two parameters set above.
                    m_rtcEngine.SetAudioSessionOperationRestriction(AUDIO_SESSION_OPERATION_RESTRICTION.
                        AUDIO_SESSION_OPERATION_RESTRICTION_DEACTIVATE_SESSION);
                }

                Inited = true;
                Debug.Log("LivePlayerAgoraAudio Init Success");
            }
            catch (System.Exception e)
            {
                // Any exception thrown while creating the engine, initializing it or applying the
                // iOS setup ends here with Inited false.
                Debug.LogErrorFormat("LivePlayerAgoraAudio Init Error {0}", e.ToString());
                Inited = false;
            }
        }

        public void UnInit()
        {
            if (!Inited) return;
            // Called while Inited is still true. Clearing the flag first would make ExitLiveRoom
            // return early and skip LeaveChannel.
            ExitLiveRoom();
            m_rtcEngine.Dispose();
            m_rtcEngine = null;
            Inited = false;
        }

        public void JoinLiveRoom(string _token, string _channelId, uint _id)
        {
            if (!Inited) return;
            // Asks for volume reports every 800 ms with a smoothing factor of 3; these reports
            // drive OnAudioVolumeIndication.
            m_rtcEngine.EnableAudioVolumeIndication(800, 3);
            // The broadcaster role is set on the engine and again in the join options, so both
            // agree.
            m_rtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            ChannelMediaOptions op = new ChannelMediaOptions();
            op.autoSubscribeAudio.SetValue(true);
            op.autoSubscribeVideo.SetValue(true);
            op.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            Debug.LogFormat("JoinLiveRoom {0} {1}", _channelId, _id);
            // The return code is kept only in a local; success is seen through
            // OnJoinChannelSuccess.
            var join = m_rtcEngine.JoinChannel(_token, _channelId, _id, op);
        }

        public void ExitLiveRoom()
        {
            if (!Inited) return;
            m_rtcEngine.LeaveChannel();
        }

        public void AdjustVolume(int _volume)
        {
            if (!Inited) return;
            m_rtcEngine.AdjustPlaybackSignalVolume(_volume);
        }

        public void MuteLocalAudioStream(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.MuteLocalAudioStream(_mute);
        }

        public DeviceInfo[] GetMicDevice()
        {
            if (!Inited) return null;
            // Lists recording devices through the engine's audio device manager.
            return m_rtcEngine.GetAudioDeviceManager().EnumerateRecordingDevices();
        }

        internal class UserEventHandler : IRtcEngineEventHandler
        {
            private readonly LivePlayerAgoraAudio player;

            internal UserEventHandler(LivePlayerAgoraAudio _player)
            {
                player = _player;
            }

            public override void OnError(int err, string msg)
            {
                // Per its log text, the handler treats these two codes as an unavailable recording
                // device and raises the mic-error notification; any other code is only logged.
                if (err == 1011 || err == 1012)
                {
                    Debug.LogErrorFormat("LivePlayerAgoraAudio OnError {0} 录音设备不可用", err);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MIC_ERROR");
                }
                else
                {
                    Debug.LogErrorFormat("LivePlayerAgoraAudio OnError {0} {1}", err, msg);
                }
            }

            public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
            {
                Debug.LogFormat($"OnJoinChannelSuccess {connection.localUid}");
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS");
            }

            public override void OnUserJoined(RtcConnection connection, uint uid, int elapsed)
            {
                Debug.LogFormat($"Remote user joined {connection} {uid}");
            }

            public override void OnUserOffline(RtcConnection connection, uint uid, USER_OFFLINE_REASON_TYPE reason)
            {
                Debug.LogFormat($"OnUserOffline {connection} {uid} {reason}");

                // Remote uids above this value are handled as screen-share streams and all others
                // as the teacher. For example, uid 1000000001 quitting sends a share-screen
                // "close", while uid 1000000000 is not greater and sends the teacher-leave notice.
                uint target = 1000000000;
                // Only the quit and dropped reasons trigger a notification; any other offline
                // reason is only logged.
                if (reason == USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT || reason == USER_OFFLINE_REASON_TYPE.USER_OFFLINE_DROPPED)
                {
                    if (uid > target)
                    {
                        // Sent immediately, with the action, the uid and the channel id as an
                        // object array, so the receiver knows which share-screen stream to close.
                        VeryFacade.Instance.SendNotificationImmediately("CMD_TEACHER_SHARE_SCREEN", new object[] { "close", uid, connection.channelId });
                    }
                    else
                    {
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_LEAVE");
                    }
                }
            }

            public override void OnAudioVolumeIndication(RtcConnection connection, AudioVolumeInfo[] speakers, uint speakerNumber,
                int totalVolume)
            {
                // Casts the long id to ulong for the comparison. With MineUserId 12345 and
                // localUid 12345 the total volume is sent; a negative id wraps to a value no uint
                // can equal, so nothing is sent.
                if((ulong)player.MineUserId == connection.localUid)
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME", totalVolume);
            }

            public override void OnConnectionLost(RtcConnection connection)
            {
                Debug.LogFormat($"OnConnectionLost {connection}");
                base.OnConnectionLost(connection);
            }

            public override void OnNetworkQuality(RtcConnection connection, uint remoteUid, int txQuality, int rxQuality)
            {
                // A remoteUid of 0 stands for the local user, so only the local user's receive
                // quality is forwarded.
                if (remoteUid == 0)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE", rxQuality);
                }

                base.OnNetworkQuality(connection, remoteUid, txQuality, rxQuality);
            }

            public override void OnRemoteVideoStateChanged(RtcConnection connection, uint remoteUid, REMOTE_VIDEO_STATE state,
                REMOTE_VIDEO_STATE_REASON reason, int elapsed)
            {
                // Same threshold as in OnUserOffline. Uids at or below it are ignored here, and so
                // are states other than starting, stopped and frozen.
                uint target = 1000000000;
                if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING && remoteUid > target)
                {
                    Debug.LogFormat("OnRemoteVideoStateChanged STARTING {0} {1} {2} {3}", connection.ToJsonString(), remoteUid, state, reason);
                    VeryFacade.Instance.SendNotificationImmediately("CMD_TEACHER_SHARE_SCREEN", new object[] { "open", remoteUid, connection.channelId });
                }
                else if(state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED && remoteUid > target)
                {
                    Debug.LogFormat("OnRemoteVideoStateChanged STOPPED {0} {1} {2} {3}", connection.ToJsonString(), remoteUid, state, reason);
                    VeryFacade.Instance.SendNotificationImmediately("CMD_TEACHER_SHARE_SCREEN", new object[] { "close", remoteUid, connection.channelId });
                }
                else if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_FROZEN && remoteUid > target)
                {
                    // A frozen state is only logged and sends no close, so the share-screen view
                    // stays as it was.
                    Debug.LogFormat("OnRemoteVideoStateChanged FROZEN {0} {1} {2} {3}", connection.ToJsonString(), remoteUid, state, reason);
                }
            }

            public override void OnVideoSizeChanged(RtcConnection connection, VIDEO_SOURCE_TYPE sourceType, uint uid, int width,
                int height, int rotation)
            {
                Debug.LogFormat("OnVideoSizeChanged {0} {1} {2} {3} {4} {5}", connection.ToJsonString(), uid, width, height, rotation, sourceType);
            }
        }
    }
}
