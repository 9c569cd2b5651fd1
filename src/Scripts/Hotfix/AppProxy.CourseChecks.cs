/*
 * Builds and shows the free-course link, resolves a unit's detail with its strategy data, filters
 * subjects without usable templates, and moves the learning position. The methods share proxy
 * state: _courseData, _noTemplateSubject, PendingStrategyJson and the WebAPI singleton, whose
 * errorCode and requestedData are read right after each awaited request. CheckFreeCourse returns
 * an empty string whenever there is no link. ShowFreeCourceAsync treats that empty string as
 * nothing to show and returns false.
 */
using Hetu.IDE;
using LitJson;
using Scripts.Application;
using Scripts.Brush;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using UnityEngine;
using VeryFS.BehaviorTree;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Returns the free-course link, or an empty string for skipped channels, a nonzero error
        /// code, an unfinished purchase, a blank link, or any exception while reading the response.
        /// </summary>
        public async FSTask<string> CheckFreeCourse()
        {
            var channel = AppDefines.Channel;
            //离线免费课checkChannel需要请求服务器判断，先忽略平板和小组机
            if (Channels.custom.ToString() == channel || Channels.standalone.ToString() == channel)
            {
                return string.Empty;
            }
            else
            {
                var api = WebAPI.Instance;
                var headers = GetExtraHeaders();
                // The call returns nothing; its outcome is read from the singleton's errorCode and
                // requestedData fields below.
                await api.CheckChannelsync(UserId.ToString(), channel, headers);
                try
                {
                    if (api.errorCode == 0)
                    {
                        //bizState(数字类型):1购买完成 0购买未完成
                        var d = api.requestedData["data"];
                        var code = api.errorCode;
                        var msg = api.errorMsg;
                        var bizState = d.ReadBool("bizState");
                        var link = d.ReadString("link");
                        // A true bizState and a non-blank link are both needed; otherwise control
                        // falls through to the empty result.
                        if (bizState && !string.IsNullOrWhiteSpace(link))
                        {
                            if (AppDefines.Channel == Channels.xuehuang.ToString())
                            {
                                var properties = ProcessDeepLinkMngr.Instance.Parameters;
                                // These are the values used when the deep-link parameter map is
                                // null.
                                var xesUserId = "-1"; var xesSn = "taltest0000000";
                                if (properties != null)
                                {
                                    properties.TryGetValue("talId", out xesUserId);
                                    properties.TryGetValue("talDeviceSn", out xesSn);
                                }
                                // The appended parameters start with "&", so they form a valid
                                // query only when the returned link already contains "?". For
                                // example, "...?a=1" becomes "...?a=1&xesUserId=42&xesSn=S1",
                                // followed by QueryStringExtion.
                                link += $"&xesUserId={xesUserId}&xesSn={xesSn}";
                                link += QueryStringExtion;
                            }
                            else if (AppDefines.Channel == Channels.iflytek.ToString())
                            {
                                // 科大讯飞需要设备ID参数，使用带重试的方法确保获取设备ID
                                var deviceId = await IFlytekDeviceHelper.GetDeviceIdWithRetryAsync();
                                UnityEngine.Debug.Log($"[AppProxyChannel] CheckFreeCourse isIflytek final: deviceId=\"{deviceId}\"");
                                // The device id is appended only when the retry helper yields a
                                // non-empty value; QueryStringExtion is appended either way.
                                if (!string.IsNullOrEmpty(deviceId)) link += $"&deviceId=" + deviceId;
                                link += QueryStringExtion;
                            }
                            // ExtenParam is appended for every channel, including those that got
                            // no extra parameters above.
                            return (link + ExtenParam);

                        }
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log($"CheckFreeCourse error {ex}");
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns true only when the web view window was requested; a blank URL or no network
        /// gives false.
        /// </summary>
        public async FSTask<bool> ShowFreeCourceAsync(string freeCourseUrl)
        {
            if (string.IsNullOrWhiteSpace(freeCourseUrl))
            {
                return false;
            }
            var data = new JsonData();
            data["title"] = "";
            data["url"] = freeCourseUrl; // 这里的URL来自后端
            data["uiStyle"] = 2; // 内嵌的WebView内嵌半屏展示，不需要返回按钮。

            // When offline, a message box with the unique name "networkError" is awaited instead
            // of opening the window.
            if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
            {
                await VeryFS.Framework.Runtime.UIModule.MsgBox(I18NEx.Str("NetworkError").Value, I18NEx.Str("NetworkErrorMsg").Value, uniqueName: "networkError");
                return false;
            }
            else
            {
                await Facade.ShowWindowAsync("PopupWebView.Common", new object[] { data });
                return true;
            }
        }

        /// <summary>
        /// A cached detail is returned at once. Otherwise the server is queried, the parsed detail
        /// is cached on the level, and the strategy JSON the response points to is downloaded for
        /// RuleProxy.
        /// </summary>
        public async FSTask<UnitItemDetailInfo> RequestUnitDetailInfo(int subjectId, int templateId, int levelId, int unitId, int categoryId = 0)
        {
            // 1. 本地缓存检查
            CourseLevel level = null;
            // A missing subject or level returns null without any request. A null _courseData or a
            // missing template still goes on to the request with level left null, so that result
            // is not cached.
            if (_courseData != null)
            {
                SubjectData subjData = _courseData.GetSubject(subjectId);
                if (subjData == null) return null;

                CourseTemplate template = subjData.GetTemplate(templateId);
                if (template != null)
                {
                    level = template.GetCourseLevel(levelId);
                    if (level == null) return null;

                    UnitItemDetailInfo detail = level.GetUnitDetail(unitId);
                    if (detail != null)
                    {
                        return detail;
                    }
                }
            }
            // A zero categoryId is replaced by the learning template's category before the
            // request.
            if (categoryId == 0)
            {
                categoryId = GetLearningTemplate().courseCategoryId;
            }

            UnitItemDetailInfo info = null;
            var api = WebAPI.Instance;

            // 2. 请求业务详情接口 (必须 await，因为后续逻辑依赖返回的数据)
            await api.RequestUnitData(UserId, subjectId, categoryId, templateId, unitId);

            if (api.errorCode == 0)
            {
                LitJson.JsonData data = api.requestedData["data"];
                info = new UnitItemDetailInfo();
                // info is returned even when TryParse fails; only caching depends on a successful
                // parse and a known level.
                if (info.TryParse(data) && level != null)
                {
                    level.AddUnitDetail(info);
                }

                // 3. 下载策略 JSON
                try
                {
                    // 从返回数据中提取 publishedUrl 下的 configUrl
                    string configUrl = null;
                    // The path walked is data.strategyData.publishedUrl.configUrl; any missing or
                    // non-object step leaves configUrl null and skips the download.
                    if (data != null && data.IsObject && data.ContainsKey("strategyData"))
                    {
                        LitJson.JsonData strategyData = data["strategyData"];
                        if (strategyData != null && strategyData.IsObject && strategyData.ContainsKey("publishedUrl"))
                        {
                            LitJson.JsonData publishedUrl = strategyData["publishedUrl"];
                            if (publishedUrl != null && publishedUrl.IsObject && publishedUrl.ContainsKey("configUrl"))
                                configUrl = publishedUrl["configUrl"]?.ToString();
                        }
                    }

                    if (!string.IsNullOrEmpty(configUrl))
                    {
                        HotLog.Info("[RuleProxy] 策略 JSON 链接: " + configUrl);
                        // This is a GET with a JSON content type; the meaning of the two boolean
                        // arguments belongs to HttpRequest.
                        var jsonContent = await HttpRequest.Instance.SendRequest(
                            configUrl, null, "GET", false, "application/json", false
                        );
                        if (!string.IsNullOrEmpty(jsonContent))
                        {
                            HotLog.Info("[RuleProxy] 策略 JSON 内容: " + jsonContent);
                            var strategyJson = LitJson.JsonMapper.ToObject(jsonContent);
                            // The parsed strategy is kept in PendingStrategyJson and also passed
                            // to RuleProxy when that proxy is registered; a null facade or proxy
                            // skips only the second step.
                            PendingStrategyJson = strategyJson;
                            // 解析并缓存策略数据到 RuleProxy
                            var ruleProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance?.RetrieveProxy("RuleProxy") as RuleProxy;
                            ruleProxy?.StoreUnitData(strategyJson);
                        }
                        else
                        {
                            HotLog.Warn("[RuleProxy] 策略 JSON 下载失败或为空: " + configUrl);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Download or parse failures are only logged and do not change the returned
                    // info.
                    HotLog.Error(string.Format("[RuleProxy] 策略数据处理异常: {0}", ex));
                }
            }
            else
            {
                // On a server error, info stays null, and the ids are logged so the failing unit
                // can be identified.
                string message = string.Format("ErrorCode={0}, {1}\nsubjectid: {2}, template:{3}, level:{4},unit: {5}", api.errorCode, api.errorMsg, subjectId, templateId, levelId, unitId);
                HotLog.Error("RequestUnitDetailInfo error!{0}", message);
            }
            return info;
        }

        // 选课把关
        public async FSTask InitCourseChecker()
        {
            // The set is rebuilt from scratch. A subject is added when it has no templates, or
            // when it is subject 19 with the filter on and none of its templates has a level. An
            // early return on cancel leaves the set partly rebuilt.
            _noTemplateSubject.Clear();
            bool filterPy = await IsFilterSoftPython();
            foreach (var item in SubjectsDefine.Subjects)
            {
                List<CourseTemplate> list = await GetCourseTemplateList(item.id);
                // A canceled request stops the whole pass at once, so later subjects are not
                // checked.
                if (WebAPI.Instance.IsRequestCanceled)
                {
                    return;
                }

                if (list == null || list.Count == 0)
                {
                    _noTemplateSubject.Add(item.id);
                }
                // 包含编程课
                else if (item.id == 19 && filterPy)
                {
                    //不显示软件编程
                    _noTemplateSubject.Add(item.id);
                    // Under the filter, subject 19 is first marked empty and then unmarked as soon
                    // as one template has levels; templates without levels are collected for
                    // removal. For example, template 5 with levels and template 7 without keep the
                    // subject, and only template 7 is removed.
                    var removes = new List<int>();
                    foreach (var i in list)
                    {
                        List<CourseLevel> levels = await GetCourseLevelList(i.subjectId, i.templateId);
                        if (WebAPI.Instance.IsRequestCanceled)
                        {
                            return;
                        }

                        if (levels != null && levels.Count > 0)
                        {
                            _noTemplateSubject.Remove(item.id);
                        }
                        else
                        {
                            removes.Add(i.templateId);
                        }
                    }
                    // Removal edits the cached SubjectData list; the break after Remove stops the
                    // foreach from continuing over the modified list.
                    var cur = GetSubjectData(item.id);
                    if (cur != null)
                    {
                        foreach (var i in removes)
                        {
                            foreach (var j in cur.CourseTemplateList)
                            {
                                if (j.templateId == i)
                                {
                                    cur.CourseTemplateList.Remove(j);
                                    break;
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Loads templates, levels and units in that order and stops silently at the first null
        /// list. It then sets the learning position to the given subject, template and level, with
        /// no current unit and a begin time of -1, and records unitId as the subject's selected
        /// unit.
        /// </summary>
        async FSTask RefreshCourse(int subjectId, int templateId, int levelId, int unitId)
        {
            var templates = await GetCourseTemplateList(subjectId);
            if (templates == null) return;
            var levels = await GetCourseLevelList(subjectId, templateId);
            if (levels == null) return;
            var units = await GetCourseUnitList(UserId, subjectId, templateId, levelId);
            if (units == null) return;
            if (templates != null && levels != null && units != null)
            {
                _courseData.LearningSubjectId = subjectId;
                _courseData.LearningTemplateId = templateId;
                _courseData.LearningLevelId = levelId;
                _courseData.LearningUnitId = 0;
                _courseData.LearningUnitBeginTime = -1;

                var sbjData = _courseData.GetSubject(subjectId);
                sbjData.SelectedUnitId = unitId;
                // GetLearningLevel reads the position just written, so those assignments must come
                // first; the live list is then requested for that level.
                var level = GetLearningLevel();
                if (level != null)
                {
                    await RequestUnitLiveList(level.subjectId, level.courseCategoryId, level);
                }
            }
        }
    }


}
