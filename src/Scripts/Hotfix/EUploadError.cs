using System;

namespace Scripts.Hotfix
{
    /// <summary>Why an upload to the object storage failed; flags, checked in priority order.</summary>
    [Flags]
    public enum EUploadError
    {
        None = 0,

        /// <summary>The storage token has expired and must be fetched again.</summary>
        TokenExpired = 1,

        /// <summary>There was no storage token yet.</summary>
        NoToken = 2,

        /// <summary>The upload itself failed (worth reporting and retrying later).</summary>
        ESC_FAILED = 4,
    }
}
