using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A request of the course player that has been started; callers wait for it to finish.
    /// </summary>
    public class MortonRequest
    {
        private readonly FSTask _task;

        public MortonRequest(FSTask task)
        {
            _task = task;
        }

        /// <summary>Waits until the request has finished.</summary>
        public async FSTask WaitCompletedAsync()
        {
            await _task;
        }
    }
}
