namespace Scripts.Application
{
    /// <summary>
    /// Chooses how uploads to the object storage are signed: through the new signing service only,
    /// or with the old SDK kept as the way back. AppProxy sets the mode from the A/B test results.
    /// </summary>
    public class OssSignManager
    {
        /// <summary>The signing modes.</summary>
        public enum OssSdkMode
        {
            /// <summary>Sign with the new service and fall back to the old SDK when it fails.</summary>
            Recovery,

            /// <summary>Sign with the new service only.</summary>
            OnlyNew,
        }

        private static OssSignManager s_inst;

        /// <summary>The single instance.</summary>
        public static OssSignManager Inst
        {
            get
            {
                if (s_inst == null)
                {
                    s_inst = new OssSignManager();
                }
                return s_inst;
            }
        }

        /// <summary>The mode in force (Recovery until one is set).</summary>
        public OssSdkMode OssMode { get; private set; } = OssSdkMode.Recovery;

        public void SetMode(OssSdkMode mode)
        {
            OssMode = mode;
        }
    }
}
