/*
 * A VideoPlayerControl without user controls. Both constructors hide the videoController child,
 * and the player and progress event setup is left empty. Playback reports completion only through
 * OnComplete, and errors go to the Unity log.
 */
using FairyGUI;
using UnityEngine;
using UnityEngine.Video;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public class StaticVideoPlayerControl:VideoPlayerControl
    {
        public StaticVideoPlayerControl(GComponent view, string url, VideoPlayers playerType = VideoPlayers.Default) : base(view, url,true,playerType)
        {
            view.GetChild("videoController").visible = false;
        }
        public StaticVideoPlayerControl(GComponent view, VideoClip video) : base(view, video)
        {
            view.GetChild("videoController").visible = false;
        }

        protected override void Update()
        {
            // The null-conditional call means nothing happens until a player exists.
            _videoPlayer?.Update();
        }

        protected override void OnVideoFinish()
        {
            OnComplete?.Invoke();
        }

        protected override void OnVideoError(string message,bool switchPlayer)
        {
            Debug.LogError(message);
        }

        protected override void BeginPlay()
        {
            _videoPlayer.Play();
            // Moves the loading controller to its false page once play has been requested.
            _loadingCtl.SetSelectedPage("false");
        }

        protected override void InitPlayerComEvent()
        {
        }

        protected override void InitVideoProgressEvent()
        {
        }
    }
}
