using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Leaves today's lesson for a target page of the app shell.</summary>
    public static class TodayLessonFlutterUtil
    {
        public const string EVENT_JUMP = "EVENT_TODAY_LESSON_JUMP";

        /// <summary>Asks the shell to jump; <paramref name="retry"/> is how many tries (-1: until it works).</summary>
        public static FSTask Jump(JumpTarget target, int index, int retry = 0, string tryCatch = null)
        {
            VeryFacade.Instance.SendNotification(EVENT_JUMP, new object[] { target, index, retry, tryCatch });
            return FSTask.CompletedTask;
        }
    }
}
