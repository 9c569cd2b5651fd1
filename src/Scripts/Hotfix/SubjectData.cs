/*
 * Holds one subject's course templates, the learner's selected template, level, unit and chapter,
 * and chapters entered on their own. Templates and chapters are kept unique by id on insert, so
 * GetTemplate finds at most one template per id.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class SubjectData
    {
        public int SubjectId { get; private set; }

        public List<CourseTemplate> CourseTemplateList { get; private set; }

        public int SelectedTemplateId { get; set; }

        public int SelectedLevelId { get; set; }

        public int SelectedUnitId { get; set; }

        /// <summary>The chosen unit (template, level and unit ids as selected).</summary>
        public Unit SelectedUnit => new Unit(SelectedTemplateId, SelectedLevelId, SelectedUnitId);

        /// <summary>The chapter being learned (0: none chosen).</summary>
        public int SelectedChapterId { get; set; }

        /// <summary>Whether the subject can be learned in this app.</summary>
        public bool IsValid { get; private set; } = true;

        /// <summary>Chapters entered directly, without their unit's list (see <see cref="AddChapter"/>).</summary>
        public List<MortonUnitChapter> ChapterList { get; } = new List<MortonUnitChapter>();

        /// <summary>
        /// Created empty in the constructor; the getter returns the dictionary itself, so callers
        /// fill it directly.
        /// </summary>
        public Dictionary<int, Dictionary<int, UnitItemDetailInfo>>
            LevelUnitDetailDic
        { get; private set; } // levelId -> Dictionary<unitId, UnitItemDetailInfo>

        public SubjectData(int subjectId)
        {
            SubjectId = subjectId;
            CourseTemplateList = new List<CourseTemplate>();
            LevelUnitDetailDic =
                new Dictionary<int, Dictionary<int, UnitItemDetailInfo>>();
        }

        public void AddTemplate(CourseTemplate template)
        {
            if (template == null)
                return;
            // A template with an existing templateId replaces the old one at the same position,
            // keeping list order; any other template is appended.
            for (int i = 0; i < CourseTemplateList.Count; i++)
            {
                if (template.templateId == CourseTemplateList[i].templateId)
                {
                    CourseTemplateList[i] = template;
                    return;
                }
            }
            CourseTemplateList.Add(template);
        }

        /// <summary>
        /// Linear search; null when no template has this id.
        /// </summary>
        public CourseTemplate GetTemplate(int templateId)
        {
            foreach (CourseTemplate template in CourseTemplateList)
            {
                if (templateId == template.templateId)
                {
                    return template;
                }
            }
            return null;
        }

        public CourseLevel GetCourseLevel(int subjectId, int ccid)
        {
            // Only templates whose courseCategoryId equals ccid are asked, in list order, and the
            // first non-null level wins; null when none returns one.
            foreach (CourseTemplate template in CourseTemplateList)
            {
                if (ccid == template.courseCategoryId)
                {
                    CourseLevel level = template.GetCourseLevel(subjectId, ccid);
                    if (level != null)
                    {
                        return level;
                    }
                }
            }
            return null;
        }

        /// <summary>The subject's templates, each as an entry of the template list.</summary>
        public List<TemplateListItem> GetTemplateList()
        {
            var list = new List<TemplateListItem>();
            foreach (CourseTemplate template in CourseTemplateList)
            {
                list.Add(new TemplateListItem(template));
            }
            return list;
        }

        /// <summary>Keeps a chapter entered directly; one with the same id is replaced.</summary>
        public void AddChapter(MortonUnitChapter chapter)
        {
            if (chapter == null)
                return;
            // RemoveAll drops every chapter with this id before the add, so the list keeps one
            // entry per id and the newest one sits at the end.
            ChapterList.RemoveAll(x => x.id == chapter.id);
            ChapterList.Add(chapter);
        }

        /// <summary>Sets where the learner stands in the subject.</summary>
        public void SetLearningInfo(int templateId, int levelId, int unitId, int chapterId)
        {
            SelectedTemplateId = templateId;
            SelectedLevelId = levelId;
            SelectedUnitId = unitId;
            SelectedChapterId = chapterId;
        }

        public void SetIsValid(bool isValid)
        {
            IsValid = isValid;
        }
    }
}
