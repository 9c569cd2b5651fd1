using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A subject of the mistakes book with the course categories the learner has mistakes in.</summary>
    public class UserMistakeExamData
    {
        /// <summary>The subject id.</summary>
        public int id;
        public int subjectId;
        public string name;
        /// <summary>Name shown on the subject tab.</summary>
        public string shortName;
        public string description;
        public string type;
        public int courseCategoryId;
        public List<CourseCategoryInfo> courseCategoryInfos = new List<CourseCategoryInfo>();
    }
}
