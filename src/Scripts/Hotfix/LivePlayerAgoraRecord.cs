/*
 * Wraps an Agora RTC engine for a student's live-room session. It joins a channel as a
 * broadcaster, picks capture devices, tests the microphone and records the local stream to a file.
 * Init must succeed first; most public methods return early while Inited is false, and UnInit
 * leaves the channel, destroys any recorder and disposes the engine. Engine callbacks arrive
 * through UserEventHandler, which updates SelfStudentData's AudioWork and VideoWork flags and
 * CurSelectDevice, stores the joined connection in CurRc, and forwards events as facade
 * notifications. StartRecording needs CurRc, so it only works after OnJoinChannelSuccess has
 * fired.
 */
using Agora.Rtc;
using System;
using System.IO;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public class LivePlayerAgoraRecord
    {
        /// <summary>
        /// Set true only at the end of a successful Init and false again by UnInit; every guarded
        /// method checks it before touching m_rtcEngine.
        /// </summary>
        public bool Inited { get; set; }
        private IRtcEngine m_rtcEngine;
        /// <summary>
        /// Selected device ids by slot: the device-state callbacks write slot 1 for the camera and
        /// slot 2 for the microphone, and clear a slot when its device is removed.
        /// </summary>
        public string[] CurSelectDevice = new string[] {
            string.Empty,
            string.Empty,
            string.Empty
        };
        public string[] CurSelectDeviceName = new string[] {
            string.Empty,
            string.Empty,
            string.Empty
        };
        /// <summary>
        /// Holds the AudioWork and VideoWork flags that the callbacks and CheckDeviceWork keep
        /// current and that StartRecording uses to choose the stream type.
        /// </summary>
        public LiveStudentData SelfStudentData = new LiveStudentData();
        /// <summary>
        /// Null until OnJoinChannelSuccess stores the joined connection; while it is null
        /// StartRecording returns -5, and its channelId and localUid identify the stream the media
        /// recorder captures.
        /// </summary>
        private RtcConnection CurRc;
        private IMediaRecorder m_recorder;
        /// <summary>
        /// Replaced wholesale by the recorder observer each time the SDK reports progress, which
        /// StartRecording asks for every 5000 ms.
        /// </summary>
        public RecorderInfo RecordInfo = new RecorderInfo();
        private RecorderState m_recorder_state;
        public string RecordFileName;
        /// <summary>
        /// Maximum recording length in milliseconds, passed as maxDurationMs for mp4 recordings:
        /// 120 * 1000 = 120000 ms, which is two minutes.
        /// </summary>
        public int MaxRecordTime = 120 * 1000;
        /// <summary>
        /// Which recorder is running: 0 none, 1 the engine's audio recorder (wav), 2 the
        /// IMediaRecorder (mp4); StopRecording uses it to stop the matching one.
        /// </summary>
        private int m_cur_record_type;
        /// <summary>
        /// Holds the start timestamp while a recording runs, and StopRecording turns it into
        /// elapsed seconds: a start at 100.0 and a stop at 130.5 leave 30.5.
        /// </summary>
        public float RecordTime = 0;
        /// <summary>
        /// Set by JoinLiveRoom; CheckDeviceWork counts cameras only when it is true, so in
        /// audio-only rooms VideoWork is left as it was.
        /// </summary>
        private bool m_need_video = false;

        /// <summary>
        /// Receives engine callbacks on behalf of one LivePlayerAgoraRecord and turns them into
        /// flag updates and facade notifications.
        /// </summary>
        internal class UserEventHandler : IRtcEngineEventHandler
        {
            private readonly LivePlayerAgoraRecord player;
            internal UserEventHandler(LivePlayerAgoraRecord _player)
            {
                player = _player;
            }

            public override void OnError(int err, string msg)
            {
                // Codes 1011 and 1012 are handled as a microphone failure and 1501 as a camera
                // failure; they clear the matching work flag, while every other code is only
                // logged.
                if (err == 1011 || err == 1012) {
                    Debug.LogErrorFormat("LivePlayerAgoraRecord OnError {0} 录音设备不可用", err);
                    player.SelfStudentData.AudioWork = false;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MIC_ERROR");
                }
                else if (err == 1501) {
                    Debug.LogErrorFormat("LivePlayerAgoraRecord OnError {0} 摄像头设备不可用", err);
                    player.SelfStudentData.VideoWork = false;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_ERROR");
                }
                else {
                    Debug.LogErrorFormat("LivePlayerAgoraRecord OnError {0} {1}", err, msg);
                }
            }
            /// <summary>
            /// A denied camera or microphone permission clears the same flag and sends the same
            /// notification as the matching device error in OnError.
            /// </summary>
            public override void OnPermissionError(PERMISSION_TYPE permissionType)
            {
                if (permissionType == PERMISSION_TYPE.CAMERA) {
                    Debug.LogError("LivePlayerAgoraRecord OnPermissionError 摄像头权限不可用");
                    player.SelfStudentData.VideoWork = false;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_ERROR");
                }
                else if (permissionType == PERMISSION_TYPE.RECORD_AUDIO) {
                    Debug.LogError("LivePlayerAgoraRecord OnPermissionError 麦克风权限不可用");
                    player.SelfStudentData.AudioWork = false;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MIC_ERROR");
                }
                base.OnPermissionError(permissionType);
            }
            public override void OnVideoDeviceStateChanged(string deviceId, MEDIA_DEVICE_TYPE deviceType, MEDIA_DEVICE_STATE_TYPE deviceState)
            {
                Debug.LogFormat("OnVideoDeviceStateChanged {0} {1}", deviceType, deviceState);
                // Only capture-device events are handled; events for other device types just reach
                // the base handler.
                if (deviceType == MEDIA_DEVICE_TYPE.VIDEO_CAPTURE_DEVICE) {
                    if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED) {
                        // Clears slot 1 only when the removed camera is the selected one, so
                        // unplugging another camera keeps the selection; the notification payload
                        // is always [active flag, deviceId].
                        if (player.CurSelectDevice[1] == deviceId)
                            player.CurSelectDevice[1] = string.Empty;
                        player.CheckDeviceWork();
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE", new object[] {
                            false,
                            deviceId
                        });
                    }
                    else if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_ACTIVE) {
                        // A camera that turns active becomes the selection, even if a different
                        // one was selected before.
                        player.CurSelectDevice[1] = deviceId;
                        player.CheckDeviceWork();
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE", new object[] {
                            true,
                            deviceId
                        });
                    }
                }
                base.OnVideoDeviceStateChanged(deviceId, deviceType, deviceState);
            }
            public override void OnAudioDeviceStateChanged(string deviceId, MEDIA_DEVICE_TYPE deviceType, MEDIA_DEVICE_STATE_TYPE deviceState)
            {
                Debug.LogFormat("OnAudioDeviceStateChanged {0} {1}", deviceType, deviceState);
                if (deviceType == MEDIA_DEVICE_TYPE.AUDIO_RECORDING_DEVICE) {
                    if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED) {
                        // Same rule as the camera handler, applied to microphone slot 2.
                        if (player.CurSelectDevice[2] == deviceId)
                            player.CurSelectDevice[2] = string.Empty;
                        player.CheckDeviceWork();
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE", new object[] {
                            false,
                            deviceId
                        });
                    }
                    else if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_ACTIVE) {
                        player.CurSelectDevice[2] = deviceId;
                        player.CheckDeviceWork();
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE", new object[] {
                            true,
                            deviceId
                        });
                    }
                }
                base.OnAudioDeviceStateChanged(deviceId, deviceType, deviceState);
            }
            public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
            {
                Debug.LogFormat("OnJoinChannelSuccess {0}", connection.localUid);
                // Stores the connection that StartRecording later needs; until this callback runs,
                // recording cannot start.
                player.CurRc = connection;
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS");
            }
            public override void OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state, LOCAL_VIDEO_STREAM_REASON errorCode)
            {
                // Only the stopped and capturing states are forwarded, as false and true; other
                // local video states are ignored.
                if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED) {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
                }
                else if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING) {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", true);
                }
                base.OnLocalVideoStateChanged(source, state, errorCode);
            }
            public override void OnAudioVolumeIndication(RtcConnection connection, AudioVolumeInfo[] speakers, uint speakerNumber, int totalVolume)
            {
                //麦克风音量
                if (connection.localUid == 0)
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME", totalVolume);
            }
            /// <summary>
            /// Sends -1 through the same notification that OnNetworkQuality uses, so listeners see
            /// a lost connection as a quality value.
            /// </summary>
            public override void OnConnectionLost(RtcConnection connection)
            {
                Debug.LogFormat("OnConnectionLost {0}", connection);
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE", -1);
                base.OnConnectionLost(connection);
            }
            public override void OnNetworkQuality(RtcConnection connection, uint remoteUid, int txQuality, int rxQuality)
            {
                //网络状态
                if (remoteUid == 0) {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE", rxQuality);
                }
                base.OnNetworkQuality(connection, remoteUid, txQuality, rxQuality);
            }
        }

        /// <summary>
        /// Routes IMediaRecorder callbacks back to its owning LivePlayerAgoraRecord; it is attached
        /// wherever a recorder is created.
        /// </summary>
        internal class MediaRecorderObserver : IMediaRecorderObserver
        {
            private readonly LivePlayerAgoraRecord player;
            internal MediaRecorderObserver(LivePlayerAgoraRecord _player)
            {
                player = _player;
            }

            public override void OnRecorderInfoUpdated(string channelId, uint uid, RecorderInfo info)
            {
                player.RecordInfo = info;
                base.OnRecorderInfoUpdated(channelId, uid, info);
            }
            public override void OnRecorderStateChanged(string channelId, uint uid, RecorderState state, RecorderReasonCode error)
            {
                // The state goes to OnRecordingStateChange, which stores it and re-sends it as
                // EVENT_RECORD_STATE_CHANGE.
                player.OnRecordingStateChange(state, error);
                Debug.LogFormat("[Recording] OnRecorderStateChanged {0} {1}", state, error);
                base.OnRecorderStateChanged(channelId, uid, state, error);
            }
        }
        #region base
        public void Init()
        {
            // Calling Init twice is harmless. A nonzero Initialize result or any exception leaves
            // Inited false, so every guarded method stays a no-op.
            if (Inited) return;
            try {
                this.m_rtcEngine = RtcEngine.CreateAgoraRtcEngine();
                // The app id comes from AppProxy, with the live-broadcasting channel profile.
                RtcEngineContext context = new RtcEngineContext(
                    (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).GetAgoraAppId()
                    , 0
                    , CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING);
                int ret = this.m_rtcEngine.Initialize(context);
                if (ret != 0) {
                    Debug.LogErrorFormat("LivePlayerAgoraRecord Init Error {0}", ret);
                    Inited = false;
                    return;
                }
                // The event handler is registered only after Initialize returns 0.
                UserEventHandler handler = new UserEventHandler(this);
                this.m_rtcEngine.InitEventHandler(handler);

                // This extra engine parameter is set only on iOS players.
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
                    m_rtcEngine.SetParameters("{\"che.audio.keep.audiosession\":true}");
                }
                Inited = true;
                Debug.Log("LivePlayerAgoraRecord Init Success");
            }
            catch (Exception e) {
                Debug.LogErrorFormat("LivePlayerAgoraRecord Init Error {0}", e.ToString());
                Inited = false;
            }
        }
        public void UnInit()
        {
            Debug.Log("LivePlayerAgoraRecord UnInit");
            // The order matters: the channel is left and the recorder destroyed while m_rtcEngine
            // still exists, and only then is the engine disposed.
            if (!Inited) return;
            ExitLiveRoom();
            if (m_recorder != null)
                m_rtcEngine.DestroyMediaRecorder(m_recorder);
            m_recorder = null;
            this.m_rtcEngine.Dispose(false);
            this.m_rtcEngine = null;
            Inited = false;
            UtilityHelper.AudioReactivate();
            Debug.Log("LivePlayerAgoraRecord UnInit End");
        }
        /// <summary>
        /// Engine setup for the room has to happen before JoinChannel. Whether the join worked is
        /// known only later, through OnJoinChannelSuccess or OnError.
        /// </summary>
        public void JoinLiveRoom(string _token, string _channelId, uint _id, bool _video)
        {
            if (!Inited) return;
            m_need_video = _video;
            // Only video rooms get the 320x180 mirrored encoder settings and have video enabled;
            // m_need_video keeps the choice for CheckDeviceWork.
            if (_video) {
                VideoEncoderConfiguration ve = new VideoEncoderConfiguration();
                ve.dimensions = new VideoDimensions(320, 180);
                ve.mirrorMode = VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_ENABLED;
                m_rtcEngine.SetVideoEncoderConfiguration(ve);
                m_rtcEngine.EnableVideo();
            }
            // Asks for volume reports every 800 ms with smoothing 3 and no voice-activity flag;
            // they arrive in OnAudioVolumeIndication.
            this.m_rtcEngine.EnableAudioVolumeIndication(800, 3, false);
            ChannelMediaOptions options = new ChannelMediaOptions();
            // Joins as a broadcaster, so the local audio and video are published.
            options.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            Debug.LogFormat("JoinLiveRoom {0} {1} {2} {3}", _token, _channelId, _id, _video);
            this.m_rtcEngine.JoinChannel(_token, _channelId, _id, options);
        }
        public void ExitLiveRoom()
        {
            if (!Inited) return;
            this.m_rtcEngine.LeaveChannel();
        }
        #endregion

        #region preview

        /// <summary>
        /// Local camera preview; it only works once Init has succeeded.
        /// </summary>
        public void StartPreview()
        {
            if (!Inited) return;
            m_rtcEngine.StartPreview();
            Debug.Log("[Recording] StartPreview");
        }
        public void StopPreview()
        {
            if (!Inited) return;
            m_rtcEngine.StopPreview();
            Debug.Log("[Recording] StopPreview");
        }
        #endregion

        #region device
        /// <summary>
        /// Returns null instead of a device list when the engine is not initialised.
        /// </summary>
        public DeviceInfo[] GetMicDevice()
        {
            if (!Inited) return null;
            return this.m_rtcEngine.GetAudioDeviceManager().EnumerateRecordingDevices();
        }
        public void SetMicDevice(string _id)
        {
            this.m_rtcEngine.GetAudioDeviceManager().SetRecordingDevice(_id);
        }
        /// <summary>
        /// Writes the default recording device's id and name back through the two ref arguments.
        /// </summary>
        public void GetDefaultMicDevice(ref string _id, ref string _name)
        {
            this.m_rtcEngine.GetAudioDeviceManager().GetRecordingDefaultDevice(ref _id, ref _name);
        }

        public DeviceInfo[] GetVideoDevice()
        {
            return this.m_rtcEngine.GetVideoDeviceManager().EnumerateVideoDevices();
        }
        public void SetVideoDevice(string _id)
        {
            // The SDK's return code is only logged and is not passed back to the caller.
            int iRet = this.m_rtcEngine.GetVideoDeviceManager().SetDevice(_id);
            Debug.LogFormat("SetVideoDevice {0} {1}", _id, iRet);
        }
        #endregion

        #region audio volume
        public void StartRecordingDeviceTest()
        {
            if (!Inited) return;
            // Starts the engine's microphone test with an 800 ms reporting interval;
            // StopRecordingDeviceTest ends it.
            this.m_rtcEngine.GetAudioDeviceManager().StartRecordingDeviceTest(800);
        }
        public void StopRecordingDeviceTest()
        {
            if (!Inited) return;
            this.m_rtcEngine.GetAudioDeviceManager().StopRecordingDeviceTest();
        }
        #endregion

        #region media record
        /// <summary>
        /// Replaces m_recorder with a new recorder for the given stream and attaches the observer.
        /// StartRecording reuses this recorder instead of creating its own.
        /// </summary>
        public IMediaRecorder CreateMediaRecorder(RecorderStreamInfo _info)
        {
            if (!Inited) return null;
            Debug.Log("[Recording] CreateMediaRecorder");
            m_recorder = m_rtcEngine.CreateMediaRecorder(_info);
            m_recorder.SetMediaRecorderObserver(new MediaRecorderObserver(this));
            return m_recorder;
        }
        /// <summary>
        /// 开始录制音视频
        /// </summary>
        public int StartRecording(MediaRecorderStreamType _type, string _name)
        {
            // Returns -5 before any file work when no channel has been joined; otherwise it
            // returns the SDK's start result.
            if (CurRc == null)
                return -5;
            // Makes sure the record folder under persistentDataPath exists, since both branches
            // write into it through _getRecordPath.
            string path = UnityEngine.Application.persistentDataPath + "/record/";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            int ret = 0;
            // RecordTime, m_cur_record_type and RecordFileName are reset before the branch, so a
            // failed or skipped start still leaves clean values for StopRecording.
            RecordTime = Time.realtimeSinceStartup;
            m_cur_record_type = 0;
            RecordFileName = string.Empty;
            // An audio request records a wav through the engine. Any old file with that name is
            // deleted first; if the delete fails, it is logged and recording is still tried.
            if (_type == MediaRecorderStreamType.STREAM_TYPE_AUDIO) {
                RecordFileName = _getRecordPath(".wav", _name);
                try {
                    if (File.Exists(RecordFileName)) {
                        Debug.Log("[Recording] StartRecording File Exist Delete");
                        File.Delete(RecordFileName);
                    }
                }
                catch (Exception e) {
                    Debug.LogErrorFormat("[Recording] StartRecording File Delete error {0}", e.ToString());
                }
                ret = m_rtcEngine.StartAudioRecording(RecordFileName, AUDIO_RECORDING_QUALITY_TYPE.AUDIO_RECORDING_QUALITY_MEDIUM);
                m_cur_record_type = 1;
            }
            else {
                // For any non-audio request, the stream type comes from the device flags and not
                // from the caller. For example, AudioWork true and VideoWork false records audio
                // only into the mp4. With neither device working it returns 0 without recording,
                // and m_cur_record_type stays 0.
                if (SelfStudentData.AudioWork && SelfStudentData.VideoWork)
                    _type = MediaRecorderStreamType.STREAM_TYPE_BOTH;
                else if (SelfStudentData.VideoWork)
                    _type = MediaRecorderStreamType.STREAM_TYPE_VIDEO;
                else if (SelfStudentData.AudioWork)
                    _type = MediaRecorderStreamType.STREAM_TYPE_AUDIO;
                else {
                    Debug.LogFormat("[Recording] false false {0} {1}", ret, MaxRecordTime);
                    return ret;
                }
                MediaRecorderConfiguration config = new MediaRecorderConfiguration();
                RecordFileName = _getRecordPath(".mp4", _name);
                config.storagePath = RecordFileName;
                // Progress reaches RecordInfo every 5000 ms, and the SDK stops the recording
                // itself after MaxRecordTime milliseconds.
                config.recorderInfoUpdateInterval = 5000;
                config.streamType = _type;
                config.maxDurationMs = MaxRecordTime;
                // The recorder is created once, from CurRc's channel and local uid, and reused for
                // later recordings.
                if (m_recorder == null) {
                    m_recorder = m_rtcEngine.CreateMediaRecorder(new RecorderStreamInfo(CurRc.channelId, CurRc.localUid));
                    m_recorder.SetMediaRecorderObserver(new MediaRecorderObserver(this));
                }
                m_cur_record_type = 2;
                ret = m_recorder.StartRecording(config);
                Debug.LogFormat("[Recording] AudioWork {0} VideoWork {1}",
                    SelfStudentData.AudioWork,
                    SelfStudentData.VideoWork);
            }
            Debug.LogFormat("[Recording] StartRecording {0} {1} {2}", ret, MaxRecordTime, _type);
            return ret;
        }
        public void StopRecording()
        {
            // Turns the stored start time into the elapsed seconds. This happens even when nothing
            // was recording, and then neither stop call runs.
            RecordTime = Time.realtimeSinceStartup - RecordTime;
            if (m_cur_record_type == 2) {
                if (m_recorder != null)
                    m_recorder.StopRecording();
            }
            else if (m_cur_record_type == 1) {
                m_rtcEngine.StopAudioRecording();
            }
            Debug.LogFormat("[Recording] StopRecording {0} {1}", RecordFileName, RecordTime);
        }

        /// <summary>
        /// Called from the recorder observer; it stores the new state and sends the state together
        /// with its reason code to listeners.
        /// </summary>
        public void OnRecordingStateChange(RecorderState _state, RecorderReasonCode _error)
        {
            m_recorder_state = _state;
            VeryFacade.Instance.SendNotification("EVENT_RECORD_STATE_CHANGE", new object[] {
                _state,
                _error
            });
        }
        #endregion

        /// <summary>
        /// Sets the work flags from the number of devices listed: zero devices means false. If
        /// listing throws, both flags become false.
        /// </summary>
        public void CheckDeviceWork()
        {
            if (m_rtcEngine == null) return;
            try {
                if (m_need_video) {
                    DeviceInfo[] camera = GetVideoDevice();
                    Debug.LogFormat("VideoDevice count {0}", camera.Length);
                    if (camera.Length == 0)
                        SelfStudentData.VideoWork = false;
                    else {
                        SelfStudentData.VideoWork = true;
                    }
                }

                DeviceInfo[] mic = GetMicDevice();
                Debug.LogFormat("MicDevice count {0}", mic.Length);
                if (mic.Length == 0)
                    SelfStudentData.AudioWork = false;
                else
                    SelfStudentData.AudioWork = true;
            }
            catch {
                SelfStudentData.VideoWork = false;
                SelfStudentData.AudioWork = false;
            }
            Debug.LogFormat("CheckDeviceWork AudioWork {0} VideoWork {1}",
                SelfStudentData.AudioWork,
                SelfStudentData.VideoWork);
        }

        /// <summary>
        /// Builds the file path under persistentDataPath: an _id of "abc" with ".wav" gives
        /// persistentDataPath + "/record/abc.wav".
        /// </summary>
        private string _getRecordPath(string _extension, string _id)
        {
            string path = UnityEngine.Application.persistentDataPath + "/record/";
            return path + _id + _extension;
        }
    }
}
