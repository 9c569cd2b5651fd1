using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One exam paper of the paper list: the paper's unit, the learner's progress and best
    /// result, and (after its package is downloaded) the course and chapter that hold it.
    /// </summary>
    public class ExamPaperData
    {
        /// <summary>Paper type of a graded exam, which is saved as a test paper.</summary>
        public const string RigorousExamType = "RIGOROUS_EXAM";

        public long id;
        public ExamUnitInfo unitInfo;
        public ExamUnitUser unitUser;
        public ExamPaperProgress examPaperProgress;
        public ExamPaperAnswerList examPaperAnswerList;
        /// <summary>Course (arrangement) of the paper, set when its package is opened.</summary>
        public int courseId;
        /// <summary>Chapter of the paper, set when its package is opened.</summary>
        public int chapterId;

        private UnitItemMoton _unitItemMorton;

        /// <summary>The paper's unit as the course player takes it.</summary>
        public UnitItemMoton unitItemMorton
        {
            get
            {
                if (_unitItemMorton == null)
                {
                    _unitItemMorton = new UnitItemMoton
                    {
                        unitId = unitInfo.unitId,
                        name = unitInfo.name,
                        unitType = unitInfo.unitType,
                        unitContentType = unitInfo.unitContentType,
                        subjectId = unitInfo.subjectId,
                        categoryId = unitUser.courseCategoryId,
                    };
                }
                return _unitItemMorton;
            }
        }

        /// <summary>Reads one entry of the paper list.</summary>
        public void FromJson(JsonData json)
        {
            id = json.ContainsKey("id") && json["id"] != null ? long.Parse(json["id"].ToString()) : 0;
            unitInfo = new ExamUnitInfo();
            unitUser = new ExamUnitUser();
            examPaperProgress = new ExamPaperProgress();
            examPaperAnswerList = new ExamPaperAnswerList();
            if (json.ContainsKey("unitInfo") && json["unitInfo"] != null) unitInfo.FromJson(json["unitInfo"]);
            if (json.ContainsKey("unitUser") && json["unitUser"] != null) unitUser.FromJson(json["unitUser"]);
            if (json.ContainsKey("examPaperProgress") && json["examPaperProgress"] != null) examPaperProgress.FromJson(json["examPaperProgress"]);
            if (json.ContainsKey("examPaperAnswerList") && json["examPaperAnswerList"] != null) examPaperAnswerList.FromJson(json["examPaperAnswerList"]);
            _unitItemMorton = null;
        }

        /// <summary>True for a graded exam (saved as a test paper) rather than homework.</summary>
        public bool IsAssessment()
        {
            return unitInfo.examPaperType == RigorousExamType;
        }

        /// <summary>True when the paper has questions other than programming ones, which get a score.</summary>
        public bool HasNoneProgram()
        {
            if (examPaperProgress.questions == null)
            {
                return false;
            }
            foreach (var q in examPaperProgress.questions)
            {
                if (!q.isProgram)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
