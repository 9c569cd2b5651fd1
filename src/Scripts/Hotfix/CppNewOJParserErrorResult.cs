namespace Scripts.Hotfix
{
    /// <summary>
    /// The parsed result of a C++ lesson's compile/judge output.
    /// </summary>
    public class CppNewOJParserErrorResult : OJParserErrorResult
    {
    }
}
