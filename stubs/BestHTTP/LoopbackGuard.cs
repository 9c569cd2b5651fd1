// Stand-in helper of Best HTTP (the library is not here): this build talks to no host but this
// machine, so every request and socket address must be a loopback one (127.0.0.1, localhost, ::1).
using System;
using System.Net;

namespace Best.HTTP
{
    /// <summary>Refuses addresses off this machine.</summary>
    internal static class LoopbackGuard
    {
        internal static void Check(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            IPAddress ip;
            bool loopback = uri.IsLoopback
                || string.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip));
            if (!loopback)
            {
                throw new InvalidOperationException("not connected: only loopback hosts are reachable in this build (" + uri.Host + ")");
            }
        }
    }
}
