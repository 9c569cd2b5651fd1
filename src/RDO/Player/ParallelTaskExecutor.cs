using VeryFS.Utilities.Async;

namespace RDO.Player
{
    /// <summary>Runs tasks side by side; each caller waits for its own.</summary>
    public class ParallelTaskExecutor
    {
        /// <summary>Runs <paramref name="task"/> (already started) and completes when it does.</summary>
        public async FSTask RunAsync(FSTask task)
        {
            await task;
        }
    }
}
