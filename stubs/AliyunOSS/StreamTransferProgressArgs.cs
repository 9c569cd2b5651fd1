// Stand-in for the Aliyun OSS SDK's Aliyun.OSS.StreamTransferProgressArgs (the SDK is not here):
// how much of an upload has gone.
using System;

namespace Aliyun.OSS
{
    /// <summary>Upload progress.</summary>
    public class StreamTransferProgressArgs : EventArgs
    {
        public StreamTransferProgressArgs(long incrementTransferred, long transferredBytes, long totalBytes)
        {
            IncrementTransferred = incrementTransferred;
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long IncrementTransferred { get; private set; }

        public long TransferredBytes { get; private set; }

        public long TotalBytes { get; private set; }
    }
}
