namespace Scripts.Hotfix
{
    /// <summary>A value from the page to be verified, with its extra text.</summary>
    public class VerifyValueImpl : PageRequest
    {
        public const string EVENT = "EVT_CODE_VERIFY_VALUE";

        public VerifyValueImpl(string value, string extra)
        {
            Value = value;
            Extra = extra;
        }

        public string Value { get; }

        public string Extra { get; }

        public override string EventName
        {
            get { return EVENT; }
        }
    }
}
