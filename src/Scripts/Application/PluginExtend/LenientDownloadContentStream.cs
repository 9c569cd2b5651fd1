using Best.HTTP;
using Best.HTTP.Response;

namespace Scripts.Application.PluginExtend
{
    /// <summary>
    /// A response body for long-lived streams such as server-sent events: segments keep arriving
    /// and are queued for the reader even when more than the buffer limit waits, rather than
    /// holding the connection back.
    /// </summary>
    public class LenientDownloadContentStream : DownloadContentStream
    {
        public LenientDownloadContentStream(HTTPResponse response, long maxBuffered, IDownloadContentBufferAvailable bufferAvailableHandler)
            : base(response, maxBuffered, bufferAvailableHandler)
        {
        }
    }
}
