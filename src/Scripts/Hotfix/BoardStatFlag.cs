namespace Scripts.Hotfix
{
    /// <summary>
    /// The status marker on a board icon (the page of its "stat" controller); None shows no marker.
    /// </summary>
    public enum BoardStatFlag
    {
        None = 0,
    }
}
