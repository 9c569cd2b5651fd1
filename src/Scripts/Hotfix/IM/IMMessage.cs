using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One message of the learner's chat with the teacher, the assistant or the AI helper: where
    /// it comes from, its body, and the state the chat view keeps on it (read, rendered, sending,
    /// evaluated, read aloud).
    /// </summary>
    public class IMMessage
    {
        public enum MessageType
        {
            Unknown = 0,
            Text,
            Image,
            Voice,
            Video,
            Code,
            Phone,
            Custom,
            Cmd,
            SplitBar,
            AIHello,
            AIStart,
            AIEnd,
            AINewRound,
            AIAnswerWait
        }

        public enum MessageDir
        {
            Send,
            Receive
        }

        public enum MessageLoadingStatus
        {
            Success,
            Loading,
            Fail
        }

        /// <summary>Which day label the message is shown under.</summary>
        public enum MessageTimeType
        {
            None,
            Today,
            Yestarday,
            BeforeYestarday,
            FormerYears
        }

        /// <summary>The learner's like/dislike of an AI answer.</summary>
        public enum EvalStatus
        {
            None,
            UnEvaluated,
            Evaluated,
            Like,
            Dislike
        }

        public long id;
        public string msgId;
        public string clientMsgId;
        public string sessionId;
        public MessageType messageType;
        /// <summary>Body kind as the server names it, e.g. "TEXT".</summary>
        public string contentType;
        public MsgBody msgBody;
        /// <summary>Text of a message the learner wrote, kept for resending.</summary>
        public string textMsg;
        /// <summary>Unix time in seconds.</summary>
        public long msgTime;
        /// <summary>Unix time in milliseconds.</summary>
        public long msgTimeMs;
        public MessageTimeType timeType;
        public MessageDir msgDir;
        public string sender;
        public bool fromMe;
        /// <summary>Role the learner's side sent the message as.</summary>
        public IMRole myRole;
        public string toUser;
        public string toGid;
        /// <summary>Send endpoint of a system message.</summary>
        public string link;
        public MessageLoadingStatus loadingStatus;
        /// <summary>0 unread, 1 read.</summary>
        public int readStatus;
        /// <summary>-1 not recalled, 0 recalled by the teacher, 1 by the learner.</summary>
        public int recallStatus = -1;
        /// <summary>Reminder kind; below 0 no quick reply is offered.</summary>
        public int remindType = -1;
        /// <summary>AI answer streaming: 0 whole, 1 waiting, 2 finished.</summary>
        public int flowStatus;
        /// <summary>Time (realtimeSinceStartup) the streamed answer last grew.</summary>
        public float flowLastUpdateTime;
        public bool isOffLineMessage;
        public bool sensitive;
        public bool outOfDate;
        public bool quickReplyShowed;
        public bool rendered;
        public bool isRendering;
        public bool showRetryBtn;
        public bool showLeaveMsg;
        public bool showEvalGroup;
        /// <summary>Seconds the message has been shown.</summary>
        public float showTime;
        public EvalStatus evalStatus;
        /// <summary>The list item currently showing the message.</summary>
        public GObject rendererObj;
        /// <summary>Read-aloud audio of a text message, created on first use.</summary>
        public AudioRes audioRes;

        /// <summary>True for the AI helper's messages: its greetings and round marks, and streamed answers.</summary>
        public bool IsAiMessage()
        {
            switch (messageType)
            {
                case MessageType.AIHello:
                case MessageType.AIStart:
                case MessageType.AIEnd:
                case MessageType.AINewRound:
                case MessageType.AIAnswerWait:
                    return true;
                default:
                    return flowStatus != 0;
            }
        }

        /// <summary>
        /// The quick replies offered under the message (the "quickReply" list of its body's extra
        /// data), or null when it has none.
        /// </summary>
        public string[] GetQuickReply()
        {
            var extra = msgBody?.extraData;
            if (extra == null || !extra.IsObject || !extra.ContainsKey("quickReply") || extra["quickReply"] == null)
            {
                return null;
            }
            var list = extra["quickReply"];
            if (!list.IsArray || list.Count == 0)
            {
                return null;
            }
            var replies = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                replies[i] = list[i] == null ? string.Empty : list[i].ToString();
            }
            return replies;
        }
    }
}
