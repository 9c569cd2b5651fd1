/*
 * Builds JSON request bodies for mistake-book, level-catalog and course-search endpoints, sends
 * each through HttpRequest.Instance.SendRequest, and passes the raw response string with its URL
 * to CommonResultHandler, so results reach callers only through that handler. Several methods
 * fetch AppProxy from VeryFacade and attach a subjectArg from BuildMistakePythonFilterData when
 * the subject id is 19 and IsFilterSoftPython resolves true. Most methods time the request with
 * Time.time and report the elapsed milliseconds to RecordDelay when a listener is attached.
 */
using System;
using UnityEngine;
using VeryFS.Framework;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// The page argument is sent as "current", and filters must be non-null because its Count
        /// is read directly.
        /// </summary>
        public async FSTask ListCourseCatalog(long userId, int courseCategoryId, int subjectId, string mistakeType, int page, int pageSize, 
            System.Collections.Generic.Dictionary<string, int> filters)
        {
            string url = $"{strHost}/enhanced-learning/v1/u3d/morton/mistakeQuestionBookByFilter";
            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            
            var comm = new LitJson.JsonData();
            comm["userId"] = userId;
            comm["subjectId"] = subjectId;
            comm["courseCategoryId"] = courseCategoryId;
            comm["type"] = mistakeType;
            comm["pageSize"] = pageSize;
            comm["current"] = page;
            // An empty filters dictionary leaves filterMap out of the body entirely instead of
            // sending an empty object.
            if (filters.Count > 0)
            {
                var filterMap = new LitJson.JsonData();
                foreach (var pair in filters)
                {
                    filterMap[pair.Key] = pair.Value;
                }
                comm["filterMap"] = filterMap;
            }
            
            // IsFilterSoftPython is awaited for every subject, but subjectArg is added only when
            // the subject id is 19 and the result is true.
            bool ret = await appProxy.IsFilterSoftPython();
            if(subjectId == 19 && ret)
            {
                comm["subjectArg"] = appProxy.BuildMistakePythonFilterData();
            }

            // Time.time is in seconds and only advances per frame, so the measured delay has
            // frame-length resolution.
            float startTime = Time.time;
            string respContent = await HttpRequest.Instance.SendRequest(url, comm, "POST", false);
            this.CommonResultHandler(respContent, url);
            // The cast truncates, so for example 0.2504 seconds becomes 250.4 and is reported as
            // 250 milliseconds.
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }

        /// <summary>
        /// Unlike the other requests here, any exception from building the filter data, sending, or
        /// handling the response is logged and swallowed, so the caller's await still completes
        /// normally.
        /// </summary>
        public async FSTask GetWrongQuesCategoryCount(long userId, int[] subjectIds, int[] courseCategoryIds)
        {
            try
            {
                var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                var comm = new LitJson.JsonData();
                comm["userId"] = userId;

                // This overload takes the subject and course-category arrays and is awaited, and
                // its result is always sent as subjectArg regardless of subject id.
                LitJson.JsonData subjectArg = await appProxy.BuildMistakePythonFilterData(subjectIds, courseCategoryIds);

                comm["subjectArg"] = subjectArg;

                string url = $"{strHost}/enhanced-learning/v1/u3d/morton/mistakeQuestionStatic/subjectCCIDCount";
                float startTime = Time.time;
                string respContent = await HttpRequest.Instance.SendRequest(url, comm, "POST", false);
                this.CommonResultHandler(respContent, url);
                RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// The body is built in form, keyed by the mistake-book id, with the right/wrong flag and
        /// the user's answer.
        /// </summary>
        public async FSTask UpdateMistakeScratch(int id, int isRight, string answer, int taskId, string taskGroup)
        {
            var comm = new LitJson.JsonData();
            string url = $"{strHost}/enhanced-learning/v1/morton/mistakesBook/question";
            float startTime = Time.time;
            var form = new LitJson.JsonData();
            form["mistakesBookId"] = id;
            form["isRight"] = isRight;
            form["userAnswer"] = answer;
            // A taskId of zero or less sends only the three base fields, and taskGroup is sent
            // only together with a positive taskId.
            if (taskId > 0)
            {
                form["userTaskId"] = taskId;
                form["taskGroup"] = taskGroup;
            }
            string respContent = await HttpRequest.Instance.SendRequest(url, form, "POST", false);
            this.CommonResultHandler(respContent, url);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }

        public async FSTask GetSubjectsExam(long userId)
        {
            var comm = new LitJson.JsonData();
            // The user id travels in the query string, and the GET request is sent with a null
            // body.
            string url = $"{strHost}/einstein-logic/v1/morton/userSubjectsExam?userId={userId}";
            float startTime = Time.time;
            string respContent = await HttpRequest.Instance.SendRequest(url, null, "GET");
            this.CommonResultHandler(respContent, url);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }

        // 科目和学段列表
        public async  FSTask GetLevelCatalog(long userId, int subjectId, int courseCategoryId)
        {
            // The body and the subject-19 filter rule are the same as in the V2 variant below, and
            // only the endpoint path differs.
            var comm = new LitJson.JsonData();
            comm["userId"] = userId;
            comm["subjectId"] = subjectId;
            comm["courseCategoryId"] = courseCategoryId;

            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            bool ret = await appProxy.IsFilterSoftPython();
            if (subjectId == 19 && ret)
            {
                comm["subjectArg"] = appProxy.BuildMistakePythonFilterData();
            }

            string url = $"{strHost}/enhanced-learning/v1/u3d/morton/mistakeQuestionStatic/levelCatalogue";
            float startTime = Time.time;
            string respContent = await HttpRequest.Instance.SendRequest(url , comm , "POST", false);
            this.CommonResultHandler(respContent , url);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }
        
        // 科目和学段列表
        public async  FSTask GetLevelCatalogV2(long userId, int subjectId, int courseCategoryId)
        {
            // The body is identical to GetLevelCatalog, and only the levelCatalogueV2 path
            // distinguishes the two.
            var comm = new LitJson.JsonData();
            comm["userId"] = userId;
            comm["subjectId"] = subjectId;
            comm["courseCategoryId"] = courseCategoryId;

            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            bool ret = await appProxy.IsFilterSoftPython();
            if (subjectId == 19 && ret)
            {
                comm["subjectArg"] = appProxy.BuildMistakePythonFilterData();
            }

            string url = $"{strHost}/enhanced-learning/v1/u3d/morton/mistakeQuestionStatic/levelCatalogueV2";
            float startTime = Time.time;
            string respContent = await HttpRequest.Instance.SendRequest(url , comm , "POST", false);
            this.CommonResultHandler(respContent, url);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }

        public async FSTask StarUpQualityCourse(long userId, int subjectId, int[] unitId, int classId, int templateId, int homeworkId, 
            int ccid, int questionId)
        {
            // Paging, ordering, subjectId, classId and getQuestionInfo are fixed in the query
            // string, while subjectId and getQuestionInfo are also repeated in the JSON body.
            string url =
                $"{strHost}" + $"/einstein-logic/v1/quality/search?current=1&pageSize=100&order=finishTime&sortMode=descend&subjectId={subjectId}&classId={classId}&getQuestionInfo=true";
            var comm = new LitJson.JsonData();
            comm["userId"] = userId; // userId
            comm["subjectId"] = subjectId;
            comm["templateId"] = templateId;
            comm["unitIds"] = new LitJson.JsonData();
            // Forcing the array type means an empty unitId argument still produces an array value,
            // since the loop below then never calls Add.
            comm["unitIds"].SetJsonType(LitJson.JsonType.Array);
            for (int i = 0; i < unitId.Length;  i++)
            {
                comm["unitIds"].Add(unitId[i]);
            }

            comm["courseCategoryId"] = ccid;
            // questionId is included only when positive, so zero or negative values omit the key.
            if (questionId > 0)
                comm["questionId"] = questionId;
            comm["getQuestionInfo"] = true;
            float startTime = Time.time;
            // This call passes true as the last SendRequest argument, where the neighbouring POST
            // requests pass false.
            string respContent = await HttpRequest.Instance.SendRequest(url, comm, "POST", true);
            this.CommonResultHandler(respContent, url);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }        
        /// <summary>
        /// The sent body holds only fixed paging (first page, ten items), descending finishTime
        /// order and subjectId, so userId and courseCategoryId do not affect the request.
        /// </summary>
        public async FSTask StarUpSchoolCourse(int userId, int subjectId, int courseCategoryId)
        {
            string url = $"{strHost}/enhanced-learning/v1/quality/search";
            var comm = new LitJson.JsonData();
            float startTime = Time.time;

            var form = new LitJson.JsonData();

            form["current"] = 1;
            form["pageSize"] = 10;            
            form["order"] = "finishTime";
            form["sortMode"] = "descend";          

            form["subjectId"] = subjectId;

            string respContent = await HttpRequest.Instance.SendRequest(url, form, "POST", false);
            this.CommonResultHandler(respContent, url);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }

        public async FSTask ListLevelUnit(long userId, int subjectId, int templateId, int levelId)
        {
            string url = $"{strHost}/einstein-logic/v1/listLevelUnit";
            var comm = new LitJson.JsonData();
            comm["userId"] = userId;
            comm["subjectId"] = subjectId;
            comm["templateId"] = templateId;
            comm["levelId"] = levelId;
            comm["useHomeworkStatus"] = true;
            
            // This request passes an explicit "application/json" content type and an extra true
            // flag, and unlike the other methods it records no delay.
            string respContent = await HttpRequest.Instance.SendRequest (url , comm , "POST", false, "application/json", true);
            this.CommonResultHandler(respContent , url);
        }
    }
}
