namespace Scripts.Hotfix
{
    /// <summary>Where a finished lesson goes. Values follow the natural order.</summary>
    public enum JumpTarget
    {
        BackScene,
        Home,
        NextLesson,
    }
}
