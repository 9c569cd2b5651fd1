namespace Scripts.Hotfix
{
    /// <summary>One test case of a judged run.</summary>
    public class OJJudgeResultCase
    {
        /// <summary>0 when the case passed.</summary>
        public int result;
        public int ojStatus;
        public string statusDescription;
        public string userout;
        public int timeused;
        public int memoryused;
    }
}
