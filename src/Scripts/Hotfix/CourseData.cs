using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix
{
    //课程相关信息
    public class CourseData
    {
        /// <summary>
        /// Keyed by subject id; the constructor seeds one entry per defined subject, but Clear
        /// empties it without re-seeding, so GetSubject returns null afterwards until AddSubject is
        /// called again.
        /// </summary>
        private Dictionary<int, SubjectData> _subjectDataDic;
        public int LearningSubjectId { get; set; }

        /// <summary>The subjects held, in the order they were added (a fresh list each time).</summary>
        public List<SubjectData> SubjectList => new List<SubjectData>(_subjectDataDic.Values);

        // Introductions of the question kinds that a learner has been shown in this course;
        // AppProxy drops them all when the course data is released.
        public object StudentChatVideo;
        public object StudentDragIntroduce;
        public object StudentImageGrid;
        public object StudentMemoryGridIntroduce;
        public object StudentMemoryPlusIntroduce;
        public object StudentProgramFillInTheBlankIntroduce;
        public object StudentSituationCreationOddEven;
        public object StudentSoCalculusIntroduce;
        public object StudentStudentSituationCreationGuessNumber;
        public object StudentStudentSituationCreationOne;
        public object StudentVideoSetup;
        public object StudentVoiceMemoIntroduce;
        public object StudentWordContinueIntroduce;
        /// <summary>The course's review groups (null until they are known).</summary>
        public CourseReviewData[] ReviewData;
        public int LearningTemplateId { get; set; }
        public int LearningLevelId { get; set; }

        private int _learningUnitId;

        public int LearningUnitId
        {
            get => _learningUnitId;
            set
            {
                _learningUnitId = value;
                Debug.Log($"[Course Data] Set learning unit: {value}.");
            }
        }

        public long LearningUnitBeginTime { get; set; }

        /// <summary>The learner's place in the ranking list (1001: not ranked).</summary>
        public int RankNumber { get; set; }

        /// <summary>Every subject.</summary>
        public List<SubjectData> ALL => SubjectList;

        /// <summary>
        /// Whether the cached config fits the request: the subject's templates are loaded and,
        /// for a template id above 0, that template's levels, and for a level id above 0, that
        /// level's units. Unit ids are not checked: a level's units come with the level.
        /// </summary>
        public bool IsMatchingVersion(int subjectId, int templateId, int levelId, int unitId)
        {
            var subject = GetSubject(subjectId);
            if (subject == null || subject.CourseTemplateList.Count == 0)
                return false;
            if (templateId <= 0)
                return true;
            var template = subject.GetTemplate(templateId);
            if (template == null || template.courseLevelList.Count == 0)
                return false;
            if (levelId <= 0)
                return true;
            var level = template.GetCourseLevel(levelId);
            return level != null && level.units.Count > 0;
        }

        /// <summary>Drops the cached templates, levels and units of every subject, keeping where the learner stands.</summary>
        public void ClearConfigData()
        {
            foreach (var subject in _subjectDataDic.Values)
            {
                subject.CourseTemplateList.Clear();
            }
        }

        /// <summary>
        /// The course level being learnt (null when none is chosen); <see cref="CourseLevel.Offline"/>
        /// marks a course taken offline.
        /// </summary>
        public CourseLevel CurLevel { get; set; }

        public CourseData()
        {
            _subjectDataDic = new Dictionary<int, SubjectData>();

            foreach (var subject in SubjectsDefine.Subjects)
            {
                AddSubject(subject.id);
            }
        }

        public void Clear()
        {
            _subjectDataDic.Clear();
            LearningSubjectId = 0;
            LearningTemplateId = 0;
            LearningLevelId = 0;
            LearningUnitId = 0;
            // Begin time resets to -1 rather than 0, while a new instance starts at 0.
            LearningUnitBeginTime = -1;
        }

        /// <summary>
        /// Adding an existing subject replaces it with a fresh, empty SubjectData, discarding its
        /// prior progress.
        /// </summary>
        public void AddSubject(int subjectId)
        {
            if (_subjectDataDic.ContainsKey(subjectId))
            {
                _subjectDataDic.Remove(subjectId);
            }

            var sData = new SubjectData(subjectId);
            _subjectDataDic.Add(subjectId, sData);
        }

        public SubjectData GetSubject(int subjectId)
        {
            if(_subjectDataDic.TryGetValue(subjectId, out SubjectData sData))
            {
                return sData;
            }
            return null;
        }

        //当前学习科目
        public SubjectData GetLearingSubject()
        {
            return GetSubject(LearningSubjectId);
        }

        //当前学习科目的课程
        public CourseTemplate GetLearningTemplate()
        {
            var curSubject = GetLearingSubject();
            if (curSubject == null) return null;

            var template = curSubject.GetTemplate(LearningTemplateId);
            return template;
        }

        //当前课程下当前阶段
        public CourseLevel GetLearningLevel()
        {
            var curTemplate = GetLearningTemplate();
            if (curTemplate == null) return null;

            var level = curTemplate.GetCourseLevel(LearningLevelId);
            return level;
        }

        //当前课程下当前阶段当前学习Unit
        public UnitItemMoton GetLearningUnit()
        {
            var curLevel = GetLearningLevel();
            if (curLevel == null) return null;

            var curUnit = curLevel.GetUnitById(LearningUnitId);
            return curUnit;
        }

        //根据指定科目Id，CCId 获取水平层次数据
        public CourseLevel GetCourseLevel(int subjectId, int ccid)
        {
            var subject = GetSubject(subjectId);
            if (subject == null) return null;

            var cLevel = subject.GetCourseLevel(subjectId, ccid);

            return cLevel;

        }


    }
}
