using System;

namespace VeryFS.Framework.App
{
    /// <summary>A request that got no usable answer because the network failed (no reply at all).</summary>
    public class NetworkException : Exception
    {
        public NetworkException()
            : base("network error")
        {
        }

        public NetworkException(string message)
            : base(message)
        {
        }
    }
}
