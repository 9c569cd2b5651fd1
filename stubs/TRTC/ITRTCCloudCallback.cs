// Stand-in for Tencent's TRTC SDK interface trtc.ITRTCCloudCallback (the SDK is not here): every
// event the cloud reports to the app.
namespace trtc
{
    /// <summary>Receives the TRTC cloud's events.</summary>
    public interface ITRTCCloudCallback
    {
        void onAudioDeviceCaptureVolumeChanged(int volume, bool muted);

        void onAudioDevicePlayoutVolumeChanged(int volume, bool muted);

        void onAudioRouteChanged(TRTCAudioRoute newRoute, TRTCAudioRoute oldRoute);

        void onCameraDidReady();

        void onCdnStreamStateChanged(string cdnURL, int status, int code, string message, string extraInfo);

        void onConnectOtherRoom(string userId, TXLiteAVError errCode, string errMsg);

        void onConnectionLost();

        void onConnectionRecovery();

        void onDeviceChange(string deviceId, TRTCDeviceType type, TRTCDeviceState state);

        void onDisconnectOtherRoom(TXLiteAVError errCode, string errMsg);

        void onEnterRoom(int result);

        void onError(TXLiteAVError errCode, string errMsg);

        void onExitRoom(int reason);

        void onFirstAudioFrame(string userId);

        void onFirstVideoFrame(string userId, TRTCVideoStreamType streamType, int width, int height);

        void onMicDidReady();

        void onMissCustomCmdMsg(string userId, int cmdID, int errCode, int missed);

        void onNetworkQuality(TRTCQualityInfo localQuality, TRTCQualityInfo[] remoteQuality, uint remoteQualityCount);

        void onRecvCustomCmdMsg(string userId, int cmdID, int seq, byte[] message, int messageSize);

        void onRecvSEIMsg(string userId, byte[] message, uint msgSize);

        void onRemoteUserEnterRoom(string userId);

        void onRemoteUserLeaveRoom(string userId, int reason);

        void onScreenCapturePaused(int reason);

        void onScreenCaptureResumed(int reason);

        void onScreenCaptureStarted();

        void onScreenCaptureStoped(int reason);

        void onSendFirstLocalAudioFrame();

        void onSendFirstLocalVideoFrame(TRTCVideoStreamType streamType);

        void onSetMixTranscodingConfig(int errCode, string errMsg);

        void onSnapshotComplete(string userId, TRTCVideoStreamType type, byte[] data, uint length, uint width, uint height, TRTCVideoPixelFormat format);

        void onSpeedTestResult(TRTCSpeedTestResult result);

        void onStartPublishMediaStream(string taskID, int code, string message, string extraInfo);

        void onStartPublishing(int errCode, string errMsg);

        void onStatistics(TRTCStatistics statis);

        void onStopPublishMediaStream(string taskID, int code, string message, string extraInfo);

        void onStopPublishing(int errCode, string errMsg);

        void onSwitchRole(TXLiteAVError errCode, string errMsg);

        void onSwitchRoom(TXLiteAVError errCode, string errMsg);

        void onTestMicVolume(int volume);

        void onTestSpeakerVolume(int volume);

        void onTryToReconnect();

        void onUpdatePublishMediaStream(string taskID, int code, string message, string extraInfo);

        void onUserAudioAvailable(string userId, bool available);

        void onUserSubStreamAvailable(string userId, bool available);

        void onUserVideoAvailable(string userId, bool available);

        void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume);

        void onWarning(TXLiteAVWarning warningCode, string warningMsg);
    }
}
