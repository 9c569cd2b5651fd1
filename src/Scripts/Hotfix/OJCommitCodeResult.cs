namespace Scripts.Hotfix
{
    /// <summary>A run's request read back: its settings and what it printed.</summary>
    public class OJCommitCodeResult
    {
        public OJRunConfig ojRunConfig;
        public string stdoutString = string.Empty;
    }
}
