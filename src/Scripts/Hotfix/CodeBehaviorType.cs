namespace Scripts.Hotfix
{
    /// <summary>
    /// Who acted in the code IDE, as code_behavior_type: the student's own writing is the
    /// default. The server's numbers are not known here: the members keep their declaration order.
    /// </summary>
    public enum CodeBehaviorType
    {
        statement,
    }
}
