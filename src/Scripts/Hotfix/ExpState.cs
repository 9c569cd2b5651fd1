namespace Scripts.Hotfix
{
    /// <summary>A state in an experience class.</summary>
    public class ExpState : ExpClassState
    {
    }
}
