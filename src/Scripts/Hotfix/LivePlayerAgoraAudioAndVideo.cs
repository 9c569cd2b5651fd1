/*
 * Wraps one Agora RTC engine for a live room with audio and camera video. Init creates and
 * initializes the engine, registers the nested handler, pins the iOS audio session and turns on
 * hardware encoding when AppProxy asks for it. JoinLiveRoom sets a 320x180 mirrored encoder,
 * enables video and joins as broadcaster, and UnInit leaves the channel and disposes the engine.
 * Most methods do nothing until Init succeeds, but GetVideoDevice and SetVideoDevice call the
 * engine directly. The nested UserEventHandler turns error, permission, device, video, volume and
 * network callbacks into VeryFacade notifications.
 */
using Agora.Rtc;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class LivePlayerAgoraAudioAndVideo
    {
        /// <summary>
        /// Becomes true only at the end of a successful Init and false again in UnInit; nearly
        /// every public method returns early while it is false.
        /// </summary>
        public bool Inited { get; set; } = false;

        /// <summary>
        /// Null before Init and after UnInit; Init creates it even when Initialize then fails.
        /// </summary>
        private IRtcEngine m_rtcEngine;

        /// <summary>
        /// Matched in OnAudioVolumeIndication against the connection's localUid. It is not assigned
        /// in this class, so callers must set it.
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
                RtcEngineContext eventHandler = new RtcEngineContext(_appId, 0, CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING,
                    "", AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT);
                int result = m_rtcEngine.Initialize(eventHandler);
                // A non-zero return means initialization failed. The method returns before the
                // handler is registered and leaves Inited false.
                if (result != 0)
                {
                    Debug.LogErrorFormat("LivePlayerAgoraAudioAndVideo Init Error {0}", result);
                    Inited = false;
                    return;
                }
            
                //设置事件监听
                UserEventHandler handler = new UserEventHandler(this);
                // Registered only after Initialize succeeds, so callbacks reach the nested handler
                // from this point on.
                m_rtcEngine.InitEventHandler(handler);
            

                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // 配置独立的状态机，实现不受其他应用影响下保持录音功能不被其他音频打断。
                    // 请保证参数名和值的正确性，错误的设置将导致应用被系统终止运行。
                    m_rtcEngine.SetParameters("{\"che.audio.keep.audiosession\":true}");
                    // 开启 AudioSession 自动管理，当 AudioSession 被意外更改时，SDK 会主动做恢复操作，确保 AudioSession 类型不会被其他应用影响。
                    // 请保证参数名和值的正确性，错误的设置将导致应用被系统终止运行。
                    m_rtcEngine.SetParameters("{\"che.audio.auto_restore_category\":true}");
                }

                // Reads the hardware-encode flag from the proxy registered as "AppProxy". If that
                // proxy is missing or of another type, the dereference throws and the catch below
                // leaves Inited false.
                bool isHardwareEncode = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).IsLiveHardwareEncode();
                if (isHardwareEncode)
                {
                    //开启硬件加速
                    m_rtcEngine.SetParameters("{\"engine.video.enable_hw_encoder\":true}");
                }

                // Reached only when every earlier step succeeded, including the iOS parameters and
                // the encoder choice.
                Inited = true;
                Debug.Log("LivePlayerAgoraAudioAndVideo Init Success");
            }
            catch (System.Exception e)
            {
                // Catches failures in any setup step, including the proxy lookup, and leaves
                // Inited false.
                Debug.LogErrorFormat("LivePlayerAgoraAudioAndVideo Init Error {0}", e.ToString());
                Inited = false;
            }
        }

        public void UnInit()
        {
            if (!Inited) return;
            // Runs while Inited is still true. Clearing the flag first would make ExitLiveRoom
            // return early and skip LeaveChannel.
            ExitLiveRoom();
            m_rtcEngine.Dispose();
            m_rtcEngine = null;
            Inited = false;
        }

        public void JoinLiveRoom(string _token, string _channelId, uint _id)
        {
            if (!Inited) return;

            VideoEncoderConfiguration op1 = new VideoEncoderConfiguration();
            // The encoder sends 320x180 frames, and mirroring is enabled on the encoded stream.
            // The configuration is applied before EnableVideo and the join, so the stream starts
            // with these settings.
            op1.dimensions = new VideoDimensions(320, 180);
            op1.mirrorMode = VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_ENABLED;
            m_rtcEngine.SetVideoEncoderConfiguration(op1);
            
            //开启视频
            m_rtcEngine.EnableVideo();
            // Asks for volume reports every 800 ms with a smoothing factor of 3; these reports
            // feed OnAudioVolumeIndication.
            m_rtcEngine.EnableAudioVolumeIndication(800, 3);
            m_rtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);

            ChannelMediaOptions op = new ChannelMediaOptions();
            op.autoSubscribeAudio.SetValue(true);
            // Only audio auto-subscribe and the broadcaster role are set explicitly; other options
            // keep the SDK defaults.
            op.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            Debug.LogFormat("JoinLiveRoom {0} {1}", _channelId, _id);
            // The return code is kept only in a local; success arrives through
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

        public void MuteLocalVideoStream(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.MuteLocalVideoStream(_mute);
        }

        public void StartPreview()
        {
            if (!Inited) return;
            m_rtcEngine.StartPreview();
        }

        public void StopPreview()
        {
            if (!Inited) return;
            m_rtcEngine.StopPreview();
        }

        public DeviceInfo[] GetMicDevice()
        {
            if (!Inited) return null;
            // Returns recording devices from the engine's audio device manager.
            return m_rtcEngine.GetAudioDeviceManager().EnumerateRecordingDevices();
        }

        public DeviceInfo[] GetVideoDevice()
        {
            // Has no Inited check, so it requires a successful Init; after UnInit the engine is
            // null and this call throws.
            return m_rtcEngine.GetVideoDeviceManager().EnumerateVideoDevices();
        }

        public void SetVideoDevice(string _id)
        {
            // Also unguarded. The SDK's return code is logged together with the requested device
            // id but not returned to the caller.
            var id = m_rtcEngine.GetVideoDeviceManager().SetDevice(_id);
            Debug.LogFormat("SetVideoDevice {0} {1}", _id, id);
        }

        public void SwitchCamera()
        {
            if (!Inited) return;
            // Switches between the device's cameras, and only after Init has succeeded.
            m_rtcEngine.SwitchCamera();
        }

        internal class UserEventHandler : IRtcEngineEventHandler
        {
            private readonly LivePlayerAgoraAudioAndVideo player;

            internal UserEventHandler(LivePlayerAgoraAudioAndVideo _player)
            {
                player = _player;
            }

            public override void OnError(int err, string msg)
            {
                // Per the log messages, codes 1011 and 1012 mean the recording device is
                // unavailable and 1501 means the camera is unavailable. Each raises its own error
                // notification, and any other code is only logged.
                if (err == 1011 || err == 1012)
                {
                    Debug.LogErrorFormat("LivePlayerAgoraAudioAndVideo OnError {0} 录音设备不可用", err);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MIC_ERROR");
                }else if(err == 1501)
                {
                    Debug.LogErrorFormat("LivePlayerAgoraAudioAndVideo OnError {0} 摄像头设备不可用", err);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_ERROR");
                }
                else
                {
                    Debug.LogErrorFormat("LivePlayerAgoraAudioAndVideo OnError {0} {1}", err, msg);
                }
            }

            public override void OnPermissionError(PERMISSION_TYPE permissionType)
            {
                // Camera and microphone permission failures raise the same notifications as the
                // matching device errors in OnError, so the UI handles both causes in one place.
                // Other permission types only reach the base call.
                if (permissionType == PERMISSION_TYPE.CAMERA)
                {
                    Debug.LogError("LivePlayerAgoraAudioAndVideo OnPermissionError 摄像头权限不可用");
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_ERROR");
                }
                else if (permissionType == PERMISSION_TYPE.RECORD_AUDIO)
                {
                    Debug.LogError("LivePlayerAgoraAudioAndVideo OnPermissionError 麦克风权限不可用");
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MIC_ERROR");
                }
                // The base handler is called after the notification for every permission type.
                base.OnPermissionError(permissionType);
            }

            public override void OnVideoDeviceStateChanged(string deviceId, MEDIA_DEVICE_TYPE deviceType, MEDIA_DEVICE_STATE_TYPE deviceState)
            {
                Debug.LogFormat("OnVideoDeviceStateChanged {0} {1}", deviceType, deviceState);
                // Only video capture devices are handled. Disabled, unplugged or not-present
                // states send false with the device id, the active state sends true, and any other
                // state sends nothing.
                if (deviceType == MEDIA_DEVICE_TYPE.VIDEO_CAPTURE_DEVICE)
                {
                    if(deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED ||
                       deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED ||
                       deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT)
                    {
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE", new object[] { false, deviceId});
                    }else if(deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_ACTIVE)
                    {
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE", new object[] { true, deviceId });
                    }
                }
                // The base handler is called for every device type and state, after any
                // notification.
                base.OnVideoDeviceStateChanged(deviceId, deviceType, deviceState);
            }

            public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
            {
                Debug.LogFormat($"OnJoinChannelSuccess {connection.localUid}");
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS");
            }

            public override void OnUserJoined(RtcConnection connection, uint uid, int elapsed)
            {
                Debug.LogFormat($"Remote user joined {connection} {uid}");
                // Overwrites localUid on the connection with the joined remote uid before sending
                // the connection as the payload. Receivers therefore read the joined user's uid
                // from localUid.
                connection.localUid = uid;
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_JOIN", connection);
            }

            public override void OnUserOffline(RtcConnection connection, uint uid, USER_OFFLINE_REASON_TYPE reason)
            {
                Debug.LogFormat($"OnUserOffline {connection} {uid} {reason}");
                // Remote uids above this value are treated as screen-share streams. Uid 1000000001
                // going offline sends a share-screen "close", while uid 1000000000 sends the
                // teacher-leave notice; reasons other than quit and dropped send nothing.
                uint target = 1000000000;
                if (reason == USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT || reason == USER_OFFLINE_REASON_TYPE.USER_OFFLINE_DROPPED)
                {
                    if (uid > target)
                    {
                        VeryFacade.Instance.SendNotificationImmediately("CMD_TEACHER_SHARE_SCREEN", new object[] { "close", uid, connection.channelId });
                    }
                    else
                    {
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_LEAVE");
                    }
                }
            }

            public override void OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state, LOCAL_VIDEO_STREAM_REASON errorCode)
            {
                // The encoding state is matched on purpose so that it sends nothing; only stopped
                // (false) and capturing (true) change the local-video state shown to listeners.
                if(state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_ENCODING)
                {
                }else if(state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
                }else if(state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", true);
                }
                // The base handler runs for every state, including the encoding state that is
                // skipped above.
                base.OnLocalVideoStateChanged(source, state, errorCode);
            }

            public override void OnRemoteVideoStateChanged(RtcConnection connection, uint remoteUid, REMOTE_VIDEO_STATE state,
                REMOTE_VIDEO_STATE_REASON reason, int elapsed)
            {
                
                uint target = 1000000000;
                // Uses the same split as OnUserOffline. Uids above the threshold drive
                // share-screen open and close, while all others drive the teacher camera
                // notification.
                if (remoteUid > target)
                {
                    if(state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING)
                    {
                        Debug.LogFormat("OnRemoteVideoStateChanged STARTING {0} {1} {2} {3}", connection.ToJsonString(), remoteUid, state, reason);
                        VeryFacade.Instance.SendNotificationImmediately("CMD_TEACHER_SHARE_SCREEN", new object[] { "open", remoteUid, connection.channelId });
                    }
                    else if(state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED)
                    {                         
                        Debug.LogFormat("OnRemoteVideoStateChanged STOPPED {0} {1} {2} {3}", connection.ToJsonString(), remoteUid, state, reason);
                        VeryFacade.Instance.SendNotificationImmediately("CMD_TEACHER_SHARE_SCREEN", new object[] { "close", remoteUid, connection.channelId });                        
                    }
                    else if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_FROZEN)
                    {
                        Debug.LogFormat("OnRemoteVideoStateChanged FROZEN {0} {1} {2} {3}", connection.ToJsonString(), remoteUid, state, reason);
                    }
                }
                else
                {
                    // Decoding that resumes after network recovery or a remote unmute counts as the
                    // camera being on again, because a starting event may not be sent for it.
                    if(state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING
                       || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_RECOVERY)
                       || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_REMOTE_UNMUTED))
                    {
                        // For example, a teacher uid in the decoding state with the remote-unmuted
                        // reason sends true here. Decoding for any other reason sends nothing.
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_CAMERA", true);
                    }else if(state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED)
                    {
                        // A stopped state sends false whatever its reason; other states, such as
                        // frozen, send nothing for the teacher camera.
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_CAMERA", false);
                    }
                }
            }

            public override void OnAudioVolumeIndication(RtcConnection connection, AudioVolumeInfo[] speakers, uint speakerNumber,
                int totalVolume)
            {
                // Casts the long id to ulong. With MineUserId 12345 and localUid 12345 the total
                // volume is sent; a negative id wraps to a value no uint can equal, so nothing is
                // sent.
                if((ulong)player.MineUserId == connection.localUid)
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME", totalVolume);
            }

            public override void OnConnectionLost(RtcConnection connection)
            {
                Debug.LogFormat($"OnConnectionLost {connection}");
                // Sends -1 on the same net-state notification that OnNetworkQuality uses, so
                // listeners can show the lost connection through the same path.
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE", -1);
                base.OnConnectionLost(connection);
            }

            public override void OnNetworkQuality(RtcConnection connection, uint remoteUid, int txQuality, int rxQuality)
            {
                // A remoteUid of 0 stands for the local user, so only the local user's receive
                // quality is forwarded; the base handler still runs for every uid.
                if (remoteUid == 0)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE", rxQuality);
                }

                base.OnNetworkQuality(connection, remoteUid, txQuality, rxQuality);
            }
        }
    }
}
