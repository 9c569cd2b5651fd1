// Stand-in for the Agora RTC SDK's media recorder (the SDK is not here): there is no stream to
// record, so starting reports RECORDER_STATE_ERROR with RECORDER_REASON_NO_STREAM.
using System.Threading;

namespace Agora.Rtc
{
    /// <summary>A recorder that has no stream to record.</summary>
    internal sealed class RtcMediaRecorder : IMediaRecorder
    {
        private readonly RecorderStreamInfo info;
        private readonly SynchronizationContext context;
        private IMediaRecorderObserver observer;

        internal RtcMediaRecorder(RecorderStreamInfo info, SynchronizationContext context)
        {
            this.info = info ?? new RecorderStreamInfo();
            this.context = context;
        }

        public int SetMediaRecorderObserver(IMediaRecorderObserver callback)
        {
            observer = callback;
            return 0;
        }

        public int StartRecording(MediaRecorderConfiguration config)
        {
            IMediaRecorderObserver o = observer;
            if (o != null)
            {
                RtcDispatch.Post(context, () => o.OnRecorderStateChanged(info.channelId, info.uid,
                    RecorderState.RECORDER_STATE_ERROR, RecorderReasonCode.RECORDER_REASON_NO_STREAM));
            }
            return 0;
        }

        public int StopRecording()
        {
            return 0;
        }
    }
}
