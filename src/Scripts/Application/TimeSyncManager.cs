using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Application
{
    /// <summary>
    /// The server's clock as the app knows it: the offset of the last server timestamp (ms since
    /// the Unix epoch) from this machine's clock. Until a timestamp came, it is this machine's clock.
    /// </summary>
    public static class TimeSyncManager
    {
        private static long offsetMs;

        /// <summary>Whether a server timestamp has been taken.</summary>
        public static bool IsSynced { get; private set; }

        /// <summary>
        /// Takes the server's timestamp in ms (as its text); text that is no number leaves the
        /// clock as it was.
        /// </summary>
        public static void SyncServerTime(string serverTimestampMs)
        {
            long timestamp;
            if (long.TryParse(serverTimestampMs, out timestamp))
            {
                offsetMs = timestamp - TimeSource.UnixTimeMilliseconds();
                IsSynced = true;
            }
        }

        /// <summary>The server's current time in ms since the Unix epoch.</summary>
        public static FSTask<long> GetCurrentTimeAsync()
        {
            return FSTask.FromResult(TimeSource.UnixTimeMilliseconds() + offsetMs);
        }
    }
}
