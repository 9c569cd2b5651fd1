namespace VeryFS.Utilities.Async
{
    /// <summary>
    /// Waits on the frame loop.
    /// </summary>
    public static class FSSchedulers
    {
        /// <summary>Waits that complete on the main thread.</summary>
        public sealed class AwaitableScheduler
        {
            /// <summary>Completes after <paramref name="seconds"/> seconds of frames.</summary>
            public FSTask DelayFrame(float seconds)
            {
                return FSTask.Delay((int)(seconds * 1000f));
            }
        }

        /// <summary>The main-thread waits.</summary>
        public static AwaitableScheduler Awaitable { get; } = new AwaitableScheduler();
    }
}
