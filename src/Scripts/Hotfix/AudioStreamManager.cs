using System;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Speaks a text in the live room's voice (the strategy broadcasts of a live class). The
    /// "{nickname}" mark in the text is replaced by the student's name; the app's text-to-speech
    /// request turns the line into a sound, which is then played.
    /// </summary>
    public class AudioStreamManager
    {
        public static AudioStreamManager Instance { get; } = new AudioStreamManager();

        /// <summary>The line spoken last (after the name is put in).</summary>
        public string LastText { get; private set; }

        /// <summary>
        /// Speaks content for the user. onError gets an error code when it can't be spoken (-1:
        /// no text, -2: no sound for it); onComplete runs when it has been spoken.
        /// </summary>
        public async void Play(string content, string nickname, string userId, string type, Action<int> onError, Action onComplete)
        {
            if (string.IsNullOrEmpty(content))
            {
                onError?.Invoke(-1);
                return;
            }
            LastText = content.Replace("{nickname}", nickname ?? "");
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            string url = appProxy == null ? null : (await appProxy.GetTextToAudioUrl(type + "_" + userId, LastText)).ossUrl;
            await AudioModule.LoadSound(url);
            if (!AudioModule.IsSoundExists(url))
            {
                onError?.Invoke(-2);
                return;
            }
            ISoundInstance sound = AudioModule.PlaySound(url);
            await FSTask.When(() => !sound.IsPlaying);
            onComplete?.Invoke();
        }
    }
}
