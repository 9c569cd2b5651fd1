namespace Scripts.Hotfix
{
    /// <summary>
    /// How a C++ lesson compiles: not set, or on the campus's local compile service ("Jutor"),
    /// which falls back to the cloud compile service when it fails or is forced off.
    /// </summary>
    public enum CcCompilationType
    {
        None,
        Jutor,
    }
}
