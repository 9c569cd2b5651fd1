namespace Scripts.Hotfix
{
    /// <summary>How a judged run of the student's code ended. Numbers follow the members' order.</summary>
    public enum ResultType
    {
        TypeRight = 0,
        TypeError = 1,
    }
}
