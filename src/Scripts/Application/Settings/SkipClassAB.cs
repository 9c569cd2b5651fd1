namespace Scripts.Application.Settings
{
    /// <summary>The skip-class (out-of-class activity) A/B test: whether this user is in the experiment.</summary>
    public class SkipClassAB
    {
        private static SkipClassAB s_inst;

        /// <summary>The single instance.</summary>
        public static SkipClassAB Inst
        {
            get
            {
                if (s_inst == null)
                {
                    s_inst = new SkipClassAB();
                }
                return s_inst;
            }
        }

        /// <summary>Whether the user is in the out-of-class activity experiment (set from the A/B test results).</summary>
        public bool OutClassActivityExperimentHit { get; set; }

        /// <summary>Whether the skip-class experiment is on for this user.</summary>
        public static bool Enabled
        {
            get { return Inst.OutClassActivityExperimentHit; }
        }
    }
}
