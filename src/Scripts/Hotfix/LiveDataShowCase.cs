/*
 * Feeds show-case messages to two holders, one for student camera state and one for chat.
 * Heartbeats go to both as snapshots, and other messages go to both as updates, with the camera
 * holder also given the payload's "status" string. base.UpdateLiveData is not called.
 */
namespace Scripts.Hotfix
{
    using LitJson;
    using Common;
    using VeryFS.Framework.App;

    public class LiveDataShowCase : LiveDataBase
    {
        public const string TypeCamera = "camera";
        public const string TypeMaskCamera = "maskcamera";
        public const string TypeMp4File = "mp4file";
        public const string TypeChat = "chat";
        public const string TypeMaskChat = "maskchat";
        public const string TypeMultiActive = "multi-active";
        public const string TypeTeacherIntroVideo = "teacher-intro-video";

        public LiveShowCaseStudentCameraData CameraData = new LiveShowCaseStudentCameraData();
        public LiveShowCaseChatData ChatData = new LiveShowCaseChatData();

        public LiveDataShowCase()
        {
        }

        public override void UpdateLiveData(Msg msg, JsonData expand)
        {
            if (expand == null)
            {
                return;
            }

            if (msg.MsgType == MsgType.Heartbeat)
            {
                _updateDataByHeartbeat(msg, expand);
            }
            else
            {
                _updateData(msg, expand);
            }
        }

        /// <summary>
        /// Resets only CameraData; ChatData is kept and base.Clear is not called.
        /// </summary>
        public override void Clear()
        {
            CameraData.Clear();
        }

        private void _updateDataByHeartbeat(Msg msg, JsonData expand)
        {
            CameraData.UpdateStateDataByHeartbeat(msg, expand);
            ChatData.UpdateStateDataByHeartbeat(msg, expand);
        }

        private void _updateData(Msg msg, JsonData expand)
        {
            // A missing status is passed on as an empty string.
            var status = expand.ReadString("status", "");
            CameraData.UpdateData(status, msg, expand);
            ChatData.UpdateData(msg, expand);
        }
    }
}
