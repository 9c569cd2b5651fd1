using System;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// Records the microphone into a looping clip and hands out what was recorded since the last
    /// read as 16-bit PCM. With no recording device, starting fails with
    /// <see cref="MicrophoneError.NoMicrophoneFound"/> and reads give nothing.
    /// </summary>
    public class StreamingMicrophoneRecorder
    {
        private const int ClipSeconds = 10;

        private static StreamingMicrophoneRecorder _instance;

        private string _device;
        private AudioClip _clip;
        private int _readPosition;

        /// <summary>The one recorder.</summary>
        public static StreamingMicrophoneRecorder Instance
        {
            get { return _instance ?? (_instance = new StreamingMicrophoneRecorder()); }
        }

        /// <summary>Whether the microphone is recording.</summary>
        public bool IsRecording
        {
            get { return _clip != null && Microphone.IsRecording(_device); }
        }

        /// <summary>The sample rate being recorded at.</summary>
        public int SampleRate { get; private set; }

        /// <summary>
        /// Starts recording <paramref name="deviceName"/> (null: the first device) at
        /// <paramref name="sampleRate"/>; <paramref name="callback"/> gets the outcome.
        /// </summary>
        public void StartRecording(string deviceName, int sampleRate, Action<MicrophoneError, string> callback = null)
        {
            string[] devices = Microphone.devices;
            if (devices.Length == 0)
            {
                callback?.Invoke(MicrophoneError.NoMicrophoneFound, "no microphone device");
                return;
            }
            if (deviceName != null && Array.IndexOf(devices, deviceName) < 0)
            {
                callback?.Invoke(MicrophoneError.DeviceNotFound, "no microphone named " + deviceName);
                return;
            }
            StopRecording();
            _device = deviceName ?? devices[0];
            SampleRate = sampleRate;
            _clip = Microphone.Start(_device, true, ClipSeconds, sampleRate);
            _readPosition = 0;
            if (_clip == null)
            {
                callback?.Invoke(MicrophoneError.StartFailed, "the microphone did not start");
                return;
            }
            callback?.Invoke(MicrophoneError.NoError, "started");
        }

        /// <summary>
        /// What was recorded since the last read (or discard) as 16-bit PCM; empty if nothing.
        /// With <paramref name="mono"/> the channels are mixed down to one.
        /// </summary>
        public byte[] GetNewAudioDataAsPcmBytes(bool mono = false)
        {
            if (_clip == null)
            {
                return new byte[0];
            }
            int position = Microphone.GetPosition(_device);
            int total = _clip.samples;
            int count = position >= _readPosition ? position - _readPosition : total - _readPosition + position;
            if (count <= 0)
            {
                return new byte[0];
            }
            float[] samples = new float[count * _clip.channels];
            _clip.GetData(samples, _readPosition);
            _readPosition = position;
            int channels = _clip.channels;
            if (mono && channels > 1)
            {
                float[] mixed = new float[count];
                for (int i = 0; i < count; i++)
                {
                    float sum = 0f;
                    for (int c = 0; c < channels; c++)
                    {
                        sum += samples[i * channels + c];
                    }
                    mixed[i] = sum / channels;
                }
                samples = mixed;
                channels = 1;
            }
            return AudioUtil.GetPCMData(samples, SampleRate, count, channels, false);
        }

        /// <summary>Drops what was recorded so far; the next read starts from now.</summary>
        public void DiscardRecentData()
        {
            if (_clip != null)
            {
                _readPosition = Microphone.GetPosition(_device);
            }
        }

        /// <summary>Stops recording.</summary>
        public void StopRecording()
        {
            if (_clip == null)
            {
                return;
            }
            Microphone.End(_device);
            _clip = null;
            _readPosition = 0;
        }
    }
}
