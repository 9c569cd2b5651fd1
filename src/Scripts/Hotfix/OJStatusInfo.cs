namespace Scripts.Hotfix
{
    /// <summary>
    /// Status codes and descriptions of the online judge's results (3 accepted, 4 wrong answer,
    /// 6 compilation error).
    /// </summary>
    public static class OJStatusInfo
    {
        public const int AcStatusCode = 3;
        public const string AcStatusDescription = "Accepted";
        public const string WaStatusDescription = "Wrong Answer";

        public const int CeStatusCode = 6;
        public const string CeStatusDescription = "Compilation Error";
    }
}
