namespace Scripts.Hotfix
{
    /// <summary>How a yes/no setting is stored as a number (e.g. in PlayerPrefs).</summary>
    public enum BoolValue
    {
        False = 0,
        True = 1,
    }
}
