using Debug = UnityEngine.Debug;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class CmdMsgBody : MsgBody
    {
        //lesson_task: 题组， 
        // 增加下面两个题组类型
        //ossjudge ： 无限题组
        //pythonossjudge ： 无限python题组

        //web_lesson : 网页任务
        //code:代码分享
        public string type;
        public string title;
        public string url;
        public string jsonUrl;
        public int projectId;

        /// <summary>
        /// ToString returns type and messageId, for example "code_42".
        /// </summary>
        public long messageId;

        public int userId;
        public int appId;
        public string channel;
        //扩展媒介内容类型:image(图片)、pdf(pdf文件)
        public string mediaType;
        //扩展类型 bottomSheet
        public string extraType;
        
        //0 成功  非0失败
        public int errorCode = 0;

        /// <summary>Values of errorCode in replies to command messages.</summary>
        public enum ErrorCode
        {
            Success = 0,
            ParamError = 1,
            NetworkError = 6,
        }

        public int status = 0;
        public bool isFromQueue = false;

        /// <summary>The command itself, for messages built in code (contentType "CMD").</summary>
        public CmdMsg cmdMsg;
        /// <summary>The message kind, e.g. "CMD".</summary>
        public string contentType;
        /// <summary>Whether the message is to wake a sleeping client.</summary>
        public bool wakeup;
        /// <summary>The message that this one answers (0 for none).</summary>
        public long replyMessageId;
        /// <summary>The teaching assistant that the message goes to (0 for none).</summary>
        public int teachingAssistantId;

        public CmdMsgBody(long messageId)
        {
            this.messageId = messageId;
        }

        public CmdMsgBody()
        {
            
        }

        public override string ToString()
        {
            return $"{type}_{messageId}";
        }
    }
}
