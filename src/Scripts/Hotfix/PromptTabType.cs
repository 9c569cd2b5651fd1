namespace Scripts.Hotfix
{
    /// <summary>
    /// The tabs of the prompt-tips web page; the number is what "SetActiveTab" sends to the page
    /// (tab index 0 is the stem, any other the development tab).
    /// </summary>
    public enum PromptTabType
    {
        stem = 0,
        development = 1,
    }
}
