using System;
using System.IO;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// A download handler that appends the received body to a file, so that a broken download
    /// can be resumed: <see cref="CurrLength"/> starts at the length already on disk, which the
    /// callers send as the "range" header's first byte.
    /// </summary>
    public class DownloadHandler : UnityEngine.Networking.DownloadHandler
    {
        private readonly string savePath;
        private readonly Action<float> onProgress;
        private readonly Action onComplete;
        private readonly Action<string> onError;
        private FileStream stream;
        private long contentLength;

        /// <summary>
        /// Opens (or creates) <paramref name="savePath"/> for appending.
        /// </summary>
        /// <param name="savePath">The file the body is appended to.</param>
        /// <param name="onProgress">Called with the share (0..1) of the expected length on disk.</param>
        /// <param name="onComplete">Called once the whole body has arrived.</param>
        /// <param name="onError">Called with the message when the file cannot be written.</param>
        public DownloadHandler(string savePath, Action<float> onProgress = null, Action onComplete = null,
            Action<string> onError = null)
        {
            this.savePath = savePath;
            this.onProgress = onProgress;
            this.onComplete = onComplete;
            this.onError = onError;
            string dir = Path.GetDirectoryName(savePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            stream = new FileStream(savePath, FileMode.Append, System.IO.FileAccess.Write);
            CurrLength = stream.Length;
        }

        /// <summary>How many bytes of the file are on disk now.</summary>
        public long CurrLength { get; private set; }

        protected override void ReceiveContentLengthHeader(ulong length)
        {
            contentLength = CurrLength + (long)length;
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (stream == null || data == null || dataLength <= 0)
            {
                return stream != null;
            }
            try
            {
                stream.Write(data, 0, dataLength);
                CurrLength += dataLength;
            }
            catch (IOException e)
            {
                onError?.Invoke(e.Message);
                return false;
            }
            if (onProgress != null && contentLength > 0)
            {
                onProgress((float)CurrLength / contentLength);
            }
            return true;
        }

        protected override float GetProgress()
        {
            return contentLength > 0 ? (float)CurrLength / contentLength : base.GetProgress();
        }

        protected override void CompleteContent()
        {
            Close();
            onComplete?.Invoke();
        }

        /// <summary>Flushes and closes the file; the bytes written so far stay on disk.</summary>
        public void Close()
        {
            if (stream != null)
            {
                stream.Flush();
                stream.Dispose();
                stream = null;
            }
        }

        public override void Dispose()
        {
            Close();
            base.Dispose();
        }
    }
}
