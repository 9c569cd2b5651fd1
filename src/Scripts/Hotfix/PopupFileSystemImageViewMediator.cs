/*
 * Drives a full-screen popup that shows local images through an ImageViewer. OnCreate builds the
 * viewer and wires the close button. OnRegister then clamps the viewer and loads images, but only
 * when the arguments are a true flag, a path array and a string. Any of three notifications hide
 * the window. OnRemove cleans up the viewer. On low-memory devices, unused assets and garbage are
 * freed before loading and after removal.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    //PopupFileSystemImageView（图片大图显示页）
    [View("PopupFileSystemImageView.PythonIDE")]
    public class PopupFileSystemImageViewMediator : VeryMediator
    {
        private ImageViewer imageViewer;
        
        /// <summary>
        /// These are passed to ImageViewer.SetClampRange together with yRange on each valid
        /// OnRegister call.
        /// </summary>
        private Vector2 xRange = new(218, 500);
        private Vector2 yRange = new(120, 500);

        private PopupWindow window
        {
            get => ViewComponent as PopupWindow;
        }

        public override string MediatorName
        {
            get => "PopupFileSystemImageViewMediator";
        }

        public override void OnCreate()
        {
            ((GObject)ViewComponent).MakeFullScreen();
            // Setting the show animation to null makes the popup appear without animating.
            window.onShowAnimation = null;
            GComponent content = ((Window)window).contentPane;

            // 使用 ImageViewer 组件初始化图片查看器
            imageViewer = new ImageViewer(window, content);
            
            content.GetChild("btn_close").asButton.onClick.Add(() =>
            {
                ((Window)window).Hide();
            });
            
            //清除一些事件
            GComponent safeArea = content.GetChild("safeArea").asCom;
            GLoader loader = safeArea.GetChild("loader").asLoader;
            // This runs after the ImageViewer is created, so it clears every click and
            // size-changed handler on the safe area and loader that exist at that point.
            safeArea.onClick.Clear();
            loader.onClick.Clear();
            loader.onSizeChanged.Clear();
        }

        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_LEAVE_QUESTION", "ESCAPEKEYDOWN", "EVT_IDE_SHOW_MSG_BOX"
        };

        public override void OnRegister(object[] args)
        {
            // Expects exactly three arguments: true, a string[] of image paths, and a string. Any
            // other shape leaves the viewer untouched.
            if (args.Length == 3 && args[0] is bool && (bool)args[0])
            {
                TryReleaseMemory();
                
                imageViewer.SetClampRange(xRange, yRange);
                imageViewer.SetLocalImages((string[])args[1], (string)args[2]);
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();

            // The viewer is cleaned up before TryReleaseMemory, so assets it let go of can be
            // unloaded in the same pass.
            imageViewer.Cleanup();
            TryReleaseMemory();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            var notificeName = notification.Name;
            switch (notificeName)
            {
                case "EVENT_LEAVE_QUESTION":
                case "ESCAPEKEYDOWN":
                case "EVT_IDE_SHOW_MSG_BOX":
                    ((Window)window).Hide();
                    break;
            }
        }

        private void TryReleaseMemory()
        {
            // Only low-memory devices pay the cost of unloading assets and a forced garbage
            // collection.
            if (DeviceInfo.LowMemoryDevice)
            {
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }
    }
}
