// Part of the stand-in for Unity's audio loading (the engine is not here): reads PCM WAV files
// (8/16/24/32-bit integer and 32-bit float) into an AudioClip.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>Decodes WAV bytes into an AudioClip.</summary>
    internal static class WavReader
    {
        /// <summary>The clip, or null if the bytes are not a PCM WAV file.</summary>
        public static AudioClip Read(byte[] bytes, string name)
        {
            if (bytes == null || bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return null;
            }
            int pos = 12;
            int format = 0;
            int channels = 0;
            int rate = 0;
            int bits = 0;
            while (pos + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(bytes, body);
                    channels = BitConverter.ToInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToInt16(bytes, body + 14);
                    if (format == 0xFFFE && size >= 26)
                    {
                        format = BitConverter.ToInt16(bytes, body + 24);
                    }
                }
                else if (id == "data")
                {
                    if (channels <= 0 || rate <= 0 || bits <= 0)
                    {
                        return null;
                    }
                    size = Math.Min(size, bytes.Length - body);
                    int bytesPerSample = bits / 8;
                    int count = size / bytesPerSample;
                    float[] samples = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        int o = body + i * bytesPerSample;
                        if (format == 3 && bits == 32)
                        {
                            samples[i] = BitConverter.ToSingle(bytes, o);
                        }
                        else if (format != 1)
                        {
                            return null;
                        }
                        else if (bits == 8)
                        {
                            samples[i] = (bytes[o] - 128) / 128f;
                        }
                        else if (bits == 16)
                        {
                            samples[i] = BitConverter.ToInt16(bytes, o) / 32768f;
                        }
                        else if (bits == 24)
                        {
                            int v = (bytes[o] | (bytes[o + 1] << 8) | (bytes[o + 2] << 16)) << 8 >> 8;
                            samples[i] = v / 8388608f;
                        }
                        else
                        {
                            samples[i] = BitConverter.ToInt32(bytes, o) / 2147483648f;
                        }
                    }
                    AudioClip clip = AudioClip.Create(name, count / channels, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return null;
        }
    }
}
