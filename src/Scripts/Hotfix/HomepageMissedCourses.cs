/*
 * Parses one response into makeup courses, upcoming course times and upcoming course tasks, all
 * kept in one model and picked out again by type. FromJson clears the model before adding, so each
 * call replaces the previous data. GetRecommendMissed falls back to index 0, so it expects the
 * array that GetSortedList returns. BuildFakeCourses replaces the contents with four demo courses
 * copied from the HomepageProxy recommend level.
 */
using System;
using System.Linq;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Adds nothing to HomepageRecommend; the separate type lets
    /// GetList&lt;HomepageMissedCourse&gt; tell makeup courses apart from the other entries.
    /// </summary>
    public class HomepageMissedCourse : HomepageRecommend
    {
    }

    public class CoursePlanSimple : Model
    {
        public long courseTime;

        public void FromJson(JsonData json)
        {
            courseTime = json.ReadLong("courseTime");
        }
    }

    public class CoursePlanTask : Model
    {
        public QuestModule module;
        public long unlockTime;

        public void FromJson(JsonData json)
        {
            // A missing taskGroup defaults to PRE before it is mapped to a QuestModule.
            module = Quest.ModuleFromString(json.ReadString("taskGroup", "PRE"));
            // The date string is turned into seconds and then multiplied by 1000, so the result is
            // in milliseconds and always ends in 000.
            unlockTime = TimeUtil.DateTimeToTimeStampSeconds(json.ReadString("unlockTime").ToDateTime()) * 1000;
        }
    }

    public class HomepageMissedCourses : Model
    {
        public bool ExistNotFinished()
        {
            var courses = GetList<HomepageMissedCourse>();
            if (courses.Length == 0)
            {
                return false;
            }

            // Returns true at the first unfinished course; an empty list or an all-finished list
            // gives false.
            foreach (HomepageMissedCourse course in courses)
            {
                if (!course.unitData.IsFinished)
                {
                    return true;
                }
            }

            return false;
        }

        public bool ExistNextCourse()
        {
            // True when FromJson added at least one entry from nextCourses.
            return Get<CoursePlanSimple>() != null;
        }

        public CoursePlanTask GetFirstPrePlanTask()
        {
            var list = GetList<CoursePlanTask>();
            // Returns the first PreClass task in stored order, or null when there is none.
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].module == QuestModule.PreClass)
                {
                    return list[i];
                }
            }

            return null;
        }

        public HomepageMissedCourse[] GetSortedList()
        {
            var list = GetList<HomepageMissedCourse>();
            // Lists of 0 or 1 are returned unsorted. Sorting on a bool in descending order puts
            // true first, so courses that are live and not yet Finish come first, then unfinished
            // before finished, then earliest openTime. For example, non-live courses opened at 200
            // (unfinished), 100 (unfinished) and 50 (finished) come out as 100, 200, 50.
            if (list.Length > 1)
            {
                // 上课中的优先级最高, 其次是未上课, 然后已完成
                list = list.OrderByDescending(a => a.unitData.unitInfo.isLive
                                                   && a.unitData.unitLive != null
                                                   && a.unitData.unitLive.liveInfo.status != eLiveStatus.Finish)
                    .ThenBy(a => a.unitData.IsFinished ? 1 : 0).ThenBy(a => a.unitData.unitUser.openTime).ToArray();
            }

            return list;
        }

        public HomepageMissedCourse GetRecommendMissed(HomepageMissedCourse[] list, int attendId)
        {
            if (list.Length == 0) {
                return null;
            }

            // Prefers the course whose unitId matches attendId, but only while it is unfinished. A
            // finished or absent match falls back to list[0]. For example, with [B unfinished, A
            // id 5 finished] and attendId 5, the result is B.
            var recommendIndex = Array.FindIndex(list, x => x.unitData.unitInfo.unitId == attendId);
            if (-1 != recommendIndex)
            {
                var target = list[recommendIndex];
                if (!target.unitData.IsFinished)
                {
                    return target;
                }
            }

            return list[0];
        }

        public void FromJson(JsonData json)
        {
            // Any exception is logged and swallowed, so entries added before the failing item stay
            // in the model.
            try
            {
                Clear();
                if (json != null)
                {
                    if (json.ContainsKey("pendingMakeupList"))
                    {
                        var pending = json["pendingMakeupList"];
                        for (int i = 0; pending != null && i < pending.Count; i++)
                        {
                            var course = new HomepageMissedCourse();
                            course.FromJson(pending[i]);
                            Add(course);
                        }
                    }

                    if (json.ContainsKey("nextCourses"))
                    {
                        var next = json["nextCourses"];
                        for (int i = 0; next != null && i < next.Count; i++)
                        {
                            var course = new CoursePlanSimple();
                            course.FromJson(next[i]);
                            Add(course);
                        }
                    }

                    if (json.ContainsKey("nextCourseTasks"))
                    {
                        var taskList = json["nextCourseTasks"];
                        for (int i = 0; taskList != null && i < taskList.Count; i++)
                        {
                            var plan = new CoursePlanTask();
                            plan.FromJson(taskList[i]);
                            Add(plan);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Debug(string.Format("[QuestManager]HomepageMissedCourses from json error={0}", e));
            }
        }

        /// <summary>
        /// 构建仅用于演示的漏上课程
        /// </summary>
        public void BuildFakeCourses()
        {
            Clear();
            var proxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
            var template = proxy.GetRecommendLevel().unitData;
            // The four copies are named name+1 to name+4 and get zero attend and finish times.
            for (int i = 0; i < 4; i++)
            {
                var missed = new HomepageMissedCourse();
                missed.level = proxy.GetRecommendLevel().level;
                missed.unitData = new LessonLevelUnitData()
                {
                    unitInfo = new LessonUnitInfo()
                    {
                        avatar = template.unitInfo.avatar,
                        name = string.Format("{0}+{1}", template.unitInfo.name, i + 1),
                        unitId = template.unitInfo.unitId + 1,
                    },
                    unitUser = new LessonUnitUser()
                    {
                        attendTime = 0,
                        finishTime = 0,
                    },
                    unitProgress = template.unitProgress
                };
                Add(missed);
            }
        }
    }
}
