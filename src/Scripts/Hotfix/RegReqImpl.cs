namespace Scripts.Hotfix
{
    /// <summary>The page's report of a script file's state: its path and its code.</summary>
    public class RegReqImpl : PageRequest
    {
        public const string EVENT = "EVT_CODE_JS_FILE_STATUS";

        public RegReqImpl(string regPath, string regCode)
        {
            RegPath = regPath;
            RegCode = regCode;
        }

        public string RegPath { get; }

        public string RegCode { get; }

        public override string EventName
        {
            get { return EVENT; }
        }
    }
}
