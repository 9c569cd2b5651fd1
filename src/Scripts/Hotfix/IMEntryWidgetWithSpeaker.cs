using FairyGUI;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// An IM entry with a speaker: the teacher's broadcast voice is played on it, and while it
    /// plays the speaker is shown on ("speaker" controller).
    /// </summary>
    public class IMEntryWidgetWithSpeaker : IMEntryWidget
    {
        private bool _isSpeakerOn;

        public IMEntryWidgetWithSpeaker(AppProxy appProxy, GButton view, bool isLiveReplay = false)
            : base(appProxy, view, isLiveReplay)
        {
        }

        /// <summary>The broadcast voice that plays or played last.</summary>
        public string SpeakerUrl { get; private set; }

        /// <summary>Whether the speaker shows a voice playing.</summary>
        public bool IsSpeakerOn
        {
            get { return _isSpeakerOn; }
            set
            {
                _isSpeakerOn = value;
                View.GetController("speaker")?.SetSelectedIndex(value ? 1 : 0);
            }
        }

        /// <summary>Plays the teacher's broadcast voice at <paramref name="url"/>.</summary>
        public async void PlaySpeaker(string url)
        {
            SpeakerUrl = url;
            IsSpeakerOn = true;
            ISoundInstance sound = await AudioUtil.PlaySound(url);
            if (sound == null && SpeakerUrl == url)
            {
                IsSpeakerOn = false;
            }
        }

        /// <summary>A sound started: the speaker turns on if it is the broadcast voice.</summary>
        public void HandleEvtAudioPlay(string audioName)
        {
            if (!string.IsNullOrEmpty(SpeakerUrl) && audioName == SpeakerUrl)
            {
                IsSpeakerOn = true;
            }
        }

        /// <summary>A sound stopped: the speaker turns off if it was the broadcast voice.</summary>
        public void HandleEvtAudioStop(string audioName)
        {
            if (!string.IsNullOrEmpty(SpeakerUrl) && audioName == SpeakerUrl)
            {
                IsSpeakerOn = false;
            }
        }
    }
}
