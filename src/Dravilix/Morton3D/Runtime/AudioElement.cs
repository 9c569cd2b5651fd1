/*
 * Plays one sound from a URL through AudioModule and reports when it ends. Play replaces any
 * earlier sound and sets a playing flag. OnUpdate polls the sound each frame and, once it has
 * stopped, clears the flag and invokes PlayEndCallback once. Stop clears the flag first so a
 * manual stop does not fire the callback.
 */
using System;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class AudioElement : StageElement, IPlayable
    {
        public string url;
        public AudioChannel channel;
        private ISoundInstance _sound;
        public Action PlayEndCallback { get; set; }
        /// <summary>
        /// True from Play until OnUpdate sees the end or Stop is called; Pause and Resume do
        /// nothing while it is false.
        /// </summary>
        private bool playing = false;

        public AudioElement(string _url, AudioChannel channelType = AudioChannel.SFX)
        {
            url = _url;
            channel = channelType;
        }

        public override void OnUpdate()
        {
            if (playing)
            {
                if (!IsPlaying)
                {
                    playing = false;
                    // The flag is cleared before the callback, so the callback runs once per play.
                    if (PlayEndCallback != null) PlayEndCallback();
                }
            }
        }

        public override void Dispose()
        {
            Stop();
            base.Dispose();
        }


        public void Play(string key, bool loop)
        {
            try
            {
                // Stops the current sound first so two sounds from this element never overlap.
                if (_sound != null)
                {
                    _sound.Stop();
                    _sound = null;
                }

                _sound = AudioModule.PlaySound(url);
                _sound.Loop = loop;
                playing = true;
            }
            catch (Exception e)
            {
                // If PlaySound throws, _sound stays null, so IsPlaying is false and the next
                // OnUpdate still invokes the end callback.
                playing = true;
                Debug.LogError("[AudioElement]Play exception url=" + url + ", error=" + e);
            }
        }

        public void Stop()
        {
            playing = false;
            if (_sound != null)
            {
                _sound.Stop();
                _sound = null;
            }
        }

        public void Pause()
        {
            if (playing)
            {
                if (_sound != null)
                {
                    _sound.Paused = true;
                }
            }
        }

        public void Resume()
        {
            if (playing)
            {
                if (_sound != null)
                {
                    _sound.Paused = false;
                }
            }
        }


        public bool IsPlaying
        {
            get
            {
                // Reports false when no sound exists, which is what OnUpdate uses to detect the
                // end.
                return _sound != null ? _sound.IsPlaying : false;
            }
        }
        public string CurrentKey { get { return url; } }
        public bool IsLoop { get { return _sound != null ? _sound.Loop : false; } }
        public float Speed { get; set; }
    }
}
