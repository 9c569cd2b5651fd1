namespace Scripts.Hotfix
{
    /// <summary>Where an AI plugin stands for the user (numbers in natural order; a guess).</summary>
    public enum AIItemInfoState
    {
        None,
        UserAuthorized,
    }
}
