using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Speaks a text in the live room's voice (the strategy broadcasts of a live class). The
    /// "{nickname}" mark in the text is replaced by the student's name. There is no speech
    /// service here, so the spoken line is only kept and written to the log.
    /// </summary>
    public class AudioStreamManager
    {
        public static AudioStreamManager Instance { get; } = new AudioStreamManager();

        /// <summary>The line spoken last (after the name is put in).</summary>
        public string LastText { get; private set; }

        /// <summary>
        /// Speaks content for the user. onError gets an error code when it can't be spoken;
        /// onComplete runs when it has been spoken.
        /// </summary>
        public void Play(string content, string nickname, string userId, string type, Action<int> onError, Action onComplete)
        {
            if (string.IsNullOrEmpty(content))
            {
                onError?.Invoke(-1);
                return;
            }
            LastText = content.Replace("{nickname}", nickname ?? "");
            Debug.Log($"[AudioStream] {type} to {userId}: {LastText}");
            onComplete?.Invoke();
        }
    }
}
