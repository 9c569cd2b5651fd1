/*
 * Mediator for a popup that plays one looping guide video whose URL arrives as the first register
 * argument; with no usable URL it hides at once with result 0. A player is created lazily on the
 * video loader, driven by per-frame updates from AppModule.onUpdate while registered, and disposed
 * in OnRemove after the update hook is removed.
 */
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using UnityEngine;
using Scripts.Hotfix.Hardware;
using Scripts.Hotfix.Proxies;
namespace Scripts.Hotfix
{
    [View("PopupBatteryGuide.Hardware", 0)]
    public class PopupBatteryGuideMediator : VeryMediator
    {
        public override string MediatorName => "PopupBatteryGuide";
        private GLoader mVideo;
        protected IVideoPlayer videoPlayer;
        private string mVideoUrl;

        PopupWindow Window => ViewComponent as PopupWindow;
        public override void OnCreate()
        {
            // btnOk is linked to result value 1 through the window.
            Window.LinkButtonResult("btnOk", 1);
            
            mVideo = Window.contentPane.GetChild("video").asLoader;
        }

        public override void OnRegister(object[] args)
        {

            if (args != null && args[0] != null)
            {
                mVideoUrl = (string)args[0];
            }

            // mVideoUrl is a field that is not cleared here, so if the mediator instance is
            // registered again without a URL, it keeps the earlier one.
            if (string.IsNullOrWhiteSpace(mVideoUrl))
            {
                Window.result = 0;
                Window.Hide();
            }
            else
            {
                Debug.Log("PlayerType5:");
                if (videoPlayer == null)
                {

                    videoPlayer = VideoPlayerType.GetPlayer(mVideo, true, VideoPlayers.Default);
                    mVideo.fill = FairyGUI.FillType.ScaleFree;
                    Debug.Log("PlayerType4:");
                }
                AppModule.onUpdate += OnUpdate;



                videoPlayer.OnPlayPrepared += () =>
                {
                };
                videoPlayer.url = mVideoUrl;
                videoPlayer.IsLooping = true;
                // Looping and the URL are set before Prepare, and Play follows immediately on the
                // same player.
                videoPlayer.Prepare();
                videoPlayer.Play();
            }

        }

        public override void OnRemove()
        {

            AppModule.onUpdate -= OnUpdate;
            if (videoPlayer != null)
            {
                videoPlayer.Dispose();
                videoPlayer = null;
            }
        }

        private void OnUpdate()
        {
            videoPlayer?.Update();

        }


    }
}
