using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy
    {
        /// <summary>The runner of the course screens' scripts (the free-course prompt and the like).</summary>
        private GUIScriptRunner GUI { get; } = new GUIScriptRunner();

        /// <summary>
        /// Makes sure the course data holds the subject's templates, the template's levels and,
        /// for a level id above 0, the level's units, asking the server only for what is not
        /// cached yet (everything again with <paramref name="forceRequest"/>). The level becomes
        /// the one whose units the template's <see cref="CourseTemplate.LevelConfig"/> gives.
        /// </summary>
        public async FSTask GetCourseInfo(int subjectId, int templateId, int levelId, int unitId, bool forceRequest = false)
        {
            if (_courseData.GetSubject(subjectId) == null)
            {
                _courseData.AddSubject(subjectId);
            }
            var subject = _courseData.GetSubject(subjectId);
            if (subject.GetTemplate(templateId) == null)
            {
                await RequestTemplateDataBySubject(subjectId);
            }
            var template = subject.GetTemplate(templateId);
            if (template == null)
            {
                return;
            }
            if (forceRequest)
            {
                template.courseLevelList.Clear();
                template.courseLevelsDic.Clear();
            }
            await GetCourseLevelList(UserId, subjectId, templateId);
            if (levelId > 0)
            {
                await GetCourseUnitList_Moton(UserId, subjectId, templateId, levelId, forceRequest);
                template.LevelConfig.LevelId = levelId;
            }
        }
    }
}
