/*
 * Shows an image popup and picks a loading path from the arguments: a URL, a URL list with the
 * current entry, a list of local files, or a chat image message body read from disk. The popup
 * wraps an ImageViewer and sets its style from the static IsNewUIStyle on each registration. It
 * announces its own show and hide. If the shown message is recalled while the popup is open, a
 * tips notification is sent when the popup is removed.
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
    [View("PopupViewImageView.Common")]
    public class PopupViewImageMediator : VeryMediator
    {
        protected AppProxy _appProxy;

        private static readonly string[] notificationInterests =
        {
            "EVENT_LEAVE_QUESTION",
            "ESCAPEKEYDOWN",
            "EVT_IM_MESSAGE_IMAGE_RECALL",
            "EVT_IDE_SHOW_MSG_BOX",
        };


        /// <summary>
        /// Read on each OnRegister, so a change takes effect the next time the popup opens.
        /// </summary>
        public static bool IsNewUIStyle = false; // 遵循新主题设计规范

        public override string MediatorName => "PopupViewImageMediator";

        private ImageViewer _imageViewer;

        /// <summary>
        /// Compared with the body of recall notifications. It is set at the end of OnRegister.
        /// </summary>
        private string msgId;

        private PopupWindow Window => ViewComponent as PopupWindow;
        private Controller uiStyle;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, nameof(OnCreate));
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            _imageViewer = new ImageViewer(Window, Window.contentPane.GetChild("imageViewer").asCom);
            _imageViewer.SetVisible(false);

            ViewComponent.MakeFullScreen();

            var win = (ViewComponent as PopupWindow);
            win.bringToFontOnClick = false;
            win.onShowAnimation = (pop) =>
            {
            };

            var close = win.contentPane.GetChild("btn_close").asButton;
            close.onClick.Add(() => { (ViewComponent as PopupWindow).Hide(); });
            
            uiStyle = win.contentPane.GetController("uiStyle");
        }

        private bool curImageIsBeRecall = false;

        /// <summary>
        /// In the message-body case the file may be awaited first, so OnRegister can return before
        /// the image is shown.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, nameof(OnRegister));
            base.OnRegister(args);
            
            // 兼容新主题
            if (uiStyle != null)
                uiStyle.selectedIndex = IsNewUIStyle ? 1 : 0;
            _imageViewer?.SetUIStyle(IsNewUIStyle);
            
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupViewImageView.Common");
            curImageIsBeRecall = false;

            _imageViewer.SetVisible(false);

            // The order of the tests matters. A string[] is checked before the bool form, and
            // anything else is cast to ImageMsgBody. With no arguments, the viewer stays hidden.
            if (args == null || args.Length == 0)
            {
            }
            else if (args.Length > 0 && args[0] is string)
            {
                //获取参数1  string 类型
                _imageViewer.SetImage((string)args[0]);
            }
            else if (args.Length > 0 && args[0] is string[])
            {
                //获取参数1  string 数组类型
                _imageViewer.SetImages(args[0] as string[], (string)args[1]);
            }
            else if (args.Length == 3 && args[0] is bool && (bool)args[0]) //本地截图
            {
                // 申请截图时，先释放一次
                if (DeviceInfo.LowMemoryDevice)
                {
                    // Freeing unused assets and collecting garbage first leaves more memory for
                    // the decoded image.
                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                }

                _imageViewer.SetLocalImages((string[])args[1], (string)args[2]);
            }
            else
            {
                try
                {
                    ImageMsgBody msgBody = (ImageMsgBody)args[0];

                    if (DeviceInfo.LowMemoryDevice)
                    {
                        Resources.UnloadUnusedAssets();
                        System.GC.Collect();
                    }

                    // Resource
                    byte[] fileData;
                    if (File.Exists(msgBody.localUrl))
                    {
                        fileData = File.ReadAllBytes(msgBody.localUrl);

                        // For a file already on disk, a GIF is detected by the .gif extension or
                        // by gifInfo. After preparation, only the extension is checked.
                        if(msgBody.localUrl.EndsWith(".gif") || msgBody.gifInfo!=null)
                        {
                            _imageViewer.SetGif(fileData);
                        }
                        else
                        {
                            _imageViewer.SetImage(fileData);
                        }
                    }
                    else
                    {
                        // Awaited so that localUrl points to an existing file before it is read
                        // below.
                        await IMMainView.PrepareImgMessage(msgBody, true);

                        // Resource
                        fileData = File.ReadAllBytes(msgBody.localUrl);
                        
                        if(msgBody.localUrl.EndsWith(".gif"))
                        {
                            _imageViewer.SetGif(fileData);
                        }
                        else
                        {
                            _imageViewer.SetImage(fileData);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogErrorFormat("AddImgMessage exception : {0}", e);
                }
            }

            // msgId takes args[1] when that is a string and is empty otherwise. In the URL-list
            // form this is the current URL.
            msgId = string.Empty;
            if (args != null)
            {
                if (args.Length > 1)
                {
                    msgId = args[1] as string ?? string.Empty;
                }
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, nameof(OnRemove));
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_HIDE", "PopupViewImageView.Common");
            // A recall that arrived while the popup was open is reported only now, after the hide
            // announcement.
            if (curImageIsBeRecall)
            {
                //目前撤回之后，
                _appProxy.SendNotification("EVT_IM_MESSAGE_SHOW_IMAGE_RECALL_TIPS");
            }

            curImageIsBeRecall = false;

            // Cleanup frees the viewer's textures and detaches its tick handler before it is
            // hidden. Low-memory devices then reclaim memory again.
            _imageViewer.Cleanup();
            _imageViewer.SetVisible(false);
            base.OnRemove();

            if (DeviceInfo.LowMemoryDevice)
            {
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "EVENT_LEAVE_QUESTION":
                case "ESCAPEKEYDOWN":
                case "EVT_IDE_SHOW_MSG_BOX":
                    Window.Hide();
                    break;
                case "EVT_IM_MESSAGE_IMAGE_RECALL":

                    // The body must be a string id. A match only flags the recall for OnRemove,
                    // and the image stays visible until the popup closes.
                    string msgId = (string)notification.Body;
                    if (msgId == this.msgId)
                    {
                        curImageIsBeRecall = true;
                    }
                    break;
            }
        }
    }
}
