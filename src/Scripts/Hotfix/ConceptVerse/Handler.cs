namespace Scripts.Hotfix.ConceptVerse
{
    /// <summary>
    /// The handling of one batch of other units' requests (the answers themselves go to each
    /// action's handler).
    /// </summary>
    public class Handler
    {
    }
}
