namespace Scripts.Hotfix
{
    /// <summary>
    /// Which back end the subject-dependent requests go to: when the running subject is Scratch,
    /// WebAPI hands them to the Scratch back end instead of the default one.
    /// </summary>
    public class HotSubjectReplaceConst
    {
        private static HotSubjectReplaceConst s_instance;

        /// <summary>The single instance.</summary>
        public static HotSubjectReplaceConst Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new HotSubjectReplaceConst();
                }
                return s_instance;
            }
        }

        /// <summary>Whether the running subject is Scratch (false until the subject is set).</summary>
        public bool IsScratchSubject { get; set; }
    }
}
