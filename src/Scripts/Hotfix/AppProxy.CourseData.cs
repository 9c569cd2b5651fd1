/*
 * Partial class members that keep the user's course-learning state and wrap course, progress,
 * ranking and profile requests. Most queries fill a protobuf request and await Skynet.Send against
 * RedisDb.MortonDB, returning or mapping the response. Loaders such as GetCourseUnitList and
 * GetCourseLevelList first await GetCourseInfo and then read from the shared _courseData cache.
 * The learning setters write the current subject, template, level and unit into _courseData, and
 * the getters read them back from it. A few members handle the free-course prompt count kept in
 * PlayerPrefs and analytics tracking.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.WellKnownTypes;
using Dravilix;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// PlayerPrefs key that is separate for each user and channel, e.g. userid 42 on channel X
        /// gives "prompt_num_42_X"; its value is stored as "count," with a trailing comma.
        /// </summary>
        private string PromptNumKey => string.Format("prompt_num_{0}_{1}", this.userid, AppDefines.Channel.ToString());

        /// <summary>
        /// Shows the free-course prompt and returns true only when the user takes the prompt's
        /// action. A blank record counts as 0 prompts, and the window is then told it is the first
        /// showing. A "3," record splits into ["3",""] and gives 3. A record with no comma, e.g.
        /// "3", is rewritten as "3," and the call returns false without showing anything, so the
        /// window appears on the next call. After the action the count is saved as count+1, e.g.
        /// "4,".
        /// </summary>
        public async FSTask<bool> ExhibitFreeCourse(string freeCourseUrl)
        {
            UnityEngine.Debug.Log($"ExhibitFreeCourse url = {freeCourseUrl}");
            if (string.IsNullOrEmpty(freeCourseUrl))
            {
                UnityEngine.Debug.Log($"ExhibitFreeCourse url is null");
                return false;
            }
            var promptRecord = PlayerPrefs.GetString(PromptNumKey);
            int showTrialCouresPromptNum = 0;
            if (string.IsNullOrWhiteSpace(promptRecord))
            {
                //没有记录
            }
            else if (promptRecord.Contains(','))
            {
                var promptArr = promptRecord.Split(',');
                if (promptArr.Length < 2)
                {
                    return false;
                }
                showTrialCouresPromptNum = int.Parse(promptArr[0]);
            }
            else
            {
                //是老版本，修改为新版格式
                var promptNum = 0;
                int.TryParse(promptRecord, out promptNum);
                PlayerPrefs.SetString(PromptNumKey, promptNum + ",");
                return false;
            }
            var isPromptAction = await GUI.RunScript("PromptFreeCourseWindow.ShowPromptFreeCourseWindow", "Morton", showTrialCouresPromptNum == 0, freeCourseUrl);
            if (isPromptAction)
            {
                PlayerPrefs.SetString(PromptNumKey, ++showTrialCouresPromptNum + ",");
            }
            else
            {
                UnityEngine.Debug.Log("TrackAppInstall ExhibitFreeCourse() 点击取消");
                return false;
            }
            UnityEngine.Debug.Log("TrackAppInstall ExhibitFreeCourse()");
            return true;
        }

        /// <summary>
        /// Sends an analytics event made of the common properties plus the install channel and url.
        /// The position is added only when it is not blank, so an empty position leaves the key out
        /// entirely rather than sending an empty value.
        /// </summary>
        public void TrackChanel(string eventName, string position, string url)
        {
            Debug.Log("eventName = " + eventName + " position=" + position + " url = " + url);
            var trackProperties = BuildCommonTrackProperties(true);
            trackProperties["installPackageTag"] = AppDefines.Channel;
            trackProperties["url"] = url;
            if (!string.IsNullOrWhiteSpace(position))
            {
                trackProperties["position"] = position;
            }
            SensorsAnalytics.SensorsDataAPI.Track(eventName, trackProperties);
        }

        /// <summary>
        /// Query-string fragment that starts with '&amp;', so it is meant to be appended to a URL
        /// that already has parameters. It carries the app identifier, user id, analytics distinct
        /// id and access token.
        /// </summary>
        private string ExtenParam => $"&adAid={UnityEngine.Application.identifier}&adFrom=app&adUid={UserId}&adDid={SensorsAnalytics.SensorsDataAPI.DistinctId()}&appToken={AccessToken}&appUid={UserId}";

        /// <summary>
        /// Records the install channel with the analytics SDK, except when the channel is
        /// channel_1. Flush pushes the event out at once. Any exception is only logged, so tracking
        /// failures never reach the caller.
        /// </summary>
        public void TrackInstall()
        {
            try
            {
                //ToDev:渠道未指定，跳过渠道安装追踪
                if (AppDefines.Channel.Equals(Channels.channel_1))
                    return;

                //ToDev:同步安装渠道号
                var trackProperties = BuildCommonTrackProperties(false);
                trackProperties["DownloadChannel"] = AppDefines.Channel;
                SensorsAnalytics.SensorsDataAPI.TrackAppInstall(trackProperties, false);
                SensorsAnalytics.SensorsDataAPI.Flush();
                UnityEngine.Debug.Log("SensorsDataAPI TrackInstall()");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("track install fail " + e.ToString());
            }           
        }

        public JsonData PendingStrategyJson { get; set; }

        public CourseData CourseData
        {
            get
            {
                return _courseData;
            }
            set
            {
                _courseData = value;
            }
        }

        public List<int> NoTemplateSubject { get => _noTemplateSubject; }

        /// <summary>1v1 已加入到的班级ID列表</summary>
        public int[] ClassIds { get; set; }
        public bool IsInWhiteList { get => mIsInWhiteList; set => mIsInWhiteList = value; }
        public MortonUnitChapter AutoEnterChapter { get; set; }
        public LocationUnitData LocationUnit { get; set; }  //定位窗内部数据

        /// <summary>
        /// Replaces the cache with a new empty CourseData instead of nulling it. The learning
        /// setters below dereference _courseData without a null check.
        /// </summary>
        public void ClearCourseData()
        {
            _courseData = new CourseData();
        }

        /// <summary>
        /// Returns null when there is no cache or no such subject; otherwise the result comes from
        /// the subject's own template lookup.
        /// </summary>
        public CourseTemplate GetCourseTemplate(int subjectId, int templateId)
        {
            var subjectData = _courseData?.GetSubject(subjectId);
            if (subjectData != null)
            {
                return subjectData.GetTemplate(templateId);
            }
            return null;
        }

        /// <summary>
        /// Kept only for callers; the result is always -1.
        /// </summary>
        [Obsolete]
        public int GetCurrentTemplateIndex()
        {
            return -1;
        }

        /// <summary>
        /// Loads the config list named "unit_detail_" plus the subject id (subject 5 gives
        /// "unit_detail_5") and selects the entry keyed by unitId. The template, level and category
        /// ids play no part in the lookup.
        /// </summary>
        public async FSTask<UnitItemDetailInfo> GetUnitItemDetailInfo(int subjectId, int templateId, int levelId, int unitId, int categoryId)
        {
            return (UnitItemDetailInfo)(await ResManager.LoadConfig<List<UnitItemDetailInfo>>(Name, "unit_detail_" + subjectId, key: unitId));
        }

        /// <summary>
        /// On VersionMatchError the cached config data is cleared and the load is retried exactly
        /// once. A second failure propagates to the caller.
        /// </summary>
        public async FSTask FillCourseData(int subjectId, int templateId, int levelId, int unitId)
        {
            try
            {
                await GetCourseInfo(subjectId, templateId, levelId, unitId);
            }
            catch (VersionMatchError)
            {
                //下载最新配置文件
                _courseData.ClearConfigData();
                await GetCourseInfo(subjectId, templateId, levelId, unitId);
            }
        }

        #region 课程初始化相关
        /// <summary>
        /// Only the two release hosts get the three-subject list. On any other host
        /// _noTemplateSubject keeps whatever value it had.
        /// </summary>
        private async FSTask FilterNoCourseSubject()
        {
            if (Constants.HttpHost == Constants.ReleaseHttpHost
                || Constants.HttpHost == Constants.ReleaseHttpHost_zy)
                _noTemplateSubject = new List<int> { SubjectDefine.SUBJECT_CHUZHONG_PYTHON, SubjectDefine.SUBJECT_HIGHTSCHOOL, SubjectDefine.SUBJECT_CHUZHONG };
        }

        /// <summary>
        /// When the cached version for the subject does not match, template config is requested
        /// before level config. The subject is then read from _courseData, and its templates are
        /// unwrapped into a new list.
        /// </summary>
        public async FSTask<List<CourseTemplate>> GetCourseTemplateList(int subjectId)
        {
            var result = new List<CourseTemplate>();
            if (!_courseData.IsMatchingVersion(subjectId, 0, 0, 0))
            {
                CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.Name) as CourseProxy;
                await courseProxy.GetTemplateConfig(UserId, subjectId, 0);
                await courseProxy.GetLevelConfig(UserId, subjectId, 0, 0, false);
            }
            var subject = _courseData.GetSubject(subjectId);
            var templateList = subject.GetTemplateList();
            foreach (var template in templateList)
            {
                result.Add(template.CourseTemplate);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Maps the server CourseLevel onto a LessonLevel. Both cglName and ccId take CcId, and
        /// each proto unit is wrapped in a UnitItemMoton.
        /// </summary>
        public async FSTask<LessonLevel> GetCourseLevelV5(long userId, int subjectId, int levelId)
        {
            var protoQueryCourseLevel = new QueryCourseLevel();
            protoQueryCourseLevel.UserId = userId;
            protoQueryCourseLevel.Subject = subjectId;
            protoQueryCourseLevel.Level = levelId;
            var protoCourseLevel = await Skynet.Send<CourseLevel>(RedisDb.MortonDB, QueryCourseLevel.DbCmd, protoQueryCourseLevel);
            var courseLevel = new LessonLevel();
            courseLevel.cglName = protoCourseLevel.CcId;
            courseLevel.ccId = protoCourseLevel.CcId;
            courseLevel.content = protoCourseLevel.Content;
            courseLevel.id = protoCourseLevel.Id;
            courseLevel.moduleType = (int)protoCourseLevel.LevelType;
            courseLevel.name = protoCourseLevel.Name;
            courseLevel.units = (from x in protoCourseLevel.Units select new UnitItemMoton(x)).ToList();
            return courseLevel;
        }

        /// <summary>
        /// Loads with unitId 0, honouring forceRequest. The list is then read from the learning
        /// subject, not looked up by subjectId, and any missing subject, template or level config
        /// yields null.
        /// </summary>
        public async FSTask<List<UnitItemMoton>> GetCourseUnitList(long userId, int subjectId, int templateId, int levelId,bool forceRequest = false)
        {
            await GetCourseInfo(subjectId, templateId, levelId, 0,forceRequest);
            return GetLearningSubject()?.GetTemplate(templateId)?.LevelConfig?.GetUnitList();
        }

        /// <summary>
        /// 获取晋级裂变课逻辑也使用该接口
        /// </summary>
        public async FSTask<List<CourseLevel>> GetCourseLevelList(int subjectId, int templateId)
        {
            await GetCourseInfo(subjectId, templateId, 0, 0);
            var subject = _courseData.GetSubject(subjectId);
            var template = subject.GetTemplate(templateId);
            return template.LevelConfig.GetLevelList(); ;
        }

        /// <summary>
        /// The homework id alone is the request payload.
        /// </summary>
        public async FSTask<MortonHomework> RequestHomework(int homeworkId)
        {
            var data = await Skynet.Send<MortonHomework>(RedisDb.MortonDB, CourseProgress.DbCmd, homeworkId);
            return data;
        }

        /// <summary>
        /// Copies each best-score entry; the level score becomes BestUnitScore and Rank_97Fen
        /// becomes RankRate. An empty response list yields an empty result.
        /// </summary>
        public async FSTask<List<CGSItemData>> GetCGSScore(long userId, int levelId)
        {
            var result = new List<CGSItemData>();
            var protoScoreRequest = new GetLevelBestScores();
            protoScoreRequest.UserId = userId;
            protoScoreRequest.LevelId = levelId;
            var protoScoreResponse = await Skynet.Send<LevelBestScore>(RedisDb.MortonDB,GetLevelBestScores.DbCmd, protoScoreRequest);
            foreach (var cgsData in protoScoreResponse.CGSData)
            {
                var cgsItem = new CGSItemData();
                cgsItem.CGSName = cgsData.CGSName;
                cgsItem.UnitId = cgsData.UnitId;
                cgsItem.UnitName = cgsData.UnitName;
                cgsItem.BestUnitScore = cgsData.BestLevelScore;
                cgsItem.RankRate = cgsData.Rank_97Fen;
                result.Add(cgsItem);
            }
            return result;
        }


        /// <summary>
        /// Only RankNumber is kept from the response, and the return value just says whether the
        /// data arrived. A missing current user is replaced with a placeholder whose orders is 0.
        /// Orders 0 is stored as 1001, and any other value is kept, e.g. 37 stays 37.
        /// </summary>
        public async FSTask<bool> RequestRankingList(long userId, int subjectId, int tenantId, string type, int offset, int size, int levelId = -1, int unitId = -1)
        {
            var req = new WoolSpotRankingListRequest();
            req.AppToken = AccessToken;
            req.Uid = UserId;
            req.SubjectId = subjectId;
            req.TenantId = tenantId;
            req.Type = type;
            req.Offset = offset;
            req.Size = size;
            var data = await VeryNetEventDispatcher.FSSend<WoolSpotRankingListResponse>(req.CmdCid, req);
            if (data == null || data.data == null)
                return false;
            if (data.data.currentUser == null)
                data.data.currentUser = new WoolSpotRankingListResponse.CurrentUser() { name = CourseStrings.GetString(130), orders = 0 };
            _courseData.RankNumber = data.data.currentUser.orders == 0 ? 1001 : data.data.currentUser.orders;
            return true;
        }

        #region HotfixProxy方法
        /// <summary>
        /// Single slot holding the unit detail currently in use; GetLearningUnitDetailItem returns
        /// whatever was last set, or null.
        /// </summary>
        public void SetLearningUnitDetailItem(UnitItemDetailInfo detailInfo)
        {
            _learningUnitDetailItem = detailInfo;
        }

        public UnitItemDetailInfo GetLearningUnitDetailItem()
        {
            return _learningUnitDetailItem;
        }
        #endregion

        #region 挑战课程入口显隐

        public bool HasChallengeCourse { get; private set; }

        /// <summary>
        /// The entrance flag is true only when the server's ShowEntrance equals 1. The query uses
        /// the class id held by the course proxy's LearningProxy.
        /// </summary>
        private async FSTask GetChallengeCourseState()
        {
            var courseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.Name) as CourseProxy;
            var data = await courseProxy.GetChallengeCourseState(UserId, courseProxy.LearningProxy.ClassId);
            HasChallengeCourse = data.ShowEntrance == 1;
        }
        #endregion
        /// <summary>
        /// 获取推荐科目
        /// </summary>
        public async FSTask<SubjectData> GetRecommendedSubjectData(SubjectItemDefine oneSubject, int tId = -1, int lId = -1)
        {
            List<CourseLevel> courseLevels = null;
            List<UnitItemMoton> courseUnitItems = null;
            CourseLevel courseLevel = null;
            UnitItemMoton courseUnitItem = null;
            SubjectData subjectData = null;
            int levelId = -1;
            int unitId = -1;
            int templateId = oneSubject.defaultTemplateId;
            if (oneSubject.id == SubjectDefine.SUBJECT_CHUZHONG_PYTHON)
                templateId = 0;
            if (tId > 0) templateId = tId;

            subjectData = _courseData.GetSubject(oneSubject.id);
            if (subjectData == null)
                subjectData = new SubjectData(oneSubject.id);
            else if (subjectData.GetTemplate(templateId) == null)
                subjectData.AddTemplate(CourseTemplate.GetDefaultCourseTemplateConfig(oneSubject.id, templateId));
            else
                subjectData.GetTemplate(templateId).RecordLearningProgress.LastLearnTime = DateTime.Now.Ticks;
            if (oneSubject.id == SubjectDefine.SUBJECT_CHUZHONG_PYTHON)
            {
                var protoResponse = await Skynet.Send<ChapterEnterInfo>(RedisDb.MortonDB, QueryChapterEnterInfo.DbCmd,
                    new QueryChapterEnterInfo()
                    {
                        SubjectId = oneSubject.id,
                        ChapterId = lId > 1 ? (1011 + lId - 1) : 1,
                    });
                var defaultChapter = new MortonUnitChapter(protoResponse.Chapters[0]);
                levelId = defaultChapter.parentLevelId;
                unitId = defaultChapter.parentUnitId;
                // A chapter asked for by an lId above 1 keeps it as its id, while its parent level
                // and unit come from the server response; with no explicit lId it is the first.
                if (lId > 1)
                    defaultChapter.id = lId;
                subjectData.AddChapter(defaultChapter);
            }
            else
            {
                courseLevels = await GetCourseLevelList(oneSubject.id, templateId);
                // An lId above 0 selects the level by id, otherwise by the subject's default
                // index. A failed id lookup falls back to the first level.
                courseLevel = lId > 0 ? courseLevels.Find(x => x.id == lId) : courseLevels[oneSubject.defaultLevelIndex];
                if (courseLevel == null) courseLevel = courseLevels[0];
                levelId = courseLevel.id;

                // The first unit of the chosen level becomes the recommended unit.
                courseUnitItems = await GetCourseUnitList(0, oneSubject.id, templateId, levelId);
                courseUnitItem = courseUnitItems[0];
                unitId = courseUnitItems[0].unitId;
            }
            subjectData.SetLearningInfo(templateId, levelId, unitId, 0);
            subjectData.SetIsValid(oneSubject.isValid);
            return subjectData;
        }

        /// <summary>
        /// tenantId defaults to -1 and extendLesson to false; both are sent as given.
        /// </summary>
        public async FSTask<UnitLearningProgress> GetUnitLearningProgress(long userId, int classId, int subjectId, int templateId, int unitId, int tenantId = -1, bool extendLesson = false)
        {
            var req = new QueryUnitLearningProgress();
            req.UserId = userId;
            req.ClassId = classId;
            req.SubjectId = subjectId;
            req.TemplateId = templateId;
            req.UnitId = unitId;
            req.TenantId = tenantId;
            req.ExtendLesson = extendLesson;
            var result = await Skynet.Send<UnitLearningProgress>(RedisDb.MortonDB, QueryUnitLearningProgress.DbCmd, req);
            return result;
        }

        /// <summary>
        /// Whether grading counts are queried follows course.LearningState.IsQueryClapInfo, so
        /// course must be non-null.
        /// </summary>
        public async FSTask<ChapterLearningProcess> GetChapterLearningProgress(Dravilix.Morton3D.Player.Config.Course course,long userId, int classId, int subjectId, int templateId, int unitId, int chapterId, int tenantId = -1, bool extendLesson = false)
        {
            var req = new QueryChapterLearningProgress();
            req.UserId = userId;
            req.ClassId = classId;
            req.SubjectId = subjectId;
            req.TemplateId = templateId;
            req.UnitId = unitId;
            req.ChapterId = chapterId;
            req.TenantId = tenantId;
            req.ExtendLesson = extendLesson;
            bool QueryGradingNum = course.LearningState.IsQueryClapInfo;
            req.QueryGradingNum = QueryGradingNum;
            var result = await Skynet.Send<ChapterLearningProcess>(RedisDb.MortonDB, QueryChapterLearningProgress.DbCmd, req);
            return result;
        }

        /// 判断是否是零基础课科目id
        public bool IsOldScratchCourse(int subjectId = 0)
        {
            if (subjectId == 0)
                subjectId = GetLearningSubjectId();
            return subjectId == 1;
        }
        /// 获取科目
        public int GetLearningSubjectId()
        {
            if (_courseData == null) return 0;
            return _courseData.LearningSubjectId;
        }

        public int GetLearningUnitId()
        {
            if (_courseData == null) return 0;
            return _courseData.LearningUnitId;
        }

        /// <summary>
        /// Milliseconds timestamp written by SetLearningUnitId, or -1 when there is no cache.
        /// </summary>
        public long GetLearningUnitBeginTime()
        {
            if (_courseData == null) return -1;
            return _courseData.LearningUnitBeginTime;
        }

        public SubjectData GetSubjectData(int subjectId)
        {
            return _courseData?.GetSubject(subjectId);
        }

        public SubjectData GetLearningSubject()
        {
            return _courseData?.GetLearingSubject();
        }

        public CourseTemplate GetLearningTemplate()
        {
            return _courseData?.GetLearningTemplate();
        }

        /// <summary>
        /// A unit set through SetLearningUnit takes precedence over the unit resolved from the
        /// cache.
        /// </summary>
        public UnitItemMoton GetLearningUnit()
        {
            if (_learningUnit != null) return _learningUnit;
            return _courseData?.GetLearningUnit();
        }

        public CourseLevel GetLearningLevel()
        {
            return _courseData?.GetLearningLevel();
        }

        /// <summary>
        /// This and the following setters and getter require _courseData to be non-null, e.g. after
        /// ClearCourseData or after CourseData is assigned.
        /// </summary>
        public void SetLearningSubjectId(int subjectId)
        {
            _courseData.LearningSubjectId = subjectId;
        }

        public void SetLearningTemplateId(int templateId)
        {
            _courseData.LearningTemplateId = templateId;
        }

        public void SetLearningLevelId(int levelId)
        {
            _courseData.LearningLevelId = levelId;
        }
        public int GetLearingLevelId()
        {
            return _courseData.LearningLevelId;
        }

        /// <summary>
        /// Acts only when the id changes: it stamps a new begin time in milliseconds and resets the
        /// learning unit counter to 1. Setting the same id again keeps the original begin time.
        /// </summary>
        public void SetLearningUnitId(int unitId)
        {
            if (_courseData.LearningUnitId != unitId)
            {
                _courseData.LearningUnitId = unitId;
                _courseData.LearningUnitBeginTime = TimeUtil.GetTimestampMillisecond();
                CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseProxy != null)
                {
                    courseProxy.LearningProxy.UnitCounter = 1;
                }
            }
        }

        /// <summary>
        /// Tracking runs only for a non-null unit whose id differs from the current one. Clearing
        /// with null, or setting the same unit again, tracks nothing. The gray info sends the user
        /// id and the unit's class id.
        /// </summary>
        public void SetLearningUnit(UnitItemMoton unit)
        {
            var needTrasck = unit != null && (_learningUnit == null || _learningUnit.unitId != unit.unitId);
            _learningUnit = unit;
            if (needTrasck)
            {
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                courseProxy.LearningProxy.TrackMortonUnitEnterEvent();
                HardwareManager.Instance.SetGrayInfo(UserId.ToString(), _learningUnit?.classId.ToString());
            }
        }

        /// <summary>
        /// Searches only the first part's chapters and returns the one after curChapterId. With ids
        /// [10,11,12], 11 gives 12. The loop stops before the last chapter, so 12 or an unknown id
        /// gives null.
        /// </summary>
        public MortonUnitChapter GetNextChapter(UnitItemDetailInfo unitInfo, int curChapterId)
        {
            if (unitInfo == null) return null;
            var part = unitInfo.parts[0];
            if (part == null) return null;
            for (int i = 0; i < part.chapters.Count - 1; i++)
            {
                if (curChapterId == part.chapters[i].id && i < part.chapters.Count - 1)
                {
                    return part.chapters[i + 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the membership query; no response is read or returned here.
        /// </summary>
        public async FSTask GetVIPEntranceData(long userId, string subjectIds)
        {
            var protoRequest = new QueryIsMember();
            protoRequest.UserId = userId;
            protoRequest.SubjectIds = subjectIds;

            await Skynet.Send(RedisDb.MortonDB, QueryIsMember.DbCmd, protoRequest);
        }

        /// <summary>
        /// The four dictionaries are copied into the request's map fields before sending; no
        /// response is returned.
        /// </summary>
        public async FSTask GetProfileData(long userId, string subjectIds, Dictionary<int, string> subjectCCIDMap, Dictionary<int, string> mistakeSubjectCCIDMap, string zyczSubjectIds,Dictionary<int, string> subjectUnitContentTypesMap, Dictionary<int, string> mistakeUnitContentTypesMap)
        {
            var protoRequest = new NodesMaster();
            protoRequest.UserId = userId;
            protoRequest.SubjectIds = subjectIds;
            protoRequest.ZyczSubjectIds = zyczSubjectIds;
            protoRequest.SubjectCCIDMap.Add(subjectCCIDMap);
            protoRequest.MistakeSubjectCCIDMap.Add(mistakeSubjectCCIDMap);
            protoRequest.SubjectUnitContentTypesMap.Add(subjectUnitContentTypesMap);

            protoRequest.MistakeUnitContentTypesMap.Add(mistakeUnitContentTypesMap);
            await Skynet.Send(RedisDb.MortonDB, NodesMaster.DbCmd, protoRequest);
        }

        /// <summary>
        /// Passes the level and unit sequence numbers and the finish flag unchanged, and returns
        /// the server's recommended unit.
        /// </summary>
        public async FSTask<LeaveClassRecommendUnit> GetLeaveClassUnit(long userId, int subjectId, int templateId, int ccid, int levelSequence, int unitSequence, bool isFinish)
        {
            var protoRequest = new QueryLeaveClassRecommendUnit();
            protoRequest.UserId = userId;
            protoRequest.SubjectId = subjectId;
            protoRequest.TemplateId = templateId;
            protoRequest.LevelSequence = levelSequence;
            protoRequest.UnitSequence = unitSequence;
            protoRequest.CcId = ccid;
            protoRequest.IsFinish = isFinish;
            return await Skynet.Send<LeaveClassRecommendUnit>(RedisDb.MortonDB, QueryLeaveClassRecommendUnit.DbCmd, protoRequest);
        }

        /// <summary>
        /// All subject requests go out in one message; no result is returned.
        /// </summary>
        public async FSTask GetRedDotSearchData(long userId, SubjectRequest[] subjectRequests)
        {
            var protoRequest = new QueryOnlineStages();
            protoRequest.UserId = userId;
            protoRequest.SubjectRequests.Add(subjectRequests);
            await Skynet.Send(RedisDb.MortonDB, QueryOnlineStages.DbCmd, protoRequest);
        }

        /// <summary>
        /// Returns the server's unit learning info for the given class, template, unit, version key
        /// and module.
        /// </summary>
        public async FSTask<UnitLearningInfo> GetUnitLearningInfo(long userId, int classId, int subjectId, int templateId, int unitId, string versionKey, string module)
        {
            var protoRequest = new QueryUnitLearningInfo();
            protoRequest.UserId = userId;
            protoRequest.ClassId = classId;
            protoRequest.SubjectId = subjectId;
            protoRequest.TemplateId = templateId;
            protoRequest.UnitId = unitId;
            protoRequest.VersionKey = versionKey;
            protoRequest.Module = module;
            return await Skynet.Send<UnitLearningInfo>(RedisDb.MortonDB, QueryUnitLearningInfo.DbCmd, protoRequest);
        }

        /// <summary>
        /// Returns the server's order grade for the user in the given class and unit.
        /// </summary>
        public async FSTask<UserOrderGrade> GetUserOrderGrade(long userId, int classId, int unitId)
        {
            var protoRequest = new QueryUserOrderGrade();
            protoRequest.UserId = userId;
            protoRequest.ClassId = classId;
            protoRequest.UnitId = unitId;
            return await Skynet.Send<UserOrderGrade>(RedisDb.MortonDB, QueryUserOrderGrade.DbCmd, protoRequest);
        }


        //获取积木图片规则
        public async FSTask<string> RequestNodePictureRule()
        {
            // Uses the literal command 10553, and returns the response through the protobuf
            // message's ToString, which is its JSON text form.
            var request = new QueryNodesPictrueRule();
            var response = await Skynet.Send<NodesPictrueRuleResult>(RedisDb.MortonDB, 10553, request);
            return response.ToString();
        }

    }
}
