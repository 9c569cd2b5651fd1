// Stand-in for Best HTTP's request settings (the library is not here): download, timeout, retry and
// upload settings of an HTTPRequest.
using System;
using System.Collections.Generic;
using System.IO;
using Best.HTTP.Response;

namespace Best.HTTP
{
    /// <summary>Makes the stream a response body is written to.</summary>
    public delegate DownloadContentStream DownloadStreamFactory(HTTPRequest request, HTTPResponse response, IDownloadContentBufferAvailable bufferAvailableHandler);

    /// <summary>How a response body is received.</summary>
    public class DownloadSettings
    {
        /// <summary>How many bytes may wait unread in the body stream.</summary>
        public long ContentStreamMaxBuffered = 1024 * 1024;

        /// <summary>Whether the cache is skipped (there is no cache here).</summary>
        public bool DisableCache;

        /// <summary>Makes the body stream; a plain DownloadContentStream when null.</summary>
        public DownloadStreamFactory DownloadStreamFactory;

        /// <summary>Called when the headers arrive.</summary>
        public Action<HTTPRequest, HTTPResponse, Dictionary<string, List<string>>> OnHeadersReceived;

        /// <summary>Called when the body starts to arrive.</summary>
        public Action<HTTPRequest, HTTPResponse, DownloadContentStream> OnDownloadStarted;

        /// <summary>Called as body bytes arrive: (request, downloaded, length or -1).</summary>
        public Action<HTTPRequest, long, long> OnDownloadProgress;
    }

    /// <summary>Time limits of a request.</summary>
    public class TimeoutSettings
    {
        public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout = TimeSpan.FromSeconds(60);
    }

    /// <summary>How often a failed request is tried again.</summary>
    public class RetrySettings
    {
        public int MaxRetries = 1;
    }

    /// <summary>What a request sends.</summary>
    public class UploadSettings
    {
        /// <summary>The body to send, or null.</summary>
        public Stream UploadStream;
    }
}
