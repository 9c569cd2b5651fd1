/*
 * Sends HTTP requests as part of WebAPI: face match, face action, palm and emotion recognition,
 * then profile, entrance, recommended-lesson, quality and survey queries. Each method builds a URL
 * from PyApiHost or strHost, or takes a full url from the caller, and awaits
 * HttpRequest.Instance.SendRequest. It then passes the raw response string and URL to
 * CommonResultHandler. The errorCode and requestedData fields are read right after that call as
 * the outcome of the request. Methods with no return value leave any result for callers to read
 * from the class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;
using UnityEngine.Networking;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// 脸部识别
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="base64Imgs">图片base64</param>
        /// <returns></returns>
        public async FSTask<bool> CheckFaceMatch( long userId, string base64Imgs)
        {
            string URL = PyApiHost + "/third-proxy-service/v1/ai/face_match";
            JsonData requestData = new JsonData()
            {
                ["userId"] = userId,
                ["image"] = base64Imgs
            };
            string result = await HttpRequest.Instance.SendRequest(URL, requestData);
            CommonResultHandler(result, URL);
            // A zero errorCode is success, and the answer is the "result" flag inside
            // requestedData["data"]. Any nonzero code returns false, so a failed request looks the
            // same to the caller as a face that does not match.
            if (errorCode == 0)
            {
                return requestedData["data"].ReadBool("result");
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// 识别人脸动作
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="base64Imgs">图片base64(5张)</param>
        /// <returns></returns>
        public async FSTask<JsonData> FaceActionsRecognition(long userId, List<string> base64Imgs)
        {
            string URL = PyApiHost + "/third-proxy-service/v1/ai/face_action";

            // SetJsonType(Array) makes "imgs" serialize as a JSON array even when base64Imgs is
            // empty. The summary mentions five images, but the loop accepts any count.
            JsonData imgDataArr = new JsonData();
            imgDataArr.SetJsonType(JsonType.Array);
            foreach( var s in base64Imgs)
            {
                imgDataArr.Add(s);
            }
               
            JsonData requestData = new JsonData()
            {
                ["userId"] = userId,
                ["img_type"] = "base64",
                ["imgs"] = imgDataArr
            };
            string result = await HttpRequest.Instance.SendRequest(URL, requestData);
            CommonResultHandler(result, URL);
            if (errorCode == 0)
            {
                // Returns the whole "data" node on success and null on any nonzero errorCode, so
                // callers must null-check.
                return requestedData["data"];
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// 手相分析
        /// </summary>
        /// <param name="url"></param>
        /// <param name="base64Imgs">图片base64</param>
        /// <returns></returns>
        public async FSTask<JsonData> CheckPalm(string url , string base64Imgs)
        {
            // Base64 text can contain '+', '/' and '='. In a form-encoded body an unescaped '+'
            // reads as a space, so the image is escaped with EscapeURL.
            string requestData = "image=" + UnityWebRequest.EscapeURL(base64Imgs);
            // Unlike the JSON calls, this posts form data to the caller-supplied url. It passes
            // false in the same position where CourseQualitySearch passes noWait.
            string result = await HttpRequest.Instance.SendRequest(url, requestData, "POST", false, "application/x-www-form-urlencoded");
            CommonResultHandler(result, url);
            // Returns requestedData whatever errorCode is, so the caller has to check for failure
            // itself.
            return requestedData;
        }
        
        /// <summary>
        /// 获取人脸微笑程度
        /// </summary>
        /// <param name="url"></param>
        /// <param name="base64Imgs">图片base64</param>
        /// <returns></returns>
        public async FSTask<JsonData> CheckEmotion(string url , string base64Imgs)
        {
            // The body asks the service for only the emotion attribute of a base64 image.
            JsonData requestData = new JsonData
            {
                ["image_type"] = "BASE64",
                ["image"] = base64Imgs,
                ["face_field"] = "emotion"
            };
            string result = await HttpRequest.Instance.SendRequest(url, requestData);
            CommonResultHandler(result, url);
            return requestedData;
        }
        
        public async FSTask CheckNetworkTime(long userId,
            Dictionary<int, string> subjectCCIDMap, Dictionary<int, string> mistakeSubjectCCIDMap, string subjectIds, string zyczSubjectIds, 
            Dictionary<int, string> subjectUnitContentTypesMap=null,Dictionary<int, string> mistakeUnitContentTypesMap=null)
        {
            // String.Format writes the bool as "True", and the t parameter adds the current Unix
            // time in milliseconds, so every request URL differs.
            string URL = string.Concat(strHost, string.Format("/einstein-logic/v2/user/profile?userId={0}&getActivityEntrance={1}&subjectIds={2}&zyczSubjectIds={3}&t={4}",
                userId, true,subjectIds, zyczSubjectIds, TimeSource.UnixTimeMilliseconds()));
            // Both CCID maps must be non-null, because only the two content-type maps below are
            // null-checked. Each entry becomes key[k]=[value]; for example, key 3 with value
            // "12,15" appends &subjectCCIDMap[3]=[12,15]. Values are inserted as given.
            foreach (var item in subjectCCIDMap.Keys)
            {
                URL += string.Format("&subjectCCIDMap[{0}]=[{1}]", item, subjectCCIDMap[item]);
            }
            foreach (var item in mistakeSubjectCCIDMap.Keys)
            {
                URL += string.Format("&mistakeSubjectCCIDMap[{0}]=[{1}]", item, mistakeSubjectCCIDMap[item]);
            }
            if (subjectUnitContentTypesMap != null)
            {
                foreach (var item in subjectUnitContentTypesMap.Keys)
                {
                    // Here the value is appended without the square brackets used for the CCID
                    // maps.
                    URL += string.Format("&subjectUnitContentTypesMap[{0}]={1}", item, subjectUnitContentTypesMap[item]);
                }
            }
            
            if (mistakeUnitContentTypesMap != null)
            {
                foreach (var item in mistakeUnitContentTypesMap.Keys)
                {
                    URL += string.Format("&mistakeUnitContentTypesMap[{0}]={1}", item, mistakeUnitContentTypesMap[item]);
                }
            }

            // The (JsonData)null cast selects the JsonData overload of SendRequest for this
            // bodyless GET.
            string result = await HttpRequest.Instance.SendRequest(URL, (JsonData)null, "GET");
            CommonResultHandler(result, URL);
        }

        public async FSTask VipEntranceCheckU3d(long userId, string subjectIds)
        {
            // A GET with user and subject ids in the query. Its result is left to
            // CommonResultHandler and the class fields.
            string URL = string.Concat(strHost, string.Format("/einstein-logic/v1/vipEntranceU3d?userId={0}&subjectIds={1}", userId, subjectIds));

            string result = await HttpRequest.Instance.SendRequest(URL, (JsonData)null, "GET");
            CommonResultHandler(result, URL);
        }
        
        /// <summary>
        /// 获取第1节课列表
        /// </summary>
        public async FSTask GetFirstLessionUnitList(long userId, int subjectId, int ccid, int levelSequence,int[] supportCCIDs)
        {
            string URL = string.Concat(strHost, string.Format("/einstein-logic/v1/userRecommendUnit?userId={0}&subjectId={1}&courseCategoryId={2}&courseLevel={3}", userId, subjectId, ccid, levelSequence));
            // Each id becomes its own repeated parameter; for example, {2, 5} appends
            // &supportCCIDs=2&supportCCIDs=5. An empty array adds nothing, and a null array throws
            // on foreach.
            foreach (var item in supportCCIDs)
            {
                URL += string.Format("&supportCCIDs={0}", item);
            }
            // This is the only request here that passes the extra trailing arguments, ending in 5.
            string result = await HttpRequest.Instance.SendRequest(URL,(string)null,"GET",false,"application/json",false,5);
            CommonResultHandler(result, URL);
        }

        #region 日配相关

        /// <summary>
        /// 课程质量打点信息
        /// </summary>
        public async FSTask CourseQualitySearch(long userId, SubjectRequest[] subjectRequests, bool noWait)
        {

            string URL = string.Concat(strHost, "/einstein-logic/v1/reddot/quality/search");
            // The body takes the shape {"userId": id, "subjectRequests": [...]}, with each
            // SubjectRequest converted by its own ToJsonData.
            JsonData requestData = new JsonData();
            requestData["userId"] = userId;
            JsonData subjectRequestsData = new JsonData();
            // Setting the array type keeps subjectRequests a JSON array even when no subjects are
            // passed.
            subjectRequestsData.SetJsonType(JsonType.Array);
            foreach (var subjectRequest in subjectRequests)
            {   
                subjectRequestsData.Add(subjectRequest.ToJsonData());
            }
            requestData["subjectRequests"] = subjectRequestsData;
            // noWait is forwarded unchanged as the fourth SendRequest argument.
            string result = await HttpRequest.Instance.SendRequest(URL, requestData,"POST",noWait);
            CommonResultHandler(result, URL);
        }

        #endregion

        #region 问卷调查相关

        /// <summary>
        /// 请求问卷调查 第二课后课
        /// </summary>
        public async FSTask GetSurveyInfoByTemplate(long _userId, int _subjectId, int _templateId, int _courseLevel, int _unitSequence)
        {
            // The placeholder order (unitSequence, courseLevel, templateId) differs from the
            // parameter order, so match {2}, {3} and {4} to the argument list when editing.
            string URL = string.Concat(strHost, string.Format("/einstein-logic/v1/survey/info?userId={0}&subjectId={1}&unitSequence={2}&courseLevel={3}&templateId={4}", _userId, _subjectId, _unitSequence, _courseLevel, _templateId));
            string result = await HttpRequest.Instance.SendRequest(URL, (string)null, "GET");
            CommonResultHandler(result, URL);

        }

        /// <summary>
        /// 请求问卷调查 手动标记课
        /// </summary>
        public async FSTask GetSurveyInfoManual(long _userId, int _unitId, int _subjectId)
        {
            // All four survey methods hit the same survey/info endpoint. The set of query
            // parameters picks the kind of lesson; this one uses unitId instead of a template or
            // live class.
            string URL = string.Concat(strHost, string.Format("/einstein-logic/v1/survey/info?userId={0}&subjectId={1}&unitId={2}", _userId, _subjectId, _unitId));
            string result = await HttpRequest.Instance.SendRequest(URL, (string)null, "GET");
            CommonResultHandler(result, URL);

        }

        /// <summary>
        /// 请求问卷调查 直播课
        /// </summary>
        public async FSTask GetSurveyInfo(long _userId, int _subjectId, int _liveType, int _classId)
        {
            // This overload differs from the one below only by its parameter list, and it sends
            // liveType with classId.
            string URL = string.Concat(strHost, string.Format("/einstein-logic/v1/survey/info?userId={0}&subjectId={1}&liveType={2}&classId={3}", _userId, _subjectId, _liveType, _classId));
            string result = await HttpRequest.Instance.SendRequest(URL, (string)null, "GET");
            CommonResultHandler(result, URL);

        }

        /// <summary>
        /// 请求问卷调查 练习册 诊断考试课
        /// </summary>
        public async FSTask GetSurveyInfo(long _userId, int _classId, int _optionId, int _surveyId, int _problemId, int _examId, string _live_id)
        {
            string URL = string.Concat(strHost, string.Format("/einstein-logic/v1/survey/info?userId={0}&classId={1}&optionId={2}&surveyId={3}&problemId={4}&examId={5}&live_id={6}", _userId, _classId, _optionId, _surveyId, _problemId, _examId, _live_id));
            // This is the only survey request that calls SendRequest with just the URL. _live_id
            // is inserted into the query exactly as given.
            string result = await HttpRequest.Instance.SendRequest(URL);
            CommonResultHandler(result, URL);

        }
        #endregion
    }
}
