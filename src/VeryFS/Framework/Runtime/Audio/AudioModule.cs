using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The app's sounds: loaded by URL (a web address, a file URL or a resource path, see
    /// <see cref="ResourceModule"/>), played on channels that pause, stop and change volume as
    /// one. There is no audio device: a sound "plays" for its length by the clock.
    /// </summary>
    public static class AudioModule
    {
        private static readonly Dictionary<string, SoundClip> Clips = new Dictionary<string, SoundClip>();
        private static readonly List<SoundInstance> Playing = new List<SoundInstance>();
        private static readonly HashSet<AudioChannel> PausedChannels = new HashSet<AudioChannel>();
        private static readonly Dictionary<AudioChannel, float> Volumes = new Dictionary<AudioChannel, float>();
        private static readonly HashSet<string> Missing = new HashSet<string>();
        private static readonly HashSet<AudioChannel> AnalysedChannels = new HashSet<AudioChannel>();
        private static bool _mixerPaused;

        /// <summary>Whether sounds on <paramref name="channel"/> are paused (by the channel or the mixer).</summary>
        public static bool IsPaused(AudioChannel channel)
        {
            return _mixerPaused || PausedChannels.Contains(channel);
        }

        /// <summary>Whether the sound <paramref name="url"/> is loaded.</summary>
        public static bool IsSoundExists(string url)
        {
            return url != null && Clips.ContainsKey(url);
        }

        /// <summary>Loads the sound <paramref name="url"/> (nothing if already loaded; a warning if not found).</summary>
        public static async FSTask LoadSound(string url)
        {
            if (string.IsNullOrEmpty(url) || Clips.ContainsKey(url))
            {
                return;
            }
            byte[] bytes = await ReadBytesAsync(url);
            if (bytes == null)
            {
                Warn("[AudioModule] sound not found: ", url);
                return;
            }
            Clips[url] = new SoundClip(url, bytes);
        }

        /// <summary>Loads the sound <paramref name="url"/> from bytes the caller already has.</summary>
        public static FSTask LoadSound(string url, byte[] bytes)
        {
            if (!string.IsNullOrEmpty(url) && bytes != null)
            {
                Clips[url] = new SoundClip(url, bytes);
            }
            return FSTask.CompletedTask;
        }

        /// <summary>As <see cref="LoadSound(string)"/>.</summary>
        public static FSTask LoadSoundAsync(string url)
        {
            return LoadSound(url);
        }

        /// <summary>Frees a loaded sound; its playings stop.</summary>
        public static void UnloadSound(string url)
        {
            if (url == null)
            {
                return;
            }
            SoundClip clip;
            if (Clips.TryGetValue(url, out clip))
            {
                Clips.Remove(url);
                foreach (SoundInstance instance in Playing.ToArray())
                {
                    if (instance.Clip == clip)
                    {
                        instance.Stop();
                        Playing.Remove(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the loaded sound <paramref name="url"/> on <paramref name="channel"/>. A sound that
        /// is not loaded gives an instance that has already ended (with a warning).
        /// </summary>
        public static ISoundInstance PlaySound(string url, AudioChannel channel = AudioChannel.Default)
        {
            SoundClip clip = null;
            if (url == null || !Clips.TryGetValue(url, out clip))
            {
                Warn("[AudioModule] sound not loaded: ", url);
            }
            Playing.RemoveAll(i => !i.IsPlaying);
            SoundInstance instance = new SoundInstance(clip, channel);
            instance.UpdateClock();
            Playing.Add(instance);
            return instance;
        }

        /// <summary>Stops every sound on <paramref name="channel"/>.</summary>
        public static void StopSoundChannel(AudioChannel channel)
        {
            foreach (SoundInstance instance in Playing.ToArray())
            {
                if (instance.Channel == channel)
                {
                    instance.Stop();
                    Playing.Remove(instance);
                }
            }
        }

        /// <summary>Pauses (true) or resumes (false) every sound on <paramref name="channel"/>.</summary>
        public static void PauseSoundChannel(AudioChannel channel, bool pause)
        {
            if (pause)
            {
                PausedChannels.Add(channel);
            }
            else
            {
                PausedChannels.Remove(channel);
            }
            UpdateClocks();
        }

        /// <summary>Pauses (true) or resumes (false) all sound.</summary>
        public static void PauseMixer(bool pause)
        {
            _mixerPaused = pause;
            UpdateClocks();
        }

        /// <summary>Sets the volume (0 to 1) of <paramref name="channel"/>.</summary>
        public static void ChangeVolume(float volume, AudioChannel channel)
        {
            Volumes[channel] = Mathf.Clamp01(volume);
        }

        /// <summary>Sets the volume (0 to 1) of each of <paramref name="channels"/>.</summary>
        public static void ChangeVolume(float volume, AudioChannel[] channels)
        {
            foreach (AudioChannel channel in channels)
            {
                ChangeVolume(volume, channel);
            }
        }

        /// <summary>The volume (0 to 1) of <paramref name="channel"/>.</summary>
        public static float GetVolume(AudioChannel channel)
        {
            float volume;
            return Volumes.TryGetValue(channel, out volume) ? volume : 1f;
        }

        /// <summary>Stops all sound and resumes every channel (after the audio output changed).</summary>
        public static void ReSetFmodAudio()
        {
            foreach (SoundInstance instance in Playing)
            {
                instance.Stop();
            }
            Playing.Clear();
            PausedChannels.Clear();
            _mixerPaused = false;
        }

        /// <summary>
        /// Puts a spectrum analyser (FFT) on <paramref name="channel"/>, for level meters while a
        /// test sound plays; it stays until <see cref="RemoveFFTDspFromChannel"/>.
        /// </summary>
        public static void AddFFTDspToChannel(AudioChannel channel)
        {
            AnalysedChannels.Add(channel);
        }

        /// <summary>Takes the spectrum analyser off <paramref name="channel"/> (nothing if it has none).</summary>
        public static void RemoveFFTDspFromChannel(AudioChannel channel)
        {
            AnalysedChannels.Remove(channel);
        }

        /// <summary>The names of the sound output devices (none here).</summary>
        public static List<string> GetDriversName()
        {
            return new List<string>();
        }

        /// <summary>Warns about a sound once (a missing sound is not reported again each time it is played).</summary>
        private static void Warn(string text, string url)
        {
            if (Missing.Add(url ?? string.Empty))
            {
                Debug.LogWarning(text + url);
            }
        }

        private static void UpdateClocks()
        {
            foreach (SoundInstance instance in Playing)
            {
                instance.UpdateClock();
            }
        }

        private static async FSTask<byte[]> ReadBytesAsync(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                UnityWebRequest request = UnityWebRequest.Get(url);
                request.SendWebRequest();
                while (!request.isDone)
                {
                    await FSTask.NextFrame();
                }
                return request.result == UnityWebRequest.Result.Success ? request.downloadHandler.data : null;
            }
            string path = url.StartsWith(ResourceModule.FileProtocol, StringComparison.Ordinal) ? url.Substring(ResourceModule.FileProtocol.Length) : null;
            if (path == null)
            {
                ResourceModule.GetResourceFullPath(url, false, out path);
            }
            return path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
