using System;
using Scripts.Application;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    sealed partial class QuestManager
    {
        /// <summary>The branch path node a quest is at before its path is known.</summary>
        public const int UndefinedBranchPathNodeIdValue = -1;

        /// <summary>The branch path node a quest is at before its path is known (-1).</summary>
        public int UndefinedBranchPathNodeId
        {
            get { return UndefinedBranchPathNodeIdValue; }
        }

        /// <summary>The learner the quest is for: the signed-in user's id, as text.</summary>
        public string QuestStudentId
        {
            get { return AppProxy.Instance != null ? AppProxy.Instance.UserId.ToString() : string.Empty; }
        }

        /// <summary>The course the quest belongs to: the launch argument's course, 0 when none.</summary>
        public int QuestCourseId
        {
            get
            {
                PrepareCourseArgument argument = AppModule.LaunchArgument as PrepareCourseArgument;
                return argument != null && argument.data != null ? argument.data.courseId : 0;
            }
        }
    }
}
