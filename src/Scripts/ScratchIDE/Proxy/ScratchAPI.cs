using System.Collections.Generic;
using LitJson;
using Scripts.Hotfix;
using VeryFS.Utilities.Async;

namespace Scripts.ScratchIDE.Proxy
{
    /// <summary>
    /// Stand-in for the Scratch product's web API client (that product's build is not here):
    /// WebAPI hands it the calls of the Scratch subject. Its calls go to the same services
    /// through WebAPI's own requests, so their answers land in WebAPI's errorCode, errorMsg and
    /// requestedData, where the callers read them.
    /// </summary>
    public sealed class ScratchAPI
    {
        private static ScratchAPI _instance;

        public static ScratchAPI Instance
        {
            get { return _instance ?? (_instance = new ScratchAPI()); }
        }

        public FSTask RequestServerCalcul(long userId , int templateId , int classId , int unitId , int chapterId , int nodeId , int sourceId , string sourceType , string businessKey , JsonData parameters , JsonData variables)
        {
            return WebAPI.Instance.RequestExpressionCalculate(userId, templateId, classId, unitId, chapterId, nodeId, sourceId, sourceType, businessKey, parameters, variables);
        }

        public FSTask RequestNodePictureRuleUrl()
        {
            return WebAPI.Instance.GetNodePictureRuleUrl();
        }

        public FSTask RequestRecommendExamQuestions(WebAPI.RecommendExamQuestionParams eqParams)
        {
            return WebAPI.Instance.RecommendExamQuestion(eqParams);
        }

        public FSTask RequestQuestionsConfig(List<int> questionIds)
        {
            return WebAPI.Instance.GetRecommendExamQuestionInfo(questionIds);
        }

        public FSTask RequestIMToken(string appId, string userId)
        {
            return WebAPI.Instance.ReqImInfos(appId, userId);
        }

        public FSTask RequestLiveRoomToken(long userId, string roomId, string groupId)
        {
            return WebAPI.Instance.ReqLiveImConfig(userId, roomId, groupId);
        }

        public FSTask RequestLiveRoomTencentToken(long userId, string roomId, string groupId)
        {
            return WebAPI.Instance.ReqLiveTencentImConfig(userId, roomId, groupId);
        }

        public FSTask RequestLiveStickerConfig()
        {
            return WebAPI.Instance.RequestLiveResourcesList();
        }

        public FSTask GetTeacherIntroVideo(int classId, int unitSequence, int courseLevel)
        {
            return WebAPI.Instance.GetCounselorVideoInfo(classId, unitSequence, courseLevel);
        }

        public FSTask RequestClassInfo(int classId)
        {
            return WebAPI.Instance.Api_GetClassInfoTeacher(classId);
        }

        public FSTask GetIMRoomID(int classId, int userId, int unitId, int teacherId)
        {
            return WebAPI.Instance.Api_EnterRoom(classId, userId, unitId, teacherId);
        }

        public FSTask GetIMBroadcastRoomID(long classId, long userId, int unitId, int teacherId)
        {
            return WebAPI.Instance.Api_EnterRoom(classId, userId, unitId, teacherId);
        }

        public FSTask RequestHistoryMessage(string user, int page, int pageSize, string[] targets, string type="chat", string msgId="", long lastMaxId=0L, int roleId=0)
        {
            return WebAPI.Instance.Api_GetMsgHistory(user, page, pageSize, targets, type, msgId, lastMaxId, roleId);
        }

        public FSTask SendIMTxtMessage(JsonData learningInfo, string sender, string[] targets, string content, string clientMsgId = null, string sessionId = "", string codeMsg = "", bool ignoreNotify = false)
        {
            return WebAPI.Instance.Api_MsgSendTextSensitive(learningInfo, sender, targets, content, clientMsgId, sessionId, codeMsg, ignoreNotify);
        }

        public FSTask SendIMImgMessage(JsonData learningInfo, string sender, string[] targets, string ossUrl, string clientMsgId = null, string sessionId = "", string codeMsg = "")
        {
            return WebAPI.Instance.Api_MsgSendImage(learningInfo, sender, targets, ossUrl, clientMsgId, sessionId, codeMsg);
        }

        public FSTask SendIMAudioMessage(JsonData learningInfo, string sender, string[] targets, string ossUrl, float duration, string clientMsgId = null, string sessionId = "", string codeMsg = "")
        {
            return WebAPI.Instance.Api_MsgSendAuido(learningInfo, sender, targets, ossUrl, duration, clientMsgId, sessionId, codeMsg);
        }

        public FSTask SendIMAIStartMessage(JsonData learningInfo, string sender, string[] targets, string sessionId, bool isThisQuestion, string clientMsgId = null)
        {
            return WebAPI.Instance.Api_IMMsgSendAiStart(learningInfo, sender, targets, sessionId, isThisQuestion, clientMsgId);
        }

        public FSTask SendIMSessionEndMessage(JsonData learningInfo, string sender, string[] targets, string sessionId, string clientMsgId = null)
        {
            return WebAPI.Instance.Api_IMMsgSendAiEnd(learningInfo, sender, targets, sessionId, clientMsgId);
        }

        public FSTask GetAIHistorySessionId(long userId, long teacherId)
        {
            return WebAPI.Instance.GetAiChatSessionInfo(userId, teacherId);
        }

        public FSTask SendAIMessageEval(int teacherId, string messageId, int score)
        {
            return WebAPI.Instance.SetAiChatScore(teacherId, messageId, score);
        }

        public FSTask SendRetryMessage(long userId, int teacherId, string messageId)
        {
            return WebAPI.Instance.RetryRequestAiChat(userId, teacherId, messageId);
        }

        public FSTask SendLeaveMessage(JsonData learningInfo, string sender, string[] targets, string content, string sessionId = "")
        {
            return WebAPI.Instance.RecordSensitiveMessage(learningInfo, sender, targets, content, sessionId);
        }

        public FSTask TextToSpeech(string msgId, string text)
        {
            return WebAPI.Instance.Tts(msgId, text);
        }

        public FSTask InterruptAIMsg(long userId, int teacherId, string[] messageIds)
        {
            return WebAPI.Instance.TerminateStreamForRetry(userId, teacherId, messageIds);
        }

        public FSTask GetServerTimestamp()
        {
            return WebAPI.Instance.GetCurrentServerTime();
        }

        public FSTask GetUnreadMsgCount(string user)
        {
            return WebAPI.Instance.GetUserUnreadCount(user);
        }
    }
}
