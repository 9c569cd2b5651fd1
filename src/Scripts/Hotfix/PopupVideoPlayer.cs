/*
 * Shared base for the video popups. OnCreate puts a player component in front of the "content"
 * placeholder and wires its controllers. OnRegister needs a PlayVideoData as args[0], starts
 * playback and runs the player from AppModule.onLateUpdate. OnRemove unhooks these, calls the
 * data's callback and disposes the player. Subclasses change stage, completion, skip and top-bar
 * behaviour through the virtual hooks. UpdateTopBarState runs whenever the video state or the menu
 * controller changes.
 */
using FairyGUI;
using Hetu.IDE;
using Hetu.Morton3D.Player;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public abstract class PopupVideoPlayer : VeryMediator
    {
        protected UINewVideoPlayer videoPlayer;
        protected PlayVideoData videoData;
        protected GComponent controlBar;

        protected GComboBox mComboVideoPlayers;
        protected VideoModeSwitch mVideoModeSwitch;

        protected GObject videoObject;
        protected Controller mVideoStateCtrl;
        protected Controller mTopBarCtrl;
        protected Controller mShowMenuCtrl;
        protected bool isLocalUrl;

        protected PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            HotLog.Info("OnCreate " + MediatorName);
            // The local videoObject hides the field until it is stored below; it is sized to the
            // placeholder and keeps following its size.
            var videoObject = UIPackage.CreateObject("Morton", UINewVideoPlayer.FixResName("VideoPlayer")).asCom;
            var winContent = Window.contentPane.GetChild("content");
            videoObject.size = winContent.size;
            videoObject.AddRelation(winContent, RelationType.Size);
            this.videoObject = videoObject;

            videoPlayer = new UINewVideoPlayer(videoObject, true, false);

            controlBar = videoObject.GetChild("controlBar").asCom;

            // Inserted at the placeholder's index, which puts it behind the placeholder and the
            // controls drawn after it.
            Window.contentPane.AddChildAt(videoObject, winContent.parent.GetChildIndex((winContent)));
            Window.onShowAnimation = null;

            mVideoStateCtrl = videoObject.asCom.GetController("state");
            // Both controllers re-run UpdateTopBarState, so the top bar follows play state and the
            // mobile menu.
            mVideoStateCtrl.onChanged.Add(() => { UpdateTopBarState(); });

            mShowMenuCtrl = controlBar.asCom.GetController("showMenu");
            mShowMenuCtrl.onChanged.Add(() => { UpdateTopBarState(); });

            mComboVideoPlayers = Window.contentPane.GetChild("comboSwitchVP").asComboBox;
            mVideoModeSwitch = new VideoModeSwitch(
                Window.contentPane.GetChild("comboSwitchVP").asComboBox,
                true);

            mTopBarCtrl = Window.contentPane.GetController("topBar");
        }

        /// <summary>
        /// Only these two notifications reach this mediator, including its subclasses, since
        /// neither overrides the list.
        /// </summary>
        private static string[] interests = new[] { "Hetu.IDE.StopObject", "APP_PAUSE" };

        public override string[] ListNotificationInterests()
        {
            return interests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch (notification.Name)
            {
                case "APP_PAUSE":
                    {
                        videoPlayer.Paused = true;
                        break;
                    }
                case "Hetu.IDE.StopObject":
                    {
                        // A stop closes the window only if the video data asks for it.
                        if (videoData.closeWhenStop)
                        {
                            Window.Hide();
                        }

                        break;
                    }
            }
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.Info("OnRegister " + MediatorName);

            Window.onAddedToStage.Add(OnAddedToStage);
            Window.onRemovedFromStage.Add(OnRemovedFromStage);
            videoPlayer.AddToStage();
            // args[0] must be a PlayVideoData; any other type throws when it is cast.
            BeginPlay((PlayVideoData) args[0]);
            AppModule.onLateUpdate += HandleUpdate;
            videoPlayer.OnCompleteAction += HandleVideoComplete;

            mVideoModeSwitch.Init(true);

            UpdateTopBarState();

            // Lets the main mediator move its window below this video window when they share a
            // parent.
            Facade.SendNotification("ON_VIDEOWINDOW_SHOW", Window);
        }

        public override void OnRemove()
        {
            AppModule.onLateUpdate -= HandleUpdate;
            // The caller's callback runs on every removal, whether the video finished, was skipped
            // or the window was hidden another way.
            videoData.callback?.Invoke();
            Window.onAddedToStage.Remove(OnAddedToStage);
            Window.onRemovedFromStage.Remove(OnRemovedFromStage);

            mVideoModeSwitch.Uninit();
            videoPlayer.OnCompleteAction -= HandleVideoComplete;
            videoPlayer.RemoveFromStage();
            videoPlayer.Dispose();
            base.OnRemove();
        }

        protected virtual void OnAddedToStage()
        {
        }

        protected virtual void OnRemovedFromStage()
        {
        }

        protected virtual void HandleVideoComplete(string str)
        {
            Window.Hide();
        }

        protected virtual void SkipVideo()
        {
            Window.Hide();
        }

        protected virtual void UpdateTopBarState()
        {
            // Page 0 when the video state is 1, 2 or 4, or when the mobile menu is open; page 1
            // otherwise.
            mTopBarCtrl.selectedIndex = (mVideoStateCtrl.selectedIndex == 1
                                         || mVideoStateCtrl.selectedIndex == 2
                                         || mVideoStateCtrl.selectedIndex == 4
                                         || (UINewVideoPlayer.MobileMode && mShowMenuCtrl != null &&
                                             mShowMenuCtrl.selectedIndex != 0))
                ? 0
                : 1;
            
            if (mTopBarCtrl.selectedIndex != 0)
            {
                // The mode-switch popup is closed whenever the top bar goes to a page other than
                // 0.
                mVideoModeSwitch.HidePopup();
            }
        }

        private void BeginPlay(PlayVideoData data)
        {
            string url = data.url;
            isLocalUrl = CheckLocalVideo(ref url);
            // videoData is set before Play, so handlers that read it during playback see the new
            // data.
            videoData = data;
            videoPlayer.Play(url, data.loop);
        }

        private void HandleUpdate()
        {
            if (videoPlayer != null)
            {
                videoPlayer.UpdateVideoPlayer();
            }
        }

        private bool CheckLocalVideo(ref string url)
        {
            // Only URLs that contain a '/' are checked against local storage.
            int pos = url.LastIndexOf('/');
            if (pos != -1)
            {
                // The whole URL, not only the part after the last slash, is appended to the
                // persistent bundle path.
                string localPath = ResourceModule.PersistentDataPath + ResourceModule.BundlesPathRelative + url;
                if (System.IO.File.Exists(localPath))
                {
                    // When the file exists, the URL is rewritten in place to a file-protocol path;
                    // otherwise it is left as it was.
                    url = ResourceModule.FileProtocol + localPath;
                    return true;
                }
            }

            return false;
        }
    }
}
