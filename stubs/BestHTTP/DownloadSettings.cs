// Stand-in for Best HTTP's request settings (the library is not here): download, timeout, retry and
// upload settings of an HTTPRequest.
using System;
using System.Collections.Generic;
using System.IO;
using Best.HTTP.Response;

namespace Best.HTTP
{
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
}
