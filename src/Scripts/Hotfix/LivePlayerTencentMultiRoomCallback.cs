using UnityEngine;
using Agora.Rtc;
using trtc;
using MVC = VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Per-room TRTC callback for one extra room; only the "gc" channel type reacts to entering the
    /// room and to video changes, and other types only log.
    /// </summary>
    public class LivePlayerTencentMultiRoomCallback : trtc.ITRTCCloudCallback
    {
        /// <summary>
        /// Channel type tag; "gc" is the only value the handlers act on.
        /// </summary>
        private string m_channel_type;
        private ITRTCCloud m_rtcEngine;

        /// <summary>
        /// Supplies the channel id and local uid reported back to LivePlayerManager for this room.
        /// </summary>
        private RtcConnection m_connection ;

         /// <summary>
         /// One instance is made per extra room, so the channel type and connection are fixed for
         /// its lifetime.
         /// </summary>
         public LivePlayerTencentMultiRoomCallback(ITRTCCloud _rtcEngine, string _channel, RtcConnection _connection)
        {
            m_rtcEngine = _rtcEngine;
            m_channel_type = _channel;
            m_connection = _connection;
        }

        /// Error code
        public void onError(TXLiteAVError errCode, string errMsg)
        {
        }

        /// Warning code. Warnings do not require any special handling and you can simply log warnings.
        public void onWarning(TXLiteAVWarning warningCode, string warningMsg)
        {
        }


        /// Entering room result
        /// - result > 0: Time used to enter room in ms.
        /// - result < 0 error code of entering failure
        public virtual void onEnterRoom(int result)
        {
            UnityEngine.Debug.LogFormat("LivePlayerTencentMultiRoomCallback OnJoinChannelSuccess {0} {1}", new object[] { m_channel_type, result});
            // Entering a room reports success or failure through the sign of result, and this
            // branch runs only for success, so OnStudentJoinedGroup does not fire on a negative result.
            if (m_channel_type == "gc" && result >= 0)
            {
                 // Reports the connection's own channel id and local uid rather than anything from
                 // the SDK, because the callback itself carries no room id.
                 LivePlayerManager.Instance.OnStudentJoinedGroup(m_connection.channelId, m_connection.localUid);
            }
        }

        /// Exit room
        public void onExitRoom(int reason)
        {
        }

        /// Switch role result
        public void onSwitchRole(TXLiteAVError errCode, string errMsg)
        {
        }

        /// Room Switch result
        public void onSwitchRoom(TXLiteAVError errCode, string errMsg)
        {
        }

        /// Result of requesting cross-room call
        /// - userId ID of the anchor/broadcaster in another room
        public void onConnectOtherRoom(string userId, TXLiteAVError errCode, string errMsg)
        {
        }

        /// Result of ending cross-room call
        public void onDisconnectOtherRoom(TXLiteAVError errCode, string errMsg)
        {
        }

        /// A remote user in a room is available.
        /// - userId user id of the remote user
        public virtual void onRemoteUserEnterRoom(string userId)
        {
            UnityEngine.Debug.LogFormat("LivePlayerTencentMultiRoomCallback onRemoteUserEnterRoom {0} {1}", new object[] { m_channel_type, userId});
        }

        /// A user exited the room
        // /// - `reason`:`kTRTCQuit/TRTCQuitReason::kQuit` indicates if the user quit, and `kTRTCQuit/TRTCQuitReason::kTimeout` if the user was removed due to a timeout.
        public virtual void onRemoteUserLeaveRoom(string userId, int reason)
        {
            UnityEngine.Debug.LogFormat("LivePlayerTencentMultiRoomCallback onRemoteUserLeaveRoom {0} {1}", new object[] { m_channel_type, userId});
        }

        /// Whether or not the remote user's video is available.
        public virtual void onUserVideoAvailable(string userId, bool available)
        {
            UnityEngine.Debug.LogFormat("LivePlayerTencentMultiRoomCallback onUserVideoAvailable {0} {1} {2}", new object[] { m_channel_type, userId, available});
            // Only "gc" rooms drive group video state; every other room type ignores video
            // changes.
            if (m_channel_type == "gc")
            {
                if (available)
                {
                    // A uid type above zero marks a non-teacher user; the teacher's stream is not
                    // shown through the group path.
                    var uid_type = LivePlayerTencentBase._parseUidType(userId);
                    if (uid_type > 0) {
                        int student_uid = LivePlayerTencentBase._parseStudentUid(userId);
                        // Only users whose parsed student uid equals 5 are treated as group
                        // students; all other values are dropped silently.
                        if (student_uid == 5)
                        {
                            UnityEngine.Debug.LogFormat("Group学生 VideoStateStarting {0} {1} {2}", new object[] { m_connection, userId, available});
                            // uint.Parse throws on a non-numeric or out-of-range userId, which
                            // would abort the rest of this callback.
                            uint id = uint.Parse(userId);
                            (MVC.VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy).OnGroupUserVideoEnable(id, true);
                            // The play event carries both the id and this room's channel id, so
                            // the receiver can bind the view to the right room.
                            MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_STUDENT_CAMERA_PLAY, new object[]{id, m_connection.channelId});
                        }
                    }
                }
                else
                {
                    // Mirrors the start branch with the same filters, so a stop is only raised for
                    // users that could have been started.
                    var uid_type = LivePlayerTencentBase._parseUidType(userId);
                    if (uid_type > 0) {
                        int student_uid = LivePlayerTencentBase._parseStudentUid(userId);
                        if (student_uid == 5)
                        {
                            UnityEngine.Debug.LogFormat("Group学生 VideoStateStopped {0} {1} {2}", new object[] { m_connection, userId, available});
                            uint id = uint.Parse(userId);
                            (MVC.VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy).OnGroupUserVideoEnable(id, false);
                            // The stop event carries only the id, so the receiver must find the
                            // view without the channel.
                            MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_STUDENT_CAMERA_STOP, id);
                        }
                    }
                }
            }
        }

        public void onUserSubStreamAvailable(string userId, bool available)
        {
        }

        /// Whether or not the user has sent audio to this room.
        public virtual void onUserAudioAvailable(string userId, bool available)
        {
        }

        /// Receiving the start event of the first frame of video
        ///
        /// SDK will send this event message after receiving the first frame of remote video through `enterRoom`.
        public void onFirstVideoFrame(string userId, TRTCVideoStreamType streamType, int width, int height)
        {
        }

        /// Receiving the time event of the first frame of audio
        ///
        /// SDK will send this event message after receiving the first frame of remote audio through `enterRoom`.
        public void onFirstAudioFrame(string userId)
        {
        }

        /// When sending the first frame of local video..
        ///
        /// If you receive this event, the SDK has already started collecting and encoding the user's voice or video.
        public void onSendFirstLocalVideoFrame(TRTCVideoStreamType streamType)
        {
        }

        /// Sending the first frame of local audio
        ///
        /// If you receive this event, the SDK has already started collecting and encoding the user's audio.
        public void onSendFirstLocalAudioFrame()
        {
        }

        /// Network quality statistics for local user.
        ///
        /// This callback gets  triggered every two seconds to collect and calculate local network quality.
        /// - `localQuality`: Local network quality.
        /// - `remoteQuality`: Remote network quality
        /// - `remoteQualityCount`: Number of remote users (except this user).
        public void onNetworkQuality(TRTCQualityInfo localQuality, TRTCQualityInfo[] remoteQuality, uint remoteQualityCount)
        {
        }

        /// The current network and statistical information; triggered every 2s.
        public void onStatistics(TRTCStatistics statis)
        {
        }

        /// Speed Test Quality Result
        public void onSpeedTestResult(TRTCSpeedTestResult result)
        {
        }

        /// SDK lost connection with server.
        public void onConnectionLost()
        {
        }

        /// SDK was trying to reconnecting the server.
        public void onTryToReconnect()
        {
        }

        /// SDK reconnection.
        public void onConnectionRecovery()
        {
        }

        /// Camera ready.
        public void onCameraDidReady()
        {
        }

        /// Mic ready.
        ///
        /// Mic device used for SDK to capture audio.
        public void onMicDidReady()
        {
        }

        /// Audio routing changed.
        public void onAudioRouteChanged(TRTCAudioRoute newRoute, TRTCAudioRoute oldRoute)
        {
        }

        /// User volumes.
        ///
        // /// - `userId` User Id. An empty userId indicates local user.
        // /// - `volume` Audio volume, with a value range of [0, 100].
        public virtual void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume)
        {
        }

        /// Device state changed (use only in Windows and macOS environment)
        public void onDeviceChange(string deviceId, TRTCDeviceType type, TRTCDeviceState state)
        {
        }

        /// The current playout volume of the audio route; triggered every 300 ms, only available on mobile devices
        public void onAudioDeviceCaptureVolumeChanged(int volume, bool muted)
        {
        }

        /// The current playback volume of a speaker; triggered every 300 ms, only available on mobile devices
        public void onAudioDevicePlayoutVolumeChanged(int volume, bool muted)
        {

        }

        /// Microphone test volume. The value range is [0-100].
        public void onTestMicVolume(int volume)
        {

        }

        /// Speaker testing volume. The value range is [0-100].
        public void onTestSpeakerVolume(int volume)
        {

        }

        /// Received SEI message from H.264 or H.265 video stream on the remote user's video channel
        public void onRecvCustomCmdMsg(string userId, int cmdID, int seq, byte[] message, int messageSize)
        {

        }

        /// The sender is set to enable the reliable transmission mode, and a part of the preceding data packet loss occurs on the accepter.
        public void onMissCustomCmdMsg(string userId, int cmdID, int errCode, int missed)
        {

        }

        /// A custom message sent by CDN playback stream through the SEI channel
        public void onRecvSEIMsg(string userId, byte[] message, uint msgSize)
        {
        }

        /// Result of starting publishing with startPublishing
        public void onStartPublishing(int errCode, string errMsg)
        {

        }

        /// Result of stopping publishing with stopPublishing
        public void onStopPublishing(int errCode, string errMsg)
        {
        }
        /// Notification for hard encoding parameter adjustment of cloud mixed flow.
        public void onSetMixTranscodingConfig(int errCode, string errMsg)
        {
        }


        /// Callback of cloud proxy task.
        public void onStartPublishMediaStream(string taskID, int code, string message, string extraInfo)
        {
        }

        /// Callback of cloud proxy task update.
        public void onUpdatePublishMediaStream(string taskID, int code, string message, string extraInfo)
        {
        }

        /// Callback of cloud proxy task termination.
        public void onStopPublishMediaStream(string taskID, int code, string message, string extraInfo)
        {
        }

        /// Notify CDN status changed, callback status `TRTCCDNStatusCode`
        public void onCdnStreamStateChanged(string cdnURL, int status, int code, string message, string extraInfo)
        {
        }

        /// mac系统屏幕分享功能，开始分享过程中停止涂鸦屏幕
        public void onScreenCaptureStarted()
        {
        }

        /// mac系统屏幕分享功能，开始分享过程中暂停涂鸦屏幕
        public void onScreenCapturePaused(int reason)
        {
        }

        /// mac系统屏幕分享功能，开始分享过程中继续涂鸦屏幕
        public void onScreenCaptureResumed(int reason)
        {
        }

        /// mac系统屏幕分享功能，停止分享过程中停止涂鸦屏幕
        public void onScreenCaptureStoped(int reason)
        {

        }

        /// snapshot Complete
        public void onSnapshotComplete(string userId, TRTCVideoStreamType type, byte[] data, uint length, uint width, uint height, TRTCVideoPixelFormat format)
        {
        }
    }
}
