namespace Scripts.Hotfix
{
    /// <summary>
    /// Kinds of code-service call events. Only the one the callers name is here; its number is
    /// the enum's natural first value, as the server's value is not known.
    /// </summary>
    public enum CodeCallEventDef
    {
        GrpcCallSdFeedback = 0,
    }
}
