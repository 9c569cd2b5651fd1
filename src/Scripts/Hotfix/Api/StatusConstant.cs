namespace Scripts.Hotfix.Api
{
    /// <summary>Field names and status values of the API's answers.</summary>
    public static class StatusConstant
    {
        /// <summary>The status of an answer whose status the server did not know.</summary>
        public const string Unknown = "UNKNOWN";

        public const string Code = "code";
        public const string Result = "result";
        public const string CurrentTimestamp = "currentTimestamp";
    }
}
