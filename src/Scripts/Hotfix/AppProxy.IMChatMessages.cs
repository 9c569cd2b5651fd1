/*
 * Sends a chat message from the current user to the class teacher, as text, image or audio, and
 * sends the request that starts an AI session. Each send first checks and sends the session id and
 * calls InterruptAIMessage. It then reads the teacherId from the class info and fills an empty
 * JsonData with learning info. Next it calls one WebAPI.Instance method and reads that shared
 * instance's errorCode and requestedData to update the IMMessage in place. Image and audio bytes
 * are uploaded first, and the returned URL is what gets sent. A non-zero errorCode is thrown and
 * caught locally, so loadingStatus becomes Fail through one path.
 */
using UnityEngine.Networking;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using LitJson;
using System.Text;
using System.Timers;
using Scripts.Application.Models;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Returns nothing; the outcome is only visible through message.loadingStatus and the
        /// msgId, msgTime and sensitive fields written below.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask SendTextMessage(IMMessage message)
        {
            try{
            await IMHelper.Instance.CheckAndSendSessionIdToServer();
            bool error = await InterruptAIMessage();
            WebAPI api = WebAPI.Instance;
            // The class info supplies teacherId, which forms the only receiver,
            // "teacher:{teacherId}".
            var classInfo = await GetClassInfo(IMHelper.Instance.ClassId);

            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // learningInfo starts empty and LearningProxy fills it in place before it is sent.
            JsonData learningInfo = new JsonData();
            courseProxy.LearningProxy.FillSendMsgLearningInfo(learningInfo);

            string sessionId = IMHelper.Instance.GetCurrentSessionId();
            string proofOfHonestyBase64 = "";
            // A proof is attached only for a real session: an empty or "0" session id sends "". If
            // GetIDECode returns "abc", the UTF-8 bytes become the Base64 string "YWJj".
            if (!string.IsNullOrEmpty(sessionId) && sessionId != "0")
            {
                string proofOfHonesty = await GetIDECode();
                if (!string.IsNullOrEmpty(proofOfHonesty))
                {
                    proofOfHonestyBase64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(proofOfHonesty));
                }
            }
            
            // The sender is "prefix:UserId". The last argument is true only when curGuideType is
            // IM or LowAgeIM.
            await api.SendIMTxtMessage(learningInfo, $"{GlobalSettings.IMReveiverPrefix}:{UserId}", new string[] { $"teacher:{classInfo.teacherId}" }, 
            (message.msgBody as TextMsgBody).content, message.clientMsgId, sessionId, proofOfHonestyBase64, 
            curGuideType == GeneGuideType.IM || curGuideType == GeneGuideType.LowAgeIM);

            // The result is reported with whatever errorCode came back, before the success branch,
            // so failures are counted too.
            SensorsEventHelper.PushResult("app_learning_assist_IM_wordsSend_click", api.errorCode);
            // errorCode and requestedData live on the shared WebAPI.Instance and are read after
            // the await, so they describe the request it completed last.
            if (api.errorCode == 0)
            {
                message.loadingStatus = IMMessage.MessageLoadingStatus.Success;
                // The reply's data.SendResult gives the server msgId and msgTime. msgTimeMs is
                // copied only when that key exists, so otherwise the message keeps its earlier
                // value.
                var data = api.requestedData["data"];
                var SendResult = data["SendResult"];
                if (data != null && SendResult != null)
                {
                    message.msgId = (string)SendResult["msgId"];
                    message.msgTime = (long)SendResult["msgTime"];
                    Debug.LogFormat("Send Msg Txt:{0} {1}", message.messageType, message.msgId);
                    if (SendResult.ContainsKey("msgTimeMs")) message.msgTimeMs = (long)SendResult["msgTimeMs"];
                    // A missing "sensitive" key counts as false.
                    message.sensitive = SendResult.ReadBool("sensitive", false);

                }
                // A reply flagged sensitive turns the Success set above into Fail, even though
                // errorCode was 0. The session's active time is still updated.
                if (message.sensitive) message.loadingStatus = IMMessage.MessageLoadingStatus.Fail;
                IMHelper.Instance.UpdateCurrentSessionActiveTime(sessionId);
            }else{
                // Throwing here routes server errors into the same catch as network, cast and
                // parse failures.
                throw new System.Exception($"errorCode:{api.errorCode}, errorMsg:{api.errorMsg}");
            }
            }catch(System.Exception ex){
                // Every exception in the method ends here, so the caller never sees it and only
                // the status changes.
                message.loadingStatus = IMMessage.MessageLoadingStatus.Fail;
                Debug.LogFormat("SendTextMessage exception {0}", ex);
            }
        }

        /// <summary>
        /// Returns true only when the server reports errorCode 0. An empty upload URL or any
        /// exception returns false and sets Fail.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask<bool> SendImageMessage(IMMessage message)
        {
            try{
            await IMHelper.Instance.CheckAndSendSessionIdToServer();
            bool error = await InterruptAIMessage();
            WebAPI api = WebAPI.Instance;

            Debug.LogFormat($"SendImageMessage 0 {System.IO.File.Exists((message.msgBody as ImageMsgBody).localUrl)}");
            // The whole local file is read into memory. A missing file throws here and reaches the
            // catch; the log line above records whether it existed.
            var img = System.IO.File.ReadAllBytes((message.msgBody as ImageMsgBody).localUrl);

            Debug.LogFormat("SendImageMessage 1 UploadToOss");
            // The bytes are uploaded with a ".jpg" extension under "/im/img". A null or empty URL
            // counts as failure without an exception.
            var url = await api.UploadToOss(UserId, img, ".jpg", "/im/img");
            Debug.LogFormat("SendImageMessage img url: {0}", url);
            if (string.IsNullOrEmpty(url))
            {
                message.loadingStatus = IMMessage.MessageLoadingStatus.Fail;
                return false;
            }
            else
            {
                // From here the steps match the text send, but the uploaded URL is sent instead of
                // text and there is no guide-type flag.
                var classInfo = await GetClassInfo(IMHelper.Instance.ClassId);

                CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                JsonData learningInfo = new JsonData();
                courseProxy.LearningProxy.FillSendMsgLearningInfo(learningInfo);

                string sessionId = IMHelper.Instance.GetCurrentSessionId();
                string proofOfHonestyBase64 = "";
                if (!string.IsNullOrEmpty(sessionId) && sessionId != "0")
                {
                    string proofOfHonesty = await GetIDECode();
                    if (!string.IsNullOrEmpty(proofOfHonesty))
                    {
                        proofOfHonestyBase64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(proofOfHonesty));
                    }
                }

                await api.SendIMImgMessage(learningInfo, $"{GlobalSettings.IMReveiverPrefix}:{UserId}", new string[] { $"teacher:{classInfo.teacherId}" }, url,
                message.clientMsgId, sessionId, proofOfHonestyBase64);

                SensorsEventHelper.PushResult("app_learning_assist_IM_screenshotSend_click", api.errorCode);
                if (api.errorCode == 0)
                {
                    message.loadingStatus = IMMessage.MessageLoadingStatus.Success;
                    // On success, AI end messages are removed from IMHelper before the reply is
                    // read.
                    IMHelper.Instance.RemoveAIEndMessages();
                    var data = api.requestedData["data"];
                    var SendResult = data["SendResult"];

                    if (data != null && data["SendResult"] != null)
                    {
                        // Storing ossUrl lets the message refer to the uploaded copy as well as
                        // its localUrl.
                        message.msgId = (string)SendResult["msgId"];
                        message.msgTime = (long)SendResult["msgTime"];
                        if (SendResult.ContainsKey("msgTimeMs")) message.msgTimeMs = (long)SendResult["msgTimeMs"];
                        (message.msgBody as ImageMsgBody).ossUrl = url;
                    }
                    IMHelper.Instance.UpdateCurrentSessionActiveTime(sessionId);

                    return true;
                }
                else
                {
                    throw new System.Exception($"errorCode:{api.errorCode}, errorMsg:{api.errorMsg}");
                }
            }
            }catch(System.Exception ex){
                message.loadingStatus = IMMessage.MessageLoadingStatus.Fail;
                Debug.LogFormat("AppProxyClassCenter SendImageMessage  exception : {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Follows the image flow with audio bytes and also sends the recorded length.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask<bool> SendAudioMessage(IMMessage message)
        {
            try{
            await IMHelper.Instance.CheckAndSendSessionIdToServer();
            bool error = await InterruptAIMessage();
            WebAPI api = WebAPI.Instance;

            // A body that is not AudioMsgBody returns false without touching loadingStatus. By
            // then, the session check and the interrupt have already run.
            if (!(message.msgBody is AudioMsgBody msgBody)) return false;
            Debug.LogFormat($"SendAudioMessage 0 {System.IO.File.Exists(msgBody.localUrl)}");
            var bytes = System.IO.File.ReadAllBytes(msgBody.localUrl);

            Debug.LogFormat("SendAudioMessage 1 UploadToOss");
            // The upload uses a ".wav" extension under "/im/audio".
            var url = await api.UploadToOss(UserId, bytes, ".wav", "/im/audio");
            Debug.LogFormat("SendAudioMessage img url: {0}", url);
            if (string.IsNullOrEmpty(url))
            {
                message.loadingStatus = IMMessage.MessageLoadingStatus.Fail;
                return false;
            }
            else
            {
                var classInfo = await GetClassInfo(IMHelper.Instance.ClassId);

                CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                JsonData learningInfo = new JsonData();
                courseProxy.LearningProxy.FillSendMsgLearningInfo(learningInfo);

                string sessionId = IMHelper.Instance.GetCurrentSessionId();
                string proofOfHonestyBase64 = "";
                if (!string.IsNullOrEmpty(sessionId) && sessionId != "0")
                {
                    string proofOfHonesty = await GetIDECode();
                    if (!string.IsNullOrEmpty(proofOfHonesty))
                    {
                        proofOfHonestyBase64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(proofOfHonesty));
                    }
                }

                // msgBody.length is passed along with the URL so the server receives the clip's
                // length.
                await api.SendIMAudioMessage(learningInfo, $"{GlobalSettings.IMReveiverPrefix}:{UserId}", new string[] { $"teacher:{classInfo.teacherId}" }, 
                url, msgBody.length, message.clientMsgId, sessionId, proofOfHonestyBase64);

                SensorsEventHelper.PushResult("app_learning_assist_IM_recordSend_result", api.errorCode);
                if (api.errorCode == 0)
                {
                    message.loadingStatus = IMMessage.MessageLoadingStatus.Success;
                    // As in the image send, AI end messages are cleared once the server accepts
                    // the audio.
                    IMHelper.Instance.RemoveAIEndMessages();
                    var data = api.requestedData["data"];
                    if (data != null && data["SendResult"] != null)
                    {
                        var SendResult = data["SendResult"];
                        if (data != null && data["SendResult"] != null)
                        {
                            message.msgId = (string)SendResult["msgId"];
                            message.msgTime = (long)SendResult["msgTime"];
                            if (SendResult.ContainsKey("msgTimeMs")) message.msgTimeMs = (long)SendResult["msgTimeMs"];
                            (message.msgBody as AudioMsgBody).ossUrl = url;
                        }
                    }
                    IMHelper.Instance.UpdateCurrentSessionActiveTime(sessionId);
                    return true;
                }
                else
                {
                    throw new System.Exception($"errorCode:{api.errorCode}, errorMsg:{api.errorMsg}");
                }
            }
            }catch(System.Exception ex){
                message.loadingStatus = IMMessage.MessageLoadingStatus.Fail;
                Debug.LogFormat("AppProxyClassCenter SendAudioMessage exception : {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Asks the server to start an AI reply. It takes the session id from curIMAISession, not
        /// from GetCurrentSessionId, and sends no proof. It does not call the session check or
        /// InterruptAIMessage. A null message sends a null clientMsgId.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask SendStartAIMessage(IMMessage message = null, bool isThisQuestion = true)
        {
            try{
            WebAPI api = WebAPI.Instance;
            var classInfo = await GetClassInfo(IMHelper.Instance.ClassId);

            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            JsonData learningInfo = new JsonData();
            courseProxy.LearningProxy.FillSendMsgLearningInfo(learningInfo);

            string sessionId = IMHelper.Instance.curIMAISession.sessionId;
            
            await api.SendIMAIStartMessage(learningInfo, 
            $"{GlobalSettings.IMReveiverPrefix}:{UserId}", new string[] { $"teacher:{classInfo.teacherId}" }, 
            sessionId, isThisQuestion, message?.clientMsgId);

            // The result is reported under the same event name that the text send uses.
            SensorsEventHelper.PushResult("app_learning_assist_IM_wordsSend_click", api.errorCode);
            if (api.errorCode == 0)
            {
                // The AI session is marked active only after the server accepts the start request.
                IMHelper.Instance.curIMAISession.SetActive(true);
                Debug.LogFormat("Send Msg AIStart:{0} {1}", message?.messageType, message?.msgId);
            }
            else throw new System.Exception($"errorCode:{api.errorCode}, errorMsg:{api.errorMsg}");
            // The triggering message is removed by msgId and EVT_IM_MESSAGE_UPDATE is sent on both
            // the success and the catch path, so listeners refresh either way.
            if (message != null) IMHelper.Instance.RemoveMsgById(message.msgId);
            SendNotification("EVT_IM_MESSAGE_UPDATE");
        }catch(System.Exception ex){
            // Unlike the other sends, this failure is logged as an error, and no message status is
            // changed because the message is removed instead.
            Debug.LogErrorFormat("SendStartAIMessage exception {0}", ex);
                if (message != null) IMHelper.Instance.RemoveMsgById(message.msgId);
                SendNotification("EVT_IM_MESSAGE_UPDATE");
        }
        }
    }
}
