// Stand-in for Tencent's TRTC cloud (the SDK and its servers are not here): keeps local settings and
// lists no devices. enterRoom enters the room of the RTC service stand-in (stubs/RtcService):
// onEnterRoom reports success and the users the service lists for it enter, sending no media; with
// no service it answers onError(ERR_ROOM_ENTER_FAIL) and onEnterRoom(-3301). Callbacks are posted to
// the main thread's SynchronizationContext when there is one.
using System;
using System.Collections.Generic;
using System.Threading;

namespace trtc
{
    /// <summary>A local-only TRTC cloud.</summary>
    public class TRTCCloud : ITRTCCloud, ITXDeviceManager, ITXAudioEffectManager, IDeprecatedTRTCCloud
    {
        private readonly List<ITRTCCloudCallback> callbacks = new List<ITRTCCloudCallback>();
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        /// <summary>The room parameters of the last enterRoom, or null.</summary>
        public TRTCParams? RoomParams { get; private set; }

        /// <summary>The role set last.</summary>
        public TRTCRoleType Role { get; private set; } = TRTCRoleType.TRTCRoleAudience;

        public override void addCallback(ITRTCCloudCallback callback)
        {
            if (callback != null && !callbacks.Contains(callback))
            {
                callbacks.Add(callback);
            }
        }

        public override void removeCallback(ITRTCCloudCallback callback)
        {
            callbacks.Remove(callback);
        }

        public override string callExperimentalAPI(string jsonStr)
        {
            return "";
        }

        public override ITRTCCloud createSubCloud()
        {
            return new TRTCCloud();
        }

        public override void destroySubCloud(ITRTCCloud cloud)
        {
        }

        /// <summary>Enters the service's room: success, then the others in it (a failure when there is no service).</summary>
        public override void enterRoom(ref TRTCParams param, TRTCAppScene scene)
        {
            RoomParams = param;
            Role = param.role;
            if (!RtcService.RtcRoom.Reachable)
            {
                Post(c =>
                {
                    c.onError(TXLiteAVError.ERR_ROOM_ENTER_FAIL, "not connected: no TRTC service in this build");
                    c.onEnterRoom((int)TXLiteAVError.ERR_ROOM_ENTER_FAIL);
                });
                return;
            }
            string self = param.userId;
            string room = string.IsNullOrEmpty(param.strRoomId) ? param.roomId.ToString() : param.strRoomId;
            // The real SDK reports success as a positive result giving the time taken to enter, in
            // milliseconds; this stub always passes 1.
            Post(c => c.onEnterRoom(1));
            RtcService.RtcRoom.Members(room, ids =>
            {
                foreach (string id in ids)
                {
                    if (id != self)
                    {
                        Post(c => c.onRemoteUserEnterRoom(id));
                    }
                }
            });
        }

        public override void exitRoom()
        {
            bool wasIn = RoomParams.HasValue;
            RoomParams = null;
            if (wasIn)
            {
                Post(c => c.onExitRoom(0));
            }
        }

        public override void switchRole(TRTCRoleType role)
        {
            // Only the stored role changes here; the real SDK also answers a role switch through
            // the onSwitchRole callback.
            Role = role;
        }

        public override void setDefaultStreamRecvMode(bool autoRecvAudio, bool autoRecvVideo)
        {
        }

        /// <summary>
        /// Empty here: the real SDK opens the camera and renders the preview into the given view.
        /// </summary>
        public override void startLocalPreview(bool frontCamera, object view)
        {
        }

        public override void stopLocalPreview()
        {
        }

        public override void startRemoteView(string userId, TRTCVideoStreamType streamType, object view)
        {
        }

        /// <summary>
        /// Empty here: the real SDK starts capturing the microphone and sends its audio to the
        /// room.
        /// </summary>
        public override void startLocalAudio(TRTCAudioQuality quality)
        {
        }

        public override void stopLocalAudio()
        {
        }

        public override void muteLocalVideo(TRTCVideoStreamType streamType, bool mute)
        {
        }

        public override void muteRemoteAudio(string userId, bool mute)
        {
        }

        public override void muteRemoteVideoStream(string userId, TRTCVideoStreamType streamType, bool mute)
        {
        }

        public override void setAudioCaptureVolume(int volume)
        {
        }

        public override void setAudioPlayoutVolume(int volume)
        {
        }

        public override void setLocalRenderParams(TRTCRenderParams param)
        {
        }

        public override void setVideoEncoderParam(ref TRTCVideoEncParam param)
        {
        }

        public override void enableAudioVolumeEvaluation(bool enable, TRTCAudioVolumeEvaluateParams param)
        {
        }

        public override int enableLocalVideoCustomProcess(bool enable, TRTCVideoPixelFormat format, TRTCVideoBufferType bufferType)
        {
            return 0;
        }

        public override void setLocalVideoCustomProcessCallback(ITRTCVideoFrameCallback callback)
        {
        }

        public override ITXDeviceManager getDeviceManager()
        {
            return this;
        }

        public override ITXAudioEffectManager getAudioEffectManager()
        {
            return this;
        }

        /// <summary>No devices are here.</summary>
        public TXDeviceInfo[] getDevicesList(TXMediaDeviceType type)
        {
            return new TXDeviceInfo[0];
        }

        public int setCurrentDevice(TXMediaDeviceType type, string deviceId)
        {
            // Always reports failure here; the real device manager returns 0 when it switches to
            // the given device.
            return -1;
        }

        public void setCameraCapturerParam(TXCameraCaptureParam param)
        {
        }

        public int startMicDeviceTest(uint interval)
        {
            return -1;
        }

        public int stopMicDeviceTest()
        {
            return 0;
        }

        public int startSpeakerDeviceTest(string filePath)
        {
            return -1;
        }

        public int stopSpeakerDeviceTest()
        {
            return 0;
        }

        public void enableVoiceEarMonitor(bool enable)
        {
        }

        public void setVideoEncoderMirror(bool mirror)
        {
        }

        private void Post(Action<ITRTCCloudCallback> call)
        {
            ITRTCCloudCallback[] targets = callbacks.ToArray();
            Action run = () =>
            {
                foreach (ITRTCCloudCallback c in targets)
                {
                    try
                    {
                        call(c);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("[TRTC] callback failed: " + e);
                    }
                }
            };
            if (context != null)
            {
                context.Post(_ => run(), null);
            }
            else
            {
                run();
            }
        }
    }
}
