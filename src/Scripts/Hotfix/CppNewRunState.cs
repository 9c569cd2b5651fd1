namespace Scripts.Hotfix
{
    /// <summary>Whether the C++ IDE's code is running and whether the run has finished.</summary>
    public class CppNewRunState
    {
        public bool isRunning;
        public bool isExcuteFinish;
    }
}
