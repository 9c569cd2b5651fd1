using System;
using System.IO;
using System.Text;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Plays short sounds by URL (loading each the first time); turns samples into PCM or WAV bytes.</summary>
    public static class AudioUtil
    {
        /// <summary>The names of the microphones present, in name order.</summary>
        public static string[] GetSortedMicrophoneDevices()
        {
            string[] devices = UnityEngine.Microphone.devices ?? new string[0];
            string[] sorted = (string[])devices.Clone();
            Array.Sort(sorted, StringComparer.Ordinal);
            return sorted;
        }

        /// <summary>
        /// The first <paramref name="sampleLength"/> frames of interleaved float samples
        /// (-1 to 1) as 16-bit little-endian PCM, with a WAV header when
        /// <paramref name="withWavHeader"/>.
        /// </summary>
        public static byte[] GetPCMData(float[] samples, int frequency, int sampleLength, int channels, bool withWavHeader)
        {
            channels = Math.Max(1, channels);
            int count = samples == null ? 0 : Math.Min(samples.Length, Math.Max(0, sampleLength) * channels);
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                int dataSize = count * 2;
                if (withWavHeader)
                {
                    writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                    writer.Write(36 + dataSize);
                    writer.Write(Encoding.ASCII.GetBytes("WAVE"));
                    writer.Write(Encoding.ASCII.GetBytes("fmt "));
                    writer.Write(16);
                    writer.Write((short)1);
                    writer.Write((short)channels);
                    writer.Write(frequency);
                    writer.Write(frequency * channels * 2);
                    writer.Write((short)(channels * 2));
                    writer.Write((short)16);
                    writer.Write(Encoding.ASCII.GetBytes("data"));
                    writer.Write(dataSize);
                }
                for (int i = 0; i < count; i++)
                {
                    float sample = Math.Max(-1f, Math.Min(1f, samples[i]));
                    writer.Write((short)Math.Round(sample * short.MaxValue));
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>The whole of <paramref name="clip"/> as a 16-bit WAV file (empty for no clip).</summary>
        public static byte[] GetSoundData(UnityEngine.AudioClip clip)
        {
            if (clip == null)
            {
                return Array.Empty<byte>();
            }
            float[] samples = new float[clip.samples * Math.Max(1, clip.channels)];
            clip.GetData(samples, 0);
            return GetPCMData(samples, clip.frequency, clip.samples, clip.channels, true);
        }

        /// <summary>
        /// <paramref name="pcm"/> (little-endian samples of <paramref name="bitsPerSample"/> bits,
        /// interleaved over <paramref name="channels"/>) with a WAV header in front.
        /// </summary>
        public static byte[] AddWavHeader(byte[] pcm, int frequency, int channels, int bitsPerSample)
        {
            pcm = pcm ?? new byte[0];
            channels = Math.Max(1, channels);
            int blockAlign = channels * bitsPerSample / 8;
            using (MemoryStream stream = new MemoryStream(44 + pcm.Length))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + pcm.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));
                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(frequency);
                writer.Write(frequency * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)bitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(pcm.Length);
                writer.Write(pcm);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Plays <paramref name="url"/> on the effect channel once it is loaded; the task gives the
        /// playing sound (null when there is none to play).
        /// </summary>
        public static async FSTask<ISoundInstance> PlaySound(string url, AudioChannel channel = AudioChannel.Effect)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            if (!AudioModule.IsSoundExists(url))
            {
                await AudioModule.LoadSound(url);
            }
            if (AudioModule.IsSoundExists(url))
            {
                return AudioModule.PlaySound(url, channel);
            }
            return null;
        }
    }
}
