// Stand-in for Best HTTP's request settings (the library is not here): download, timeout, retry and
// upload settings of an HTTPRequest.
using System;
using System.Collections.Generic;
using System.IO;
using Best.HTTP.Response;

namespace Best.HTTP
{
    /// <summary>What a request sends.</summary>
    public class UploadSettings
    {
        /// <summary>The body to send, or null.</summary>
        public Stream UploadStream;
    }
}
