/*
 * Shows a draggable prompt window with one audio player for the url in the prompt's info. The
 * overrides pause that player when its own clip is reported stopped, when another clip starts, or
 * when the course screen is locked. Closing the window disposes the player and then the base
 * window.
 */
using System.IO.Compression;
using FairyGUI;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using Debug = UnityEngine.Debug;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class WindowPromptAudio : WindowPrompt
    {
        private Prompt _promptData;

        protected string _audioUrl;
        protected AudioPlayer _audioPlayer;
        protected AudioClip _audioClip;

        private AudioPlayerControl _promptAudioPlayer;

        protected override string ViewName
        {
            get { return "WindowPromptAudio"; }
        }

        public WindowPromptAudio(Prompt prompt)
        {
            _promptData = prompt;
            Init();
        }

        protected void Init()
        {
            _window = new Window();
            _window.contentPane = UIPackage.CreateObject("Common", "AudioView1").asCom;
            // The drag bounds cover the whole root view, so the window can be moved anywhere on
            // screen.
            _window.dragBounds = new Rect(0, 0, GRoot.inst.width, GRoot.inst.height);
            InitMultiWindow();
            _window.Show();
            _window.closeButton.onClick.Add(closeEventHandler);

            _audioPlayer         = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
            JsonData info        = _promptData.info;
            GComponent audioCom  = _window.contentPane.GetChild("audioCom").asCom;
            _promptAudioPlayer = new AudioPlayerControl(audioCom, _audioPlayer, (string)info["url"], true);
        }

        public override void Dispose()
        {
            // The player is disposed before the base window and then nulled, so a second call
            // skips it.
            _promptAudioPlayer?.Dispose();
            _promptAudioPlayer = null;
            base.Dispose();
        }


        public override void HandleAudioStopped(string audioUrl)
        {
            if(_promptAudioPlayer.AudioUrl == audioUrl)
            {
                _promptAudioPlayer.Pause();
            }
        }

        public override void HandleAudioPlayed(string audioUrl)
        {
            // Another clip starting pauses this one, so two clips do not play at the same time.
            if(_promptAudioPlayer.AudioUrl != audioUrl)
            {
                _promptAudioPlayer.Pause();
            }
        }

        private void closeEventHandler(EventContext context)
        {
            Dispose();
        }
        
        public override void HandleLockScreenCmd()
        {
            // Looks up the course proxy by name on each command, to read the current lock state.
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (courseProxy.lockScreenData.LockScreen)
            {
                // 必须立刻停止播放
                _promptAudioPlayer?.Pause();
            }
        }
    }
}
