namespace Scripts.Hotfix
{
    /// <summary>
    /// The outcome of a batch: Result is 0 when every action was answered with code 0, else the
    /// code of the first that was not; Response holds every answer.
    /// </summary>
    public class BatchActionResponse
    {
        public int Result;
        public BatchActionResultList Response = new BatchActionResultList();
    }
}
