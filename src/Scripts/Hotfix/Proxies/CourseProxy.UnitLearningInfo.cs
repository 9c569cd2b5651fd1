using System;
using Dravilix.Morton3D.Player;
using Scripts.Application;
using VeryFS.Framework.App;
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

        /// <summary>The application the current unit is opened under: the launch argument's, 0 when none.</summary>
        public static int DefaultCurrentUnitApplicationId
        {
            get
            {
                PrepareCourseArgument argument = AppModule.LaunchArgument as PrepareCourseArgument;
                return argument != null && argument.data != null ? argument.data.applicationId : 0;
            }
        }

        /// <summary>Named values of the learner's state in the running course (the app's).</summary>
        public PlayerState PlayerState
        {
            get { return (appProxy ?? AppProxy.Instance).PlayerState; }
        }

        /// <summary>
        /// The course summary (class, subject, template) of <paramref name="unitId"/> for
        /// <paramref name="userId"/>, in the launch's tenant; null when the server gives none.
        /// The course and application name the caller's quest and are not sent.
        /// </summary>
        public FSTask<CourseSummary> GetCourseSummary(int unitId, int courseId, int userId, int applicationId)
        {
            return (appProxy ?? AppProxy.Instance).GetCourseSummary(userId, unitId, LaunchTenantId());
        }

        /// <summary>
        /// The learning record of <paramref name="unitId"/> for the current user (its server
        /// variables and quest counters); null when the unit has no course summary.
        /// </summary>
        public async FSTask<UnitLearningInformation> GetUnitLearningInformation(int unitId, int courseId, int applicationId = 0)
        {
            AppProxy app = appProxy ?? AppProxy.Instance;
            long userId = app.UserId;
            CourseSummary summary = await app.GetCourseSummary(userId, unitId, LaunchTenantId());
            if (summary == null)
            {
                return null;
            }
            UnitLearningInfo info = await app.GetUnitLearningInfo(userId, summary.classId, summary.subjectId, summary.templateId, unitId, AppProxy.UnitInfoVersionKey, "");
            return UnitLearningInformation.From(info);
        }

        private static int LaunchTenantId()
        {
            PrepareCourseArgument argument = AppModule.LaunchArgument as PrepareCourseArgument;
            return argument != null && argument.data != null ? argument.data.tenantId : 1;
        }
    }
}
