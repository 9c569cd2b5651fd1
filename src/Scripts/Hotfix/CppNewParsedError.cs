namespace Scripts.Hotfix
{
    /// <summary>
    /// One parsed error of a C++ lesson's compile/judge output.
    /// </summary>
    public class CppNewParsedError : ParsedError
    {
    }
}
