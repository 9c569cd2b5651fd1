namespace Scripts.Hotfix
{
    /// <summary>
    /// Where the parsing of a C++ run's error stopped: not parsed, a syntax error found by the
    /// browser's syntax check, or an error before compiling.
    /// </summary>
    public enum CPPParseStatus
    {
        None,
        HMSyntacticError,
        PreCompileError,
    }
}
