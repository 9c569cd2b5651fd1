using System;
using Dravilix.Morton3D.Player;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    public partial class CourseProxy
    {
        /// <summary>
        /// Finishes the current question as <see cref="FinishQuestion(bool)"/> does, logging the
        /// result it ends with (right flag, run count) and the finish and commit kinds the IDE
        /// names. Completes at once.
        /// </summary>
        public FSTask FinishQuestion(bool isAbort, int isRight, int runTimes,
            EventBuilder.EventType finishEventType, EventBuilder.EventType commitEventType)
        {
            if (CurQuestion != null)
            {
                UnityEngine.Debug.LogFormat("[CourseProxy] finish question {0}: right {1}, runs {2}, finish {3}, commit {4}",
                    CurQuestion.id, isRight, runTimes, finishEventType, commitEventType);
            }
            FinishQuestion(isAbort);
            return FSTask.CompletedTask;
        }
    }
}
