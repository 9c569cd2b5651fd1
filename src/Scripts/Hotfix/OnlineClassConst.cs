/*
 * Holds asset paths for chat avatars and notification sounds, including the chime BroadcastVoice
 * plays before each broadcast clip.
 */
namespace Scripts.Hotfix
{
    public class OnlineClassConst
    {
        /// <summary>
        /// These are static non-readonly fields, so other code can reassign them, unlike the const
        /// chime path.
        /// </summary>
        public static string DefaultTeachrAvatarUrl = "ui://PCIM/im_teacher_default";
        public static string DefaultAIAvatarUrl = "ui://PCIM/im_ai_header";
        public static string NewMsgNotificationSound = "audio/newmsg.mp3";
        public static string NewMsgNotificationSoundRemind = "audio/newmsg2.mp3";
        public static string LowAgeStrongRemindSound => "audio/newmsg3.mp3";
        
        //广播语音前的提示音
        public const string BroadcastVoiceBefore = "audio/before-play.mp3";
    }
}
