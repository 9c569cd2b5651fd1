// Stand-in for the Aliyun OSS SDK's Aliyun.OSS.Common.ClientConfiguration (the SDK is not here):
// client settings.
namespace Aliyun.OSS.Common
{
    /// <summary>Settings of an OSS client.</summary>
    public class ClientConfiguration
    {
        /// <summary>Connection timeout in milliseconds (-1: default).</summary>
        public int ConnectionTimeout { get; set; } = -1;

        /// <summary>Clock offset applied to request signatures.</summary>
        public long CustomEpochTicks { get; private set; }

        public void SetCustomEpochTicks(long epochTicks)
        {
            CustomEpochTicks = epochTicks;
        }
    }
}
