/*
 * Loads mistake-book data into this proxy: fixed and unfixed totals, per-level-and-unit counts, a
 * catalogue tree of levels and units for a subject, and pages of mistake questions. Each method
 * sends requests through WebAPI, CustomPostRequest or HttpRequest, reads the LitJson reply, and
 * writes into proxy state shared across the class: the mistake counters, unCorrectMistakeCountDic,
 * and the question dictionaries and lists rebuilt by the page loaders. Request failures are
 * reported by sending EVT_MISTAKE_SHOW_NET_ERROR through the Facade. GetMistakeCount signals
 * through num_change, the page loaders through finishCallback, and the catalogue builder returns
 * its list. Every page loader normalizes each item's nested questionData, wraps the results in a
 * JsonConfig, and turns them into Question objects deduplicated by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using Debug = UnityEngine.Debug;
using UnityEngine.Networking;
using static UnityEngine.Networking.UnityWebRequest;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Player;
using Scripts.Application;
using Scripts.Application.Models;
using LitJson;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// 获取错题本题目数量
        /// 获取错题本，每级单元的错题的数量 
        /// </summary>
        public async FSTask GetMistakeCount(int[] subjectIds, int[] courseCategoryIds)
        {
            // Everything below sits in this one try, including both requests and the dictionary
            // rebuild. Any throw, whether from an index, a parse or a duplicate key, ends in the
            // single error notification at the end.
            try
            {
                JsonData _params = new JsonData();
                // The body is a bare JSON array of the subject ids, such as [3,5]. It is typed as
                // an array up front so it stays an array even when subjectIds is empty.
                _params.SetJsonType(JsonType.Array);
                foreach (int subjectId in subjectIds)
                {
                    _params.Add(subjectId);
                }
                var pump = new NetworkPayload
                {
                    url = WebAPI.VASQK_HOST + "API30/api/stu/mistake/statistics",
                    body = _params.ToJson(),
                    isJson = true,
                    jsonType = JsonApiType.None,
                    headers = HttpRequest.Instance.GetCommonHeaders(),
                };
                // Only the first category id is used, so an empty array throws here before any
                // request is made and is reported as a network error below.
                pump.AddQuery("ccid", courseCategoryIds[0]);
                // The user id travels as a query parameter next to ccid, not in the body.
                pump.AddQuery("userID", UserId);
                var req = CustomPostRequest.Post(pump);
                await req.SendAsync();
                JsonData requestedData = JsonMapper.ToObject(req.downloadHandler.text);
                HotLog.Info("statistics :" + requestedData.ToJson());
                // The counters are zeroed only after the response arrives, so the old totals remain
                // visible while the request is in flight. They are summed in their fields and the
                // view is told once: a zeroed pair midway would read as every mistake fixed.
                _curCorrectMistakeCount = 0;
                _curAllUnCorrectMistakeCount = 0;
                // A reply is accepted only when code reads 200, errcode is present and 0, and data
                // is present and not null. A missing code reads as -1. On any other reply the
                // counters stay at zero, and num_change still fires.
                if (requestedData.Read("code" , -1) == 200 &&
                    requestedData.ContainsKey("errcode") && (int)requestedData["errcode"] == 0 &&
                    requestedData.ContainsKey("data") && requestedData["data"] != null)
                {
                    JsonData data = requestedData["data"];
                    // Totals are summed over every item. Items with unfixed 4 and 6 and fixed 1
                    // and 2 leave 10 unfixed and 3 fixed. A missing field adds 0.
                    foreach (JsonData item in data.ToIEnumerable<JsonData>())
                    {
                        _curAllUnCorrectMistakeCount += (int)item.Read("unfixMistakeTotal", 0);
                        _curCorrectMistakeCount += (int)item.Read("fixedMistakeTotal", 0);
                    }
                }
                // Listeners are told here, before the per-unit request, so they get the totals
                // without waiting for unCorrectMistakeCountDic.
                if (num_change != null) num_change();
                WebAPI api = WebAPI.Instance;
                var gameInit = (AppProxy)Facade.RetrieveProxy(AppProxy.Name);
                try
                {
                    // A failed second request is reported but does not leave the method. Whether
                    // the dictionary is rebuilt depends only on api.errorCode after the call.
                    await api.GetMistakeCount(gameInit.UserId, subjectIds, courseCategoryIds);
                }
                catch (Exception ex)
                {
                    Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
                }
                if(api.errorCode == 0)
                {
                    var data = api.requestedData["data"];
                    // The dictionary is cleared only once errorCode is 0, so a rejected reply
                    // leaves the previous per-unit counts in place.
                    unCorrectMistakeCountDic.Clear();
                    foreach (System.Collections.Generic.KeyValuePair<string, JsonData> pair in data)
                    {
                        int levelAndUnit = 0;
                        // A key is either a bare number or a level-unit pair. A pair folds into
                        // one int as level*10000+unit, so "3-12" becomes 30012 and "5" stays 5. A
                        // part that is not an integer makes int.Parse throw.
                        var detail = pair.Key.Split('-');
                        if(detail.Length == 1)
                        {
                            levelAndUnit = int.Parse(detail[0]);
                        }else
                        {
                            levelAndUnit = int.Parse(detail[0]) * 10000 + int.Parse(detail[1]);
                        }
                        // Add throws on a repeated key, for instance a bare "30012" next to
                        // "3-12". That ends in the outer catch with the dictionary only partly
                        // filled.
                        unCorrectMistakeCountDic.Add(levelAndUnit, (int)pair.Value);
                        Debug.Log(pair.Key + " " + pair.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);

            }
        }



        #region 版块一
        /// <summary>
        /// 版块一
        /// </summary>
        public async FSTask<List<MistakeTempCatalogue>> GetSubjectUnit(int subjectId, int courseCategoryId)
        {
            WebAPI api = WebAPI.Instance;
            AppProxy proxy = (AppProxy)Facade.RetrieveProxy(AppProxy.Name);

            // bPython holds only when subjectId is 19 and IsFilterSoftPython returns true. It is
            // passed on to the WebAPI request.
            bool isSoftOrPython = await IsFilterSoftPython();
            bool bPython = (subjectId == 19 && isSoftOrPython);
            List<MistakeTempCatalogue> list = new List<MistakeTempCatalogue>();
            // The request is started outside the try and only awaited inside it.
            FSTask request = api.GetSubjectUnit(subjectId, courseCategoryId, bPython);
            try
            {
                await request;
                // data maps each top-level id, given as a string key, to an array of level and
                // unit rows. Each key becomes one MistakeTempCatalogue, and a non-numeric key
                // throws into the catch.
                JsonData data = api.requestedData["data"];
                MistakeTempCatalogue mistakeTempCatalogue;
                foreach (System.Collections.Generic.KeyValuePair<string, JsonData> itemData in data)
                {
                    mistakeTempCatalogue = new MistakeTempCatalogue(int.Parse(itemData.Key));
                    // This starting LevelCatalogue is not added to mistakeTempCatalogue. Only the
                    // ones created in the branch below are attached to the tree.
                    LevelCatalogue levelCatalogue = new LevelCatalogue();
                    list.Add(mistakeTempCatalogue);
                    foreach (JsonData levelData in (JsonData)itemData.Value)
                    {
                        // Rows are grouped by runs of equal levelId, so they must arrive ordered
                        // by level. For example, levelIds 1, 1, 2, 1 produce three level nodes,
                        // with level 1 appearing twice.
                        if(levelCatalogue.id != levelData.ReadInt("levelId"))
                        {
                            levelCatalogue = new LevelCatalogue();
                            levelCatalogue.id = levelData.ReadInt("levelId");
                            levelCatalogue.name = levelData.ReadString("levelName");
                            levelCatalogue.parentId = mistakeTempCatalogue.id;
                            mistakeTempCatalogue.childCatalogue.Add(levelCatalogue);
                        }

                        UnitInfo unitInfo = new UnitInfo();
                        unitInfo.id = levelData.ReadInt("unitId");
                        unitInfo.name = levelData.ReadString("unitName");
                        unitInfo.parentId = levelCatalogue.id;

                        // Each unit goes into both childUnitInfo and the mixed childCatalogue
                        // list, so code reading either list sees every unit of the level.
                        levelCatalogue.childUnitInfo.Add(unitInfo);
                        levelCatalogue.childCatalogue.Add(unitInfo);
                    }
                }

            }
            catch (Exception ex)
            {
                // On failure the notification is sent and the list built so far is still returned,
                // which may be empty or partly filled.
                Log.Error("[AppProxy] GetSubjectUnit  error:");
                Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
            }

            return list;
        }
        #endregion

        #region 获取指定某个知识点的错题
        /// <summary>
        /// 获取指定某个知识点的错题
        /// </summary>
        /// <param name="finishCallback">完成获取后执行的回调</param>
        public async FSTask LoadMistakeQuestions(int courseCategoryId, int _subjectId, string mistakeType, int page, int pageSize, System.Action finishCallback, int levelId, int unitId)
        {
            WebAPI api = WebAPI.Instance;
            JsonData filter = new JsonData();
            filter["userId"] = UserId;
            // Zero means no filter, so a levelId or unitId of 0 is left out of the filter object.
            if (levelId != 0)
            {
                filter["levelId"] = levelId;
            }
            if (unitId != 0)
            {
                filter["unitId"] = unitId;
            }
            var gameInit = (AppProxy)Facade.RetrieveProxy(AppProxy.Name);

            bool isSoftOrPython = await gameInit.IsFilterSoftPython();
            // This is the same condition as in GetSubjectUnit. Here it adds unitContentType
            // HARDWARE_PROJECT to the filter.
            bool bPython = _subjectId == 19 & isSoftOrPython;
            if (bPython)
            {
                filter["unitContentType"] = "HARDWARE_PROJECT";
            }

            string filterJson = filter.ToJson();
            // The filter object is serialized into the filter query parameter, mistakeType is sent
            // as type and page as current.
            string URL = string.Format("{0}/enhanced-learning/v1/paper/mistakeQuestionBookByFilter?courseCategoryId={1}&type={2}&filter={3}&subjectId={4}&current={5}&pageSize={6}", api.strHost, courseCategoryId, mistakeType, filterJson, _subjectId, page, pageSize);
            var req = HttpRequest.Instance.GetRequest(URL, null, "GET", "application/json");
            // The modal wait is closed on both the exception path and the normal path before the
            // result is checked.
            UIModule.ShowModalWait();
            try
            {
                await req.SendWebRequest().AsTask();
            }
            catch (Exception ex)
            {
                Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
                UIModule.CloseModalWait();
                return;
            }
            UIModule.CloseModalWait();

            // Only a Success result is handled. Any other result returns with no callback, no
            // notification, and the question collections untouched.
            if (req.result == Result.Success)
            {
                string json = req.downloadHandler.text;
                JsonData data = LitJson.JsonMapper.ToObject(json);
                string falseCountStr = req.GetResponseHeader("X-Total-Count");
                // The total comes from the X-Total-Count header, not the body. int.Parse throws if
                // the header is missing or not a number, and this line is outside the try.
                curLevelAndUnitMistakeCount = int.Parse(falseCountStr);
                // The collections are cleared only after a successful reply, so afterwards they
                // hold this page alone. An empty page leaves them empty and still runs
                // finishCallback.
                _allQuestionDic.Clear();
                _allQuestions.Clear();

                JsonData questionList = data["data"];
                JsonData jsonConfig = new JsonData();
                JsonData questionData = new JsonData();
                if (questionList.Count == 0)
                {
                    finishCallback?.Invoke();
                    return;
                }

                for (int i = 0; i < questionList.Count; i++)
                {
                    // Each item's nested questionData is edited in place. difficulty is forced to
                    // 0, and the item's subjectId and id are copied in as subjectId and
                    // questionId, so the Question built from it carries them.
                    questionList[i]["questionDetail"]["questionData"]["difficulty"] = 0;
                    questionList[i]["questionDetail"]["questionData"]["subjectId"] = questionList[i]["subjectId"];
                    questionList[i]["questionDetail"]["questionData"]["questionId"] = questionList[i]["id"];
                    questionData.Add(questionList[i]["questionDetail"]["questionData"]);
                }

                // The copied entries are wrapped as {"data":[...]} because the JsonConfig is read
                // back through ReadArray("data").
                jsonConfig["data"] = questionData;

                JsonConfig jc = new JsonConfig(jsonConfig);
                var questions = jc.ReadArray("data").Select(i => new Question(i));

                foreach (var question in questions)
                {
                    // Duplicate question ids keep the first occurrence and its position, so ids 7,
                    // 9, 7 give a list of 7 then 9.
                    if (!_allQuestionDic.ContainsKey(question.id))
                    {
                        _allQuestionDic.Add(question.id, question);
                        _allQuestions.Add(question);
                    }
                }

                finishCallback?.Invoke();
            }
        }
        #endregion

        /// <summary>
        /// Unlike the overload above, this one takes subjectId before courseCategoryId and goes
        /// through WebAPI.GetMistakeQuestionList. It fills either the all collections or the
        /// uncorrected collections.
        /// </summary>
        public async FSTask LoadMistakeQuestions(int _subjectId, int courseCategoryId, string mistakeType, int page, int pageSize, Action finishCallback = null, Dictionary<string, int> filters = null)
        {
            WebAPI api = WebAPI.Instance;
            // Any mistakeType other than "all" targets the uncorrected collections. The
            // collections are cleared before the request, so a failed request leaves them empty.
            if (mistakeType == "all")
            {
                _allQuestionDic.Clear();
                _allQuestions.Clear();
            }
            else
            {
                _unCorrectQuestionDic.Clear();
                _unCorrectQuestions.Clear();
            }
            var gameInit = (AppProxy)Facade.RetrieveProxy(AppProxy.Name);
            try
            {
                await api.GetMistakeQuestionList(gameInit.UserId, courseCategoryId, _subjectId, mistakeType, page, pageSize, filters);
            }
            catch (Exception e)
            {
                Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
                return;
            }

            if (api.errorCode == 0)
            {
                var data = api.requestedData["data"];
                JsonData jsonConfig = new JsonData();
                JsonData questionData = new JsonData();
                if (data.Count == 0)
                {
                    finishCallback?.Invoke();
                    return;
                }

                // The counters describe only this page: unfixed is set to the number of items
                // returned and fixed to 0. An empty page leaves both untouched.
                CurAllUnCorrectMistakeCount = data.Count;
                CurCorrectMistakeCount = 0;
                // lastModifyTime becomes the largest utime among items whose revision is 1. Utimes
                // 100 and 180 with revision 1 and 250 with revision 0 give 180. With no such item
                // it stays 0.
                lastModifyTime = 0;

                for (var i = 0; i < data.Count; i++)
                {
                    data[i]["questionDetail"]["questionData"]["difficulty"] = 0;
                    data[i]["questionDetail"]["questionData"]["subjectId"] = data[i]["subjectId"];
                    data[i]["questionDetail"]["questionData"]["questionId"] = data[i]["id"];
                    questionData.Add(data[i]["questionDetail"]["questionData"]);

                    var jd = data[i];
                    if (jd.ReadInt("revision", 0) == 1)
                    {
                        var utime = jd.ReadLong("utime", 0);
                        lastModifyTime = Math.Max(utime, lastModifyTime);
                    }
                }

                jsonConfig["data"] = questionData;

                JsonConfig jc = new JsonConfig(jsonConfig);
                var questions = jc.ReadArray("data").Select(i => new Question(i));
                foreach (var question in questions)
                {
                    if (mistakeType == "all")
                    {
                        if (!_allQuestionDic.ContainsKey(question.id))
                        {
                            _allQuestionDic.Add(question.id, question);
                            _allQuestions.Add(question);
                        }
                    }
                    else
                    {
                        if (!_unCorrectQuestionDic.ContainsKey(question.id))
                        {
                            _unCorrectQuestionDic.Add(question.id, question);
                            _unCorrectQuestions.Add(question);
                        }
                    }

                }

                finishCallback?.Invoke();
            }
            else
            {
                // A non-zero errorCode is reported as a network error, and finishCallback is not
                // run.
                Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
            }

        }

        #region 版块二
        /// <summary>
        /// 版块二
        /// </summary>
        public async FSTask GetSubjectUnit(int courseCategoryId, int subjectId, string mistakeType, int page, int pageSize, System.Action finishCallback, int levelId, int unitId)
        {
            // The filters the first LoadMistakeQuestions put in a query string travel here in a
            // POST body. mistakeType, page and pageSize become type, current and pageSize.
            JsonData body = new JsonData();
            body["userId"] = UserId;
            body["subjectId"] = subjectId;
            body["courseCategoryId"] = courseCategoryId;
            body["type"] = mistakeType; //题目类型：all=全部，uncorrected=未订正
            body["pageSize"] = pageSize;
            body["current"] = page;

            JsonData filterMap = new JsonData();
            if (levelId != 0)
            {
                filterMap["levelId"] = levelId;
            }
            if (unitId != 0)
            {
                filterMap["unitId"] = unitId;
            }

            // filterMap is attached only when levelId or unitId is non-zero, so with both 0 the
            // body has no filterMap key.
            if (filterMap.Keys.Count > 0)
            {
                body["filterMap"] = filterMap;
            }
            WebAPI api = WebAPI.Instance;
            var gameInit = (AppProxy)Facade.RetrieveProxy(AppProxy.Name);

            bool isSoftOrPython = await gameInit.IsFilterSoftPython();
            bool bPython = subjectId == 19 & isSoftOrPython;
            if (bPython)
            {
                // In place of the unitContentType filter used by the GET loader, this endpoint
                // receives the result of BuildMistakePythonFilterData under subjectArg.
                body["subjectArg"] = BuildMistakePythonFilterData();
            }

            string URL = $"{api.strHost}/enhanced-learning/v1/u3d/morton/mistakeQuestionBookByFilter";
            var req = HttpRequest.Instance.GetRequest(URL, body, "POST", "application/json");
            UIModule.ShowModalWait();
            try
            {
                await req.SendWebRequest().AsTask();
            }
            catch (Exception ex)
            {
                Facade.SendNotification(EventID.EVT_MISTAKE_SHOW_NET_ERROR);
                UIModule.CloseModalWait();
                return;
            }
            UIModule.CloseModalWait();

            // From here the handling matches the first LoadMistakeQuestions: the header total,
            // clearing after success, the callback on an empty page, in-place normalization and
            // dedup by id.
            if (req.result == Result.Success)
            {
                string json = req.downloadHandler.text;
                JsonData data = LitJson.JsonMapper.ToObject(json);
                string falseCountStr = req.GetResponseHeader("X-Total-Count");
                curLevelAndUnitMistakeCount = int.Parse(falseCountStr);
                _allQuestionDic.Clear();
                _allQuestions.Clear();

                JsonData questionList = data["data"];
                JsonData jsonConfig = new JsonData();
                JsonData questionData = new JsonData();
                if (questionList.Count == 0)
                {
                    finishCallback?.Invoke();
                    return;
                }

                for (int i = 0; i < questionList.Count; i++)
                {
                    questionList[i]["questionDetail"]["questionData"]["difficulty"] = 0;
                    questionList[i]["questionDetail"]["questionData"]["subjectId"] = questionList[i]["subjectId"];
                    questionList[i]["questionDetail"]["questionData"]["questionId"] = questionList[i]["id"];
                    questionData.Add(questionList[i]["questionDetail"]["questionData"]);
                }

                jsonConfig["data"] = questionData;

                JsonConfig jc = new JsonConfig(jsonConfig);
                var questions = jc.ReadArray("data").Select(i => new Question(i));

                foreach (var question in questions)
                {
                    if (!_allQuestionDic.ContainsKey(question.id))
                    {
                        _allQuestionDic.Add(question.id, question);
                        _allQuestions.Add(question);
                    }
                }

                finishCallback?.Invoke();
            }
        }
        #endregion
    }
}
