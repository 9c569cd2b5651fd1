using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>The server's clock (this machine's UTC clock until a sync says otherwise).</summary>
    public static class Server
    {
        /// <summary>The server time minus this machine's.</summary>
        public static TimeSpan Offset;

        public static FSTask<DateTime> Now => FSTask.FromResult(DateTime.UtcNow + Offset);
    }
}
