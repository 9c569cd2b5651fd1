// Stand-in for Best HTTP's request settings (the library is not here): download, timeout, retry and
// upload settings of an HTTPRequest.
using System;
using System.Collections.Generic;
using System.IO;
using Best.HTTP.Response;

namespace Best.HTTP
{
    /// <summary>Time limits of a request.</summary>
    public class TimeoutSettings
    {
        public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout = TimeSpan.FromSeconds(60);
    }
}
