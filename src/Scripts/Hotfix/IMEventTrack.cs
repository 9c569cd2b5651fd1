/*
 * Static helpers that report instant-messaging UI events through SensorsDataAPI.Track. Each method
 * looks up the AppProxy from VeryFacade, starts from the dictionary returned by its
 * BuildCommonTrackProperties(true), adds event-specific keys, and sends the result under a fixed
 * event name. GetRemindType and GetContentType turn numeric and enum inputs into the string values
 * stored in those keys. The class holds no state, so the methods can be called in any order.
 */
using SensorsAnalytics;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix {
    public class IMEventTrack {
        private const string TAG = "[IMEventTrack]";
        /// <summary>
        /// Any remindType of zero or below gives "common" and every positive value gives "alert";
        /// for example 0 and -1 give "common", while 2 gives "alert".
        /// </summary>
        private static string GetRemindType(int remindType) {
            if (remindType <= 0) return "common";
            return "alert";
        }

        /// <summary>
        /// The four known message types map to short codes. Any other member falls back to its enum
        /// name through ToString, so an unlisted type still produces a readable value.
        /// </summary>
        private static string GetContentType(IMMessage.MessageType contentType) {
            switch (contentType) {
                case IMMessage.MessageType.Text:
                    return "TXT";
                case IMMessage.MessageType.Voice:
                    return "AUDIO";
                case IMMessage.MessageType.Video:
                    return "VIDEO";
                case IMMessage.MessageType.Image:
                    return "IMG";
                default:
                    return contentType.ToString();
            }
        }

        //D115	IM.收到消息	learning_assist_IM_receivedMessage	消息框可展开时，收到新的消息
        public static void TrackReceivedMessage(string msgId, int remindType, IMMessage.MessageType contentType) {
            // The dictionary returned by BuildCommonTrackProperties is the base. Assigning through
            // the indexer adds each key, or replaces an entry of the same name.
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            p["context_msgId"] = msgId;
            p["context_msgType"] = GetRemindType(remindType);
            p["context_content_type"] = GetContentType(contentType);
            SensorsDataAPI.Track("learning_assist_IM_receivedMessage", p);
        }

        //D111	老师通联入口曝光	learning_assist_IM_contactTeacher_showup	1.auto_event 前端自动采集的曝光事件
        //2.manunal_event   曝光后是否直接点击消息入口
        public static void TrackAssistIMContactTeacherShowUpEvent(string elementType, int msgUnread, int teacherType) {
            // Both proxies are looked up on every call. The course proxy is optional: when it is
            // absent, the null-conditional stores null under "page". The app proxy is used
            // directly.
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            var courseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            p["elementType"] = elementType;
            p["msgUnread"] = msgUnread;
            p["teachertype"] = teacherType; // 0 班级老师,1数字人老师',
            p["page"] = courseProxy?.GetTrackPageName();
            SensorsDataAPI.Track("learning_assist_IM_contactTeacher_showup", p);
        }

        //D112	关联老师或数字人入口点击	learning_assist_IM_contactTeacher_click
        public static void TrackAssistIMContactTeacherClickEvent(string elementType, int msgUnread, int teacherType) {
            // Builds exactly the same keys as TrackAssistIMContactTeacherShowUpEvent, and only the
            // event name differs, so a change to one property list should be mirrored in the
            // other.
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            var courseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            p["elementType"] = elementType;
            p["msgUnread"] = msgUnread;
            p["teachertype"] = teacherType; // 0 班级老师,1数字人老师',
            p["page"] = courseProxy?.GetTrackPageName();
            SensorsDataAPI.Track("learning_assist_IM_contactTeacher_click", p);
        }

        //D127	IM_播音提示.音频播放	learning_assist_IM_broadcast_play
        public static void TrackAssistIMBroadcastPlayEvent(string audioUrl) {
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            // The URL is stored as given, with no check; a null argument is sent as a null value.
            p["context_url"] = audioUrl;
            SensorsDataAPI.Track("learning_assist_IM_broadcast_play", p);
        }

        // 消息卡片曝光
        //D113	消息快捷回复按钮曝光	learning_assist_IM_quickresponse_showup	1.auto_event 前端自动采集的曝光事件
        //2.manunal_event   曝光后是否直接点击消息入口
        public static void TrackAssistIMQuickReplyShowUpEvent(string msgId, int remindType) {
            // Records only the message id and the remind category; unlike TrackReceivedMessage, no
            // content type is sent.
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            p["context_msgId"] = msgId;
            p["context_msgType"] = GetRemindType(remindType);
            SensorsDataAPI.Track("learning_assist_IM_quickresponse_showup", p);
        }

        //D114	消息快捷回复按钮点击	learning_assist_IM_quickresponse_click
        public static void TrackAssistIMQuickReplyClickEvent(string msgId, int remindType) {
            // Same keys as the quick-reply show-up event, sent under the click event name.
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            p["context_msgId"] = msgId;
            p["context_msgType"] = GetRemindType(remindType);
            SensorsDataAPI.Track("learning_assist_IM_quickresponse_click", p);
        }

        //D125	IM.新消息按钮的点击	learning_assist_IM_newMsg_click
        public static void TrackAssistIMNewMsgClickEvent() {
            // Sends only the common properties, with no event-specific keys.
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            SensorsDataAPI.Track("learning_assist_IM_newMsg_click", p);
        }

        //119	IM.问答记录作答按钮点击	learning_assist_IM_answer_click
        public static void TrackLearningAssistIMAnswerClickEvent(int choice) {
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            // Only the ok value of IMRecord.DefaultAnswerType is reported as "ok"; every other
            // integer, including unknown ones, is reported as "no".
            p["choice"] = choice == (int)IMRecord.DefaultAnswerType.ok ? "ok" : "no"; // ok|no',
            SensorsDataAPI.Track("learning_assist_IM_answer_click", p);
        }

        //120	IM.问答记录开启新问题按钮点击	learning_assist_IM_newquestion_click
        public static void TrackLearningAssistIMAITeacherNewClickEvent() {
            // Like the new-message click, this event carries only the common properties.
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            Dictionary<string, object> p = appProxy.BuildCommonTrackProperties(true);
            SensorsDataAPI.Track("learning_assist_IM_newquestion_click", p);
        }
    }
}
