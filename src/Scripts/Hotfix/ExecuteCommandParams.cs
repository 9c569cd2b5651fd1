namespace Scripts.Hotfix
{
    /// <summary>The parameters of a sub-control command: what to do and with what.</summary>
    public class ExecuteCommandParams
    {
        public string Action;
        public string Value;

        public ExecuteCommandParams(string action, string value)
        {
            Action = action;
            Value = value;
        }
    }
}
