namespace Scripts.Hotfix
{
    /// <summary>
    /// Kinds of user-behaviour records sent with <see cref="ApplicationCommandName.BEHAVIOR_COLLECT"/>.
    /// </summary>
    public enum BehaviorCollect
    {
        QuestionDataRefreshSuccess,
    }
}
