/*
 * Routes the app's server requests either to the ScratchAPI singleton or to this class's own
 * request methods. Most public methods here read HotSubjectReplaceConst.Instance.IsScratchSubject
 * at the moment of each call, so the backend is chosen per request. The rest always call this
 * class's own requests: learning progress, gold rewards, weekly quests, hardware binding and code
 * download, and C++ error analysis. ParseErrorTranslateData turns an error-analysis response body
 * into a CppErrorRequestData, accepting several spellings of the code and message keys. The three
 * host properties pick a base address from the IsTesting and UseT0 flags.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Scripts.Hotfix;
using ScratchIDE.Proxy;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using BestHTTP;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// 编程题计算
        /// </summary>
        public async FSTask RequestServerCalcul(long userId
            , int templateId
            , int classId
            , int unitId
            , int chapterId
            , int nodeId
            , int sourceId
            , string sourceType
            , string businessKey
            , JsonData parameters
            , JsonData variables)
        {
            // Every dispatcher in this file follows this shape: when the current subject is
            // Scratch, the call goes to ScratchAPI and returns immediately; otherwise it goes to
            // this API's own request. The early return keeps a request from ever reaching both backends.
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestServerCalcul(userId, templateId, classId, unitId, chapterId, nodeId, sourceId, sourceType, businessKey, parameters, variables);
                return;
            }
            // Non-Scratch path: the same eleven arguments go to RequestExpressionCalculate in the
            // same order, and parameters and variables are handed over as the caller's JsonData
            // objects.
            await RequestExpressionCalculate(userId, templateId, classId, unitId, chapterId, nodeId, sourceId, sourceType, businessKey, parameters, variables);
        }

        /// <summary>
        /// 获取视频图片分段内容
        /// </summary>
        public async FSTask RequestNodePictureRuleUrl()
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestNodePictureRuleUrl();
                return;
            }
            // Neither branch takes arguments or returns a value, so a caller only learns that the
            // request finished by awaiting this task.
            await GetNodePictureRuleUrl();
        }
        
        /// <summary>
        /// 获取推荐的习题id
        /// </summary>
        public async FSTask RequestRecommendExamQuestions(RecommendExamQuestionParams eqParams)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestRecommendExamQuestions(eqParams);
                return;
            }
            // The same RecommendExamQuestionParams instance is handed to whichever backend is
            // chosen.
            await RecommendExamQuestion(eqParams);
        }

        /// <summary>
        /// 根据习题id拉取题目信息
        /// </summary>
        public async FSTask RequestQuestionsConfig(List<int> questionIds)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestQuestionsConfig(questionIds);
                return;
            }
            // The id list is passed through as is; an empty or null list is not checked here and
            // reaches the chosen backend unchanged.
            await GetRecommendExamQuestionInfo(questionIds);
        }

        /// <summary>
        /// 拉取本章数学学习进度
        /// </summary>
        public async FSTask RequestChapterCalculusLearnProgress(
            int tenantId, long userId, int subjectId, int classId, int templateId, int unitId, int chapterId)
        {
            // Unlike the dispatchers above, the methods from here through the hardware and board
            // calls always go to this API's own requests, regardless of whether the subject is Scratch.
            await queryUnitProcess(tenantId, userId, subjectId, classId, templateId, unitId, chapterId);
        }
        /// <summary>
        /// 获取金币流水记录
        /// </summary>
        public async FSTask RequestGoldRewardRecord(long userId, int subjectId, int classId, int templateId, int unitId, List<int> eventTypes)
        {
            // The eventTypes list filters the gold record query and is forwarded without any
            // check.
            await GetIssueGoldResult(userId, subjectId, classId, templateId, unitId, eventTypes);
        }
        /// <summary>
        /// 获取金币规则
        /// </summary>
        public async FSTask RequestGoldRuleCfg()
        {
            await GetIssueGoldConfig();
        }
        /// <summary>
        /// 获取周任务
        /// </summary>
        public async FSTask RequestWeeklyQuests(long userId, int templateId, int courseLevel, int unitSequence, int classId)
        {
            // Weekly quests are requested by course level and unit sequence rather than by unit
            // id, unlike the gold record query above.
            await GetIssueGoldCodingTaskEventType(userId, templateId, courseLevel, unitSequence, classId);
        }

        /// <summary>
        /// Always handled by this API's own request; no Scratch branch exists for hardware requests.
        /// </summary>
        public async FSTask PostHardwareSensitiveWordTest(long userId, string content)
        {
            await SendTextWatchRequest(userId, content);
        }
        /// <summary>
        /// 查询已绑定硬件
        /// </summary>
        public async FSTask GetBindDevice(long userId, long unitId, long unitVersion)
        {
            // unitId and unitVersion are longs here, while DownloadCodeToHardware below takes an
            // int unitId.
            await GetHMAddressStatus(userId, unitId, unitVersion);
        }
        
        /// <summary>
        /// 绑定硬件
        /// </summary>
        public async FSTask BindDevice(long userId, string macAddress, string boardName)
        {
            // Binding is keyed by the board's MAC address string, the same kind of value
            // DownloadCodeToHardware takes as its target.
            await GetHMAddressBind(userId, macAddress, boardName);
        }
        /// <summary>
        /// Forwards the code file's URL, its MD5 string and the target MAC address to
        /// UpCodeFileToServer; the codeId that GetDownloadStatus needs is not returned by this
        /// method.
        /// </summary>
        public async FSTask DownloadCodeToHardware(long userId, int unitId, int questionId, string codeUrl, string md5Str, string macAddress, string fileName)
        {
            await UpCodeFileToServer(userId, unitId, questionId, codeUrl, md5Str, macAddress, fileName);
        }
        public async FSTask GetDownloadStatus(long userId, int codeId)
        {
            // Polls the download by codeId only; no MAC address or unit is needed for the status
            // query.
            await GetUpCodeStatusForServer(userId, codeId);
        }

        /// <summary>C++报错解析，默认重试1次</summary>
        public async FSTask<CppErrorRequestData> CppErrorExplain(long userId, string token, string userCode, string errorInfo, string answer, int timeOut = 0, int retryCount = 1, CancellationToken cancellationToken = default)
        {
           // Goes to the PostCppErrorTranslateData overload that takes the user's code, the error
           // text and the expected answer; timeOut, retryCount and the cancellation token are
           // passed along unchanged.
           return await PostCppErrorTranslateData(userId, token, userCode, errorInfo, answer, timeOut, retryCount, cancellationToken); 
        }
        
        /// <summary> Block 软件报错解析 </summary>
        public async FSTask<CppErrorRequestData> CppErrorTranslate(long userId, string token, string userPrompt, int timeOut = 0, int retryCount = 1, CancellationToken cancellationToken = default)
        {
            // Goes to the shorter PostCppErrorTranslateData overload, which takes one prompt
            // string in place of code, error and answer; its defaults match CppErrorExplain.
            return await PostCppErrorTranslateData(userId, token, userPrompt, timeOut, retryCount, cancellationToken); 
        }
        
        /// <summary>
        /// Builds the result from a raw response string. Null or empty input skips parsing and
        /// yields errorCode -1, or customErrorCode if one is given, with empty message and data. A
        /// customErrorCode of -1 means no override. For example, with a body {"code":5},
        /// customErrorCode 408 yields errorCode 408, while the default yields 5. isExplain decides
        /// where data is read from.
        /// </summary>
        private CppErrorRequestData ParseErrorTranslateData(string strResult, int customErrorCode = -1, bool isExplain = false)
        {
            // These defaults remain whenever a key is absent or parsing stops early, so callers
            // see -1, "" and "" for anything not found.
            int parsedErrorCode = -1;
            string parsedErrorMsg = "";
            string parsedData = "";
            try
            {
                if (!string.IsNullOrEmpty(strResult))
                {
                    // The parsed tree is stored in requestedData, a class member rather than a
                    // local, so it still holds this response after the method returns. Keys are
                    // tried in a fixed order and only the first present one is read: a body with
                    // errCode 1 and code 2 yields 1. A JSON null is turned into "" only under
                    // errMsg.
                    requestedData = JsonMapper.ToObject(strResult);

                    // errCode / errcode / code / error_code
                    if (requestedData.ContainsKey("errCode"))
                        parsedErrorCode = (int)requestedData["errCode"];
                    else if (requestedData.ContainsKey("errcode"))
                        parsedErrorCode = (int)requestedData["errcode"];
                    else if (requestedData.ContainsKey("code"))
                        parsedErrorCode = (int)requestedData["code"];
                    else if (requestedData.ContainsKey("error_code"))
                        parsedErrorCode = (int)requestedData["error_code"];

                    // errMsg / errmsg / message / error_msg
                    if (requestedData.ContainsKey("errMsg"))
                        parsedErrorMsg = requestedData["errMsg"] is null ? "" : (string)requestedData["errMsg"];
                    else if (requestedData.ContainsKey("errmsg"))
                        parsedErrorMsg = (string)requestedData["errmsg"];
                    else if (requestedData.ContainsKey("message"))
                        parsedErrorMsg = (string)requestedData["message"];
                    else if (requestedData.ContainsKey("error_msg"))
                        parsedErrorMsg = (string)requestedData["error_msg"];

                    // data
                    if (requestedData.ContainsKey("data"))
                    {
                        // When isExplain is false, data must be a JSON string. When true, it must
                        // be an object whose info field is a string. Any other shape makes the
                        // cast throw, the catch logs it, and data stays empty while the code and
                        // message already read are kept.
                        if (!isExplain)
                        {
                            parsedData= (string)requestedData["data"];
                        }
                        else
                        {
                            parsedData = (string)requestedData["data"]["info"];
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Any exception here, including a failed int or string cast, is logged with the
                // raw body and swallowed. The method still returns a result built from whatever
                // was parsed before the failure.
                HotLog.Error("WebAPI result handler " + strResult + " has e " + e.Message);
            }
            
            // customErrorCode replaces the parsed code whenever it is not -1, even when the body
            // was empty or parsing failed.
            return new CppErrorRequestData
            {
                errorCode = customErrorCode != -1 ? customErrorCode : parsedErrorCode,
                errorMsg = parsedErrorMsg,
                data = parsedData
            };
        }
        

        #region 在线实验板

        /// <summary>
        /// IM service base address, chosen by the same flag logic as ClassInfoHost. UseT0 matters
        /// only when IsTesting is true: IsTesting true with UseT0 false gives the testing1 host,
        /// and IsTesting false gives production whatever UseT0 is.
        /// </summary>
        public string IMHost
        {
            get
            {
                return IsTesting ? (UseT0 ?  "https://im.testing.school.example" : "https://im.testing1.school.example") : "https://im.school.example";
            }
        }

        /// <summary>
        /// Live service base address, for class info. Testing builds use one of two test hosts,
        /// picked by UseT0; all other builds use production.
        /// </summary>
        public string ClassInfoHost
        {
            get
            {
                return IsTesting ? (UseT0 ? "https://live.testing.school.example" : "https://live.testing1.school.example") : "https://live.school.example";
            }
        }

        /// <summary>
        /// Live room base address, chosen by the same IsTesting and UseT0 rules. The flags are read
        /// on every get, so the result follows any change to them.
        /// </summary>
        public string LiveRoomHost
        {
            get
            {
                return IsTesting ? (UseT0 ? "https://room.testing.school.example" : "https://room.testing1.school.example") : "https://room.school.example";
            }
        }
        
        /// <summary>
        /// userId is a string here, unlike the long ids taken by the room token methods below.
        /// </summary>
        public async FSTask RequestIMToken(string appId, string userId)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestIMToken(appId, userId);
                return;
            }
            await ReqImInfos(appId, userId);
        }

        /// <summary>
        /// Two token variants for the same room: this one reaches ReqLiveImConfig and the next
        /// reaches ReqLiveTencentImConfig. Both take identical arguments and branch the same way.
        /// </summary>
        public async FSTask RequestLiveRoomToken(long userId, string roomId, string groupId)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestLiveRoomToken(userId, roomId, groupId);
                return;
            }
            await ReqLiveImConfig(userId, roomId, groupId);
        }

        public async FSTask RequestLiveRoomTencentToken(long userId, string roomId, string groupId)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestLiveRoomTencentToken(userId, roomId, groupId);
                return;
            }
            await ReqLiveTencentImConfig(userId, roomId, groupId);
        }
        
        public async FSTask RequestLiveStickerConfig()
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestLiveStickerConfig();
                return;
            }
            await RequestLiveResourcesList();
        }

        public async FSTask GetTeacherIntroVideo(int classId, int unitSequence, int courseLevel)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.GetTeacherIntroVideo(classId, unitSequence, courseLevel);
                return;
            }
            await GetCounselorVideoInfo(classId, unitSequence, courseLevel);
        }
        
        public async FSTask RequestClassInfo(int classId)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestClassInfo(classId);
                return;
            }
            await Api_GetClassInfoTeacher(classId);
        }

        /// <summary>
        /// GetIMRoomID and GetIMBroadcastRoomID share the same non-Scratch request, Api_EnterRoom.
        /// They differ only in taking int or long class and user ids and in which ScratchAPI method
        /// they reach for Scratch subjects.
        /// </summary>
        public async FSTask GetIMRoomID(int classId, int userId, int unitId, int teacherId)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.GetIMRoomID(classId, userId, unitId, teacherId);
                return;
            }
            await Api_EnterRoom(classId, userId, unitId, teacherId);
        }
        
        public async FSTask GetIMBroadcastRoomID(long classId, long userId, int unitId, int teacherId)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.GetIMBroadcastRoomID(classId, userId, unitId, teacherId);
                return;
            }
            await Api_EnterRoom(classId, userId, unitId, teacherId);
        }

        /// <summary>
        /// The optional values (type "chat", empty msgId, lastMaxId 0, roleId 0) are filled in
        /// here, so both backends receive the same values when a caller omits them.
        /// </summary>
        public async FSTask RequestHistoryMessage(string user, int page, int pageSize, string[] targets, string type="chat", string msgId="", long lastMaxId=0L, int roleId=0)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.RequestHistoryMessage(user, page, pageSize, targets, type, msgId, lastMaxId, roleId);
                return;
            }
            await Api_GetMsgHistory(user, page, pageSize, targets, type, msgId, lastMaxId, roleId);
        }

        /// <summary>
        /// Every optional argument, including a null clientMsgId and ignoreNotify, is forwarded
        /// unchanged to either branch; non-Scratch text goes to Api_MsgSendTextSensitive.
        /// </summary>
        public async FSTask SendIMTxtMessage(JsonData learningInfo, string sender, string[] targets, string content, string clientMsgId = null, string sessionId = "", string codeMsg = "", bool ignoreNotify = false)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                // Scratch 的 content 是 object 转的 string
                await ScratchAPI.Instance.SendIMTxtMessage(learningInfo, sender, targets, content, clientMsgId, sessionId, codeMsg, ignoreNotify);
                return;
            }
            await Api_MsgSendTextSensitive(learningInfo, sender, targets, content, clientMsgId, sessionId, codeMsg, ignoreNotify);
        }

        public async FSTask SendIMImgMessage(JsonData learningInfo, string sender, string[] targets, string ossUrl, string clientMsgId = null, string sessionId = "", string codeMsg = "")
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.SendIMImgMessage(learningInfo, sender, targets, ossUrl, clientMsgId, sessionId, codeMsg);
                return;
            }
            await Api_MsgSendImage(learningInfo, sender, targets, ossUrl, clientMsgId, sessionId, codeMsg);
        }

        /// <summary>
        /// Image and audio messages carry an ossUrl in place of text content, and audio also passes
        /// its duration as a float.
        /// </summary>
        public async FSTask SendIMAudioMessage(JsonData learningInfo, string sender, string[] targets, string ossUrl, float duration, string clientMsgId = null, string sessionId = "", string codeMsg = "")
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.SendIMAudioMessage(learningInfo, sender, targets, ossUrl, duration, clientMsgId, sessionId, codeMsg);
                return;
            }
            await Api_MsgSendAuido(learningInfo, sender, targets, ossUrl, duration, clientMsgId, sessionId, codeMsg);
        }
        
        /// <summary>
        /// The start message takes a required sessionId and the isThisQuestion flag, while the
        /// matching end message below takes only the sessionId.
        /// </summary>
        public async FSTask SendIMAIStartMessage(JsonData learningInfo, string sender, string[] targets, string sessionId, bool isThisQuestion, string clientMsgId = null)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.SendIMAIStartMessage(learningInfo, sender, targets, sessionId, isThisQuestion, clientMsgId);
                return;
            }
            await Api_IMMsgSendAiStart(learningInfo, sender, targets, sessionId, isThisQuestion, clientMsgId);
        }

        public async FSTask SendIMSessionEndMessage(JsonData learningInfo, string sender, string[] targets, string sessionId, string clientMsgId = null)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.SendIMSessionEndMessage(learningInfo, sender, targets, sessionId, clientMsgId);
                return;
            }
            await Api_IMMsgSendAiEnd(learningInfo, sender, targets, sessionId, clientMsgId);
        }
        
        public async FSTask GetAIHistorySessionId(long userId, long teacherId)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.GetAIHistorySessionId(userId, teacherId);
                return;
            }
            await GetAiChatSessionInfo(userId, teacherId);
        }

        public async FSTask SendAIMessageEval(int teacherId, string messageId, int score)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.SendAIMessageEval(teacherId, messageId, score);
                return;
            }
            await SetAiChatScore(teacherId, messageId, score);
        }

        /// <summary>
        /// Retry names a single messageId, while InterruptAIMsg below takes an array, so one call
        /// can cover several messages.
        /// </summary>
        public async FSTask SendRetryMessage(long userId, int teacherId, string messageId)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.SendRetryMessage(userId, teacherId, messageId);
                return;
            }
            await RetryRequestAiChat(userId, teacherId, messageId);
        }

        public async FSTask SendLeaveMessage(JsonData learningInfo, string sender, string[] targets, string content, string sessionId = "")
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.SendLeaveMessage(learningInfo, sender, targets, content, sessionId);
                return;
            }
            // Non-Scratch leave messages go to RecordSensitiveMessage rather than to one of the
            // send requests above; sessionId defaults to empty.
            await RecordSensitiveMessage(learningInfo, sender, targets, content, sessionId);
        }

        public async FSTask TextToSpeech(string msgId, string text)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.TextToSpeech(msgId, text);
                return;
            }
            await Tts(msgId, text);
        }

        public async FSTask InterruptAIMsg(long userId, int teacherId, string[] messageIds)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.InterruptAIMsg(userId, teacherId, messageIds);
                return;
            }
            await TerminateStreamForRetry(userId, teacherId, messageIds);
        }

        public async FSTask GetServerTimestamp()
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.GetServerTimestamp();
                return;
            }
            // Neither branch hands the timestamp back to the caller; awaiting this task only
            // signals that the request has finished.
            await GetCurrentServerTime();
        }

        public async FSTask GetUnreadMsgCount(string user)
        {
            if (HotSubjectReplaceConst.Instance.IsScratchSubject)
            {
                await ScratchAPI.Instance.GetUnreadMsgCount(user);
                return;
            }
            // user is a string id here, matching RequestHistoryMessage rather than the long userId
            // taken by the AI session methods.
            await GetUserUnreadCount(user);
        }



        #endregion
    }


}
