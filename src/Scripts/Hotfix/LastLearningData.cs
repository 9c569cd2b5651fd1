namespace Scripts.Hotfix
{
    /// <summary>The last learning state of a lesson: the program and how many blocks it had.</summary>
    public class LastLearningData
    {
        public string LastProgram;
        public int BlockCount;
    }
}
