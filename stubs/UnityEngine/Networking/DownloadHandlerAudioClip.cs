// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerAudioClip (the engine is not here):
// keeps the body and reads it into an AudioClip (PCM WAV files are decoded for real; other formats
// give a null clip).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Downloads sound into an AudioClip.</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly AudioType type;
        private readonly string url;
        private AudioClip clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            this.url = url;
            type = audioType;
        }

        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri.ToString(), audioType)
        {
        }

        public bool streamAudio { get; set; }

        public bool compressed { get; set; }

        public AudioClip audioClip
        {
            get
            {
                if (clip == null && isDone)
                {
                    clip = WavReader.Read(buffer.ToArray(), Path.GetFileNameWithoutExtension(url ?? string.Empty));
                }
                return clip;
            }
        }

        protected override byte[] GetData()
        {
            return buffer.ToArray();
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            DownloadHandlerAudioClip handler = www.downloadHandler as DownloadHandlerAudioClip;
            return handler != null ? handler.audioClip : null;
        }
    }
}
