/*
 * Handles a direct-skip request for a challenge: it tries to skip the course proxy's current
 * question and replies with a CmdMsgBody of type "direct_skip_challenge" carrying the request's
 * messageId and an error code. The code is left untouched when the skip succeeds, set to 3 when
 * the template's SkipQuestion returns false, and set to 1 when no question matches or its template
 * kind is not one of the three handled. The outcome is also tracked together with a Scratch
 * variable value.
 */
using HardwarePlugin.Boards.BoardProtocol;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
/// <summary>
/// 直接跳过挑战关
/// </summary>
public class DirectSkipChallengeCommand : VeryCommand
{
    /// <summary>
    /// 跳过挑战关失败的错误码
    /// </summary>
    private enum ErrorCode
    {
        /// <summary>
        /// 已经闯关成功
        /// </summary>
        HAS_FINISHED = 2,
        /// <summary>
        /// 当前关卡是作业关（如果是此错误码，兼容SCS取lastupload数据，让C端看到作业）
        /// </summary>
        HOMEWORK_CHAPTER = 3,
        /// <summary>
        /// 工程无效
        /// </summary>
        INVALID_PROJECT=4
    }

    public override void Execute(INotification notification)
    {
        ExecuteAsync(notification);
    }
    
    private async void ExecuteAsync(INotification notification)
    {
        var mainProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
        var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        // This value is used only in the tracking event payload.
        var scratchInfo = Scripts.Application.ScratchIDEProxy.GetVariableValue("#进行中*");
        try
        {
            var cmdMsgBody = (CmdMsgBody)notification.Body;
            var messageId = cmdMsgBody.messageId;
            var cmdMsg = new CmdMsgBody(messageId);
            cmdMsg.type = "direct_skip_challenge";


            LitJson.JsonData learningInfo = null;
            int questionId = 0;
            // questionId stays 0 when extraData or learningInfo is absent, and 0 accepts whatever
            // question is current.
            if (cmdMsgBody.extraData!=null)
            {
                if (cmdMsgBody.extraData.ContainsKey("learningInfo"))
                {
                    learningInfo = cmdMsgBody.extraData["learningInfo"];
                    questionId = learningInfo.ReadInt("questionId");
                }
            }
            // A specific id must match the current question: questionId 42 against current
            // question 41 gives error code 1.
            if (mainProxy.CurQuestion!=null&& (questionId == 0 || questionId==mainProxy.CurQuestion.id))
            {
                // The three template kinds are tested in this order and the first match decides
                // which SkipQuestion runs.
                if (mainProxy.CurQuestion.template is Dravilix.Morton3D.Player.CustomQuestionTemplate)
                {
                    if (!(mainProxy.CurQuestion.template as Dravilix.Morton3D.Player.CustomQuestionTemplate).SkipQuestion())
                    {
                        cmdMsg.errorCode = (int)ErrorCode.HOMEWORK_CHAPTER;
                    }
                }
                else if (mainProxy.CurQuestion.template is CodeQuestionTemplate)
                {
                    if (!(mainProxy.CurQuestion.template as CodeQuestionTemplate).SkipQuestion())
                    {
                        cmdMsg.errorCode = (int)ErrorCode.HOMEWORK_CHAPTER;
                    }
                }
                else if (mainProxy.CurQuestion?.template is Dravilix.Morton3D.Player.QuestionTemplate)
                {
                    if (!(mainProxy.CurQuestion.template as Dravilix.Morton3D.Player.QuestionTemplate).SkipQuestion())
                    {
                        cmdMsg.errorCode = (int)ErrorCode.HOMEWORK_CHAPTER;
                    }
                }
                else
                {
                    cmdMsg.errorCode = 1;
                }
            }
            else
            {
                cmdMsg.errorCode = 1;
            }
            // The payload joins code and variable value, e.g. 3_ followed by the value.
            mainProxy.TrackReportEvent("u3d_track_ide_skip", $"{cmdMsg.errorCode}_{scratchInfo}");
            // The reply is sent on every path that does not throw, including failures.
            await appProxy.SendCmdMessage(cmdMsg);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogErrorFormat("DirectSkipChallengeCommand ExecuteAsync {0}", e.Message);
        }
    }
}
}
