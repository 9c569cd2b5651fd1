/*
 * These AppProxy methods send instant messages to the class teacher and keep IMHelper's local
 * message list and session state in step with what the server answers. Each one awaits a call on
 * the WebAPI.Instance singleton and then reads the outcome from that object's errorCode, errorMsg
 * and requestedData fields. A non-zero errorCode is either thrown so the method's own catch logs
 * it, or logged directly, so callers get a bool or nothing rather than an exception.
 * GetHistorySessionId sets up the current session, and SendIMSessionEndMessage closes it by
 * clearing curIMAISession.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Creation.Runtime;
using VeryFS.Utilities;
using LitJson;
using VeryFS.Creation;
using Scripts.Application;
using Scripts.Application.Models;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Shows the message before the request: a fixed-text message with client-made ids and
        /// times goes into IMHelper first. On success its id and time are replaced by the server's
        /// values and it is marked Success. On any failure it is marked Fail and the method returns
        /// false.
        /// </summary>
        public async FSTask<bool> SendIMLeaveMessageToTeacher()
        {
            var webAPI = WebAPI.Instance;
            IMMessage textMsg = new IMMessage();
            try
            {
                // Any exception here reaches the catch before the message is added to IMHelper,
                // but the catch still marks textMsg as Fail.
                await IMHelper.Instance.CheckAndSendSessionIdToServer();
                textMsg.messageType = IMMessage.MessageType.Text;
                textMsg.msgBody = new TextMsgBody("老师上线请找我");
                textMsg.fromMe = true;
                textMsg.msgTime = TimeUtil.GetTimestampSecond();
                textMsg.msgTimeMs = TimeUtil.GetTimestampMillisecond();
                // The local id comes from the millisecond clock, for example 123456 gives
                // "send_123456". clientMsgId keeps that value after msgId is overwritten with the
                // server id.
                textMsg.msgId = $"send_{TimeSource.UnixTimeMilliseconds()}";
                textMsg.clientMsgId = textMsg.msgId;
                textMsg.msgDir = IMMessage.MessageDir.Send;
                IMHelper.Instance.AddMsg(new[] { textMsg }, false);

                ClassInfo classInfo = await GetClassInfo(IMHelper.Instance.ClassId);
                LitJson.JsonData position = new LitJson.JsonData();

                // LearningProxy writes the learning context into the empty position object, and
                // that object goes with the request as its position argument.
                CourseProxy courseProxy =
                    VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
                courseProxy.LearningProxy.FillSendMsgLearningInfo(position);
                // The session id is read once, so the same id is used for the send and for the
                // active-time update on success.
                string connectSid = IMHelper.Instance.GetCurrentSessionId();
                await webAPI.SendLeaveMessage(position, $"{GlobalSettings.IMReveiverPrefix}:{UserId}",
                    new[] { $"teacher:{classInfo.teacherId}" }, "老师上线请找我", connectSid);
                // The click event is reported with the error code whether the send succeeded or
                // not.
                global::SensorsEventHelper.PushResult("app_learning_assist_IM_wordsSend_click",webAPI.errorCode);
                if (webAPI.errorCode == 0)
                {
                    IMHelper.Instance.RemoveAIEndMessages();
                    JsonData jsonData = null;
                    // SendResult is optional. If it is missing, the locally generated id and times
                    // stay in place, and the message is still marked Success.
                    if (webAPI.requestedData["data"] != null && webAPI.requestedData["data"]["SendResult"] != null)
                    {
                         jsonData = webAPI.requestedData["data"]["SendResult"];
                        if (webAPI.requestedData["data"] != null && webAPI.requestedData["data"]["SendResult"] != null)
                        {
                            textMsg.msgId = (string)jsonData["msgId"];
                            textMsg.msgTime = (long)jsonData["msgTime"];
                            Debug.LogFormat("Send Msg AILEAVE:{0} {1}","AILEAVE", textMsg.msgId);
                            // msgTimeMs is copied only when the server includes it. Otherwise the
                            // local millisecond time set at creation stays.
                            if (jsonData.ContainsKey("msgTimeMs"))
                            {
                                textMsg.msgTimeMs = (long)jsonData["msgTimeMs"];
                            }
                        }
                    }

                    textMsg.loadingStatus = IMMessage.MessageLoadingStatus.Success;
                    IMHelper.Instance.UpdateCurrentSessionActiveTime(connectSid);
                    return true;
                }

                // Turning a server error into an exception means the same catch block handles both
                // failed requests and thrown errors.
                throw new Exception($"errorCode:{webAPI.errorCode}, errorMsg:{webAPI.errorMsg}");
            }
            catch (Exception e)
            {
                textMsg.loadingStatus = IMMessage.MessageLoadingStatus.Fail;
                Debug.LogErrorFormat("SendIMLeaveMessageToTeacher exception {0}", e.ToString());
            }

            return false;
        }


        /// <summary>
        /// Ends the current AI session on the server, using curIMAISession's id directly. On
        /// success it removes the last AI start message if there is one and clears curIMAISession.
        /// For an AI teacher, when the server returns SendResult, it also opens a new round stamped
        /// with the server time, unless isSubjectSwitch is set. Returns false on any error.
        /// </summary>
        private async FSTask<bool> SendIMSessionEndMessage(bool isSubjectSwitch)
        {
            var webAPI = WebAPI.Instance;
            try
            {
                ClassInfo classInfo = await GetClassInfo(IMHelper.Instance.ClassId);
                CourseProxy courseProxy =
                    VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
                LitJson.JsonData position = new LitJson.JsonData();
                courseProxy.LearningProxy.FillSendMsgLearningInfo(position);
                // curIMAISession must be set before this call, since its sessionId is read here.
                string connectSid = IMHelper.Instance.curIMAISession.sessionId;
                await webAPI.SendIMSessionEndMessage(position, $"{GlobalSettings.IMReveiverPrefix}:{UserId}",
                    new[] { $"teacher:{classInfo.teacherId}" }, connectSid);
                global::SensorsEventHelper.PushResult("app_learning_assist_IM_wordsSend_click",webAPI.errorCode);
                if (webAPI.errorCode == 0)
                {
                    // Only the most recent AI start message is removed, found by its msgId.
                    if (IMHelper.Instance.HasAIStartMessage())
                    {
                        var msg = IMHelper.Instance.GetLastAIStartMessage();
                        IMHelper.Instance.RemoveMsgById(msg.msgId);
                    }
                    IMHelper.Instance.curIMAISession = null;
                    if (IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher)
                    {
                        if (webAPI.requestedData["data"] != null && webAPI.requestedData["data"]["SendResult"] != null)
                        {
                            JsonData jsonData = webAPI.requestedData["data"]["SendResult"];
                            if (webAPI.requestedData["data"] != null &&
                                webAPI.requestedData["data"]["SendResult"] != null)
                            {
                                var msgId = (string)jsonData["msgId"];
                                Debug.LogFormat("Send Msg AIEND:{0} {1}", "AIEND", msgId);
                                // Falls back to the local millisecond clock when the response has
                                // no msgTimeMs.
                                long msgTimestamp = TimeUtil.GetTimestampMillisecond();
                                if (jsonData.ContainsKey("msgTimeMs"))
                                {
                                    msgTimestamp = (long)jsonData["msgTimeMs"];
                                }

                                // When the session ends because of a subject switch, no new round
                                // is added here.
                                if (!isSubjectSwitch)
                                {
                                    IMHelper.Instance.AddAINewRound(msgTimestamp);
                                }
                            }
                        }
                    }

                    return true;
                }

                throw new Exception($"errorCode:{webAPI.errorCode}, errorMsg:{webAPI.errorMsg}");
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SendIMSessionEnd exception {0}", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Restores the student's last AI session with this teacher when the server returns a
        /// usable one. In every other case it calls the no-argument CreateNewSession, including a
        /// server error, missing keys, an empty or "0" id, or an exception. It needs userid and
        /// _classInfo to be set first.
        /// </summary>
        private async FSTask GetHistorySessionId()
        {
            var webAPI = WebAPI.Instance;
            try
            {
                await webAPI.GetAIHistorySessionId(this.userid, this._classInfo.teacherId);
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    // subjectId is not among the checked keys. If reading or casting it fails,
                    // control goes to the catch, which creates a fresh session.
                    if (data.ContainsKey("sessionId") && data.ContainsKey("startTimeStamp") && data.ContainsKey("timeStamp"))
                    {
                        var sessionId = data["sessionId"].ToString();
                        var startTimeStamp = (long)data["startTimeStamp"];
                        var timeStamp = (long)data["timeStamp"];
                        var subjectId = (int)data["subjectId"];
                        // An id of "0" is treated the same as an empty one, meaning there is no
                        // history to resume.
                        if (!string.IsNullOrEmpty(sessionId) && sessionId != "0")
                        {
                            IMHelper.Instance.CreateNewSession(sessionId, startTimeStamp, timeStamp, true, subjectId);
                        }
                        else
                        {
                            IMHelper.Instance.CreateNewSession();
                        }
                    }
                    else
                    {
                        IMHelper.Instance.CreateNewSession();
                    }
                }
                else
                {
                    IMHelper.Instance.CreateNewSession();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetHistoryAISession exception {0}", e.ToString());
                IMHelper.Instance.CreateNewSession();
            }
        }

        /// <summary>
        /// Sends a like (1) or dislike (0) for an AI message. evalStatus changes only when the
        /// server accepts it.
        /// </summary>
        public async FSTask<bool> SendIMMessageEval(IMMessage msg, bool isLike)
        {
            var webAPI = WebAPI.Instance;
            try
            {
                await webAPI.SendAIMessageEval(_classInfo.teacherId, msg.msgId, isLike ? 1 : 0);
                if (webAPI.errorCode == 0)
                {
                    msg.evalStatus = isLike ? IMMessage.EvalStatus.Like : IMMessage.EvalStatus.Dislike;
                    SendNotification("EVT_IM_MESSAGE_UPDATE", true);
                    return true;
                }
                else
                {
                    // EVT_IM_MESSAGE_UPDATE is sent on failure too, so listeners refresh even
                    // though evalStatus keeps its earlier value. The throw that follows only leads
                    // to the log in the catch.
                    SendNotification("EVT_IM_MESSAGE_UPDATE", true);
                    throw new Exception($"errorCode:{webAPI.errorCode}, errorMsg:{webAPI.errorMsg}");
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SendIMMessageEval exception {0}", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Sends a command message carrying the student's cursor position to the given teacher. The
        /// position is sent as xPercent and yPercent together with the screen width and height. A
        /// server error is only logged, and exceptions are caught and logged.
        /// </summary>
        public async FSTask<bool> SendIMScreenShareMouseCmdMessage(int teacherId,int screenWidth,int screenHeight,float xPercent,float yPercent)
        {
            var webAPI = WebAPI.Instance;
            try
            {
                var cmdData = new LitJson.JsonData();
                // Each command gets a fresh GUID as its messageId, so two calls never share an id.
                cmdData["messageId"] = System.Guid.NewGuid().ToString();
                cmdData["contentType"] = "CMD";
                cmdData["cmdMsg"] = new LitJson.JsonData();
                // The type string is sent exactly as written, so it has to match what the receiver
                // expects.
                cmdData["cmdMsg"]["type"] = "student_mouse_positon";
                cmdData["cmdMsg"]["screen"] = new LitJson.JsonData();
                cmdData["cmdMsg"]["screen"]["width"] = screenWidth;
                cmdData["cmdMsg"]["screen"]["height"] = screenHeight;
                cmdData["cmdMsg"]["cursor"] = new LitJson.JsonData();
                cmdData["cmdMsg"]["cursor"]["x"] = xPercent;
                cmdData["cmdMsg"]["cursor"]["y"] = yPercent;
                await webAPI.SendCmdMessage($"{GlobalSettings.IMReveiverPrefix}:{UserId}",
                    new[] { $"teacher:{teacherId}" }, cmdData);
                // A non-zero error code is logged at normal level here, while exceptions go to the
                // error log.
                if (webAPI.errorCode != 0 )
                {
                    Debug.LogFormat("SendIMScreenShareMouseCmdMessage error {0} {1}",webAPI.errorCode, webAPI.errorMsg);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SendIMScreenShareMouseCmdMessage exception {0}", e.ToString());
            }
            return false;
        }

        //辅导中上报关闭共享屏幕  
        public async FSTask<bool> SendIMScreenShareCloseCmdMessage(int teacherId)
        {
            var webAPI = WebAPI.Instance;
            try
            {
                // Uses the same CMD envelope as the mouse message, but with only a type field and
                // no screen or cursor data.
                var cmdData = new LitJson.JsonData();
                cmdData["messageId"] = System.Guid.NewGuid().ToString();
                cmdData["contentType"] = "CMD";
                cmdData["cmdMsg"] = new LitJson.JsonData();
                cmdData["cmdMsg"]["type"] = "screen_share_close";

                await webAPI.SendCmdMessage($"{GlobalSettings.IMReveiverPrefix}:{UserId}",
                    new[] { $"teacher:{teacherId}" }, cmdData);
                // As in the mouse command, a server error is only logged and does not change the
                // result.
                if (webAPI.errorCode != 0)
                {
                    Debug.LogFormat("SendIMScreenShareCloseCmdMessage error {0} {1}", webAPI.errorCode, webAPI.errorMsg);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SendIMScreenShareCloseCmdMessage exception {0}", e.ToString());
            }
            return false;
        }
    }
}
