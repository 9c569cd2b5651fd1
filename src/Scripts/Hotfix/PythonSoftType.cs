namespace Scripts.Hotfix
{
    /// <summary>
    /// The kind of code a text IDE edits, as sent to the servers (as its number). Only the kind
    /// the callers name is known; its number is the enum's natural order.
    /// </summary>
    public enum PythonSoftType
    {
        Cpp_New,
    }
}
