namespace Scripts.Hotfix
{
    /// <summary>The language a run result was produced in.</summary>
    public enum CodeLanguage
    {
        Python3,
    }
}
