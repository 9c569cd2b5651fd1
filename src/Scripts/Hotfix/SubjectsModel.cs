/*
 * Holds the sorted subject list parsed from JSON and answers index lookups over it: a
 * recommendation, jump context or location unit is resolved to the first (subject index,
 * course-category index) pair whose SubjectCCData matches, or (-1, -1) when none does. Those index
 * pairs are then passed back to GetCCData and GetStatistic, so they stay meaningful only until the
 * next FromJson replaces subjects. It also flattens each subject's course categories into id maps
 * and mistake-exam entries, and filters the subjects that have regular courses. SubjectStatistics
 * carries per-category homework and mistake counts, with one shared default.
 */
using System;
using System.Collections.Generic;
using LitJson;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class SubjectsModel : Model
    {
        public LessonSubject[] subjects = Array.Empty<LessonSubject>();

        /// <summary>
        /// A shared instance whose subjects array is empty, so lookups on it return their not-found
        /// values.
        /// </summary>
        public static SubjectsModel empty = new SubjectsModel();

        /// <summary>
        /// Display order per subject id, smaller order first: ids 19, 17, 11, 2, 16, 21 and 3 come
        /// out in that order, and id 1 shares order 1 with 17.
        /// </summary>
        private static List<SortInfo> sortInfos = new List<SortInfo>()
        {
            new SortInfo() { id = 17, order = 1},
            new SortInfo() { id = 19, order = 0},
            new SortInfo() { id = 11, order = 2},
            new SubjectsModel.SortInfo() { id = 2, order = 3},
            new SubjectsModel.SortInfo(){ id = 16, order = 4},
            new SubjectsModel.SortInfo(){ id = 21, order = 5},
            new SubjectsModel.SortInfo(){ id = 1, order =  1},
            new SubjectsModel.SortInfo(){ id = 3, order = 6},
        };

        private class SortInfo
        {
            public int id;
            public int order;
        }

        /// <summary>
        /// A null json keeps the current subjects. Each LessonSubject is ordered by its first
        /// subject id, and ids missing from sortInfos compare as less, so those subjects come
        /// before every listed id. Array.Sort is unstable, so subjects with equal order, such as
        /// ids 17 and 1, may end up in either order. A subject with an empty subjectIds array makes
        /// the comparer throw, which is caught and logged.
        /// </summary>
        public void FromJson(JsonData json)
        {
            if (json == null)
            {
                return;
            }

            try
            {
                // The new array is assigned only after parsing and sorting succeed, so an exception
                // below leaves the previous subjects in place.
                var parsed = new LessonSubject[json.Count];
                for (int i = 0; i < parsed.Length; i++)
                {
                    parsed[i] = new LessonSubject();
                    parsed[i].FromJson(json[i]);
                }
                Array.Sort(parsed, delegate(LessonSubject x, LessonSubject y)
                {
                    // List.Find gives null when the id has no SortInfo, which the null branches
                    // below handle.
                    var xIndex = sortInfos.Find(mx => mx.id == x.subjectIds[0]);
                    var yIndex = sortInfos.Find(my => my.id == y.subjectIds[0]);
                    if (xIndex == null && yIndex == null)
                        return 0;
                    if (xIndex == null)
                        return -1;
                    if (yIndex == null)
                        return 1;
                    return xIndex.order.CompareTo(yIndex.order);
                });
                subjects = parsed;
            }
            catch (Exception e)
            {
                HotLog.Error("[LessonProxy]Error " + e);
            }
        }

        /// <summary>
        /// Looks up by the recommended unit's subjectId and courseCategoryId, with categoryType 0.
        /// </summary>
        public (int subjectIndex, int ccIndex) IndexFromRecommend(NormalLessonRecommend recommend)
        {
            if (recommend == null) return (-1, -1);
            return IndexFromInfo(recommend.unitData.unitUser.subjectId,
                recommend.unitData.unitUser.courseCategoryId);
        }

        /// <summary>
        /// Uses the two-argument Matches with the context's subject id and category; the scan runs
        /// subject by subject, so the first matching pair in sorted order wins.
        /// </summary>
        public (int subjectIndex, int ccIndex) IndexFromJumpContext(JumpToLessonContext context)
        {
            if (context == null) return (-1, -1);

            for (var i = 0; i < subjects.Length; i++)
            {
                var subjectData = subjects[i];
                for (var j = 0; j < subjectData.ccDatas.Length; j++)
                {
                    if (subjectData.ccDatas[j].Matches(context.subjectId, context.category))
                    {
                        return (i, j);
                    }
                }
            }

            return (-1, -1);
        }

        /// <summary>
        /// Unlike IndexFromRecommend, this passes the unit's categoryType through.
        /// </summary>
        public (int subjectIndex, int ccIndex) IndexFromLocationUnit(LocationUnitData toUnit)
        {
            if (toUnit == null) return (-1, -1);

            return IndexFromInfo(toUnit.subjectId,
                toUnit.courseCategoryId, toUnit.categoryType);
        }

        /// <summary>
        /// categoryType is 0 when omitted.
        /// </summary>
        public (int subjectIndex, int ccIndex) IndexFromInfo(int subjectId, int categoryId, int categoryType = 0)
        {
            for (var i = 0; i < subjects.Length; i++)
            {
                var subjectData = subjects[i];
                for (var j = 0; j < subjectData.ccDatas.Length; j++)
                {
                    if (subjectData.ccDatas[j].Matches(subjectId, categoryId, categoryType))
                    {
                        return (i, j);
                    }
                }
            }

            return (-1, -1);
        }

        /// <summary>
        /// Merges the existsSubjectMap of every course category across all subjects into one map,
        /// adding each course-category id once per key. Example: maps {"2": [10, 11]} and {"2":
        /// [11, 12]} give {"2": [10, 11, 12]}. Subjects whose ccDatas is null are skipped here.
        /// </summary>
        public Dictionary<string, List<int>> GetSubjectIDCCIDs()
        {
            Dictionary<string, List<int>> ids = new Dictionary<string, List<int>>();
            for (int i = 0; i < subjects.Length; i++)
            {
                var subjectData = subjects[i];
                for (int j = 0; subjectData.ccDatas != null && j < subjectData.ccDatas.Length; j++)
                {
                    SubjectCCData ccData = subjectData.ccDatas[j];
                    foreach (var kvp in ccData.existsSubjectMap)
                    {
                        if (!ids.ContainsKey(kvp.Key))
                        {
                            ids.Add(kvp.Key, new List<int>());
                        }

                        var list = ids[kvp.Key];
                        for (int t = 0; t < kvp.Value.Length; t++)
                        {
                            if (!list.Contains(kvp.Value[t]))
                            {
                                list.Add(kvp.Value[t]);
                            }
                        }
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Both indices are range-checked, so an out-of-range pair, such as (-1, -1) from the index
        /// lookups, gives null.
        /// </summary>
        public SubjectCCData GetCCData(int subjectIndex, int ccIndex)
        {
            if (subjectIndex >= 0 && subjectIndex < subjects.Length)
            {
                var subjectData = subjects[subjectIndex];
                if (ccIndex >= 0 && ccIndex < subjectData.ccDatas.Length)
                {
                    return subjectData.ccDatas[ccIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// A miss returns the single static SubjectStatistics.Default object, so every caller that
        /// misses gets that same instance.
        /// </summary>
        public SubjectStatistics GetStatistic(int subjectIndex, int ccIndex)
        {
            var data = GetCCData(subjectIndex, ccIndex);
            if (data != null)
            {
                return data.statistics;
            }

            return SubjectStatistics.Default;
        }

        /// <summary>
        /// True when any subject lists the id anywhere in its subjectIds, not only as the first id.
        /// </summary>
        public bool ExistSubject(int subjectId)
        {
            foreach (var t in subjects)
            {
                foreach (var id in t.subjectIds)
                {
                    if (subjectId == id)
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Returns the first subject in sorted order whose subjectIds include the id.
        /// </summary>
        public LessonSubject GetLessonSubject(int subjectId)
        {
            foreach (var t in subjects)
            {
                foreach (var id in t.subjectIds)
                {
                    if (id == subjectId)
                        return t;
                }
            }
            return null;
        }

        public LessonSubject GetSubjectByIndex(int subjectIndex)
        {
            if (subjects != null && subjectIndex >= 0 && subjectIndex < subjects.Length)
            {
                return subjects[subjectIndex];
            }
            return null;
        }

        /// <summary>
        /// Builds one entry per subject id, not per subject, so a subject with ids 2 and 5 gives
        /// two entries that both take bigSubjectName as name and short name. Categories come from
        /// each course category's existsSubjectMap under the id's decimal text, deduplicated by
        /// courseCategoryId; the first course category that lists an id names it, with its
        /// direction name when GetDirectionFromCCId finds one and its ccName otherwise. An id with
        /// no map entries gets an empty category list.
        /// </summary>
        public List<UserMistakeExamData> BuildMistakeExamData()
        {
            List<UserMistakeExamData> mistakeExamDatas = new List<UserMistakeExamData>();
            for (int i = 0; i < subjects.Length; i++)
            {
                var subjectData = subjects[i];
                for (int j = 0; j < subjectData.subjectIds.Length; j++)
                {
                    UserMistakeExamData userMistakeExamData = new UserMistakeExamData();
                    userMistakeExamData.id = subjectData.subjectIds[j];
                    userMistakeExamData.name = subjectData.bigSubjectName;
                    userMistakeExamData.shortName = subjectData.bigSubjectName;
                    userMistakeExamData.courseCategoryInfos = new List<CourseCategoryInfo>();
                    mistakeExamDatas.Add(userMistakeExamData);
                    for (int k = 0; k < subjectData.ccDatas.Length; k++)
                    {
                        SubjectCCData ccData = subjectData.ccDatas[k];
                        if (ccData.existsSubjectMap.TryGetValue($"{userMistakeExamData.id}", out var ccIds))
                        {
                            for (int n = 0; n < ccIds.Length; n++)
                            {
                                int index =
                                    userMistakeExamData.courseCategoryInfos.FindIndex(x => x.courseCategoryId == ccIds[n]);
                                if (index == -1)
                                {
                                    CourseCategoryInfo info = new CourseCategoryInfo();
                                    var direction = ccData.GetDirectionFromCCId(ccIds[n]);
                                    info.courseCategoryId = ccIds[n];
                                    info.courseCategoryName = direction != null ? direction.name : ccData.ccName;
                                    userMistakeExamData.courseCategoryInfos.Add(info);
                                }
                            }
                        }
                    }
                }
            }
            return mistakeExamDatas;
        }

        /// <summary>
        /// Same construction as BuildMistakeExamData but limited to subjectId: the list is empty
        /// when no subject has that id and holds one entry for each subject that lists it.
        /// </summary>
        public List<UserMistakeExamData> MistakeExamDataFromSubjectId(int subjectId)
        {
            List<UserMistakeExamData> mistakeExamDatas = new List<UserMistakeExamData>();
            for (int i = 0; i < subjects.Length; i++)
            {
                var subjectData = subjects[i];
                for (int j = 0; j < subjectData.subjectIds.Length; j++)
                {
                    if (subjectData.subjectIds[j] != subjectId)
                    {
                        continue;
                    }
                    UserMistakeExamData userMistakeExamData = new UserMistakeExamData();
                    userMistakeExamData.id = subjectData.subjectIds[j];
                    userMistakeExamData.name = subjectData.bigSubjectName;
                    userMistakeExamData.shortName = subjectData.bigSubjectName;
                    userMistakeExamData.courseCategoryInfos = new List<CourseCategoryInfo>();
                    mistakeExamDatas.Add(userMistakeExamData);
                    for (int k = 0; k < subjectData.ccDatas.Length; k++)
                    {
                        SubjectCCData ccData = subjectData.ccDatas[k];
                        if (ccData.existsSubjectMap.TryGetValue($"{userMistakeExamData.id}", out var ccIds))
                        {
                            for (int n = 0; n < ccIds.Length; n++)
                            {
                                int index =
                                    userMistakeExamData.courseCategoryInfos.FindIndex(x => x.courseCategoryId == ccIds[n]);
                                if (index == -1)
                                {
                                    CourseCategoryInfo info = new CourseCategoryInfo();
                                    var direction = ccData.GetDirectionFromCCId(ccIds[n]);
                                    info.courseCategoryId = ccIds[n];
                                    info.courseCategoryName = direction != null ? direction.name : ccData.ccName;
                                    userMistakeExamData.courseCategoryInfos.Add(info);
                                }
                            }
                        }
                    }
                }
            }
            return mistakeExamDatas;
        }

        /// <summary>
        /// Keeps the subjects that have at least one course category with categoryType 0, in their
        /// sorted order.
        /// </summary>
        public List<LessonSubject> SubjectsWithNormalCourse()
        {
            List<LessonSubject> normalSubjects = new List<LessonSubject>();
            for (int i = 0; i < subjects.Length; i++)
            {
                var cc = subjects[i].ccDatas;
                bool haveNormal = false;
                for (int j = 0; j < cc.Length; j++)
                {
                    var data = cc[j];
                    // 0 正式课
                    if (data.categoryType == 0)
                    {
                        haveNormal = true;
                        break;
                    }
                }
                if (haveNormal)
                {
                    normalSubjects.Add(subjects[i]);
                }
            }
            return normalSubjects;
        }
    }

    /// <summary>
    /// Homework and mistake counts for one subject course category.
    /// </summary>
    public class SubjectStatistics
    {
        public int homeworkCount;
        public int mistakeCount;
        public bool homeworkPendingCorrection;
        public int homeworkPendingCorrectionCount;

        /// <summary>
        /// Fallback returned by SubjectsModel.GetStatistic on a miss; its counts are zero and
        /// homeworkPendingCorrection is false.
        /// </summary>
        public static SubjectStatistics Default = new SubjectStatistics();
    }
}
