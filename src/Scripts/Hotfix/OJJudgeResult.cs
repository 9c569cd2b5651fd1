namespace Scripts.Hotfix
{
    /// <summary>The outcome of judging a run: its cases and overall status.</summary>
    public class OJJudgeResult
    {
        public OJJudgeResultCase[] resultCases = new OJJudgeResultCase[0];
        public int ojStatus;
        public int status;
        public string statusDescription;
        public string errInfo;
    }
}
