/*
 * Lets the user confirm sending a captured screen image in the chat. OnRegister takes the texture
 * from args[0] and shows it. Send writes a scaled JPEG and posts it as an image message, and
 * OnRemove destroys the texture. Escape, or leaving the question, closes the popup without
 * sending. While the upload runs, listeners receive a block notification and afterwards a release.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    [View("PopupSendImageView.PCIM")]
    public class PopupSendImageMediator : VeryMediator
    {
        protected AppProxy _appProxy;

        private static readonly string[] notificationInterests =
        {
            "EVENT_LEAVE_QUESTION",
            "ESCAPEKEYDOWN",
        };

        private const string ScreenshotDir = "/im/screenshot/";
        public override string MediatorName => "PopupSendImageMediator";

        private GLoader _imageLoader;
        /// <summary>
        /// Owned by this mediator from OnRegister until OnRemove destroys it.
        /// </summary>
        private Texture2D _screenTexture;

        public override void OnCreate()
        {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            GComponent panel = ViewComponent.GetChildAt(0).asCom;
            _imageLoader = panel.GetChild("image").asLoader;
            panel.GetChild("btnSend").onClick.Add(OnClickSend);
            panel.GetChild("btnCancel").onClick.Add(OnClickCancel);
        }

        public override async void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // args[0] must be a Texture2D. The cast throws for anything else.
            _screenTexture = (Texture2D)args[0];
            _imageLoader.texture = new NTexture(_screenTexture);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            if (null != _screenTexture)
            {
                Object.Destroy(_screenTexture);
            }

            _screenTexture = null;
        }

        private void OnClickCancel()
        {
            Hide();
        }

        private void OnClickSend()
        {
            // Every step of Send that reads the texture runs before its first await, so it
            // finishes before Hide is called.
            Send(_screenTexture);
            Hide();
        }

        private void Hide()
        {
            ((ViewComponent as PopupWindow) as Window).Hide();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "EVENT_LEAVE_QUESTION":
                case "ESCAPEKEYDOWN":
                    Hide();
                    break;
            }
        }
        
        /// <summary>
        /// Saves the image under persistentDataPath/im/screenshot/ with a GUID name, adds the
        /// message to the chat locally, then awaits the upload. On success, with a non-empty OSS
        /// file name, the file is renamed to that name and localUrl follows it. Errors are logged,
        /// and input is released if it was blocked.
        /// </summary>
        public async void Send(Texture2D screenTexture)
        {
            bool blocked = false;
            try
            {
                string dir = UnityEngine.Application.persistentDataPath + ScreenshotDir;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                string fileName = System.Guid.NewGuid().ToString("N") + ".jpg";
                string screenshotFilePath = dir + fileName;

                // 按比例转成1080p
                float scaleFactor = Mathf.Max(Screen.width / 1920.0f, Screen.height / 1080.0f);
                // The larger ratio wins, so the result fits inside 1920×1080 with the screen's
                // aspect kept. For example, 3840×1600 gives max(2, 1.48) = 2 and a 1920×800 image,
                // while 1280×720 gives 0.667 and is scaled up to 1920×1080.
                Texture2D scaleTex = TextureUtil.Resize(screenTexture, (int)(Screen.width / scaleFactor),
                    (int)(Screen.height / scaleFactor));
                File.WriteAllBytes(screenshotFilePath, scaleTex.EncodeToJPG());
                Texture2D thumbTex = TextureUtil.Resize(scaleTex, 128, 72);
                // The scaled copy is no longer needed once it has been written and thumbnailed.
                UnityEngine.Object.Destroy(scaleTex);

                //  发消息
                IMMessage newMsg = new IMMessage();
                newMsg.messageType = IMMessage.MessageType.Image;

                ImageMsgBody msgBody = new ImageMsgBody();
                msgBody.localUrl = screenshotFilePath;
                // Low-memory devices send without a thumbnail texture.
                if (DeviceInfo.LowMemoryDevice)
                {
                    Object.Destroy(thumbTex);
                }
                else
                {
                    msgBody.thumbTexture = thumbTex;
                }

                newMsg.msgBody = msgBody;

                newMsg.fromMe = true;
                // The id comes from the current Unix time in milliseconds and is reused as the
                // client id.
                newMsg.msgId = $"send_{VeryFS.Utilities.TimeSource.UnixTimeMilliseconds()}";
                newMsg.clientMsgId = newMsg.msgId;
                newMsg.msgTime = TimeUtil.GetTimestampSecond();
                newMsg.msgTimeMs = TimeUtil.GetTimestampMillisecond();
                newMsg.msgDir = IMMessage.MessageDir.Send;

                IMHelper.Instance.AddMsg(new[] { newMsg }, false);
                // 0 asks listeners to block input while uploading; 1 below releases it. An
                // exception before the release makes the catch send it instead.
                SendNotification("EVT_IM_SEND_SCREEN_CAPTURE", 0); // 阻挡
                blocked = true;

                bool result = await _appProxy.SendImageMessage(newMsg);

                // 文件重命名
                fileName = UtilityHelper.GetOssUrlFileName(msgBody.ossUrl);
                if (result && !string.IsNullOrEmpty(fileName))
                {
                    msgBody.localUrl = dir + fileName;
                    File.Move(screenshotFilePath, msgBody.localUrl);
                }

                SendNotification("EVT_IM_SEND_SCREEN_CAPTURE", 1); // 解除阻挡
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("[{0}] exception : {1}", MediatorName, e);
                if (blocked)
                {
                    SendNotification("EVT_IM_SEND_SCREEN_CAPTURE", 1); // 解除阻挡
                }
            }
        }
    }
}
