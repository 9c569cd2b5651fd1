/*
 * Finds the course unit linked to a live class and opens the class center on it with auto-enter
 * set. In universal mode the course info goes to LessonProxy and the universal homepage instead.
 * Otherwise ExecuteAsync looks for the template, level and unit in AppProxy's cached data and
 * fetches missing lists from the server. It then calls EnterUnit, which looks all three up again
 * and fails if any is still missing. Every failure goes through DontHaveCourse, which closes the
 * modal wait and tells the user there is no matching content.
 */
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class EnterLiveRelatedUnitCommand : VeryCommand
    {
        /// <summary>
        /// Prefix for the error logs written when a lookup fails.
        /// </summary>
        private const string TAG = nameof(EnterLiveRelatedUnitCommand);

        public override void Execute(INotification notification)
        {
            // ExecuteAsync is not awaited, so Execute returns before the lookups and any network
            // requests complete.
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            var liveInfo = notification.Body as LiveClassInfo;
            // A missing body or course info returns silently, with no message and before any modal
            // wait is shown.
            if (liveInfo == null) return;

            var courseInfo = liveInfo.courseInfo;
            if (courseInfo == null) return;

            if (GlobalDefine.UseUniversal)
            {
                ExecuteUniversal(courseInfo);
                return;
            }

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var subject = appProxy.GetSubjectData(courseInfo.subject);
            if (subject == null)
            {
                Debug.LogErrorFormat("{0} subjectId:{1} is null", TAG, courseInfo.subject);
                DontHaveCourse();
                return;
            }

            // Two branches follow. With no cached template, the template, level and unit lists are
            // all fetched. With a cached template, only the missing level or unit data is fetched.
            var templateInfo = appProxy.GetCourseTemplate(subject.SubjectId, courseInfo.templateId);
            if (templateInfo == null)
            {
                //获取对应的课程模板
                UIModule.ShowModalWait();
                // Only a null list counts as failure. The list is not read here, and EnterUnit
                // finds the template again through GetCourseTemplate.
                var templateList = await appProxy.GetCourseTemplateList(subject.SubjectId);
                if (templateList == null)
                {
                    Debug.LogErrorFormat("{0} templateList is null, subjectId: {1}", TAG, subject.SubjectId);
                    DontHaveCourse();
                    return;
                }

                //获取课程级别
                var levelList = await appProxy.GetCourseLevelList(subject.SubjectId, courseInfo.templateId);
                if (levelList == null)
                {
                    Debug.LogErrorFormat("{0} levelList is null, template Id : {1}", TAG, courseInfo.templateId);
                    DontHaveCourse();
                    return;
                }

                //获取课程单元
                var levelId = 0;
                // Takes the id of the level whose sequence equals the live course's courseLevel;
                // for courseLevel 3, the level with sequence 3 supplies levelId. If levelId is
                // still 0 after the loop, no level matched.
                foreach (var level in levelList)
                {
                    if (level.sequence == courseInfo.courseLevel)
                    {
                        levelId = level.id;
                        break;
                    }
                }
                if (levelId == 0)
                {
                    DontHaveCourse();
                    return;
                }

                // Fetched for the current user with the last flag false. Only a null result stops
                // the entry, and EnterUnit picks the unit by sequence later.
                var unitList = await appProxy.GetCourseUnitList(appProxy.UserId, courseInfo.subject, courseInfo.templateId, levelId, false);
                if (unitList == null)
                {
                    Debug.LogErrorFormat("{0} unitList is null, level Id : {1}", TAG, levelId);
                    DontHaveCourse();
                    return;
                }

                EnterUnit(courseInfo.subject, courseInfo.templateId, levelId, courseInfo.unitSequence);
            }
            else
            {
                UIModule.ShowModalWait();
                //获取课程级别信息
                var levelInfo = templateInfo.GetCourseLevelBySequence(courseInfo.courseLevel);
                if (levelInfo == null)
                {
                    //获取课程级别
                    var levelList = await appProxy.GetCourseLevelList(subject.SubjectId, courseInfo.templateId);
                    if (levelList == null)
                    {
                        Debug.LogErrorFormat("{0} levelList is null, template Id : {1}", TAG, courseInfo.templateId);
                        DontHaveCourse();
                        return;
                    }

                    //获取课程单元
                    var levelId = 0;
                    foreach (var level in levelList)
                    {
                        if (level.sequence == courseInfo.courseLevel)
                        {
                            levelId = level.id;
                            break;
                        }
                    }
                    if (levelId == 0)
                    {
                        DontHaveCourse();
                        return;
                    }

                    var unitList = await appProxy.GetCourseUnitList(appProxy.UserId, courseInfo.subject, courseInfo.templateId, levelId, false);
                    if (unitList == null)
                    {
                        Debug.LogErrorFormat("{0} unitList is null, level Id : {1}", TAG, levelId);
                        DontHaveCourse();
                        return;
                    }

                    EnterUnit(courseInfo.subject, courseInfo.templateId, levelId, courseInfo.unitSequence);
                }
                else
                {
                    //获取课程单元
                    var unitInfo = levelInfo.GetUnitBySequence(courseInfo.unitSequence);
                    // A missing cached unit triggers a unit-list fetch for the cached level before
                    // EnterUnit looks the unit up again.
                    if (unitInfo == null)
                    {
                        var unitList = await appProxy.GetCourseUnitList(appProxy.UserId, courseInfo.subject, courseInfo.templateId, levelInfo.id, false);
                        if (unitList == null)
                        {
                            Debug.LogErrorFormat("{0} unitList is null, level Id : {1}", TAG, levelInfo.id);
                            DontHaveCourse();
                            return;
                        }

                        EnterUnit(courseInfo.subject, courseInfo.templateId, levelInfo.id, courseInfo.unitSequence);
                    }
                    else
                    {
                        EnterUnit(courseInfo.subject, courseInfo.templateId, levelInfo.id, unitInfo.sequence);
                    }
                }
            }
        }

        /// <summary>
        /// Checks template, level and unit again from AppProxy's cache, requests the unit's live
        /// list, then stores a LocationUnitData with autoEnter so the class center can open that
        /// unit. The modal wait opened in ExecuteAsync is closed here after the live-list request,
        /// or in DontHaveCourse on failure.
        /// </summary>
        private async void EnterUnit(int subjectId, int templateId, int levelId, int unitSequence)
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            //获取课程模板信息
            var templateInfo = appProxy.GetCourseTemplate(subjectId, templateId);
            if (templateInfo == null)
            {
                Debug.LogErrorFormat("{0} templateInfo is null, template id is : {1}", TAG, templateId);
                DontHaveCourse();
                return;
            }

            //获取课程级别信息
            var levelInfo = templateInfo.GetCourseLevel(levelId);
            if (levelInfo == null)
            {
                Debug.LogErrorFormat("{0} levelInfo is null, level id is : {1}", TAG, levelId);
                DontHaveCourse();
                return;
            }

            //获取课程单元
            var unitInfo = levelInfo.GetUnitBySequence(unitSequence);
            if (unitInfo == null)
            {
                Debug.LogErrorFormat("{0} unit is null, unit sequence is : {1}", TAG, unitSequence);
                DontHaveCourse();
                return;
            }

            

            await appProxy.RequestUnitLiveList(levelInfo.subjectId, levelInfo.courseCategoryId, levelInfo);
            UIModule.CloseModalWait();

            // unitId comes from the resolved unit; the other ids are the ones passed in.
            var toUnit = new LocationUnitData();
            toUnit.subjectId = subjectId;
            toUnit.templateId = templateId;
            toUnit.levelId = levelId;
            toUnit.unitId = unitInfo.unitId;
            toUnit.autoEnter = true;
            appProxy.LocationUnit = toUnit;

            Facade.NavigateView("ClassCenter2.Main");
        }

        /// <summary>
        /// The modal wait is closed first so that every failure path removes it. The message is
        /// skipped when WebAPI reports the request was canceled.
        /// </summary>
        private async void DontHaveCourse()
        {
            UIModule.CloseModalWait();
            if (WebAPI.Instance.IsRequestCanceled)
                return;

            await UIModule.MsgBox("您没有对应的巩固内容哦～", "详情请咨询指导师");
        }

        /// <summary>
        /// No lookups or modal wait happen here. The whole course info, with subject and category,
        /// goes into LessonProxy's locationUnit with autoEnter and isHere set, and the universal
        /// homepage is opened.
        /// </summary>
        private void ExecuteUniversal(LiveCourseInfo courseInfo)
        {
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

            var toUnit = new LocationUnitData();
            toUnit.subjectId = courseInfo.subject;
            toUnit.courseCategoryId = courseInfo.courseCategoryId;
            toUnit.liveCourseInfo = courseInfo;
            toUnit.autoEnter = true;
            toUnit.isHere = true;

            lessonProxy.model.locationUnit = toUnit;
            Facade.NavigateView("HomepageView.Universal");
        }
    }
}
