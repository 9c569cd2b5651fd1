/*
 * Renders one voice message in a chat list and toggles its playback on tap. Render fills the
 * duration label and the new-message marker, waits for IMMainView.PrepareAudioMessage, then shows
 * success or fail depending on whether localUrl got set. A tap marks the message played and then
 * starts the clip on the shared AudioPlayer, or stops it. The "speaker" controller page
 * ("true"/"false") is this item's only record of whether it is playing, which is why Stop and
 * Dispose reset it.
 */
using System;
using System.IO;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class AudioItemView : ItemViewBase
    {
        private AudioPlayer _audioPlayer;
        Controller _speakerCtl;
        public AudioItemView(GComponent view, IMMessage msg, AudioPlayer audioPlayer)
            : base(view, msg)
        {
            _audioPlayer = audioPlayer;
            _speakerCtl = view.GetController("speaker");
        }

        public override async void Render()
        {
            base.Render();
            var chatBG = _viewCom.GetChild("chatBG").asLoader;
            // Clearing first stops a re-rendered or recycled view from piling up several click
            // handlers on the same bubble.
            chatBG.onClick.Clear();
            chatBG.onClick.Add(OnVoiceBtnClicked);
            var msgBody = _msg.msgBody as AudioMsgBody;
            SetIsNew(_msg.readStatus == 0);
            Debug.LogFormat("new audio {0}", msgBody.ossUrl);
            if (msgBody.length > 0)
            {
                // Example: length 3.46 gives "3.5\"". A length of 0 or less leaves the label's
                // existing text unchanged.
                _viewCom.GetChild("text").text = Math.Round((double)msgBody.length, 1) + "\"";
            }
            await IMMainView.PrepareAudioMessage(msgBody);
            // The item can be disposed while the download is awaited; returning here avoids
            // touching a released component.
            if (_disposed) return;
            _loadCtl.SetSelectedPage(msgBody.localUrl != null ? "success" : "fail");
        }

        private async void OnVoiceBtnClicked()
        {
            var message = _msg;
            Debug.LogFormat("click audio {0}", (message.msgBody as AudioMsgBody).ossUrl);
            // Taps do nothing until the audio file exists locally, so taps before the download
            // finishes or after it fails are ignored.
            if (!File.Exists((message.msgBody as AudioMsgBody).localUrl)) return;

            // The marker is cleared only once. The server is told AUDIO_PLAYED and the local
            // readStatus changes too, so a later Render no longer shows the message as new.
            if (_isNewCtl.selectedPage == "true")
            {
                SetIsNew(false);
                _appProxy.SetMsgReadStatus(new[] { message.msgId }, null, null, MsgReadStatus.AUDIO_PLAYED);
                message.readStatus = (int)MsgReadStatus.AUDIO_PLAYED;
            }

            var msgBody = message.msgBody as AudioMsgBody;

            switch (_speakerCtl.selectedPage)
            {
                case "false":
                    var clip = await IMMainView.LoadClip(msgBody);
                    if (clip == null)
                    {
                        Debug.LogError($"auclip is null");
                    }
                    _audioPlayer.Play(msgBody.ossUrl, clip);
                    _speakerCtl.SetSelectedPage("true");
                    break;
                case "true":
                    _speakerCtl.SetSelectedPage("false");
                    _audioPlayer.Stop();
                    break;
            }
        }

        public void Stop()
        {
            // Stop only resets the speaker icon and leaves the player running; StopAudio also
            // halts the shared player.
            _speakerCtl.SetSelectedPage("false");
        }

        public void StopAudio()
        {
            _speakerCtl.SetSelectedPage("false");
            _audioPlayer.Stop();
        }

        public override void Dispose()
        {
            base.Dispose();
            Stop();
        }
    }
}
