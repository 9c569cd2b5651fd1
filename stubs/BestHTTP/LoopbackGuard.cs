// Stand-in helper of the network libraries (Best HTTP, the HTTP client, the engine's web requests;
// none of them is here): this build talks to no host but this machine. A request or socket for a
// host off this machine goes to the server stand-in that HOTFIX_SERVER names
// (http://127.0.0.1:<port>, stubs/Server), path and query kept and the original host in the
// X-Original-Host header; with HOTFIX_SERVER unset it is refused before any lookup.
using System;
using System.Net;

namespace Best.HTTP
{
    /// <summary>Sends addresses off this machine to the server stand-in, or refuses them.</summary>
    internal static class LoopbackGuard
    {
        /// <summary>The header that carries the host a routed request was meant for.</summary>
        internal const string OriginalHostHeader = "X-Original-Host";

        /// <summary>
        /// The address to connect to for <paramref name="uri"/>: itself on this machine, else the
        /// server stand-in's; <paramref name="setHeader"/> gets the original host of a routed one.
        /// </summary>
        internal static Uri Route(Uri uri, Action<string, string> setHeader)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            IPAddress ip;
            bool loopback = uri.IsLoopback
                || string.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip));
            if (loopback)
            {
                return uri;
            }
            string server = Environment.GetEnvironmentVariable("HOTFIX_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException("not connected: only loopback hosts are reachable in this build (" + uri.Host + ")");
            }
            UriBuilder routed = new UriBuilder(new Uri(server.TrimEnd('/') + uri.PathAndQuery));
            if (uri.Scheme == "ws" || uri.Scheme == "wss")
            {
                routed.Scheme = "ws";
            }
            setHeader(OriginalHostHeader, uri.Host);
            return routed.Uri;
        }
    }
}
