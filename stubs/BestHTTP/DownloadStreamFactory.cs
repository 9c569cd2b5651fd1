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
}
