namespace Scripts.Hotfix
{
    /// <summary>
    /// The IM chat's paging state: the times of the newest and the oldest message shown, from
    /// which the next page of history is asked for.
    /// </summary>
    public class IMData
    {
        /// <summary>The time (ms) of the newest message shown; 0 when none is.</summary>
        public long MaxTime { get; private set; }

        /// <summary>The time (ms) of the oldest message shown; long.MaxValue when none is.</summary>
        public long MinTime { get; private set; } = long.MaxValue;

        /// <summary>Starts a session's chat with nothing shown.</summary>
        public void Init()
        {
            ResetMaxAndMinTime();
        }

        /// <summary>Forgets the shown range, so the history is read again from the newest message.</summary>
        public void ResetMaxAndMinTime()
        {
            MaxTime = 0;
            MinTime = long.MaxValue;
        }
    }
}
