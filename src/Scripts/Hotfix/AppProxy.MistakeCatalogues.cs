/*
 * Fetches the current user's mistake-review catalogues and subject lists from the shared WebAPI
 * instance and turns the JSON replies into the app's catalogue and subject objects. Each method
 * awaits a request (GetSiteCategory makes one per subject), then reads errorCode and requestedData
 * from that same WebAPI instance straight after the await. The three catalogue readers differ in
 * the reply shape they expect: one level per template entry, templates with nested level groups,
 * or flat levels with units. The two subject readers keep a fixed set of subject ids, replace the
 * short name with fixed display text and move Scratch to the front. Every method except
 * GetSiteCategory logs failures and returns null instead of throwing; GetSiteCategory lets
 * exceptions reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using VeryFS.Framework.App;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using ScratchIDE;
using UnityEngine.Networking;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Proxy是实现各个业务需求的方法的集合,它負責与model和server通信
    /// </summary>
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Builds one MistakeTempCatalogue per element of the reply's data array, each holding
        /// exactly one LevelCatalogue read from that same element. Entries are not merged by
        /// template, so two elements with templateId 7 yield two separate catalogues. Returns null
        /// after logging if the request reports a non-zero errorCode or if anything thrown while
        /// parsing reaches the catch.
        /// </summary>
        public async FSTask<List<MistakeTempCatalogue>> GetLevelCatalogue(int subjectId, int courseCategoryId)
        {
            var webAPI = WebAPI.Instance;
            
            try
            {
                AppProxy appProxy = Facade.RetrieveProxy(Name) as AppProxy;
                var useUnifiedProgram = await appProxy.IsFilterSoftPython();
                await webAPI.GetExamPaperLevelCatalogue(UserId, subjectId, courseCategoryId);
                if (webAPI.errorCode == 0)
                {
                    var list = new List<MistakeTempCatalogue>();
                    // Each data element holds the template fields, one level's fields and a
                    // unitsGroup array side by side on the same object.
                    var data = webAPI.requestedData["data"];
                    for (int i = 0; i < data.Count; i++)
                    {
                        var temp = data[i];
                        // Read once here and copied into every UnitInfo of this element; the
                        // catalogue's own templateId is read again from the same field, so both
                        // hold the same value.
                        var templateId = temp.ReadInt("templateId");
                        
                        {
                            MistakeTempCatalogue tempCatalogue = null;
                            tempCatalogue = new MistakeTempCatalogue();
                            tempCatalogue.templateId = temp.ReadInt("templateId");
                            tempCatalogue.templateName = temp.ReadString("templateName");

                            tempCatalogue.levelCatalogues = new List<LevelCatalogue>();
                            var levelCatalogue = new LevelCatalogue();
                            levelCatalogue.levelName = temp.ReadString("levelName");
                            levelCatalogue.levelId = temp.ReadInt("levelId");
                            // unitInfos is created lazily on the first unit, so a level whose
                            // unitsGroup is empty keeps a null unitInfos rather than an empty
                            // list, and callers have to check for null.
                            var unitInfos = temp["unitsGroup"];
                            for (var j = 0; j < unitInfos.Count; j++)
                            {
                                var unitInfo = unitInfos[j];
                                var info = new UnitInfo();
                                info.unitName = unitInfo.ReadString("unitName");
                                info.unitId = unitInfo.ReadInt("unitId");
                                info.unitSequence = unitInfo.ReadInt("unitSequence");
                                info.unitShowName = unitInfo.ReadString("unitShowName");

                                // subjectId comes from the method argument rather than the reply,
                                // and levelSequence from the outer element, so every unit of one
                                // element carries the same subject, level, sequence and template
                                // values.
                                info.subjectId = subjectId;
                                info.levelId = levelCatalogue.levelId;
                                info.levelSequence = temp.ReadInt("levelSequence");
                                info.templateId = templateId;
                                if (levelCatalogue.unitInfos == null)
                                {
                                    levelCatalogue.unitInfos = new List<UnitInfo>();
                                }

                                levelCatalogue.unitInfos.Add(info);
                            }

                            tempCatalogue.levelCatalogues.Add(levelCatalogue);
                            list.Add(tempCatalogue);
                        }
                    }


                    return list;
                }
                else
                {
                    // A non-zero errorCode is turned into an exception only so the catch block
                    // below logs it; the caller never sees the exception, only the null return.
                    throw new Exception(
                        $"RequestRecommendedUnit errorcode = {webAPI.errorCode}, errorMsg = {webAPI.errorMsg}");
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetLevelCatalogue Exception {0}", e.Message);
            }

            return null;
        }
        /// <summary>
        /// Reads a three-level reply: data is an array of templates, each with a levelGroup array
        /// of levels, each with a unitsGroup array of units. Unlike GetLevelCatalogue, one template
        /// here can hold several LevelCatalogue entries, and although subjectId is passed to the
        /// request, each unit's subjectId is read from the template object in the reply.
        /// </summary>
        public async FSTask<List<MistakeTempCatalogue>> GetMistakeLevelCatalogueV2(int subjectId, int courseCategoryId)
        {
            var webAPI = WebAPI.Instance;
            try
            {
                await webAPI.GetMistakeLevelCatalogueV2(UserId, subjectId, courseCategoryId);
                if (webAPI.errorCode == 0)
                {
                    var list = new List<MistakeTempCatalogue>();
                    var data = webAPI.requestedData["data"];
                    for (int i = 0; i < data.Count; i++)
                    {
                        var templateData = data[i];
                        var templateId = templateData.ReadInt("templateId");
                        MistakeTempCatalogue templateCatalogue = null;
                        templateCatalogue= new MistakeTempCatalogue();
                        templateCatalogue.templateId = templateData.ReadInt("templateId");
                        templateCatalogue.templateName = templateData.ReadString("templateName");
                        templateCatalogue.levelCatalogues=new List<LevelCatalogue>();
                        
                        // Example: a template whose levelGroup has two levels with three and zero
                        // units yields two LevelCatalogue entries, the first with three UnitInfo
                        // objects and the second with unitInfos still null.
                        for (var j = 0; j < templateData["levelGroup"].Count; j++)
                        {
                            var levelCatalogue=new LevelCatalogue();
                            var level= templateData["levelGroup"][j];
                            levelCatalogue.levelName = level.ReadString("levelName");
                            levelCatalogue.levelId = level.ReadInt("levelId");
                            for (var k = 0; k < level["unitsGroup"].Count; k++)
                            {
                                var info = new UnitInfo();
                                info.unitName = level["unitsGroup"][k].ReadString("unitName");
                                info.unitId = level["unitsGroup"][k].ReadInt("unitId");
                                info.unitSequence = level["unitsGroup"][k].ReadInt("unitSequence");
                                info.unitShowName = level["unitsGroup"][k].ReadString("unitShowName");
                                // subjectId, levelSequence and templateId come from the template
                                // object and only levelId from the level, so every unit under one
                                // template shares the same levelSequence whatever level it sits
                                // in.
                                info.subjectId = templateData.ReadInt("subjectId");
                                info.levelId = level.ReadInt("levelId");
                                info.levelSequence = templateData.ReadInt("levelSequence");
                                info.templateId = templateData.ReadInt("templateId");
                                if (levelCatalogue.unitInfos == null)
                                {
                                    levelCatalogue.unitInfos = new List<UnitInfo>();
                                }

                                levelCatalogue.unitInfos.Add(info);
                            }
                            templateCatalogue.levelCatalogues.Add(levelCatalogue);
                        }
                        list.Add(templateCatalogue);

                    }

                    return list;
                }
                else
                {
                    throw new Exception(
                        $"RequestRecommendedUnit errorcode = {webAPI.errorCode}, errorMsg = {webAPI.errorMsg}");
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetLevelCatalogue Exception {0}", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Reads a flat reply where each data element is one level with its own subject, level,
        /// sequence and template ids plus a unitsGroup array, producing one MistakeLevelCatalogue
        /// per element in reply order. The level-wide ids are stored on the catalogue itself, while
        /// each MistakeUnitInfo carries only unit fields.
        /// </summary>
        public async FSTask<List<MistakeLevelCatalogue>> GetMistakeLevelCatalogue(int subjectId, int courseCategoryId)
        {
            var webAPI = WebAPI.Instance;
            try
            {
                await webAPI.GetMistakeLevelCatalogue(UserId, subjectId, courseCategoryId);
                if (webAPI.errorCode == 0)
                {
                    var list = new List<MistakeLevelCatalogue>();
                    var data = webAPI.requestedData["data"];
                    for (int i = 0; i < data.Count; i++)
                    {
                        var temp = data[i];
                        var mistakeCatalogue=new MistakeLevelCatalogue();
                        mistakeCatalogue.subjectId = temp.ReadInt("subjectId");
                        mistakeCatalogue.levelId = temp.ReadInt("levelId");
                        mistakeCatalogue.levelSequence = temp.ReadInt("levelSequence");
                        mistakeCatalogue.levelName = temp.ReadString("levelName");
                        mistakeCatalogue.templateId = temp.ReadInt("templateId");
                        
                        
                        for (var j = 0; j < temp["unitsGroup"].Count; j++)
                        {
                            var mistakeUnitInfo = new MistakeUnitInfo();
                            mistakeUnitInfo.unitName = temp["unitsGroup"][j].ReadString("unitName");
                            mistakeUnitInfo.unitId = temp["unitsGroup"][j].ReadInt("unitId");
                            mistakeUnitInfo.unitSequence = temp["unitsGroup"][j].ReadInt("unitSequence");
                            mistakeUnitInfo.unitShowName = temp["unitsGroup"][j].ReadString("unitShowName");
                            
                            // Created lazily as in the other readers, so a level with no units
                            // keeps mistakeUnitInfos null.
                            if (mistakeCatalogue.mistakeUnitInfos == null)
                            {
                                mistakeCatalogue.mistakeUnitInfos = new List<MistakeUnitInfo>();
                            }

                            mistakeCatalogue.mistakeUnitInfos.Add(mistakeUnitInfo);
                        }
                        
                        list.Add(mistakeCatalogue);
                    }


                    return list;
                }
                else
                {
                    throw new Exception(
                        $"RequestRecommendedUnit errorcode = {webAPI.errorCode}, errorMsg = {webAPI.errorMsg}");
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetLevelCatalogue Exception {0}", e.Message);
            }

            return null;
        }
        //获取当前登录账户的错题模块信息
        public async FSTask<List<UserMistakeExamData>> GetExamPaperUserSubjectsExam()
        {
            // Requests exam-paper subjects for Scratch and Python with the "u3d" argument, then
            // keeps only entries whose subjectId is Scratch, Python or Hardware. Each kept entry
            // becomes one UserMistakeExamData with exactly one CourseCategoryInfo built from the
            // entry's courseCategoryId, and both the short name and that category's name are set
            // to the subject's fixed display text.
            var webAPI = WebAPI.Instance;
            try
            {
                await webAPI.GetExamPaperUserSubjectsExam(UserId, new []{SubjectsDefine.SCRATCH, SubjectsDefine.PYTHON}, "u3d");
                if (webAPI.errorCode == 0)
                {
                    List<UserMistakeExamData> list = null;
                    // A reply without a data key returns null at once. A data array of length zero
                    // also ends as null, since list is created only when data has elements, while
                    // a non-empty array with no matching subjects returns an empty list.
                    if (!webAPI.requestedData.ContainsKey("data"))
                    {
                        return null;
                    }

                    var data = webAPI.requestedData["data"];
                    if (data.Count != 0)
                    {

                        list= new List<UserMistakeExamData>();
                    }

                    for (int i = 0; i < data.Count; i++)
                    {
                        var temp = data[i];
                        if (temp.ReadInt("subjectId") == SubjectsDefine.SCRATCH ||
                            temp.ReadInt("subjectId") == SubjectsDefine.PYTHON ||
                            temp.ReadInt("subjectId") == SubjectsDefine.HARDWARE)
                        {
                            UserMistakeExamData userMistakeExamData = null;
                            userMistakeExamData = new UserMistakeExamData();
                            userMistakeExamData.id = temp.ReadInt("subjectId");
                            userMistakeExamData.description = "";
                            userMistakeExamData.name = temp.ReadString("name");
                            userMistakeExamData.shortName = temp.ReadString("name");
                            // The kept entries can only be these three subjects and each branch
                            // overwrites shortName, so the server name read just above is always
                            // replaced here.
                            if (userMistakeExamData.id==SubjectsDefine.HARDWARE)
                            {
                                userMistakeExamData.shortName = "硬件编程";
                            }
                            else if (userMistakeExamData.id==SubjectsDefine.PYTHON)
                            {
                                userMistakeExamData.shortName = "Python人工智能";
                            }
                            else if (userMistakeExamData.id==SubjectsDefine.SCRATCH)
                            {
                                userMistakeExamData.shortName = "图形化编程";
                            }

                            var courseCategoryInfo = new CourseCategoryInfo();
                            courseCategoryInfo.courseCategoryId = temp.ReadInt("courseCategoryId");
                            courseCategoryInfo.courseCategoryName = userMistakeExamData.shortName;
                            if (userMistakeExamData.courseCategoryInfos == null)
                            {
                                userMistakeExamData.courseCategoryInfos = new List<CourseCategoryInfo>();
                            }

                            userMistakeExamData.courseCategoryInfos.Add(courseCategoryInfo);
                            userMistakeExamData.courseCategoryId = temp.ReadInt("courseCategoryId");


                            // Scratch is inserted at index 0 and other subjects appended, so
                            // Scratch leads the list: reply order Python, Scratch, Hardware gives
                            // Scratch, Python, Hardware, and with two Scratch entries the later
                            // one ends up first.
                            if (temp.ReadInt("subjectId") == SubjectsDefine.SCRATCH)
                            {
                                list.Insert(0, userMistakeExamData);
                            }
                            else
                            {
                                if (userMistakeExamData.courseCategoryInfos != null &&
                                    userMistakeExamData.courseCategoryInfos.Count > 0)
                                {
                                    list.Add(userMistakeExamData);
                                }
                            }

                            userMistakeExamData = null;
                            courseCategoryInfo = null;
                        }
                        
                    }


                    return list;
                }
                else
                {
                    // The net-error notification is sent here before throwing, and the catch block
                    // sends it as well, so listeners of EVT_MISTAKE_SHOW_NET_ERROR hear of error
                    // codes and of exceptions raised by the request or parsing.
                    Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
                    throw new Exception(
                        $"GetExamPaperUserSubjectsExam errorcode = {webAPI.errorCode}, errorMsg = {webAPI.errorMsg}");
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetUserSubjectsExam Exception {0}", e.Message);
                Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
            }

            return null;
        }
        //获取当前登录账户的错题模块信息
        public async FSTask<List<UserMistakeExamData>> GetUserSubjectsExam()
        {
            // Fetches the user's subjects, keeps entries whose id is Scratch, Python, Hardware or
            // C++, and copies every course category except id 14 into courseCategoryInfos. This
            // reply carries id, description, shortName, type and a courseCategoryInfos array,
            // unlike the exam-paper reader, which reads subjectId and a single courseCategoryId
            // per entry.
            var webAPI = WebAPI.Instance;
            try
            {
                await webAPI.GetUserSubjectsExam(UserId);
                if (webAPI.errorCode == 0)
                {
                    List<UserMistakeExamData> list = null;
                    if (!webAPI.requestedData.ContainsKey("data"))
                    {
                        return null;
                    }

                    var data = webAPI.requestedData["data"];
                    if (data.Count != 0)
                    {

                        list= new List<UserMistakeExamData>();
                    }

                    for (int i = 0; i < data.Count; i++)
                    {
                        var temp = data[i];
                        if (temp.ReadInt("id") == SubjectsDefine.SCRATCH ||
                            temp.ReadInt("id") == SubjectsDefine.PYTHON ||
                            temp.ReadInt("id") == SubjectsDefine.HARDWARE||
                            temp.ReadInt("id") == SubjectsDefine.CPP)
                        {
                            UserMistakeExamData userMistakeExamData = null;
                            userMistakeExamData = new UserMistakeExamData();
                            userMistakeExamData.id = temp.ReadInt("id");
                            userMistakeExamData.description = temp.ReadString("description");
                            userMistakeExamData.name = temp.ReadString("name");
                            userMistakeExamData.shortName = temp.ReadString("shortName");
                            if (userMistakeExamData.id==SubjectsDefine.HARDWARE)
                            {
                                userMistakeExamData.shortName = "硬件编程";
                            }
                            else if (userMistakeExamData.id==SubjectsDefine.PYTHON)
                            {
                                userMistakeExamData.shortName = "Python人工智能";
                            }
                            else if (userMistakeExamData.id==SubjectsDefine.SCRATCH)
                            {
                                userMistakeExamData.shortName = "图形化编程";
                            }
                            else if (userMistakeExamData.id==SubjectsDefine.CPP)
                            {
                                userMistakeExamData.shortName = "C++";
                            }

                            userMistakeExamData.type = temp.ReadString("type");
                            for (int j = 0; j < temp["courseCategoryInfos"].Count; j++)
                            {
                                var courseCategoryInfo = new CourseCategoryInfo();
                                courseCategoryInfo.courseCategoryId = temp["courseCategoryInfos"][j].ReadInt("courseCategoryId");
                                courseCategoryInfo.courseCategoryName = temp["courseCategoryInfos"][j].ReadString("courseCategoryName");
                                // Category 14 is skipped after its fields are read; because the
                                // list is created lazily, a subject whose only category is 14
                                // keeps a null courseCategoryInfos.
                                if (courseCategoryInfo.courseCategoryId == 14)
                                {
                                    continue;
                                }
                                if (userMistakeExamData.courseCategoryInfos == null)
                                {
                                    userMistakeExamData.courseCategoryInfos = new List<CourseCategoryInfo>();
                                }
                                userMistakeExamData.courseCategoryInfos.Add(courseCategoryInfo);
                                courseCategoryInfo = null;
                            }


                            // Scratch is kept and moved to the front even with no categories, but
                            // any other subject is added only if at least one category survived
                            // the filter. Example: a Python entry listing only category 14 is left
                            // out, while a Scratch entry listing only category 14 is still
                            // returned with null courseCategoryInfos.
                            if (temp.ReadInt("id") == SubjectsDefine.SCRATCH)
                            {
                                list.Insert(0, userMistakeExamData);
                            }
                            else
                            {
                                if (userMistakeExamData.courseCategoryInfos != null &&
                                    userMistakeExamData.courseCategoryInfos.Count > 0)
                                {
                                    list.Add(userMistakeExamData);
                                }
                            }

                            userMistakeExamData = null;
                        }
                       
                    }


                    return list;
                }
                else
                {
                    Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
                    throw new Exception(
                        $"GetUserSubjectsExam errorcode = {webAPI.errorCode}, errorMsg = {webAPI.errorMsg}");
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetUserSubjectsExam Exception {0}", e.Message);
                Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
            }

            return null;
        }

        /// <summary>
        /// Builds a JSON array with one object per requested subject in subjectIds order, each
        /// holding an id field and keys "0", "1" and so on for its course categories. ccIds is read
        /// at the same index only when the subject is 21, so it needs an element at each such
        /// index. No catch here: a non-zero errorCode throws to the caller, and the sites built for
        /// earlier subjects are lost.
        /// </summary>
        public async FSTask<JsonData> GetSiteCategory(int[] subjectIds, int[] ccIds)
        {
            JsonData sites =new JsonData();
            // The term ids are chosen once for all subjects: ClassTermProgram when
            // IsFilterSoftPython returns true, otherwise ClassTermPython.
            var classTerm = await IsFilterSoftPython() ? SubjectsDefine.ClassTermProgram : SubjectsDefine.ClassTermPython;
            for (int i = 0; i < subjectIds.Length; i++)
            {
                int[] termIds = classTerm;
                var webAPI = WebAPI.Instance;

                JsonData sub = new JsonData();
                // Any subject other than 21 gets its sites from one mall request with just that
                // subject id; subject 21 instead goes through a template chosen from its ccIds
                // entry.
                if (subjectIds[i] != 21)
                {
                    await webAPI.GetMallBuySitesBySubject2(UserId, new int[] {subjectIds[i]}, termIds);

                    if (webAPI.errorCode == 0)
                    {
                        var siteData = webAPI.requestedData["data"];
                        // The reply's data object is keyed by the subject id as a string, and each
                        // course category is copied under its index, so a subject with two
                        // categories becomes an object with keys "0", "1" and "id".
                        var courseCatagories = siteData[subjectIds[i].ToString()];
                        for (int j = 0; j < courseCatagories.Count; j++)
                        {
                            sub[j.ToString()] = courseCatagories[j];
                        }
                        sub["id"] = subjectIds[i];
                        sites.Add(sub);
                    }
                    else
                    {
                        throw new Exception(
                            $"GetMallBuySites errorcode = {webAPI.errorCode}, errorMsg = {webAPI.errorMsg}");
                    }
                }
                else
                {
                    int templateId = 0;
                    // Maps ccIds[i] to a template: 22 to ARDuino, 23 to Handle, 24 to
                    // ArtificialCore; any other value, such as 30, falls back to ARDuino.
                    switch (ccIds[i])
                    {
                        case 22:
                            templateId = (int)TemplateID.ARDuino;
                            break;
                        case 23:
                            templateId = (int)TemplateID.Handle;
                            break;
                        case 24:
                            templateId = (int)TemplateID.ArtificialCore;
                            break;
                        default:
                            templateId = (int)TemplateID.ARDuino;
                            break;
                        
                    }
                    await webAPI.GetMalleBuySitesUserTemplateUnits(UserId, templateId);
                    if (webAPI.errorCode == 0)
                    {
                        var siteData = webAPI.requestedData["data"];
                        // This branch always yields a single "0" entry whose courseCategoryId is
                        // the requested ccIds value and whose sites come from the reply, matching
                        // the per-category entry shape built in the other branch.
                        sub["0"] = new JsonData();
                        sub["0"]["courseCategoryId"] = ccIds[i];
                        sub["0"]["sites"] = siteData["sites"];
                        sub["id"] = 21;
                        sites.Add(sub);
                    }
                    else
                    {
                        throw new Exception(
                            $"GetMallBuySites errorcode = {webAPI.errorCode}, errorMsg = {webAPI.errorMsg}");
                    }
                }
                
            }
            // With an empty subjectIds array the loop never runs and the JsonData is returned with
            // nothing added to it.
            return sites;
        }
    }
}
