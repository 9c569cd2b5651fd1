/*
 * Fetches course configuration and learning progress from the server and turns the JSON replies
 * into course model objects. Each method awaits a request on the shared `WebAPI.Instance`, then
 * reads that instance's `errorCode` and `requestedData` to get the reply, so the read must follow
 * its own await. Template, unit-detail and progress methods parse nested JSON into new objects and
 * return them. Recommendation lookups instead write the selected template, level and unit into the
 * subject records held by `_courseData`, which `GetRecommendedSubjectDataByConfig` then reuses as
 * a cache. Most failures are logged and turned into a null or empty result rather than passed on
 * to the caller.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Spine.Unity;
using UnityEngine.Video;
using VeryFS.Creation.Common;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Creation.Runtime;
using Scripts.Application;


namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Builds a `CourseTemplate` with its levels and their units from the template reply. Each
        /// level goes into both `courseLevelList`, which keeps server order, and `courseLevelsDic`,
        /// which is keyed by level id. A nonzero error code is only logged, and the method then
        /// returns null.
        /// </summary>
        public async FSTask<CourseTemplate> ReqeustTemplateConfig(long userId, int subjectId, int templateId)
        {
            try
            {
                var webApi = WebAPI.Instance;
                await webApi.ReqeustTemplateConfig(this.UserId, subjectId, templateId);

                if(webApi.errorCode == 0)
                {
                    // The `templateInfo` field holds a JSON string rather than an object, so it is
                    // cast to string and parsed a second time below.
                    LitJson.JsonData dataJson = webApi.requestedData["data"];
                    if (dataJson != null && dataJson["templateInfo"] != null)
                    {
                        LitJson.JsonData dataBody = LitJson.JsonMapper.ToObject((string)dataJson["templateInfo"]);
                        CourseTemplate courseTemplate = new CourseTemplate();
                        courseTemplate.templateId = (int)dataBody["id"];
                        courseTemplate.templateName = (string)dataBody["name"];
                        LitJson.JsonData levelArray = dataBody["levels"];
                        // A reply without a `levels` array still yields a template with the id and
                        // name filled in and empty level lists.
                        if (levelArray != null && levelArray.IsArray)
                        {
                            foreach (LitJson.JsonData levelData in levelArray)
                            {
                                CourseLevel courseLevel = new CourseLevel();
                                courseLevel.id = (int)levelData["id"];
                                courseLevel.templateId = courseTemplate.templateId;
                                LitJson.JsonData unitArray = levelData["units"];
                                if (unitArray != null && unitArray.IsArray)
                                {
                                    foreach (LitJson.JsonData unitData in unitArray)
                                    {
                                        // Each unit keeps copies of its level and template ids, so
                                        // code holding only a unit can find its parents.
                                        UnitItemMoton unitItem = new UnitItemMoton();
                                        unitItem.unitId = (int)unitData["id"];
                                        courseLevel.units.Add(unitItem);
                                        unitItem.levelId = courseLevel.id;
                                        unitItem.templateId = courseTemplate.templateId;
                                    }
                                }
                                courseTemplate.courseLevelList.Add(courseLevel);
                                // `Dictionary.Add` throws on a repeated level id. The catch below
                                // then logs it and the whole method returns null, even though
                                // `courseLevelList` already holds the level.
                                courseTemplate.courseLevelsDic.Add(courseLevel.id, courseLevel);
                            }
                        }
                        return courseTemplate;
                    }
                    else
                    {
                        return null;
                    }                        
                }
                else
                {
                    Debug.Log("ReqeustTemplateConfig error uid = " + userId);
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("ReqeustTemplateConfig exception {0}", ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Builds a `UnitItemDetailInfo` holding the unit's parts, each with its parsed chapters,
        /// from the unit config reply. A missing `unitInfo` gives null, and so does any exception,
        /// including the one thrown for a nonzero error code.
        /// </summary>
        public async FSTask<UnitItemDetailInfo> RequestUnitDetailConfig(int subjectId, int unitId)
        {
            try
            {
                var webApi = WebAPI.Instance;
                await webApi.RequestUnitConfig(subjectId, unitId);
                if(webApi.errorCode == 0)
                {
                    LitJson.JsonData dataJson = webApi.requestedData["data"];
                    if (dataJson != null && dataJson["unitInfo"] != null)
                    {
                        // As with templates, `unitInfo` arrives as a JSON string and is parsed
                        // again into an object.
                        LitJson.JsonData dataBody = LitJson.JsonMapper.ToObject((string)dataJson["unitInfo"]);
                        UnitItemDetailInfo unitItem = new UnitItemDetailInfo();
                        unitItem.id = (int)dataBody["id"];
                        //解析parts
                        LitJson.JsonData jsonPartsData = dataBody["parts"];
                        if (jsonPartsData != null && jsonPartsData.IsArray)
                        {
                            foreach (LitJson.JsonData jsonPartItem in jsonPartsData)
                            {
                                LitJson.JsonData chapObj = jsonPartItem["chapters"];
                                // A part with no `chapters` array is skipped and no `Part` is
                                // added, so the indexes in `unitItem.parts` can differ from the
                                // server's. For example, if three parts arrive and the second has
                                // no chapters, the third part ends up at index 1.
                                if (chapObj != null && chapObj.IsArray)
                                {
                                    Part part = new Part();
                                    unitItem.parts.Add(part);
                                    foreach (LitJson.JsonData aChap in chapObj)
                                    {
                                        var chapter = new MortonUnitChapter();
                                        chapter.TryParse(aChap);
                                        part.chapters.Add(chapter);
                                    }
                                }
                            }
                        }
                        return unitItem;
                    }
                    else
                    {
                        return null;
                    }
                            
                }                
                else
                {
                    // This throw is caught just below, so callers see the same null for a server
                    // error as for a missing `unitInfo`.
                    throw new Exception($"RequestUnitConfig errorCode {webApi.errorCode}, errorMsg {webApi.errorMsg}");
                }         
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("RequestUnitDetailConfig exception {0}", ex.ToString());
            }
            return null;
        }

        //根据默认推荐的课程判断，当前用户是否能挑战新课程
        public async FSTask RefreshChallengeCourseState()
        {
            // 旧教材相关课程 subjectId=0
            if (IsOldScratchCourse(0)) // 原来的课程
            {
                // The flag is cleared before the request, so a failed call, a nonzero error code
                // or a reply without `canEnter` all leave it false.
                HasChallengeCourse = false;
                var webApi = WebAPI.Instance;
                try
                {
                    await webApi.GetChallengeCourseState(UserId);
                    if (webApi.errorCode == 0)
                    {
                        LitJson.JsonData dataJson = webApi.requestedData["data"];
                        if (dataJson != null && dataJson.ContainsKey("canEnter"))
                        {
                            var canEnter = (bool)dataJson["canEnter"];
                            HasChallengeCourse = canEnter;
                        }
                    }
                }
                catch (Exception ex)
                {
                    HotLog.Error("GetChallengeCourseState Exception: " + ex.Message);
                }
            }
        
        }
    
        /// <summary>
        /// Returns the cached subject when its stored selection already matches the requested
        /// template and level. For example, with `SelectedTemplateId` 5 and `SelectedLevelId` 2, a
        /// call with `tId` 5 and `lId` 2 makes no request. A stored template id of 0 or less always
        /// triggers a fetch.
        /// </summary>
        public async FSTask<SubjectData> GetRecommendedSubjectDataByConfig(SubjectItemDefine oneSubject, int tId, int lId)  
        {
            var oneSubjectInfo = _courseData.GetSubject(oneSubject.id);
            if(
                oneSubjectInfo!=null && oneSubjectInfo.SelectedTemplateId >0 && 
                oneSubjectInfo.SelectedTemplateId == tId &&
                oneSubjectInfo.SelectedLevelId == lId
            )
            {
                return oneSubjectInfo;
            }
            else
            {
                // Wraps the one subject in an array, because the recommendation request takes a
                // list of subjects.
                return await GetRecommendedSubjectData(new [] {oneSubject}, tId, lId);
            }   
        }      

        /// <summary>
        /// Asks the server for the recommended plan and stores its first subject's template, level
        /// and unit ids on that subject's `SelectedTemplateId`, `SelectedLevelId` and
        /// `SelectedUnitId`. The default of -1 for `tId` and `lId` is passed through to the request
        /// as given. Returns the updated `SubjectData`, or null on any failure.
        /// </summary>
        public  async FSTask<SubjectData> GetRecommendedSubjectData(SubjectItemDefine[] subjects, int tId = -1, int lId = -1)
        {                      
            try
            {
                var webApi = WebAPI.Instance;
                await webApi.RequestRecommendedUnit(UserId,subjects,tId,lId);  
                if(webApi.errorCode == 0)
                {
                    LitJson.JsonData jsonData = webApi.requestedData["data"];
                    if(jsonData != null && jsonData.ContainsKey("plans"))
                    {
                        var plans = jsonData["plans"];

                        int suId = -1;  //科目
                        int tempId = -1;  //模板
                        int levelId = -1;  //级别
                        int unitId = -1; //recommendLessonId 单元

                        SubjectData subjectData = null;
                        
                        // An empty `plans` array returns null without an exception or a log line.
                        // Only `plans[0]` is ever read.
                        if(plans!=null && plans.Count>0)
                        {         
                            suId = (int)plans[0]["subjectId"];
                            // The subject record is taken from `_courseData`. If that gives null,
                            // the next assignment throws, and the catch logs it and returns null.
                            subjectData = _courseData.GetSubject(suId);

                            tempId = (int)plans[0]["templateId"];
                            subjectData.SelectedTemplateId = tempId;

                            // If `levels` or `units` is missing or empty, the matching Selected
                            // field keeps its earlier value. So a subject can end up with a new
                            // template id alongside the level or unit from a previous
                            // recommendation.
                            if(plans[0].ContainsKey("levels"))
                            {
                                var levels = plans[0]["levels"];
                                if(levels!=null && levels.Count>0)
                                {
                                    levelId = (int)levels[0]["id"];
                                    subjectData.SelectedLevelId = levelId;
                                    if(levels[0].ContainsKey("units"))
                                    {
                                        var units = levels[0]["units"];
                                        if(units!=null && units.Count>0)
                                        {
                                            unitId = (int)units[0]["id"];
                                            subjectData.SelectedUnitId = unitId;
                                        }                                        
                                    }
                                }
                            }
                        }
                        return subjectData;
                    }
                    else
                    {
                        throw new Exception("RequestRecommendedUnit dataBody is wrong");  
                    }           
                                                                    
                }
                else
                {
                    throw new Exception($"RequestRecommendedUnit errorcode = {webApi.errorCode}, errorMsg = {webApi.errorMsg}");
                }       
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("GetRecommendedUnit Exception {0}", ex.Message);
            }
            return null;
                                  
        }


        /// <summary>
        /// Fetches chapter-level progress for one unit and records, for each chapter node, its
        /// `chapterId`, `firstEndTime` and `lastBeginTime` on a new `UnitLearningProgress`.
        /// </summary>
        public async FSTask<UnitLearningProgress> GetUnitLearningProgress_new(long userId, int classId, int subjectId, int templateId, int unitId, bool extendLesson=false, int tenantId=0)
        {
            try
            {
                var webApi = WebAPI.Instance;
                // The "chapter" granularity with only this unit id and an empty chapter list asks
                // for every chapter of the unit.
                await webApi.RequestUnitLearningProgress(userId, subjectId, classId, templateId, new string[] { "chapter" }, new int[] { unitId }, new int[] { }, true, tenantId,extendLesson);
                if (webApi.errorCode == 0)
                {
                    LitJson.JsonData dataJson = webApi.requestedData["data"];
                    if (dataJson != null)
                    {
                        UnitLearningProgress learningProcess = new UnitLearningProgress();
                        learningProcess.unitId = unitId;

                        LitJson.JsonData jsonNodeList = dataJson;
                        foreach (LitJson.JsonData node in jsonNodeList)
                        {
                            // The explicit casts throw if a node lacks one of these fields. The
                            // whole result is then dropped, and the method logs and returns null.
                            learningProcess.AddEndChapter((int)node["chapterId"], (long)node["firstEndTime"], (long)node["lastBeginTime"]);
                        }

                        return learningProcess;
                    }
                    else
                    {
                        throw new Exception("RequestUnitLearningProgress response data is null");
                    }
                }
                else
                {
                    throw new Exception($"RequestUnitLearningProgress error code={webApi.errorCode} errorMsg={webApi.errorMsg}");
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("GetUnitLearningProgress Exception {0}", ex.ToString());
            }
            return null;
        }
        /// <summary>
        /// Fetches scene-level progress for one chapter. It collects the unlocked scenes, the most
        /// recently started scene and a node per scene with its `firstEndTime`. Unlike the other
        /// progress methods, failure returns an empty `ChapterLearningProcess` instead of null.
        /// </summary>
        public async FSTask<ChapterLearningProcess> GetLatestUnitLearningProgress(Dravilix.Morton3D.Player.Config.Course course, long userId, int classId, int subjectId, int templateId,int unitId,int chapterId, bool extendLesson = false, int tenantId = 0)
        {
            try
            {
                var webApi = WebAPI.Instance;
                await webApi.RequestUnitLearningProgress(userId, subjectId, classId, templateId, new string[] { "scene" }, new int[] { unitId }, new int[] {chapterId}, true, tenantId, extendLesson);
                if (webApi.errorCode == 0)
                {
                    LitJson.JsonData dataJson = webApi.requestedData["data"];
                    if(dataJson!=null)
                    {
                        ChapterLearningProcess learningProcess = new ChapterLearningProcess();

                        // Starting at -1 means the first scene read always becomes `lastSceneId`,
                        // even when its `firstBeginTime` is 0 (never started).
                        long maxSceneTime = -1;
                        LitJson.JsonData jsonNodeList = dataJson;
                        foreach (LitJson.JsonData node in jsonNodeList)
                        {
                            try
                            {
                                var sceneId = (int)node["sourceId"];
                                var firstBeginTime = (long)node["firstBeginTime"];
                                // In the offline build, scene ids that the local course does not
                                // contain are skipped entirely. They are not unlocked, not counted
                                // for `lastSceneId` and get no node.
                                if (AppDefines.IsOfflineVersion)
                                {
                                    var n = course.GetNodeById(sceneId);
                                    if (n == null)
                                    {
                                        //离线阶段服务器返回空的场景id 忽略
                                        continue;
                                    }
                                }
                              

                                // A scene counts as unlocked once it has a positive
                                // `firstBeginTime`. The strict comparison below keeps the earliest
                                // of tied scenes. For example, times 0, 300 and 300 unlock the
                                // second and third scenes and make the second the `lastSceneId`.
                                if (firstBeginTime > 0) learningProcess.unLockScenes.Add(sceneId);
                                if (firstBeginTime > maxSceneTime)
                                {
                                    maxSceneTime = firstBeginTime;
                                    learningProcess.lastSceneId = sceneId;
                                }

                                // `firstEndTime` is read with `ReadLong` rather than a cast,
                                // unlike `sourceId` and `firstBeginTime`, which throw if missing.
                                learningProcess.nodes.Add(new CourseNodeData() { id = sceneId, firstEndTime = node.ReadLong("firstEndTime") });
                            }
                            catch(Exception ex)
                            {
                                throw ex;
                            }
                        }     
                                 
                        return learningProcess;
                    }
                    else
                    {
                        throw new Exception("RequestUnitLearningProgress response data is null");
                    }
                    
                }
                else
                {
                    throw new Exception($"RequestUnitLearningProgress error code={webApi.errorCode} errorMsg={webApi.errorMsg}");
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("GetUnitLearningProgress Exception {0}", ex.ToString());
            }
            return new ChapterLearningProcess();
        }


        /// <summary>
        /// Finds the unit progress record with the latest `firstBeginTime` and returns its subject,
        /// template and class ids as a `CourseSummary`, or null on any failure.
        /// </summary>
        public async FSTask<CourseSummary> GetCourseSummary(long userId, int unitId, int tenantId=0)
        {
            try
            {
                var webApi = WebAPI.Instance;
                // The zeros for subject, class and template, with the "unit" granularity, ask for
                // this unit's records across every subject, class and template.
                await webApi.RequestUnitLearningProgress(userId, 0, 0, 0, new string[] { "unit" }, new int[] { unitId }, new int[] { }, true,tenantId);
                if (webApi.errorCode == 0)
                {
                    LitJson.JsonData dataJson = webApi.requestedData["data"];
                    if (dataJson != null && dataJson.Count>0)
                    {
                        // The search starts from the first record with a bar of 0. If no record
                        // has a positive `firstBeginTime`, the first record is the one used. For
                        // example, times 0, 50 and 50 select the second record.
                        long maxSceneTime = 0;

                        LitJson.JsonData newestSceneInfo = dataJson[0];

                        LitJson.JsonData jsonNodeList = dataJson;
                        foreach (LitJson.JsonData node in jsonNodeList)
                        {
                            long firstBeginTime = node.ReadLong("firstBeginTime");
                            if (firstBeginTime > maxSceneTime)
                            {
                                maxSceneTime = firstBeginTime;
                                newestSceneInfo = node;
                            }
                        }
                        var courseSummary = new CourseSummary();
                        courseSummary.subjectId = newestSceneInfo.ReadInt("subjectId");
                        courseSummary.templateId = newestSceneInfo.ReadInt("templateId");
                        courseSummary.classId = newestSceneInfo.ReadInt("classId");
                        return courseSummary;
                    }
                    else
                    {
                        throw new Exception("GetCourseSummary response data is null");
                    }
                }
                else
                {
                    throw new Exception($"GetCourseSummary error code={webApi.errorCode} errorMsg={webApi.errorMsg}");
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("GetCourseSummary Exception {0}", ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Loads the VIP entry configs for the given subject ids and hands them, keyed by `modeId`,
        /// to `SensorsAnalyticsAgent`. It returns nothing, and a null `data` leaves the existing
        /// configs untouched.
        /// </summary>
        public async FSTask RequestSensorVIPEntryConfig(long userId, string subjectIds)
        {
            try
            {
                var webApi = WebAPI.Instance;
                await webApi.RequestVipEntranceData(userId, subjectIds);
                if (webApi.errorCode == 0)
                {
                    LitJson.JsonData dataJson = webApi.requestedData["data"];
                    if(dataJson != null)
                    {
                        Dictionary<int, VIPEntryItem> dataItems = new Dictionary<int, VIPEntryItem>();
                        foreach(var item in dataJson)
                        {
                            var lineData = (LitJson.JsonData)item;
                            var dataItem = VIPEntryItem.TryParse(lineData);
                            // A duplicate modeId makes Add throw, and then SetVIPEntryConfigs
                            // is never called, so the earlier configs stay in place.
                            dataItems.Add(dataItem.modeId, dataItem);
                        }
                        // The configs are handed over only after every item has parsed, so a
                        // failure partway through never installs a partial set.
                        SensorsAnalyticsAgent.SetVIPEntryConfigs(dataItems);
                    }           
                }
                else
                {
                    throw new Exception($"GetCourseSummary error code={webApi.errorCode} errorMsg={webApi.errorMsg}");
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("GetCourseSummary Exception {0}", ex.ToString());
            }
        }
    }
}
