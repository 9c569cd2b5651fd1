// Stand-in for Unity's UnityEngine.Networking.UploadHandler (the engine is not here): the body a
// UnityWebRequest sends.
using System;

namespace UnityEngine.Networking
{
    /// <summary>Base class of the bodies a web request sends.</summary>
    public class UploadHandler : IDisposable
    {
        public string contentType { get; set; }

        public byte[] data
        {
            get { return GetData(); }
        }

        public float progress { get; internal set; }

        internal virtual byte[] GetData()
        {
            return null;
        }

        public virtual void Dispose()
        {
        }
    }
}
