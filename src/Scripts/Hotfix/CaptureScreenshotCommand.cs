using System;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The live-class teacher's "capture_screenshots" command (body: the teacher's
    /// <see cref="CmdMsgBody"/>): takes a picture of the learner's screen, uploads it and
    /// answers the teacher with a command message of the same id and type whose url is the
    /// picture's address (errorCode 1, and no url, if it could not be taken or uploaded).
    /// </summary>
    public class CaptureScreenshotCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        /// <summary>async void: every error is caught and logged here.</summary>
        private async void ExecuteAsync(INotification notification)
        {
            var request = notification.Body as CmdMsgBody;
            if (request == null)
            {
                Debug.LogError("[CaptureScreenshot] the notification carries no command message.");
                return;
            }
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var reply = new CmdMsgBody(request.messageId)
            {
                type = request.type,
            };
            try
            {
                byte[] imageData = await MortonMultiWindowUtils.GetMortonScreenCaptureData(appProxy.isStudent);
                string ossUrl = await WebAPI.Instance.UploadToOss(appProxy.UserId, imageData, ".jpg", "/screenshot", MultiCdnUpload.SceneId.OnlineClass);
                if (string.IsNullOrEmpty(ossUrl))
                {
                    throw new Exception("the screenshot was not uploaded");
                }
                reply.url = ossUrl;
                reply.mediaType = "image";
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[CaptureScreenshot] {0}", e.Message);
                reply.errorCode = 1;
            }
            try
            {
                await appProxy.SendCmdMessage(reply);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[CaptureScreenshot] reply not sent: {0}", e.Message);
            }
        }
    }
}
