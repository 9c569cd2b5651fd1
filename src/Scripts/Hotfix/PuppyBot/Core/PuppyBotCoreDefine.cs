/*
 * Enumerations for face actions, hand gestures, token features and vision recognition kinds;
 * VisionType is the kind PuppyBotVisionInterface.StartVisionRecognizeLoop takes to choose what it
 * recognizes.
 */
namespace Scripts.Hotfix.PuppyBot.Core
{
    public enum FaceActionType
    {
        Unkown,
        OpenMouth,
        LeftBlink,
        RightBlink,
        LiftHead,
        DownHead,
        RightHead,
        LeftHead,
        Other,
    }

    public enum GestureType
    {
        Unkown,
        One,
        Five,
        Fist,
        OK,
        Prayer,
        Congratulation,
        Honour,
        Heart_single,
        Thumb_up,
        Thumb_down,
        ILY,
        Palm_up,
        Heart_1,
        Heart_2,
        Heart_3,
        Two,
        Three,
        Four,
        Six,
        Seven,
        Eight,
        Nine,
        Rock,
        Insult,
    }

    /// <summary>
    /// Member names are lower case, like the feature strings the services take, such as the "tts"
    /// default of StartTTS; None is 0 and ignore is 1.
    /// </summary>
    public enum TokenFeature
    {
        None,
        ignore,
        vop,
        face,
        gesture,
        action,
        asr,
        tts,
    }

    public enum VisionType
    {
        FaceMatch,
        FaceAction,
        Gesture,
        FaceExpression,
    }
}
