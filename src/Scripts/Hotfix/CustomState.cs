namespace Scripts.Hotfix
{
    /// <summary>A state in the user's own (self-chosen) course.</summary>
    public class CustomState : ExpClassState
    {
    }
}
