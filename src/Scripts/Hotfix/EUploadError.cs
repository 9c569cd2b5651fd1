using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Why an upload failed, as flags. An upload's result text is its URL, or "error_" followed
    /// by these flags as a number and, after a '_', the reason (see <see cref="UploadResultExtensions"/>).
    /// </summary>
    [Flags]
    public enum EUploadError
    {
        None = 0,
        /// <summary>The token ran out: fetch a new one.</summary>
        TokenExpired = 1,
        /// <summary>There was no token: start again from fetching one.</summary>
        NoToken = 2,
        /// <summary>The storage service failed: wait long before trying again.</summary>
        ESC_FAILED = 4,
    }
}
