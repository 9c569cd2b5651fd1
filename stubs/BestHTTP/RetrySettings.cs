// Stand-in for Best HTTP's request settings (the library is not here): download, timeout, retry and
// upload settings of an HTTPRequest.
using System;
using System.Collections.Generic;
using System.IO;
using Best.HTTP.Response;

namespace Best.HTTP
{
    /// <summary>How often a failed request is tried again.</summary>
    public class RetrySettings
    {
        public int MaxRetries = 1;
    }
}
