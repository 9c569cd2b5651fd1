namespace Scripts.Hotfix
{
    /// <summary>Why an IDE was left before its question ended (kept as text in errorExitMessage).</summary>
    public enum ErrorExitMsg
    {
        None,
        NotComplete,
    }
}
