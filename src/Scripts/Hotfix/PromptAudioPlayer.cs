/*
 * Builds an audio player control on the view's "audioCom" child. Clicking the view's frame close
 * button hides the view, disposes the player, and then broadcasts EVT_PROMPT_AUDIO_VIEW_CLOSED, so
 * listeners are told only after cleanup.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class PromptAudioPlayer : AudioPlayerControl
    {
        public PromptAudioPlayer(GComponent view, AudioPlayer audioPlayer, string url, bool autoPlay = true) : base(
            view.GetChild("audioCom").asCom, audioPlayer, url, autoPlay)
        {
            view.GetChildByPath("frame.closeButton").asButton.onClick.Add(() =>
            {
                view.visible = false;
                Dispose();
                VeryFacade.Instance.SendNotification("EVT_PROMPT_AUDIO_VIEW_CLOSED");
            });
        }
    }
}
