namespace Scripts.Hotfix
{
    /// <summary>
    /// The auto-tester of a question: it holds the result of its last test run (0: none yet),
    /// which the IDE reports with a snapshot.
    /// </summary>
    public class AutoTester
    {
        /// <summary>The last test result.</summary>
        public int Result { get; set; }

        public int GetAutoTestResult()
        {
            return Result;
        }
    }
}
