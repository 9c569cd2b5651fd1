// Stand-in for Tencent's TRTC SDK class trtc.ITRTCCloud (the SDK is not here): the cloud's calls and
// its shared instance.
namespace trtc
{
    /// <summary>The TRTC cloud.</summary>
    public abstract class ITRTCCloud
    {
        private static ITRTCCloud shared;

        /// <summary>The shared cloud, made on first use.</summary>
        public static ITRTCCloud getTRTCShareInstance()
        {
            if (shared == null)
            {
                shared = new TRTCCloud();
            }
            return shared;
        }

        /// <summary>Drops the shared cloud.</summary>
        public static void destroyTRTCShareInstance()
        {
            // This stub only clears the reference, whereas the SDK's call also destroys the native
            // cloud.
            shared = null;
        }

        public abstract void addCallback(ITRTCCloudCallback callback);

        public abstract void removeCallback(ITRTCCloudCallback callback);

        public abstract string callExperimentalAPI(string jsonStr);

        public abstract ITRTCCloud createSubCloud();

        public abstract void destroySubCloud(ITRTCCloud cloud);

        public abstract void enterRoom(ref TRTCParams param, TRTCAppScene scene);

        public abstract void exitRoom();

        public abstract void switchRole(TRTCRoleType role);

        public abstract void setDefaultStreamRecvMode(bool autoRecvAudio, bool autoRecvVideo);

        public abstract void startLocalPreview(bool frontCamera, object view);

        public abstract void stopLocalPreview();

        public abstract void startRemoteView(string userId, TRTCVideoStreamType streamType, object view);

        public abstract void startLocalAudio(TRTCAudioQuality quality);

        public abstract void stopLocalAudio();

        public abstract void muteLocalVideo(TRTCVideoStreamType streamType, bool mute);

        public abstract void muteRemoteAudio(string userId, bool mute);

        public abstract void muteRemoteVideoStream(string userId, TRTCVideoStreamType streamType, bool mute);

        public abstract void setAudioCaptureVolume(int volume);

        public abstract void setAudioPlayoutVolume(int volume);

        public abstract void setLocalRenderParams(TRTCRenderParams param);

        public abstract void setVideoEncoderParam(ref TRTCVideoEncParam param);

        public abstract void enableAudioVolumeEvaluation(bool enable, TRTCAudioVolumeEvaluateParams param);

        public abstract int enableLocalVideoCustomProcess(bool enable, TRTCVideoPixelFormat format, TRTCVideoBufferType bufferType);

        public abstract void setLocalVideoCustomProcessCallback(ITRTCVideoFrameCallback callback);

        public abstract ITXDeviceManager getDeviceManager();

        public abstract ITXAudioEffectManager getAudioEffectManager();
    }
}
