namespace Scripts.Hotfix
{
    public partial class OfflineClassData
    {
        /// <summary>Total milliseconds spent waiting for code runs, and how many waits.</summary>
        public long RunWaitingMilliseconds { get; private set; }
        public int RunWaitingCount { get; private set; }

        /// <summary>Total milliseconds spent waiting for other requests, and how many waits.</summary>
        public long OtherWaitingMilliseconds { get; private set; }
        public int OtherWaitingCount { get; private set; }

        /// <summary>Adds one wait; <paramref name="isOther"/> false for a code run.</summary>
        public void RecordWaitingTime(bool isOther, long milliseconds)
        {
            if (isOther)
            {
                OtherWaitingMilliseconds += milliseconds;
                OtherWaitingCount++;
            }
            else
            {
                RunWaitingMilliseconds += milliseconds;
                RunWaitingCount++;
            }
        }
    }
}
