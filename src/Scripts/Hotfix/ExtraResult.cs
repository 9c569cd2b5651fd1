namespace Scripts.Hotfix
{
    /// <summary>The extra result of a submission: its current info and the snapshot of it.</summary>
    public class ExtraResult
    {
        public string current_info = string.Empty;
        public string current_snapshot = string.Empty;
    }
}
