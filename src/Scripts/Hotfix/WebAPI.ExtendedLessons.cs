/*
 * Wraps the server's HTTP endpoints for QR-code login and for learning-statistics and
 * extension/activity lesson data, as part of the partial WebAPI class. GetLoginSessionAsync asks
 * the host for a session id and ticket through CommonResultHandler, which fills the shared
 * errorCode and requestedData fields, then loads the QR image for that ticket. The caller then
 * passes the session id to CheckIfLoginSuccessAsync. Each remaining method builds a query-string
 * URL under strHost, sends a token-bearing request through HttpRequest.Instance and returns the
 * raw response text. Those methods log any exception and return an empty string instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        #region wx login
        /// <summary>
        /// Returns the session id and the QR image, either of which may be null. A failed first
        /// request still leaves sessionId null, and an image that has not arrived within ten
        /// seconds leaves the image null.
        /// </summary>
        public async FSTask<Tuple<string,Texture2D>> GetLoginSessionAsync()
        {
            string sessionId = null;
	        string ticket = null;
	        Texture2D img = null;
	        float timeOut = 10f;
	        float timer = 0f;
            try
            {
                // 获取sessionId
                string url = $"{strHost}/login/v1/account/pc/qrcode?mode=htbcczpt";
                var result = await HttpRequest.Instance.SendRequest(url, null, "GET", false, "application/json", true, -1,  requireToken: true);
                // CommonResultHandler sets errorCode and requestedData, which the next lines read,
                // so this call must come before them.
                CommonResultHandler(result, "", false);
                if (errorCode == 0)
                {
                    JsonData data = null;
                    if (requestedData.ContainsKey("data"))
                        data = requestedData["data"];
                    if (data.ContainsKey("sessionId"))
                    {
                        sessionId = data["sessionId"].ToString();
                    }
                    if (data.ContainsKey("ticket"))
                    {
                        ticket = data["ticket"].ToString();
                    }
                    data = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("WebAPI.LoginAsync: {0}", ex.Message);
                return new Tuple<string, Texture2D>(sessionId, img);
            }
            // The image step runs only when a ticket was parsed. Without one, img stays null and
            // the wait below runs until the full timeout.
            if (!string.IsNullOrEmpty(ticket))
            {
                try
                {
	                string url2 = $"https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket={ticket}";
                	// LoadImage reports through a callback rather than being awaited, so the
                	// callback writes img from outside this flow. This catch sees only exceptions
                	// thrown while starting the load.
                	LoadImage(url2, __img =>
	                {
		                img = __img;
	                });
                }
                catch (Exception ex)
                {
                    Log.Error("WebAPI.LoginAsync: {0}", ex.Message);
                    return new Tuple<string, Texture2D>(sessionId, img);
                }
            }
            Debug.Log("start wait");
	        // The timer is reused to hold the start time. realtimeSinceStartup keeps counting in
	        // real time regardless of the game's time scale.
	        timer = Time.realtimeSinceStartup;
	        // Polls until the callback has set img or more than timeOut seconds have passed. For
	        // example, an image arriving after 2.3 s ends the wait then, and no image ends it just
	        // after 10 s.
	        await FSTask.When(() =>
	        {
		        if (img!=null)
		        {
			        return true;
		        }

		        if ((Time.realtimeSinceStartup - timer) > timeOut)
		        {
			        return true;
		        }
			        
		        return false;
	        });
	        Debug.Log("end wait time = " + (Time.realtimeSinceStartup - timer));
	        Debug.Log("img " + img);
	        return new Tuple<string, Texture2D>(sessionId, img);
        }

        /// <summary>
        /// Makes a single login check and returns the raw response unparsed, so the caller decides
        /// how to read it and whether to call again. Only sessionId is URL-escaped. The t value is
        /// the current Unix time in milliseconds, so the URL differs on every call.
        /// </summary>
        public async FSTask<string> CheckIfLoginSuccessAsync(string sessionId, Dictionary<string, string> extraHeader)
        {
	        string url = $"{strHost}/login/v1/account/pc/loginCheck?isPc=1&sessionId={UnityWebRequest.EscapeURL(sessionId)}&clientType=app&limit=false&device={GlobalDefine.HTPlatform}&unionId={SystemInfo.deviceUniqueIdentifier}&t={TimeSource.UnixTimeMilliseconds()}";
	        var result = await HttpRequest.Instance.SendRequestWithHeaders(url, (JsonData)null, "GET", false, "application/json", false, -1, extraHeader);
	        return result;
        }

        #endregion
	   
        #region 学情数据统计接口

        /// <summary>
        /// Interpolation writes the bool as "True" or "False", so the default produces
        /// getActivityEntrance=False. subjectIds is inserted into the URL exactly as the caller
        /// passes it.
        /// </summary>
        public async FSTask<string> GetUserStatisticsAsync(int userId, string subjectIds, bool getActivityEntrance = false)
        {
	        string url = string.Format($"{strHost}/einstein-logic/v2/user/profile?getActivityEntrance={getActivityEntrance}&userId={userId}&subjectIds={subjectIds}");
            
	        string str = "";
	        try
	        {
		        str = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json", false, -1,
			        requireToken: true);
	        }
	        catch (Exception ex)
	        {
                Log.Error("WebAPI.LoginAsync: {0}", ex.Message);
	        }

	        return str;
        }
        /// <summary>
        /// string.Join turns the array into a comma list, for example {3, 5} becomes
        /// subjectIds=3,5. An empty array leaves the value blank.
        /// </summary>
        public async FSTask<string> GetExtendedLessonReminder(long userId, int[] subjectIds)
        {
	        string url = string.Format($"{strHost}/einstein-logic/v2/extendedLessonReminder?userId={userId}&subjectIds={string.Join(",", subjectIds)}");
            
	        string str = "";
	        try
	        {
		        str = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json", false, -1,
			        requireToken: true);
	        }
	        catch (Exception ex)
	        {
                Log.Error("WebAPI.LoginAsync: {0}", ex.Message);
	        }

	        return str;
        }
        
        /// <summary>
        /// Unlike the other calls here, the query orders the school id before the class id, the
        /// reverse of the parameter order.
        /// </summary>
        public async FSTask<string> GetB2CInfo(long userId,int b2cClassId,int b2cSchoolId)
        {
	        string url = string.Format($"{strHost}/einstein-logic/v1/gwpub/b2c/info?userId={userId}&b2cSchoolId={b2cSchoolId}&b2cClassId={b2cClassId}");
            
	        string str = "";
	        try
	        {
		        str = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json", false, -1,
			        requireToken: true);
	        }
	        catch (Exception ex)
	        {
		        Log.Error("GetB2CInfo {0}", ex.Message);
	        }

	        return str;
        }
		
		/// <summary>
        /// 获取扩展课分类
        /// </summary>
        public async FSTask<string> GetExtendedClassCategories(long userId, int[] subjectIds)
        {
	        string url = string.Format($"{strHost}/einstein-logic/v4/extendedLessonCategories?userId={userId}&subjectIds={string.Join(",", subjectIds)}");
            
	        string str = "";
	        try
	        {
		        str = await HttpRequest.Instance.SendRequest(url, null, "GET", false, "application/json",
			        requireToken: true);
	        }
	        catch (Exception ex)
	        {
                Log.Error("GetExtendedClassCategories: {0}", ex.Message);
	        }

	        return str;
        }
        
        /// <summary>
        /// 获取活动课分类
        /// </summary>
        public async FSTask<string> GetActivityCategories(long userId, int[] subjectIds)
        {
	        string url = string.Format($"{strHost}/einstein-logic/v2/activityLessonCategories?userId={userId}&subjectIds={string.Join(",", subjectIds)}");
            
	        string str = "";
	        try
	        {
		        str = await HttpRequest.Instance.SendRequest(url, null, "GET", false, "application/json",
			        requireToken: true);
	        }
	        catch (Exception ex)
	        {
                Log.Error("GetActivityCategories: {0}", ex.Message);
	        }

	        return str;
        }

        /// <summary>
        /// 获取扩展课数据
        /// </summary>
        public async FSTask<string> GetExtendedLessons(long userId, int categoryId)
        {
	        string url = string.Format($"{strHost}/einstein-logic/v1/extendedLessons?userId={userId}&categoryId={categoryId}&appId=u3d");
            
	        string str = "";
	        try
	        {
		        str = await HttpRequest.Instance.SendRequest(url, null, "GET", false, "application/json",
			        requireToken: true);
	        }
	        catch (Exception ex)
	        {
                Log.Error("GetExtendedLessons: {0}", ex.Message);
	        }

	        return str;
        }

        /// <summary>
        /// 点击立即上课时服务端记录
        /// </summary>
        public async FSTask<string> OnAttendClass(long userId, int categoryId, int extendedLessonId)
        {
	        string url = string.Format($"{strHost}/einstein-logic/v1/userExtendedLesson?userId={userId}&categoryId={categoryId}&extendedLessonId={extendedLessonId}");
            
	        string str = "";
	        try
	        {
		        str = await HttpRequest.Instance.SendRequest(url, null, "POST", false, "application/json", false, -1,
			        requireToken: true);
	        }
	        catch (Exception ex)
	        {
                Log.Error("OnAttendClass: {0}", ex.Message);
	        }

	        return str;
        }


        #endregion
    }
}
