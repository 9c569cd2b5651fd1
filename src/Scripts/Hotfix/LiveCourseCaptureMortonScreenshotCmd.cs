/*
 * Captures the Morton screen during class, uploads it to OSS as a jpg under /screenshot, and
 * reports the returned URL with the node and teacher ids through AppProxy. The body must be a
 * two-element array holding an int node id and a string teacher id. A failed capture or upload, or
 * an empty URL, is logged and nothing is reported.
 */
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime;
using FairyGUI;
using VeryFS.Utilities.Async;
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix.Proxies;
using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 课堂截图命令
    /// </summary>
    public class LiveCourseCaptureMortonScreenshotCmd : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteSendCaptureInClass(notification);
        }

        /// <summary>
        /// 课堂截图
        /// </summary>
        /// <param name="notification"></param>
        private async void ExecuteSendCaptureInClass(INotification notification)
        {
            var data = notification.Body as object[];
            // The casts below run before the try, so an element of another type is not handled by
            // the catch.
            if (data == null || data.Length != 2)
            {
                Debug.LogError("[Live Course CaptureScreenshot] data error!");
                return;
            }
            var nodeId = (int)data[0];
            var teacherId = (string)data[1];
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            try
            {
                // The capture takes the student flag from AppProxy.
                byte[] imageData = await MortonMultiWindowUtils.GetMortonScreenCaptureData(appProxy.isStudent);
                var ossUrl = await WebAPI.Instance.UploadToOss(appProxy.UserId, imageData, ".jpg", "/screenshot", MultiCdnUpload.SceneId.OnlineClass);
                // An empty URL is turned into an exception, so it takes the same logging path as a
                // failed upload and no capture is reported.
                if (string.IsNullOrEmpty(ossUrl))
                {
                    throw new Exception("[Live Course CaptureScreenshot] capture screen ossurl is null or empty");
                }

                Debug.Log($"[Live Course CaptureScreenshot] nodeId: {nodeId} teacherId:{teacherId}. ossurl: {ossUrl}");

                appProxy.SendStudentIdeCapture(nodeId, teacherId, ossUrl);
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("CaptureScreenshotCommand ExecuteSendCaptureInClass {0}", e.Message);
            }
        }
    }
}
