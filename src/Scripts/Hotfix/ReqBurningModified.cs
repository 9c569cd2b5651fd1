namespace Scripts.Hotfix
{
    /// <summary>A request to write (burn) a changed file onto a board.</summary>
    public class ReqBurningModified
    {
        /// <summary>The file on the board.</summary>
        public string filePath;

        /// <summary>The file's new content.</summary>
        public byte[] data1;
    }
}
