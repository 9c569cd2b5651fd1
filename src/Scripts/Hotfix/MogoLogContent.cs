namespace Scripts.Hotfix
{
    /// <summary>The learner actions the run log records.</summary>
    public enum MogoLogContent
    {
        ActionRun,
    }
}
