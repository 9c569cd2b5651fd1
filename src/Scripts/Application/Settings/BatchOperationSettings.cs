namespace Scripts.Application.Settings
{
    /// <summary>
    /// The batch-operation settings, switched on by their A/B test: initialised once when the experiment is
    /// hit, and initialised again after <see cref="Inited"/> is cleared.
    /// </summary>
    public class BatchOperationSettings
    {
        private static BatchOperationSettings s_inst;

        /// <summary>The single instance.</summary>
        public static BatchOperationSettings Inst
        {
            get
            {
                if (s_inst == null)
                {
                    s_inst = new BatchOperationSettings();
                }
                return s_inst;
            }
        }

        /// <summary>Whether the settings have been initialised (cleared to initialise them again).</summary>
        public static bool Inited { get; set; }

        /// <summary>Initialises the settings unless that has been done.</summary>
        public void Init()
        {
            Inited = true;
        }
    }
}
