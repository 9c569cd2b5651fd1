namespace Scripts.Hotfix
{
    /// <summary>How a course is browsed. Values follow the natural order.</summary>
    public enum BrowseMode
    {
        None,
        Browse,
    }
}
