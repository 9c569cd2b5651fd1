/*
 * Fetches course structure (levels, units, homework) and scoreboard and ranking data from the
 * shared WebAPI instance, parses the JSON replies into model objects, and hands them back. Most
 * failures are turned into a null or false result after logging, so callers must check for these.
 * The unit and level methods first look in the cached subject → template → level hierarchy in
 * _courseData and send a request only when the cache is empty or a refresh is forced. When
 * IsFilterSoftPython is true and subjectId is 19, content-type filters are added. Ranking results
 * do not go back to the caller; they are published through a Facade notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Newtonsoft.Json;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using static System.String;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Requests one level's unit list and parses only the first element of the returned data
        /// array into a new LessonLevel. The result is not cached. It returns null when data is
        /// missing or empty, when errorCode is non-zero, or when any exception occurs, so a null
        /// does not show which of these happened.
        /// </summary>
        public async FSTask<LessonLevel> GetCourseUnitsV5(long userId, int subjectId, int levelId)
        {
            try
            {
                WebAPI webapi = WebAPI.Instance;
                await webapi.RequestCourseUnitListV5(userId, levelId);
                // The filter flag is awaited after the request and only takes effect for subject
                // 19. errorCode is then read from the shared WebAPI instance, so the check expects
                // that field to still hold this request's outcome.
                var isFilterSoft = await IsFilterSoftPython();
                if (webapi.errorCode == 0)
                {
                    var _levelData = webapi.requestedData["data"];
                    // Any elements after the first are ignored. An empty array returns null rather
                    // than throwing.
                    if (_levelData != null && _levelData.IsArray && _levelData.Count > 0)
                    {
                        var levelData = new LessonLevel();
                        levelData.FromJson(_levelData[0]);
                        levelData.subjectId = subjectId;
                        
                        // The filter keeps a unit if its content type is HARDWARE_PROJECT or if it
                        // is live. Example: units (SOFT_PROJECT, not live), (HARDWARE_PROJECT, not
                        // live) and (SOFT_PROJECT, live) leave the last two. A unit whose unitInfo
                        // is null would throw inside the lambda, which the catch below turns into
                        // a null result.
                        if ((isFilterSoft && subjectId == 19))
                        {
                            // 硬编过滤
                            var unitsData =
                                levelData.unitsData.Where(u =>
                                    u.unitInfo.unitContentType == "HARDWARE_PROJECT" ||
                                    u.unitInfo.isLive).ToArray();
                            levelData.unitsData = unitsData;
                        }
                        return levelData;
                    }

                    return null;
                }

                // Throwing here only routes a non-zero errorCode into the catch below, so callers
                // always get null and never an exception.
                throw new Exception($"errorCode: {webapi.errorCode}, errorMsg: {webapi.errorMsg}");
            }
            catch (Exception e)
            {
                var errMsg = e;
                Debug.LogError($"GetCourseUnitsV5 exception {errMsg.Message}");
                return null;
            }
        }
        #region 获取服务端数据管理

        /// <summary>
        /// Walks the cached hierarchy and returns null without any request if the subject, template
        /// or level is missing. The level must already be in _courseData before this is called. On
        /// success it returns the level's own units list, not a copy.
        /// </summary>
        public async FSTask<List<UnitItemMoton>> GetCourseUnitList_Moton(long userId, int subjectId, int templateId,
            int levelId, bool forceRequest = false)
        {
            // 尝试从服务端获取关卡单元列表，优先尝试本地的数据， 降低请求频率
            // 假设已经获取课程列表
            var subject = _courseData.GetSubject(subjectId);
            if (subject == null)
                return null;
            var template = subject.GetTemplate(templateId);
            if (template == null)
                return null;
            var level = template.GetCourseLevel(levelId);
            if (level == null)
                return null;
            // An empty cached list counts as "not loaded". A level that really has zero units is
            // therefore requested again on every call, even when forceRequest is false.
            if (level.units.Count > 0 && !forceRequest)
            {
                return level.units;
            }

            try
            {
                WebAPI webapi = WebAPI.Instance;
                // These config names select what the unit request includes. getCourseTemplate
                // sends the same three names.
                var includeConfigs = new string[]
                {
                    "levelUnitList", "homework",
                    "mistakeBook"
                };
                var isFilter = await IsFilterSoftPython();
                string[] excludeConfigs = null;
                if (subjectId == 19 && isFilter)
                {
                    // For subject 19 with the filter on, this excludes HARDWARE_PROJECT units on
                    // the server side. GetCourseUnitsV5 instead keeps hardware or live units, so
                    // the two methods can return different unit sets for the same level.
                    excludeConfigs = new string[] { "HARDWARE_PROJECT" };
                }

                await webapi.RequestCourseUnitList(userId, subjectId, templateId, levelId, includeConfigs,
                    excludeConfigs);
                if (webapi.errorCode == 0)
                {
                    var levelUnitsData = webapi.requestedData["data"];
                    // The parse result is not checked. Whatever level.units holds afterwards is
                    // returned, even if parsing failed partway.
                    level.TryParseUnits(levelUnitsData);
                    return level.units;
                }

                throw new Exception($"errorCode: {webapi.errorCode}, errorMsg: {webapi.errorMsg}");
            }
            catch (Exception e)
            {
                var errMsg = e;
                var oriErrorMsg = $"RequestCourseUnitList exception: {errMsg.Message}";
                Debug.LogError(oriErrorMsg);
                return null;
            }
        }

        /// <summary>
        /// Returns the template's cached level list when it is non-empty. This method has no force
        /// flag, so once levels are loaded, later calls never refetch them.
        /// </summary>
        public async FSTask<List<CourseLevel>> GetCourseLevelList(long userId, int subjectId, int templateId)
        {
            var subject = _courseData.GetSubject(subjectId);
            if (subject == null)
                return null;
            var template = subject.GetTemplate(templateId);
            if (template == null)
                return null;
            if (template.courseLevelList.Count > 0)
            {
                return template.courseLevelList;
            }

            try
            {
                // 请求关卡数据
                WebAPI webapi = WebAPI.Instance;
                // Both filter arrays stay null unless subject 19 filtering applies. They are
                // passed to the request as they are.
                JsonData hardwareTypes = null;
                JsonData excludeHardTypes = null;
                var isFilter = await IsFilterSoftPython();
                if (subjectId == 19 && isFilter)
                {
                    // When filtering, the request asks for the SOFT_PROJECT and CONTEST content
                    // types and sends a one-element exclude array holding 0.
                    hardwareTypes = new JsonData();
                    hardwareTypes.SetJsonType(JsonType.Array);
                    hardwareTypes.Add("SOFT_PROJECT");
                    hardwareTypes.Add("CONTEST");
                    excludeHardTypes = new JsonData();
                    excludeHardTypes.SetJsonType(JsonType.Array);
                    excludeHardTypes.Add(0);
                }

                await webapi.RequestCourseLevelList(this.UserId, subjectId, templateId, hardwareTypes,
                    excludeHardTypes);
                if (webapi.errorCode == 0)
                {
                    var levelItemData = webapi.requestedData["data"];
                    template.TryParseLevelItems(levelItemData);
                    // Sets subjectId on every level now in the template's list, so each
                    // CourseLevel carries its subject like the LessonLevel in GetCourseUnitsV5.
                    foreach (var level in template.courseLevelList)
                    {
                        level.subjectId = subjectId;
                    }

                    return template.courseLevelList;
                }

                throw new Exception($"errorCode:{webapi.errorCode}, errorMsg:{webapi.errorMsg}");
            }
            catch (Exception e)
            {
                var errMsg = e;
                Debug.LogErrorFormat("GetCourseLevelList exception:{0}", errMsg.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds the request from the current learning unit's subject, unit, class and template
        /// ids and from the learning template's courseCategoryId. There is no try/catch here, so
        /// exceptions from the request or from GetLearningTemplate reach the caller, unlike the
        /// neighbouring methods.
        /// </summary>
        public async FSTask<MortonHomework> GetHomeworkUnitInfo(int homeworkId)
        {
            var id = GetLearningUnit();
            if (id == null)
                return null;
            WebAPI webapi = WebAPI.Instance;
            // -1: not asked for one question (as the other unit-wide callers pass).
            await webapi.MortonListHomewrok(UserId, id.subjectId, id.unitId, id.classId, id.templateId, homeworkId,
                GetLearningTemplate().courseCategoryId, -1);
            // A non-zero errorCode and a failed TryParse both end in the same null result.
            if (webapi.errorCode == 0)
            {
                MortonHomework homework = new MortonHomework();
                if (homework.TryParse(webapi.requestedData["data"]))
                {
                    return homework;
                }
            }

            return null;
        }

        #endregion

        #region 成绩板数据管理

        // 获取成绩板实时数据
        public async FSTask<List<CGSItemData>> GetCGSScoreDatas(long userId, int levelId)
        {
            // Builds one CGSItemData per entry that has an int-typed unitId; other entries are
            // dropped silently. Each remaining field is set only when its JSON value has the
            // expected type, otherwise it keeps its default.
            try
            {
                // 请求关卡数据
                WebAPI webapi = WebAPI.Instance;
                await webapi.RequestUnitScore(UserId, levelId);
                if (webapi.errorCode == 0)
                {
                    var scoreDatas = webapi.requestedData["data"];
                    if (scoreDatas != null && scoreDatas.IsArray)
                    {
                        List<CGSItemData> result = new List<CGSItemData>();
                        foreach (JsonData scoreData in scoreDatas)
                        {
                            if(scoreData.ContainsKey("unitId") && scoreData["unitId"].IsInt)
                            {
                                int unitId = (int)scoreData["unitId"];
                                CGSItemData cgsItemData = new CGSItemData(unitId);
                                // LitJson stores a whole number such as 90 as an int, so IsDouble
                                // is false and the score stays at its default. A value such as
                                // 87.9 is truncated to 87 by the cast.
                                if(scoreData["score"] != null && scoreData["score"].IsDouble)cgsItemData.score = (int)(double)scoreData["score"];
                                if(scoreData["stars"] != null && scoreData["stars"].IsString)cgsItemData.starType = (string)scoreData["stars"];
                                if(scoreData["minCostSec"] != null && scoreData["minCostSec"].IsInt)cgsItemData.minTimeCost = (int)scoreData["minCostSec"];
                                if(scoreData["minCodeBlockCount"] != null && scoreData["minCodeBlockCount"].IsInt)cgsItemData.minBlockNum = (int)scoreData["minCodeBlockCount"];
                                result.Add(cgsItemData);
                            }
                        }
                        return result;
                    }
                    else
                    {
                        // Only a missing or non-array data body is an error. An empty array
                        // returns an empty list.
                        throw new Exception("GetCGSScore databody invalid");
                    }
                }
                else
                {
                    throw new Exception($"errorCode {webapi.errorCode}, errorMsg {webapi.errorMsg}");
                }
            }
            catch (Exception e)
            {
                var errorMsg = e;
                Debug.LogErrorFormat("GetCGSScore exception : {0}", errorMsg.ToString());
                return null;
            }
        }

        // 请求单元排行数据 目前akt和cgs都用同一套接口 根据type区分
        public async FSTask<bool> GetRankingList(long userId, int subjectId, int tenantId, string type, int offset, int size, int levelId, int unitId)
        {
            // The ranking data is not returned. It is sent as a notification payload, and the bool
            // only reports whether that notification was sent. The same request serves both
            // ranking kinds, told apart by type.
            try
            {
                // 请求关卡数据
                WebAPI webapi = WebAPI.Instance;
                await webapi.RequestRankingList(userId, subjectId, tenantId, type,  offset,  size,  levelId,  unitId);
                if (webapi.errorCode == 0)
                {
                    RankingListData result = new RankingListData();
                    var _result = webapi.requestedData["data"];
                    if (_result != null)
                    {
                        // The current user's entry also reads minCostSec and minCodeBlockCount.
                        // The entries in the full list read only score, rank, user fields and
                        // stars.
                        var myRankJsonData = _result["currUserRankItem"];
                        if (myRankJsonData != null)
                        {
                            var rankData = new UserRankScoreData();
                            if (myRankJsonData["score"] != null && myRankJsonData["score"].IsDouble) rankData.score = (int)(double)myRankJsonData["score"];
                            if (myRankJsonData["rank"] != null && myRankJsonData["rank"].IsInt) rankData.rank = (int)myRankJsonData["rank"];
                            if (myRankJsonData["minCostSec"] != null && myRankJsonData["minCostSec"].IsInt) rankData.minTimeCost = (int)myRankJsonData["minCostSec"];
                            if (myRankJsonData["minCodeBlockCount"] != null && myRankJsonData["minCodeBlockCount"].IsInt) rankData.minBlockNum = (int)myRankJsonData["minCodeBlockCount"];
                            // LitJson keeps integers beyond int range as long, so IsInt is false
                            // for them and userId stays at its default.
                            if (myRankJsonData["userId"] != null && myRankJsonData["userId"].IsInt) rankData.userId = (int)myRankJsonData["userId"];
                            if (myRankJsonData["userName"] != null && myRankJsonData["userName"].IsString) rankData.userName = (string)myRankJsonData["userName"];
                            if (myRankJsonData["userAvatar"] != null && myRankJsonData["userAvatar"].IsString) rankData.userAvatar = (string)myRankJsonData["userAvatar"];
                            if (myRankJsonData["stars"] != null && myRankJsonData["stars"].IsString) rankData.starType = (string)myRankJsonData["stars"];
                            result.myScoreData = rankData;
                        }
                        var allUsrRankDatas = _result["userRankItemList"];
                        if (allUsrRankDatas != null && allUsrRankDatas.IsArray)
                        {
                            foreach (JsonData temp in allUsrRankDatas)
                            {
                                var rankData = new UserRankScoreData();
                                if (temp["score"] != null && temp["score"].IsDouble) rankData.score = (int)(double)temp["score"];
                                if (temp["rank"] != null && temp["rank"].IsInt) rankData.rank = (int)temp["rank"];
                                if (temp["userId"] != null && temp["userId"].IsInt) rankData.userId = (int)temp["userId"];
                                if (temp["userName"] != null && temp["userName"].IsString) rankData.userName = (string)temp["userName"];
                                if (temp["userAvatar"] != null && temp["userAvatar"].IsString) rankData.userAvatar = (string)temp["userAvatar"];
                                if (temp["stars"] != null && temp["stars"].IsString) rankData.starType = (string)temp["stars"];
                                result.allUserScoreDatas.Add(rankData);
                            }
                        }
                        // Sent whenever data is non-null, even if both the current-user item and
                        // the list are absent. Listeners then get an empty RankingListData.
                        Facade.SendNotification("ON_CACULATE_BOARD_SUM_SCORE", result);
                        return true;
                    }
                    // A null data body with errorCode 0 returns false without logging, unlike the
                    // error paths.
                    return false;

                }
                else
                {
                    throw new Exception($"errorCode {webapi.errorCode}, errorMsg {webapi.errorMsg}");
                }
            }
            catch (Exception e)
            {
                var errorMsg = e;
                Debug.LogErrorFormat("GetRankingList exception : {0}", errorMsg.ToString());
                return false;
            }
        }

        /// <summary>
        /// Builds a fresh CourseTemplate that is not attached to _courseData. It requests the level
        /// list with empty filter arrays, then loads units for every level. Any failed level
        /// request throws and discards the whole template, so the result is all levels with units,
        /// or null.
        /// </summary>
        public async FSTask<CourseTemplate> getCourseTemplate(long userId, int subjectId, int templateId)
        {
            try
            {
                // 请求模版数据
                WebAPI webapi = WebAPI.Instance;
                // No filters: empty arrays, which the request leaves out of the body.
                var noContentTypes = new JsonData();
                noContentTypes.SetJsonType(JsonType.Array);
                var noUnitShowTypes = new JsonData();
                noUnitShowTypes.SetJsonType(JsonType.Array);
                await webapi.RequestCourseLevelList(userId, subjectId, templateId, noContentTypes, noUnitShowTypes);
                if (webapi.errorCode == 0)
                {
                    var levelListJson = webapi.requestedData["data"];
                    var template = new CourseTemplate();
                    template.TryParseLevelItems(levelListJson);
                    // 请求关卡数据
                    foreach (CourseLevel courseLevel in template.courseLevelList)
                    {
                        // Levels are fetched one at a time and each request is awaited before the
                        // next. N levels cost N+1 requests, and the errorCode checked below
                        // belongs to this level's unit request.
                        await webapi.RequestCourseUnitList(userId, subjectId, templateId, courseLevel.id,
                            new string[] { "levelUnitList", "homework", "mistakeBook" }, null);
                        if (webapi.errorCode == 0)
                        {
                            var levelUnitsData = webapi.requestedData["data"];
                            courseLevel.TryParseUnits(levelUnitsData);
                        }
                        else
                        {
                            throw new Exception($"errorCode {webapi.errorCode}, errorMsg {webapi.errorMsg}");
                        }
                    }
                    return template;

                }
                else
                {
                    throw new Exception($"errorCode:{webapi.errorCode}, errorMsg:{webapi.errorMsg}");
                }
            }
            catch (Exception e)
            {
                var errMsg = e;
                // The log text names GetCourseLevelList, so failures from this method appear in
                // logs under that name.
                Debug.LogErrorFormat("GetCourseLevelList exception:{0}", errMsg.Message);
                return null;
            }
        }
        #endregion
    }
}
