using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Waits in seconds.</summary>
    public static class TimerModule
    {
        public static FSTask DelaySecond(float seconds)
        {
            return FSTask.Delay((int)(seconds * 1000));
        }
    }
}
