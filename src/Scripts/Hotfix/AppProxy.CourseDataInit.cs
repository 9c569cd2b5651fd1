/*
 * Loads course-selection data from the web API into this proxy's state. RequestClassesData fills
 * ClassIds, and RequestTemplateDataBySubject fills and caches a subject's course templates.
 * InitCourseData resets _courseData and then follows the recommended subject through its template,
 * level and unit lists, recording each Learning id only when its list is non-empty. If there is no
 * recommendation or any list is empty, InitDefaultCourseData searches every subject for the first
 * level that has units. Each network await is followed by a cancellation check that returns early
 * and leaves the data partly filled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using FairyGUI;
using FairyGUI.Utils;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        async FSTask RequestClassesData()
        {
            try
            {
                var api = WebAPI.Instance;
                // Cleared first so that an empty or failed response leaves ClassIds null instead
                // of keeping the previous array.
                ClassIds = null;
                var subjects = "";
                foreach (var subject in SubjectsDefine.Subjects)
                {
                    // The first id goes in without a leading comma, so subject ids 3 and 5 give
                    // "3,5". An empty subject list sends an empty string.
                    if (subjects.Length == 0)
                        subjects += subject.id.ToString();
                    else
                        subjects += ("," + subject.id.ToString());
                }

                await api.RequestClassesDataAsync(UserId, subjects);

                if (api.errorCode == 0)
                {
                    var data = api.requestedData["data"];

                    // Missing or empty data leaves ClassIds null, not an empty array.
                    if (data != null && data.Count > 0)
                    {
                        ClassIds = new int[data.Count];
                        for (int i = 0; i < data.Count; ++i)
                        {
                            var category = data[i];
                            // A non-integer classId makes this cast throw, and the catch then
                            // resets ClassIds to null, discarding the entries already written.
                            int classId = (int)category["classId"];
                            ClassIds[i] = classId;
                        }
                    }
                }
                else
                {
                    // A non-zero error code is thrown so that logging and the null reset happen
                    // only in the catch.
                    throw new Exception("RequestClassesDataAsync api.errorCode is " + api.errorCode);
                }
            }
            catch (Exception e)
            {
                HotLog.Error("InitClassesData Error: " + e.Message);
                ClassIds = null;
            }
        }

        /// <summary>
        /// Returns null if the subject is unknown to _courseData or to SubjectsDefine, if the
        /// response has no data key, or on any exception.
        /// </summary>
        async FSTask<List<CourseTemplate>> RequestTemplateDataBySubject(int subjectId)
        {
            var subject = _courseData.GetSubject(subjectId);
            if (subject == null)
                return null;

            // A cached non-empty list is returned without a request. A subject whose fetch
            // produced no parsable templates stays empty and is fetched again on the next call.
            if (subject.CourseTemplateList.Count > 0)
                return subject.CourseTemplateList;

            try
            {
                var api = WebAPI.Instance;
                SubjectItemDefine subjectItemDef = null;
                foreach (var subjectItem in SubjectsDefine.Subjects)
                {
                    if (subjectItem.id == subjectId)
                    {
                        subjectItemDef = subjectItem;
                        break;
                    }
                }

                if (subjectItemDef == null)
                    return null;

                await api.RequestCourseTemplateList(UserId, subjectId, subjectItemDef.ccids);

                if (api.errorCode == 0)
                {
                    if (!api.requestedData.ContainsKey("data")) return null;

                    var templates = api.requestedData["data"];
                    if (templates == null || !templates.IsArray)
                    {
                        // Non-array data is routed to the catch, so the caller gets null.
                        throw new Exception("invalid template data");
                    }

                    foreach (JsonData template in templates)
                    {
                        var templateData = new CourseTemplate();
                        // Templates that fail TryParse are skipped silently. Only parsed ones are
                        // stamped with the subject id and added.
                        if (templateData.TryParse(template))
                        {
                            templateData.subjectId = subjectId;
                            subject.AddTemplate(templateData);
                        }
                    }
                }
                else
                {
                    throw new Exception(
                        $" errorCode: {api.errorCode}, {api.errorMsg}");
                }

                // Returns the subject's whole list, including the templates added just now.
                return subject.CourseTemplateList;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetCourseTemplateList exception {0}", e.Message);
                return null;
            }
        }

        public async FSTask InitCourseData()
        {
            _courseData = new CourseData();
            _presetVoicesData.Clear();
            // Launches with PrepareCourseArgument return with a fresh, empty _courseData and
            // cleared preset voices.
            if (AppModule.LaunchArgument is PrepareCourseArgument) return;

            bool needRecommendCourse = false;
            var subject = await GetRecommendedSubjectData(SubjectsDefine.Subjects.ToArray(), -1);
            // On cancellation the method returns before the default fallback, so no Learning ids
            // are set.
            if (WebAPI.Instance.IsRequestCanceled) return;

            if (subject == null)
            {
                needRecommendCourse = true;
                //初始化默认科目到课程库
                await FilterNoCourseSubject();
            }
            else
            {
                // The template, level and unit fetches run in sequence even after an earlier one
                // comes back empty. Each empty list only sets needRecommendCourse.
                var template = await GetCourseTemplateList(subject.SubjectId);
                if (WebAPI.Instance.IsRequestCanceled) return;

                if (template != null && template.Count > 0)
                {
                    _courseData.LearningSubjectId = subject.SubjectId;
                    foreach (var t in template)
                    {
                        t.subjectId = subject.SubjectId;
                    }
                }
                else
                    needRecommendCourse = true;

                var level = await GetCourseLevelList(subject.SubjectId, subject.SelectedTemplateId);
                if (WebAPI.Instance.IsRequestCanceled) return;

                if (level != null && level.Count > 0)
                    _courseData.LearningTemplateId = subject.SelectedTemplateId;
                else
                    needRecommendCourse = true;

                var unit = await GetCourseUnitList(UserId, subject.SubjectId, subject.SelectedTemplateId,
                    subject.SelectedLevelId);
                if (WebAPI.Instance.IsRequestCanceled) return;

                // The level id is recorded only when units exist, so a recommended level with no
                // units triggers the fallback.
                if (unit != null && unit.Count > 0)
                    _courseData.LearningLevelId = subject.SelectedLevelId;
                else
                    needRecommendCourse = true;

                //初始化默认科目到课程库
                await FilterNoCourseSubject();

                // The learning level comes from the Learning ids set above, and it can be null
                // when one of them was not set.
                var learningLevel = GetLearningLevel();
                if (learningLevel != null)
                {
                    await RequestUnitLiveList(learningLevel.subjectId, learningLevel.courseCategoryId, learningLevel);
                }

                if (IsOldScratchCourse())
                {
                    // The proxy is looked up by name and cast with as.
                    var proxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
                    await proxy.GetUnitProgress(UserId, GetLearningLevel());
                }
            }

            if (needRecommendCourse)
            {
                // The fallback can overwrite Learning ids already set from the recommendation.
                await InitDefaultCourseData();
            }
        }

        /// <summary>
        /// Walks subjects, then templates, then levels in definition order, and stops at the first
        /// level whose unit list is non-empty. If none qualifies, the Learning ids keep the last
        /// subject and template that had data.
        /// </summary>
        async FSTask InitDefaultCourseData()
        {
            foreach (var s in SubjectsDefine.Subjects)
            {
                var template = await GetCourseTemplateList(s.id);
                if (WebAPI.Instance.IsRequestCanceled) return;

                if (template == null || template.Count == 0) continue;

                // Set before any level is checked, and overwritten by a later subject if this one
                // yields no level with units.
                _courseData.LearningSubjectId = s.id;
                foreach (var t in template)
                {
                    t.subjectId = s.id;
                }

                foreach (var t in template)
                {
                    var level = await GetCourseLevelList(s.id, t.templateId);
                    if (WebAPI.Instance.IsRequestCanceled) return;

                    if (level == null || level.Count == 0) continue;

                    // The template id is likewise provisional until a level under it has units.
                    _courseData.LearningTemplateId = t.templateId;
                    foreach (var l in level)
                    {
                        var unit = await GetCourseUnitList(UserId, s.id, t.templateId, l.id);
                        if (WebAPI.Instance.IsRequestCanceled) return;

                        if (unit == null || unit.Count == 0) continue;

                        _courseData.LearningLevelId = l.id;

                        var learningLevel = GetLearningLevel();
                        if (learningLevel != null)
                        {
                            await RequestUnitLiveList(learningLevel.subjectId, learningLevel.courseCategoryId,
                                learningLevel);
                        }

                        if (IsOldScratchCourse())
                        {
                            var proxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
                            await proxy.GetUnitProgress(UserId, GetLearningLevel());
                        }

                        // The first match ends the whole search, so later subjects are never
                        // requested.
                        return;
                    }
                }
            }
        }
    }
}
