/*
 * Enumerations for MediaPipe hand work: the running mode, the 21 hand landmarks and handedness,
 * with no logic of their own.
 */
namespace Scripts.Hotfix.MediaPipe
{
    public enum MediaPipeGestureRunningMode
    {
        Image,
        Video,
        LiveStream,
    }

    /// <summary>
    /// Values run from 0 (Wrist) to 20 (PinkyTip), four per finger from base to tip, so ThumbTip is
    /// 4 and IndexFingerMcp is 5.
    /// </summary>
    public enum MediaPipeHandLandmark
    {
        Wrist,
        ThumbCmc,
        ThumbMcp,
        ThumbIp,
        ThumbTip,
        IndexFingerMcp,
        IndexFingerPip,
        IndexFingerDip,
        IndexFingerTip,
        MiddleFingerMcp,
        MiddleFingerPip,
        MiddleFingerDip,
        MiddleFingerTip,
        RingFingerMcp,
        RingFingerPip,
        RingFingerDip,
        RingFingerTip,
        PinkyMcp,
        PinkyPip,
        PinkyDip,
        PinkyTip,
    }

    public enum MediaPipeHandedness
    {
        Unknown,
        Left,
        Right,
    }
}
