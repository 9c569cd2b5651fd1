namespace Scripts.Hotfix
{
    /// <summary>A judged run as the judge side reports it.</summary>
    public class OJParserResult
    {
        public OJRunConfig ojRunConfig;
        public OJRequestErrorStatus requestErrorStatus;
        public OJJudgeResult parsedResult;
    }
}
