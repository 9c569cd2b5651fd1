namespace Scripts.Hotfix
{
    /// <summary>Tracks the progress of a code run: started before the code goes out, stopped when it ends.</summary>
    public class CodeRunHandler
    {
        public bool InProgress { get; private set; }

        public void StopProgress()
        {
            InProgress = false;
        }
    }
}
