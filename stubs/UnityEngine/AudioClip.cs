// Stand-in for Unity's UnityEngine.AudioClip (the engine is not here): sound samples held in memory
// (interleaved floats), with length, channels and frequency; there is no sound device.
using System;

namespace UnityEngine
{
    /// <summary>A piece of sound: samples in memory.</summary>
    public sealed class AudioClip : Object
    {
        private float[] data;

        private AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        /// <summary>Makes a silent clip of the given size; a reader callback fills it at once.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
            PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0)
            {
                throw new ArgumentException("AudioClip.Create: invalid length, channels or frequency");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.data = new float[lengthSamples * channels];
            if (pcmsetpositioncallback != null)
            {
                pcmsetpositioncallback(0);
            }
            if (pcmreadercallback != null)
            {
                pcmreadercallback(clip.data);
            }
            return clip;
        }

        /// <summary>Copies samples (interleaved) from the given sample offset, wrapping around.</summary>
        public bool GetData(float[] target, int offsetSamples)
        {
            if (data.Length == 0)
            {
                return false;
            }
            int start = offsetSamples * channels;
            for (int i = 0; i < target.Length; i++)
            {
                target[i] = data[(start + i) % data.Length];
            }
            return true;
        }

        /// <summary>Writes samples (interleaved) at the given sample offset, wrapping around.</summary>
        public bool SetData(float[] source, int offsetSamples)
        {
            if (data.Length == 0)
            {
                return false;
            }
            int start = offsetSamples * channels;
            for (int i = 0; i < source.Length; i++)
            {
                data[(start + i) % data.Length] = source[i];
            }
            return true;
        }

        public bool LoadAudioData()
        {
            return true;
        }
    }
}
