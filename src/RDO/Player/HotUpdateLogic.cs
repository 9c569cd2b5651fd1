namespace RDO.Player
{
    /// <summary>The hot-update logic's shared services.</summary>
    public class HotUpdateLogic
    {
        private static HotUpdateLogic _instance;

        /// <summary>The one instance.</summary>
        public static HotUpdateLogic Instance
        {
            get { return _instance ?? (_instance = new HotUpdateLogic()); }
        }

        /// <summary>Runs tasks side by side with the frame.</summary>
        public ParallelTaskExecutor ParallelTaskExecutor { get; } = new ParallelTaskExecutor();
    }
}
