/*
 * Adds a full-play button to a video player control; clicking it opens a popup window with the
 * same URL. Init resets the playback flags and sets the loading, show and big-play controllers to
 * their idle pages. It then builds the player from either the URL or a VideoClip and subscribes
 * Update to the app's per-frame update. With auto-play on, the player is prepared right away while
 * the loading page is shown.
 */
using FairyGUI;
using FairyGUI.Utils;
using Newtonsoft.Json.Linq;
using Scripts.Hotfix.Proxies;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class NewVideoPlayerControl : VideoPlayerControl
    {
        protected GButton _btnFullPlay;
        static string TAG = " NewVideoPlayerControl";
        public NewVideoPlayerControl(GComponent view, string url, bool autoPlay = true, VideoPlayers playerType = VideoPlayers.Default) : base(view, url, autoPlay, playerType)
        {
        }

        public NewVideoPlayerControl(GComponent view, VideoClip video) : base(view, video)
        { 
        }

        /// <summary>
        /// Controller pages are set to idle before CreateVideoPlayer, because with auto-play
        /// CreateVideoPlayer switches them straight to the loading state.
        /// </summary>
        public override void Init(VideoPlayers playerType)
        {
            _isPlaying = false;
            _paused = false;
            _isDraging = false;
            _videoProgress.value = 0f;

            _btnFullPlay = _videoController.GetChild("btnFullPlay").asButton;
            _btnFullPlay.onClick.Set(OnFullPlayClick);
            _loadingCtl.SetSelectedPage("false");
            _showController.SetSelectedPage("true");
            _bigPlayController.SetSelectedPage("false");
            CreateVideoPlayer(_autoPlay, playerType);
            AppModule.onUpdate += Update;
        }

        /// <summary>
        /// Overridden with an empty body, so any call to it does nothing in this subclass.
        /// </summary>
        protected override void UpdateTimeLabel()
        {
        }

        private void OnFullPlayClick()
        {
            // When the play button is selected, the play handler runs before the popup opens.
            if (_btnPlay.selected)
                OnClickBtnPlay();
            VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { _url }, true);
        }

        private void CreateVideoPlayer(bool autoPlay, VideoPlayers playerType)
        {
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // A null clip means the URL path, where the player type comes from playerType; a clip
            // always uses UnityVideoPlayer.
            if (_videoClip == null)
            {
                _videoPlayer = VideoPlayerType.GetPlayer(_videoLoader, true, playerType);
            }
            else
            {
                _videoPlayer = new UnityVideoPlayer(_videoLoader, true);
            }

            if (_videoPlayer != null)
            {
                if (_videoClip == null)
                {
                    _videoPlayer.url = _url;
                }
                else
                {
                    (_videoPlayer as UnityVideoPlayer)?.SetSource(_videoClip);
                }

                // Callbacks are wired before Prepare so that the prepared, error and completion
                // events reach this control.
                _videoPlayer.OnComplete = OnVideoFinish;
                _videoPlayer.OnErrorReceived = OnVideoError;
                _videoPlayer.OnSeekEnd = () => { Debug.Log(TAG + " OnSeekEnd"); };
                _videoPlayer.OnPlayPrepared = OnPlayPrepared;
                if (autoPlay)
                {
                    _loadingCtl.SetSelectedPage("true");
                    _showController.SetSelectedPage("false");
                    _videoPlayer.Prepare();
                }
            }
        }
    }
}
