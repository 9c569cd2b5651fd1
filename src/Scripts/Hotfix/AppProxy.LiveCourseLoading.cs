/*
 * Loads a live course for this proxy: it reads course codes and unit details from the shared
 * WebAPI instance, sets up the live-course state, and then fetches and downloads unit content.
 * LiveCourseInit picks the learning data, then awaits PrepareMortonCourse, then
 * LiveCourseFillLiveCourseUnitData, and only then optionally calls DownloadMortonCourseSync. That
 * method fills the unit's URLs and then either starts a CourseProxy download or sends the
 * download-end notification directly. ReqUnitData builds a template, a level and a unit from room
 * data and attaches them to the cached subject. FindCommonCourseNode caches each unit's outline in
 * _nodeDic.
 */
using Dravilix.Morton3D.Player.Config;
using System;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using System.Collections.Generic;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities;
using System.Linq;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// The code is read from the WebAPI singleton's errorCode and requestedData after the
        /// await. A non-zero error code returns an empty string instead of null.
        /// </summary>
        public async FSTask<string> GetCourseCategoryId()
        {
            var webApi = WebAPI.Instance;
            await webApi.GetOJCode();
            if (webApi.errorCode == 0)
            {
                var datas = webApi.requestedData["data"];
                var code = datas["code"].ToString();
                return code;
            }

            return "";
        }

        public async FSTask<UnitItemDetailInfo> GetLevelUnitDetailInfo(int subjectId, int unitId, int categoryId)
        {
            // The userid comes from the AppProxy registered in the Facade, looked up by name,
            // rather than from this instance's field.
            var curThis = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            var webApi = WebAPI.Instance;
            
            await webApi.GetExamUnitItemDetail(curThis.userid, subjectId, unitId, categoryId);
            if (webApi.errorCode == 0)
            {
                var datas = webApi.requestedData["data"];
                UnitItemDetailInfo sectionProgressInfo = new UnitItemDetailInfo();
                sectionProgressInfo.TryParse(datas);

                return sectionProgressInfo;
            }
            // Callers get null whenever the request reports a non-zero error code.
            return null;
        }

        /// <summary>
        /// A null curData only logs and returns, leaving the flags untouched. Any exception after
        /// that is logged and followed by DisposeMortonLiveCourseData, so callers never see it
        /// thrown. The end-of-init log in finally runs on every path past the null check.
        /// </summary>
        public async FSTask LiveCourseInit(LiveCourseMorton.learningData curData, bool isStudent, bool download = true)
        {
            if (curData == null)
            {
                Debug.LogError("[Live course]  Initial data error!");
                return;
            }
            Debug.Log($"[Live Course] Init course. course info - [ classId:{curData.classId},  subjectId: {curData.subjectId}, templateId: {curData.templateId}, levelId: {curData.levelId}, unitId: {curData.unitId} ].");
            try
            {
                this.isStudent = isStudent;
                isInLiveCourse = true;

                // With no current class info, the record flag is set to false.
                VeryFS.Framework.App.AppModule.IsLiveCourseRecord = CurLiveClassInfo?.IsRecord ?? false;

                // The helper is destroyed and then re-initialised, so each init binds it to this
                // proxy from a fresh state.
                IMHelper.Instance.Destroy();
                IMHelper.Instance.Init(this);

                if (isStudent == false) //老师端
                {
                    var prevData = string.Empty;
                    prevData = PlayerPrefs.GetString("LiveCourseLearningInfo", "");
                    Debug.Log("[Live Course]  prevData: " + prevData);

                    // Saved learning data is rebuilt only from a non-blank JSON string stored
                    // under "LiveCourseLearningInfo".
                    var learningData2 = !string.IsNullOrWhiteSpace(prevData) ? new LiveCourseMorton.learningData(LitJson.JsonMapper.ToObject(prevData)) : null;
                    Debug.Log($"[Live Course]  rebuilded learning data: {learningData2}");
                    // The saved data wins only if its liveId is non-blank and both its liveId and
                    // unitId match curData. For example, a saved liveId "A" with unit 5 against a
                    // current "A" with unit 6 falls to the else branch, which adopts curData and
                    // saves it over the old entry.
                    if (learningData2 != null && !string.IsNullOrWhiteSpace(learningData2.liveId) && learningData2.liveId == curData.liveId && learningData2.unitId == curData.unitId) {
                        learningData = learningData2;
                    }
                    else {
                        learningData = curData;
                        LiveCourseSaveLearningData();
                    }

                    Debug.Log("[Live Course]  final learning data: " + learningData.ToJsonString());
                    prevData = null;
                    learningData2 = null;
                } 
                else
                {
                    learningData = curData;
                }

                Debug.Log($"[Live Course]  learningData - [ subjectId: {learningData.subjectId}, templateId: {learningData.templateId}, levelId: {learningData.levelId}, unitId: {learningData.unitId} ].");

                var courseProxy = (Facade.RetrieveProxy("CourseProxy") as CourseProxy);
                await PrepareMortonCourse(learningData);
                await LiveCourseFillLiveCourseUnitData(learningData);
                // Both flags are checked after the two awaits. isInLiveCourse may have been
                // cleared while they were pending, and that case stops before any download.
                if (!isMortonInitialed)
                {
                    Debug.Log("[Live Course] Init course failed.");
                    return;
                }
                if (!isInLiveCourse)
                {
                    Debug.Log("[Live Course] Leave course while init.");
                    return;
                }
                // Passing download as false ends init once the unit data is filled.
                if (download)
                {
                    await DownloadMortonCourseSync(courseProxy);
                }
                courseProxy = null;
            }
            catch (Exception err)
            {
                Debug.Log("[Live Course] Init course exception end.");
                Debug.LogError("[Live Course] Init error: " + err.Message);
                DisposeMortonLiveCourseData();
            }
            finally
            {
                Debug.Log("[Live Course] Init course end.");
            }
        }

        /// <summary>
        /// The lower-case and upper-case variants differ only in the flags: this one hides the
        /// side panel and disposes the open course view, the other does neither.
        /// </summary>
        public async FSTask leaveLiveCourse()
        {
            await this.LeaveLiveCourseMortonQuiz(disposeMultiWindow: true, disposeMortonLiveCourse: true);
        }

        public async FSTask LeaveLiveCourse()
        {
            await this.LeaveLiveCourseMortonQuiz(disposeMultiWindow: false, disposeMortonLiveCourse: false);
        }

        public async FSTask DownloadMortonCourseSync(CourseProxy courseProxy)
        {
            // Item2 and Item3 are the subject and course checks, and Item1 is the unit. They are
            // tested in that order, so only the first failure shows a message. The message text
            // depends on whether this is a student or a teacher.
            var learningData = GetLiveCourseLearningUnitData();
            if (!learningData.Item2) {
                int _ = await UIModule.MsgBoxMultiMian(I18NEx.Str("Error"), isStudent ? "直播课学科数据异常，请联系指导老师！" : "获取学科数据失败，请检查直播间配置!", MsgBoxType.Single);
                return;
            }
            if (!learningData.Item3) {
                int _ = await UIModule.MsgBoxMultiMian(I18NEx.Str("Error"), isStudent ? "直播课课程数据异常，请联系指导老师！" : "获取课程数据失败，请检查直播间配置!", MsgBoxType.Single);
                return;
            }
            if (learningData.Item1 == null) {
                int _ = await UIModule.MsgBoxMultiMian(I18NEx.Str("Error"), isStudent ? "直播课章节数据异常，请联系指导老师！" : "获取Unit数据失败，请检查直播间配置!", MsgBoxType.Single);
                return;
            }

            UnitItemMoton unit = learningData.Item1;
            // URL data is filled before either branch below, so both the real download and the
            // editor shortcut receive the filled unit.
            await LiveCourseFillUnitUrlData(courseProxy, unit);

            // In the editor with IsEditorLoadAsset set, nothing is downloaded. The unit is marked
            // downloaded and the chapter download-end event is sent at once with the unit.
            if (UnityEngine.Application.isEditor && ResourceModule.IsEditorLoadAsset) {
                this.isMortonDownloaded = true;
                VeryFacade.Instance.SendNotification("EVT_CHAPTER_DOWNLOAD_END", unit, null);
            }
            else {
                courseProxy.StartDownLoad(unit);
            }

            await FSTask.Delay(100);
        }

        /// <summary>
        /// 没有数据时从服务器请求数据，然后录制模拟unit数据
        /// </summary>
        public async FSTask<UnitItemMoton> ReqUnitData(int subjectId, int templateId, int levelId, int unitId)
        {
            try
            {
                // For a student in a regular class, an already-known learning unit is returned
                // without any network call. If its unitId differs from the requested one, a
                // mismatch box is shown and null is returned.
                if (CurLiveClassInfo.isRegularClassLive && isStudent)
                {
                    var learningUnit = GetLearningUnit();
                    if(learningUnit != null && learningUnit.unitId != unitId)
                    {
                        Debug.LogError($"[Live course]  Get learning unit data failed! subjectId: {subjectId}, templateId: {templateId}, levelId: {levelId}, unitId: {unitId}");
                        await UIModule.MsgBoxMultiMian("学习数据异常", "当前学习Unit与直播间不匹配", MsgBoxType.Single);
                        return null;
                    }
                    if(learningUnit != null)
                    {
                        return learningUnit;
                    }
                    learningUnit = null;
                }

                // The subject must already exist in _courseData, because the parsed template is
                // attached to it.
                var subjectData = _courseData.GetSubject(subjectId);
                if (subjectData == null) return null;

                var webApi = WebAPI.Instance;
                await webApi.RequestRoomUnitData(subjectId, templateId, levelId, unitId);
                if (webApi.errorCode == 0)
                {
                    // A response without a "data" key returns null quietly. A null "data" value
                    // throws instead, and that exception is caught below and also ends in null.
                    if (!webApi.requestedData.ContainsKey("data")) return null;

                    var datas = webApi.requestedData["data"];
                    if(datas == null)
                    {
                        throw new Exception("[Live Course] invalid room course data");
                    }

                    // template
                    var templateJson = datas["templateInfo"];
                    var template = new CourseTemplate();
                    if(template.TryParse(templateJson))
                        subjectData.AddTemplate(template);
                    else throw new Exception("[Live Course] invalid room template data");

                    // level
                    var levelJson = datas["levelInfo"];
                    // The level takes subjectId and templateId from the arguments and its category
                    // from the template just parsed. It is then registered in both the template's
                    // dictionary, keyed by level id, and its list.
                    var level = new CourseLevel();
                    if (level.TryParse(levelJson))
                    {
                        level.subjectId = subjectId;
                        level.templateId = templateId;
                        level.courseCategoryId = template.courseCategoryId;
                        template.courseLevelsDic.Add(level.id, level);
                        template.courseLevelList.Add(level);
                    }
                    else
                    {
                        throw new Exception("[Live Course] invalid room level data");
                    }

                    // unit
                    var unitJson = datas["unitInfo"];
                    // The unit inherits the ids of its level and template, and its courseLevel is
                    // the level's sequence. It is forced unlocked and appended to the level's
                    // units.
                    var unit = new UnitItemMoton();
                    if (unit.TryParse(unitJson))
                    {
                        unit.subjectId = subjectId;
                        unit.levelId = level.id;
                        unit.templateId = templateId;
                        unit.categoryId = level.courseCategoryId;
                        unit.courseLevel = level.sequence;
                        unit.locked = false;
                        level.units.Add(unit);
                    }
                    else
                    {
                        throw new Exception("[Live Course] invalid room unit data");
                    }

                    return unit;
                }
                else
                {
                    throw new Exception($"[Live Course] errorCode: {webApi.errorCode}, {webApi.errorMsg}");
                }
            }
            catch(Exception ex)
            {
                // Every failure in the try block, including a template, level or unit that fails
                // to parse or a non-zero error code, is logged here, and the method then returns
                // null.
                Debug.LogErrorFormat("[Live Course] ReqUnitData exception {0}", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Lazily created cache of course outlines keyed by unit id. A null outline is never
        /// stored, so it is requested again on the next call.
        /// </summary>
        private Dictionary<int, List<CourseNode>> _nodeDic;

        /// <summary>
        /// Returns the last node in the unit's outline order that is also in nodesB, using
        /// CourseNode's own equality. For an outline [a, b, c] and nodesB {a, b}, the result is b.
        /// The result is null if either side is null or nothing overlaps.
        /// </summary>
        private CourseNode FindCommonCourseNode(UnitItemMoton unit, IEnumerable<CourseNode> nodesB)
        {
            if (_nodeDic == null) {
                _nodeDic = new();
            }

            int unitId = (int)unit.unitId;
            List<CourseNode> nodesA;
            if (!_nodeDic.TryGetValue(unitId, out nodesA)) {
                nodesA = unit.GetCourseOutline();
                if (nodesA != null) {
                    _nodeDic[unitId] = nodesA;
                }
            }

            if (nodesA != null && nodesB != null) {
                HashSet<CourseNode> commonNodes = new(nodesB);
                return nodesA.LastOrDefault(node => commonNodes.Contains(node));
            }
            return null;
        }
    }
}
