/*
 * Fetches homework, question, class and messaging-teacher data from the server and turns the JSON
 * replies into app models. Each request method awaits a call on the shared WebAPI.Instance, then
 * reads its errorCode and requestedData, so those fields must be read right after that method's
 * own await and before any other request. Results are kept in fields of the proxy: latestInfo,
 * _currentLinkTag, and _classInfo together with _classInfoComplete. Most methods catch exceptions,
 * log them and return null, so callers have to handle a null result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using StringTokenizer = System.String;
using Array = System.Array;
using LitJson;
using System.Net.NetworkInformation;

namespace Scripts.Hotfix
{
    using VeryFS.Framework.App;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities.Async;

    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
		// 拉取我的作业列表
        public async FSTask<Dictionary<int, List<MyWorkShowData>>> LoadStudyMyhomeworks(int unitId, int classId, int categoryId, int subjectId)
        {
            Dictionary<int, List<MyWorkShowData>> worksDic = null;
            try
            {
                var webAPI = WebAPI.Instance;
                // The reply is not returned by this call. It is read afterwards from the shared
                // errorCode and requestedData fields.
                await webAPI.MortonListHomewrok(UserId, subjectId, unitId, classId, 0, 0, categoryId, -1, 100);

                if (webAPI.errorCode == 0)
                {
                    worksDic = new Dictionary<int, List<MyWorkShowData>>();
                    if (webAPI.requestedData.ContainsKey("data")
                        && webAPI.requestedData["data"].ContainsKey("homeworkItems"))
                    {
                        if (webAPI.requestedData["data"]["homeworkItems"] != null
                            && webAPI.requestedData["data"]["homeworkItems"].Count > 0)
                        {
                            var jsonDatas = webAPI.requestedData["data"]["homeworkItems"];
                            foreach (JsonData jsonData in jsonDatas)
                            {
                                // 设置作业单多媒体资源数据
                                var tempData = await SetData(jsonData);
                                // 作业播放依赖subjectId，展示的时候附上
                                tempData.subjectId = (subjectId);

                                {
                                    // 将链接中的班级号置为0
                                    string mpurl = tempData.mpurl;
                                    // Sets the classId value in the media link to 0. For example,
                                    // "p?classId=37&u=5" gives startIndex at "c", the "=" after it
                                    // and the first "&" after it, so "37" is removed and "0" is
                                    // inserted, giving "p?classId=0&u=5".
                                    string paramTag = "classId=";
                                    int startIndex = string.IsNullOrEmpty(mpurl) ? -1 : mpurl.IndexOf(paramTag);
                                    if (startIndex >= 0)
                                    {
                                        int startValueIndex = mpurl.IndexOf("=", startIndex);
                                        int endIndex = mpurl.IndexOf("&", startIndex);
                                        // If classId is the last parameter there is no "&" after
                                        // it, endIndex is -1, and the link is kept unchanged.
                                        if (endIndex > startValueIndex)
                                        {
                                            mpurl = mpurl.Remove(startValueIndex + 1, endIndex - startValueIndex - 1);
                                            mpurl = mpurl.Insert(startValueIndex + 1, "0");
                                            tempData.mpurl = mpurl;
                                        }
                                    }
                                }

                                // 以question分组
                                if (!worksDic.TryGetValue(tempData.questionId, out var works))
                                {
                                    // Items are grouped by questionId in the order the server
                                    // returned them. After the loop, each group is sorted by
                                    // comparing createTime as strings.
                                    works = new List<MyWorkShowData>();
                                    worksDic.Add(tempData.questionId, works);
                                }
                                works.Add(tempData);
                            }

                            // 作业按时间排序
                            foreach (var item in worksDic)
                                item.Value.Sort((lhs, rhs) => Math.Sign(string.Compare(lhs.createTime, rhs.createTime)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If an exception is thrown partway through the loop, the dictionary filled so far
                // is returned unsorted, not null.
                HotLog.Error("{0} {1}", e.Message);
            }
            return worksDic;
        }

        // 下载音频
        public async FSTask DownLoadAudioFile(string audioUrl)
        {
            // 指定音频的存储文件夹（非Bundle下载）
            await WebRequestUtil.DownloadAudioClip(audioUrl, "webmywork/Audios");
        }

        // 下载图片
        public async FSTask DownLoadImageFile(string imageUrl)
        {
            // 指定图片存储文件夹（非Bundle下载）
            await WebRequestUtil.DownloadImage(imageUrl, "/webmywork/Images/");
        }

        // 获取最新需要完成的作业信息
        public async FSTask<MyWorkLatestInfo> GetLatestHomework(int subjectId, int courseCategoryId)
        {
            try
            {
                var webAPI = WebAPI.Instance;
                // When isNeedLatestLevel is false, no request is made and the result is copied
                // from the cached homeworkReddot data. That path leaves courseLevel at its default
                // value.
                if (isNeedLatestLevel())
                {
                    // Settings are read from the AppProxy registered in the Facade under
                    // AppProxy.Name, not through this.
                    AppProxy appProxy = (AppProxy)Facade.RetrieveProxy(AppProxy.Name);
                    var args = new JsonData();
                    args["userId"] = appProxy.UserId;
                    args["subjectId"] = subjectId; // 应该是作业subjectId
                    args["courseCategoryId"] = courseCategoryId;
                    var isFilterPython = await appProxy.IsFilterSoftPython();
                    // Only for subjectId 19, and only when IsFilterSoftPython returns true, the
                    // LessonProxy model adds its unit content type fields to the request
                    // arguments.
                    if (subjectId == 19 && isFilterPython)
                    {
                        LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        lessonProxy.model.FillUnitContentTypeArg(args);
                    }

                    await webAPI.GetLatestHomework(args);
                    if (webAPI.errorCode == 0)
                    {
                        if (webAPI.requestedData.ContainsKey("data"))
                        {
                            var data = webAPI.requestedData["data"];
                            // The server path always sets homeworkId to 0. The result is also kept
                            // in latestInfo.
                            latestInfo = new MyWorkLatestInfo()
                            {
                                subjectId = data.ReadInt("subjectId"),
                                courseCategoryId = data.ReadInt("courseCategoryId"),
                                templateId = data.ReadInt("templateId"),
                                courseId = data.ReadInt("courseId"),
                                homeworkId = 0,
                                courseLevel = data.ReadInt("courseLevel")
                            };
                            return latestInfo;
                        }
                    }
                    // An error code or a missing "data" key returns null and leaves the previous
                    // latestInfo unchanged.
                    return null;
                }
                else
                {
                    latestInfo = new MyWorkLatestInfo()
                    {
                        subjectId = homeworkReddot.subjectId,
                        courseCategoryId = homeworkReddot.courseCategoryId,
                        templateId = homeworkReddot.templateId,
                        courseId = homeworkReddot.courseId,
                        homeworkId = homeworkReddot.homeworkId
                    };
                    return latestInfo;
                }
            }
            catch (Exception e)
            {
                // Exceptions from either path are logged here and the method returns null.
                Debug.LogErrorFormat("GetLatestHomework Exception {0}", e.Message);
            }
            return null;
        }

		// 根据作业的questionId 来找具体题目信息
        public async FSTask<Dravilix.Morton3D.Player.Question> GetHomeworkQuestion(int questionId)
        {
            try
            {
                // QuestionListByQuestionId catches its own failures and returns null. In that case
                // .Length throws here, the catch below logs it, and null is returned.
                var questionList = await QuestionListByQuestionId(questionId);
                if (questionList.Length != 0)
                {
                    // Only the first question in the list is used. An empty array gives null.
                    var homeworkQuestion = questionList[0];
                    return homeworkQuestion;
                }
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("[AppProxyMyWorks]GetHomeworkQuestion error={0}", e));
            }
            return null;
        }

        // 根据questionId 拉取题目列表
        public async FSTask<Dravilix.Morton3D.Player.Question[]> QuestionListByQuestionId(int questionId)
        {
            try
            {
                var webAPI = WebAPI.Instance;
                await webAPI.GetQuestionList(questionId);
                // A reply with an error code or without "data" gives an empty array, not null.
                // Null comes only from the catch.
                List<Dravilix.Morton3D.Player.Question> questionList = new List<Dravilix.Morton3D.Player.Question>();
                if (webAPI.errorCode == 0)
                {
                    if (webAPI.requestedData.ContainsKey("data"))
                    {
                        var dataList = webAPI.requestedData["data"];
                        for (var i = 0; i < dataList.Count; ++i)
                        {
                            // Each entry's "questionData" object is wrapped in a JsonConfig to
                            // build a player Question, keeping the server order.
                            var questionData = dataList[i]["questionData"];
                            var question = new Dravilix.Morton3D.Player.Question(new Dravilix.Morton3D.Player.Config.JsonConfig(questionData));
                            questionList.Add(question);
                        }
                    }
                }
                return questionList.ToArray();
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("[AppProxyMyWorks]GetHomeworkQuestion error={0}", e));
            }
            return null;
        }

        // 拉取课堂连麦标记
        public async FSTask FetchLinkTagAsync(int classId, long userId, int unitSequence)
        {
            // The tag is cleared first, so a tag from an earlier class is never kept. Any
            // non-positive argument, a failed request or a missing "data" key leaves it empty.
            _currentLinkTag = "";
            if (classId > 0 && userId > 0 && unitSequence > 0)
            {
                var webAPI = WebAPI.Instance;
                await webAPI.RequestLinkTag(classId, userId);
                if (webAPI.errorCode == 0 && webAPI.requestedData != null)
                {
                    var data = webAPI.requestedData.ContainsKey("data") ? webAPI.requestedData["data"] : null;
                    if (data != null)
                    {
                        // For example, unitSequence 3 gives the key "lesson3LinkMic".
                        string key = string.Format("lesson{0}LinkMic", unitSequence);
                        // A missing key or a null value both give an empty string.
                        _currentLinkTag = data.ContainsKey(key) ? (data[key]?.ToString() ?? "") : "";
                        HotLog.Info(string.Format(
                            "[AppProxy] FetchLinkTagAsync classId={0} unitSequence={1} key={2} linkTag={3}",
                            classId, unitSequence, key, _currentLinkTag));
                    }
                }
            }
        }

        // Set once a reply has been read in full, so a ClassInfo left by a failed reply is not
        // served from the cache.
        private bool _classInfoComplete;

        // 拉取班级信息
        public async FSTask<ClassInfo> GetClassInfo(int classId, bool reRequest = false)
        {
            try
            {
                // The cache is used only when reRequest is false and the last reply was read in
                // full.
                if (!reRequest && _classInfo != null && _classInfoComplete)
                {
                    return _classInfo;
                }

                var webAPI = WebAPI.Instance;
                await webAPI.RequestClassInfo(classId);
                // A new empty ClassInfo replaces the cache before the reply is checked. If the
                // reply then fails, the cache holds this blank object or a half-filled one, and
                // later calls request it again.
                _classInfo = new ClassInfo();
                _classInfoComplete = false;
                if (webAPI.errorCode == 0)
                {
                    var dataVal = webAPI.requestedData["data"];
                    if (dataVal != null)
                    {
                        JsonData classInfoData = dataVal["classInfo"];
                        // The casts throw if a field is missing or has a different JSON type. The
                        // catch then logs it and returns null, and the partly filled object is
                        // not served from the cache.
                        _classInfo.classId = (int)classInfoData["classId"];
                        _classInfo.className = (string)classInfoData["className"];
                        // teacherId is read from the counselorId field of classInfo.
                        _classInfo.teacherId = (int)classInfoData["counselorId"];

                        JsonData teacherInfoData = dataVal["teacherInfo"];
                        _classInfo.teacherNickName = (string)teacherInfoData["nickname"];
                        _classInfo.teacherAvatarUrl = (string)teacherInfoData["avatarUrl"];
                        // termId comes from classInfoData, not from teacherInfoData, although it
                        // is read after the teacher fields.
                        _classInfo.termId = (int)classInfoData["termId"];
                    }
                }
                else
                {
                    // Throwing sends an error reply into this method's own catch. It logs the
                    // error and returns null with _classInfoComplete still false.
                    throw new Exception(string.Format(
                        "errorcode {0}, errorMsg {1}",
                        webAPI.errorCode,
                        webAPI.errorMsg));
                }
                _classInfoComplete = true;
                return _classInfo;
            }
            catch (Exception exception)
            {
                Debug.LogFormat(
                    "GetClassInfo exception : {0}",
                    exception.ToString());
            }
            return null;
        }

        // 刷新IM老师身份（AI老师或真人老师）
        public async FSTask<bool> RefreshIMIdentity(long userId, int teacherId, int subjectId, string imStatus)
        {
            // Returns before any request is made, so the IMHelper state is left unchanged.
            if (subjectId <= 0)
            {
                Debug.LogFormat("RefreshIMIdentity subjectId invalid:{0}", subjectId);
                return false;
            }

            bool success = false;
            // WebAPI.Instance is read again after the await to get the errorCode and requestedData
            // of this request.
            await WebAPI.Instance.RequestIMIdentity(userId, teacherId, subjectId, imStatus);
            if (WebAPI.Instance.errorCode == 0)
            {
                JsonData data = WebAPI.Instance.requestedData["data"];
                if (data != null)
                {
                    // success is set before the identity is checked and is reset to false below
                    // for any value other than "ai" or "teacher".
                    success = true;
                    string identity = data["identity"].ToString();
                    bool isGray = false;
                    if (data.ContainsKey("gray"))
                    {
                        // Without a "gray" key, isGray is false. IsGray is overwritten on every
                        // successful reply, so an earlier true value is not kept.
                        isGray = data.ReadBool("gray", false);
                    }
                    IMHelper.Instance.IsGray = isGray;

                    if (identity == "ai")
                    {
                        IMHelper.Instance.SetTeacherType(IMTeacherType.AITeacher);
                    }
                    else if (identity == "teacher")
                    {
                        // For a human teacher, the online status for the current learning unit's
                        // class is fetched before the teacher type is set. This uses
                        // _learningUnit, not the teacherId argument.
                        await GetOnlineStatus(_learningUnit.classId, null, null);
                        IMHelper.Instance.SetTeacherType(IMTeacherType.HumanTeacher);
                    }
                    else
                    {
                        Debug.LogFormat("RefreshIMIdentity unknown imTeacherType:{0}", identity);
                        success = false;
                    }
                }
            }
            else
            {
                Debug.LogFormat("RefreshIMIdentity errorCode:{0}, errMsg:{1}",
                    WebAPI.Instance.errorCode, WebAPI.Instance.errorMsg);
            }
            // Also false for an error code or a null "data". In those cases the IMHelper teacher
            // type and IsGray are left unchanged.
            return success;
        }
    }
}
