/*
 * Builds unit entries from cached lesson data, decides whether a unit or chapter may be entered,
 * and hands entry off through notifications, queued view tasks, web views or the system browser. A
 * typical path runs BuildItemMorton to wrap a LessonLevelUnitData, EnterUnit to send the unit
 * command, then EnterChapter, which resets the course proxy's learning state through
 * EnterChapterSetData before acting on the chapter type. The model is the shared state: it caches
 * subjects, levels, gold rewards, live request times and the unit to return to, and is replaced
 * whole on register, remove and ClearModel. The three external practice entries share one
 * one-second click lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using DG.Tweening;
using Dravilix.Morton3D.Player;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class LessonProxy : VeryProxy
    {
        /// <summary>
        /// Name is the key this proxy is fetched by from the facade, as IsLiveCoursesUnitDataExist
        /// and KeepLearnAIChapter do, and the tag for its tracking logs. NAME hides the inherited
        /// constant with the same text, so a lookup by either name agrees with ProxyName.
        /// </summary>
        public const string Name = "LessonProxy";
        public new const string NAME = Name;
        public override string ProxyName { get; } = "LessonProxy";

        // 新讲座头像
        public const string serviceLiveAvatar = "ui://Universal/Group 26088266";
        public const string courseLiveAvatar = "ui://Universal/defaultLiveAvatar";

        /// <summary>
        /// One-second click lock shared by EnterOJ, EnterTypingGame and EnterOJMatch. While it is
        /// non-null each of them returns false at once; each sets it to a delayed call whose
        /// callback clears it, so a second tap on any of the three within a second is dropped.
        /// </summary>
        private Sequence delayClickTween;
    
        /// <summary>
        /// Holds every cache this proxy reads and writes. OnRegister, OnRemove and ClearModel each
        /// swap in a fresh instance, which drops cached subjects, levels, gold rewards, live
        /// request times and location data in one step, so callers should not keep a reference to
        /// the old model across those calls.
        /// </summary>
        public LessonProxyModel model { get; private set; }

        public override void OnRegister()
        {
            model = new LessonProxyModel();
        }

        /// <summary>
        /// Removal installs a fresh model instead of leaving null, so methods that test model for
        /// null still find an empty one afterwards.
        /// </summary>
        public override void OnRemove()
        {
            ClearModel();
        }

        public void ClearModel()
        {
            model = new LessonProxyModel();
        }

        /// <summary>
        /// Switching subject forgets both the unit the homepage should bring back into view and the
        /// unit last being learned, so CheckIsHasQuestion returns early until a new learned unit is
        /// recorded.
        /// </summary>
        public void OnChangeSubject()
        {
            model.locationUnit = null;
            model.learningUnit = null;
        }

        /// <summary>
        /// Copies the identity and display fields of a unit out of its user and info parts into a
        /// fresh entry; levelId comes from the user's courseId and beginTime from its openTime. The
        /// source data stays attached through lessonLevelUnitData so later steps such as
        /// EnterChapter can reach its live and progress parts. teacherId is filled only when the
        /// cached levels model holds this level with teacher info; otherwise it keeps its default.
        /// </summary>
        public UnitItemMoton BuildItemMorton(LessonLevelUnitData unitData, string fromViewName)
        {
            UnitItemMoton itemMoton = new UnitItemMoton();
            LessonUnitUser user = unitData.unitUser;
            LessonUnitInfo info = unitData.unitInfo;
            itemMoton.classId = user.classId;
            itemMoton.subjectId = user.subjectId;
            itemMoton.templateId = user.templateId;
            itemMoton.levelId = user.courseId;
            itemMoton.unitId = info.unitId;
            itemMoton.categoryId = user.courseCategoryId;
            itemMoton.name = info.name;
            itemMoton.sequence = user.unitSequence;
            itemMoton.courseLevel = user.courseLevel;

            itemMoton.unitContentType = info.unitContentType;
            itemMoton.unitShowType = info.unitShowType;
            itemMoton.unitType = info.unitType;
            itemMoton.beginTime = user.openTime;

            // 已完课标记
            itemMoton.finishFlag = unitData.IsFinished;
            // 头像
            itemMoton.avatar = info.avatar;

            itemMoton.lessonLevelUnitData = unitData;
            itemMoton.fromViewName = fromViewName;

            LessonLevel level = model.Get<NormalLessonLevelsModel>()?.GetLevel(itemMoton.levelId);
            if (level != null && level.teacherInfo != null)
            {
                itemMoton.teacherId = level.teacherInfo.id;
            }

            return itemMoton;
        }

        /// <summary>
        /// Sends the unit-entry command only while the homepage view is current, so taps that
        /// arrive after navigating away are ignored. force skips that check, which
        /// KeepLearnAIChapter and KeepLearnAIChapterByLessonData use when entering a unit from a
        /// live course.
        /// </summary>
        public void EnterUnit(UnitItemMoton unitCfg, bool force = false)
        {
            if (NavigateUICommand.CurrentViewName == "HomepageView.Universal" || force)
            {
                SendNotification("CMD_ENTER_MORTON_UNITV2", unitCfg);
            }
        }

        /// <summary>
        /// Runs the global gates first and returns false at the first that fails: gold feature off,
        /// user not a student, inside a live course unless ignoreLiveRoom, or in a weekly quest.
        /// Only then is the unit judged: subject 11, 17, 19 or 21; template group 2 or 7, or an
        /// extended lesson; show type 0 or 2; unit type Normal. For example subject 19, group 7,
        /// show type 2 and a Normal unit gives true, while the same unit with show type 1 gives
        /// false.
        /// </summary>
        public bool IsGoldRewardUnit(LessonLevelUnitData luData, bool ignoreLiveRoom = false)
        {
            if (null == luData)
            {
                return false;
            }

            var goldProxy = VeryFacade.Instance.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;

            var isGoldOpen = goldProxy.model.IsGoldOpen;
            if (!isGoldOpen)
                return false;

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            if (!appProxy.isStudent)
            {
                return false;
            }

            if (!ignoreLiveRoom && appProxy.isInLiveCourse)
            {
                return false;
            }
            
            if (appProxy.QuestManager.IsInWeeklyQuest())
            {
                return false;
            }

            var lessonUnitUser = luData.unitUser;

            var unitInfo = luData.unitInfo;
            
            bool isCourseLevel = luData.templateCourseGroup == 2 || luData.templateCourseGroup == 7;
            bool isNormalLesson = (lessonUnitUser.subjectId == 11 || 
                                   lessonUnitUser.subjectId == 17 || 
                                   lessonUnitUser.subjectId == 19 ||
                                   lessonUnitUser.subjectId == 21);
            bool isLessonActivity = unitInfo.unitShowType is 0 or 2;
            bool isReward = isNormalLesson && (isCourseLevel || luData.isExtendLesson);
            bool isGold = isReward && isLessonActivity && unitInfo.unitType == UnitTypeDefine.Normal;
            return isGold;
        }

        /// <summary>
        /// Returns true when the unit may be opened, otherwise shows one hint and returns false. A
        /// locked unit that is not ready gets a not-yet-unlocked hint worded for a live or a
        /// project unit. A locked but ready unit passes once the current second is past
        /// OpenTimeWithRandomSecondsTick; before that, more than 1800 seconds left shows the
        /// OpenTimeSecondsTick date to the minute, else a short about-to-unlock hint. Example: tick
        /// 10000 at now 7000 leaves 3000, so the date is shown; at now 9000 it leaves 1000, so the
        /// short hint.
        /// </summary>
        public bool EnterUnitBasicCheck(LessonLevelUnitData unitData)
        {
            if (unitData.unitUser.locked)
            {
                if (!unitData.IsReadyToOpen)
                {
                    string text = unitData.unitInfo.isLive ? "直播" : "项目";
                    Facade.ShowHint(text + "还未解锁,请耐心等待");
                }
                else
                {
                    var curTimeS = TimeUtil.GetTimestampSecond();
                    if (curTimeS > unitData.OpenTimeWithRandomSecondsTick)
                        return true;
                    
                    var subSeconds = unitData.OpenTimeWithRandomSecondsTick - curTimeS;
                    var circleSeconds = 1800;
                    if (subSeconds > circleSeconds)
                    {
                        var openTime = TimeUtil.TimeStampSecondsToDateTime(unitData.OpenTimeSecondsTick);
                        var msg = $"将于{openTime.Year}/{openTime.Month:D2}/{openTime.Day:D2} {openTime.Hour:D2}:{openTime.Minute:D2}解锁";
                        Facade.ShowHint(msg);
                    }
                    else
                    {
                        Facade.ShowHint($"即将解锁");
                    }
                }

                return false;
            }

            // For show type 1 the unit's live info is consulted, and entry is refused with a
            // replay-being-generated hint while it reports IsUploading, even for a unit that
            // passed the lock checks.
            if (unitData.unitInfo.unitShowType == 1)
            {
                if (unitData.unitLive.liveInfo.IsUploading())
                {
                    Facade.ShowHint("回放正在生成中，请耐心等待");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Raises the HTTP helper's modal-wait delay to 10000 ms while the course data loads, then
        /// puts the saved value back, so only this load uses the longer delay. The works view is
        /// opened only when the web API does not report the request as canceled. Being async void,
        /// callers cannot await it or observe its exceptions.
        /// </summary>
        public async void EnterHomework()
        {
            var waitMs = HttpRequest.Instance.showModalWaitTimeMs;
            HttpRequest.Instance.showModalWaitTimeMs = 10000;
            UIModule.ShowModalWait();
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            await appProxy.InitCourseData();
            UIModule.CloseModalWait();
            HttpRequest.Instance.showModalWaitTimeMs = waitMs;
            if (WebAPI.Instance.IsRequestCanceled)
                return;
            Facade.NavigateView("MyWorks.Universal", null);
        }

        /// <summary>
        /// The chapter refresh is queued as a task on the view task queue, so the new data lands
        /// later and callers must not expect it on return.
        /// </summary>
        public void UpdateChaptersData(UnitItemMoton morton, List<MortonUnitChapter> chapters)
        {
            ViewTaskQueue.Instance.Add(new UpdateChaptersDataTask(morton, chapters));
        }
        
        /// <summary>
        /// 清理Unit相关直播课数据，强制下次请求
        /// </summary>
        public void ClearUnitRelatedLiveRequestTimeData()
        {
            // Emptying the record dictionary sends the next CheckUnitRelatedLiveRequest for every
            // key down its first-time branch, so a request is queued at once.
            model?.liveRequestTimeDic.Clear();
        }

        /// <summary>
        /// 检查Unit相关直播课
        /// </summary>
        /// <param name="subjectId"></param>
        /// <param name="templateId"></param>
        /// <param name="courseLevel"></param>
        public void CheckUnitRelatedLiveRequest(int subjectId,int templateId , int courseLevel,int courseCategoryId)
        {
            if(model == null)
                return;
            var needRequest = false;
            // Records are keyed by subject, template and course level, so 19, 5 and 3 give
            // "19_5_3"; courseCategoryId goes to the task but not into the key. A new key always
            // requests; a known key requests again only when more than 30 seconds of
            // realtimeSinceStartup have passed since its stored time, so a call at 100.0 s after
            // one at 80.0 s is skipped while one at 111.0 s is sent.
            var key = $"{subjectId}_{templateId}_{courseLevel}";
            if (model.liveRequestTimeDic.TryGetValue(key, out var record))
            {
                if (Time.realtimeSinceStartup - record.time > 30f)
                {
                    needRequest = true;
                }
            }
            else
            {
                needRequest = true;
                model.liveRequestTimeDic.Add(key,new LiveRequestRecord());
            }

            if (needRequest)
            {
                ViewTaskQueue.Instance.Add(new LessonLevelRelatedLiveTask(this,templateId, courseLevel, subjectId,courseCategoryId));
                // The time is stamped when the task is queued, not when its answer arrives, so the
                // 30-second window counts from the queueing.
                model.liveRequestTimeDic[key].time = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// 主页直播信息刷新时处理
        /// </summary>
        public void OnHomepageLiveTask()
        {
            if(model == null)
                return;
            // If any lives are open only their courses are considered, otherwise the lives about
            // to open. For each course whose key already has a record not yet marked requested,
            // the record's time is set to -100 and the record flagged, so the next
            // CheckUnitRelatedLiveRequest for that key sees more than 30 seconds elapsed and
            // queues a fresh request. Keys without a record are left alone, and the flag limits
            // this forced refresh to once per record.
            var homeProxy = VeryFacade.Instance.RetrieveProxy(nameof(HomepageProxy)) as HomepageProxy;
            var openedLives = homeProxy.GetOpenedLiveInfos();
            if (openedLives.Length != 0)
            {
                foreach (var t in openedLives)
                {
                    if (t.courses == null) continue;
                    foreach (var t1 in t.courses)
                    {
                        var key = $"{t1.subject}_{t1.templateId}_{t1.courseLevel}";
                        if (model.liveRequestTimeDic.TryGetValue(key, out var record))
                        {
                            if (!record.requested)
                            {
                                record.time = -100f;
                                record.requested = true;
                            }
                        }
                    }
                }
            }
            else
            {
                var willOpenArr = homeProxy.GetWillOpenLiveInfos();

                foreach (var t in willOpenArr)
                {
                    if (t.courses == null) continue;
                    foreach (var t1 in t.courses)
                    {
                        var key = $"{t1.subject}_{t1.templateId}_{t1.courseLevel}";
                        if (model.liveRequestTimeDic.TryGetValue(key, out var record))
                        {
                            if (!record.requested)
                            {
                                record.time = -100f;
                                record.requested = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Homework data for the unit's chapters is fetched by a queued task, so this returns
        /// before any data exists.
        /// </summary>
        public void RequestHomeworkData(UnitItemMoton morton)
        {
            ViewTaskQueue.Instance.Add(new RequestChaptersHomeworkTask(morton));
        }
        
        /// <summary>
        /// Builds a map from each known subject id, as text, to an array of its category ids. When
        /// needExtended is set, 2 is appended to every array, so a subject 19 with ids [1, 3] sends
        /// "19": [1, 3, 2], and notExtended carries the inverse flag. On error code 0 the data is
        /// parsed into a new SubjectsModel; any other code yields SubjectsModel.empty rather than
        /// null, so callers need no null check.
        /// </summary>
        public async FSTask<SubjectsModel> RequestSubjects(bool needExtended)
        {

            var jd = new LitJson.JsonData();

            var mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            foreach (var item in SubjectsDefine.Subjects)
            {
                var ccIdArr = new LitJson.JsonData();
                ccIdArr.SetJsonType(JsonType.Array);
                
                foreach (var ccid in item.ccids)
                {
                    ccIdArr.Add(ccid);
                }
                if (needExtended)
                {
                    ccIdArr.Add(2);
                }

                jd[$"{item.id}"] = ccIdArr;
            }
            
            HotLog.LogTrack(Name,"请求学科基础数据");
            var response = await ViewTaskQueue.Instance.RequestAsync($"/einstein-logic/v5/subjects",
                new LitJson.JsonData
                {
                    ["userId"] = mAppProxy.UserId,
                    ["subjectIdCCID"] = jd,
                    ["notExtended"] = !needExtended,
                    ["appId"] = "u3d",
                },"", "");
            if (response.errorCode == 0)
            {
                var model = new SubjectsModel();
                model.FromJson(response.data);

                return model;
            }
            
            return SubjectsModel.empty;
        }
        
        /// <summary>
        /// Assembles a query string with one repeated key per value: with unitId 42 the tail reads
        /// "&amp;sourceTypes=chapter&amp;unitIds=42", and since the chapterIds array is empty
        /// nothing is added for it. A tenantId is appended only when the app was launched with a
        /// PrepareCourseArgument.
        /// </summary>
        public async FSTask<UnitLearningProgress> GetUnitLearningProgress(long userId, int classId, int subjectId, int templateId, int unitId,bool extendLesson)
        {
            var requestUrl = $"/einstein-logic/v1/listProgress?classId={classId}&subjectId={subjectId}&userId={userId}&templateId={templateId}&extendLesson={extendLesson}";
            var sourceTypes = new string[] { "chapter" };
            foreach (var sourceType in sourceTypes)
            {
                requestUrl += $"&sourceTypes={sourceType}";
            }
            
            int[] unitIds = { unitId };
            foreach (var t in unitIds)
            {
                requestUrl += $"&unitIds={t}";
            }
            
            int[] chapterIds = Array.Empty<int>();
            foreach (var t in chapterIds)
            {
                requestUrl += $"&chapterIds={t}";
            }

            var lastLaunchArg = AppModule.LaunchArgument;
            var prepareArg = lastLaunchArg as Scripts.Application.PrepareCourseArgument;
            if (prepareArg != null)
            {
                requestUrl += $"&tenantId={prepareArg.data.tenantId}";
            }

            var response = await ViewTaskQueue.Instance.RequestAsync(requestUrl, "");
            // On success each returned item records a chapter id with its first end time and last
            // begin time; the progress is stored in the model under the unit id and announced by
            // notification before it is returned. A non-zero error code returns null and leaves
            // any stored progress untouched.
            if (response.errorCode == 0)
            {
                var model = new UnitLearningProgress();
                model.unitId = unitId;
                foreach (LitJson.JsonData info in response.data)
                {
                    model.AddEndChapter((int) info["chapterId"], (long) info["firstEndTime"], (long) info["lastBeginTime"]);
                }

                this.model.SetUnitChapterProgress(unitId, model);
                VeryFacade.Instance.SendNotification("EVENT_UNIT_LEARN_PROGRESS_CHAPTER", model);
                
                return model;
            }

            return null;
        }

        /// <summary>
        /// With allSubject set, every known subject except 16 contributes its own category ids.
        /// Otherwise only the current selection, picked by subjectIndex and ccDataIndex, is sent as
        /// produced by ExistsSubjectMapToJson.
        /// </summary>
        public async FSTask<NormalLessonRecommend> RequestNormalLessonRecommend(bool allSubject)
        {
            // userId，subjectId
            HotLog.LogTrack(Name,$"课程列表，请求推荐unit-allSubject:{allSubject}");
            var jData = new LitJson.JsonData();
            var mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            
            if (allSubject)
            {
                foreach (var item in SubjectsDefine.Subjects)
                {
                    var subjectId = item.id;
                    if(subjectId == 16)
                        continue;
                    var key = item.id.ToString();
                    jData[key] = new JsonData();
                    jData[key].SetJsonType(JsonType.Array);
                    
                    var ccids = item.ccids;
                    foreach (var ccid in ccids)
                    {
                        jData[key].Add(ccid);
                    }
                }
            }
            else
            {
                var model = this.model.Get<SubjectsModel>();
                var subjects = model.subjects;
                var ccIdData = subjects[this.model.subjectIndex].ccDatas[this.model.ccDataIndex];
                jData = ccIdData.ExistsSubjectMapToJson();

                // When the current subject is 21 and a direction exists at ccDirectionIndex, the
                // whole map is replaced by a single entry holding just that direction's category
                // id, e.g. {"21": [7]} for a direction with category 7.
                if (this.model.CurrentSubject?.IsSubject(21) ?? false)
                {
                    var chineseCCData = this.model.CurrentSubjectCCData;
                    if (chineseCCData != null)
                    {
                        var direction = chineseCCData.GetDirection(this.model.ccDirectionIndex);
                        if (direction != null)
                        {
                            jData = new LitJson.JsonData();
                            var ccArray = new LitJson.JsonData();
                            ccArray.SetJsonType(JsonType.Array);
                            ccArray.Add(direction.courseCategoryId);
                            jData["21"] = ccArray;
                        }
                    }
                }
            }
            
            // The request asks for live data but not units or courses, with version 2; a
            // recommendation is built only for error code 0 with data, otherwise null is returned.
            var response = await ViewTaskQueue.Instance.RequestAsync($"/einstein-logic/v5/home/recommend",
                new LitJson.JsonData()
                {
                    ["userId"] = mAppProxy.UserId,
                    ["subjectIdCCID"] = jData,
                    ["getUnit"] = false,
                    ["getCourse"] = false,
                    ["version"] = 2,
                    ["appId"] = "u3d",
                    ["getLive"] = true,
                },"", "");
            if (response.errorCode == 0 && response.data != null)
            {
                NormalLessonRecommend model = new NormalLessonRecommend();
                model.FromJson(response.data);

                return model;
            }

            return null;
        }
        
        /// <summary>
        /// A null chapter only logs and returns false. The remaining checks each show a hint and
        /// return false: no business link or an empty URL, then an in-client link on a mobile
        /// device, whose hint asks for a computer to enter a match for OJ_MATCH chapters and to do
        /// the practice otherwise. If the app proxy reports LiveOverGoBtcCourse, the live course is
        /// disposed and the homepage opened before the practice is launched.
        /// </summary>
        public async FSTask<bool> EnterPracticeChapter(int subjectId,MortonUnitChapter chapterData)
        {
            if (chapterData == null)
            {
                Debug.Log($"EnterPracticeChapter chapterData is null");
                return false;
            }
            
                var refBusiness = chapterData.refBusiness;
                if (refBusiness == null || string.IsNullOrEmpty(refBusiness.url))
                {
                    Facade.ShowHint("URL配置错误，无法进入");
                    return false;
                }

                if (refBusiness.refOpenType == RefBusinessOpenType.CLIENT_INNER && UnityEngine.Application.isMobilePlatform)
                {
                    var hint = "请使用电脑端完成练习题";
                    if (chapterData.refBusinessType == RefBusinessType.OJ_MATCH)
                    {
                        hint = "请使用电脑端进入比赛";
                    }
                    Facade.ShowHint(hint);
                    return false;
                }

                var appProxy1 = Facade.RetrieveProxy("AppProxy") as AppProxy;
                if (appProxy1.LiveOverGoBtcCourse())
                {
                    await appProxy1.DisposeMortonLiveCourse();
                    NavigateUICommand.AddView("HomepageView.Universal");
                    Facade.NavigateView("HomepageView.Universal", null);
                }

                if (chapterData.refBusinessType == RefBusinessType.OJ)
                {
                    // Python units open the Python judge; any other subject keeps the C++ one.
                    var success = await EnterOJ(subjectId == 19 ? 19 : 21, refBusiness.refOpenType, refBusiness.url);
                    return success;
                }
                // Typing games take no subject, while OJ_MATCH picks its judge from the subject
                // the same way OJ does. Any other business type reaches the invalid-type hint and
                // returns false.
                if (chapterData.refBusinessType == RefBusinessType.TYPING_GAME)
                {
                    var success = await EnterTypingGame( refBusiness.refOpenType, refBusiness.url);
                    return success;
                }
                if (chapterData.refBusinessType == RefBusinessType.OJ_MATCH)
                {
                    var success = await EnterOJMatch(subjectId == 19 ? 19 : 21, refBusiness.refOpenType, refBusiness.url);
                    return success;
                }

                Facade.ShowHint("参数错误-invalid refType");
                return false;
        }

        /// <summary>
        /// 根据morton lesson数据初始化 融融
        /// </summary>
        public void InitRongCloud(UnitItemMoton morton)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var cProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            // Clearing the delay flag here means later EnterChapter calls start messaging
            // themselves again until KeepLearnAIChapter sets the flag anew.
            model.delayInitRongCloud = false;
            // Stored messages are dropped and the helper re-initialised on every call, then
            // pointed at this unit's class and unit ids. Ready is set to true only for formal
            // courses and is not set false for other courses.
            IMHelper.Instance.MessagesData.Clear();
            IMHelper.Instance.Init(appProxy);
            IMHelper.Instance.ClassId = morton.classId;
            IMHelper.Instance.UnitId = morton.unitId;

            if (SubjectsDefine.IsFormalCourse(morton.subjectId, morton.categoryId))
                IMHelper.Instance.Ready = true;

            if (morton.classId > 0 && SubjectsDefine.IsFormalCourse(morton.subjectId, morton.categoryId))
            {
                // The connect callback is installed only for formal courses with a positive class
                // id. It reads the helper's ClassId and UnitId when the connection comes up rather
                // than this call's unit, so a later InitRongCloud for another unit changes which
                // broadcast room is joined. In the offline version, while a course is running, the
                // status is also passed to the offline class data.
                IMHelper.Instance.ConnectCallback = async connectStatus =>
                {
                    if (connectStatus == ConnectionStatus.Connected)
                    {
                        IMHelper.Instance.JoinBroadcastRoom(IMHelper.Instance.ClassId, IMHelper.Instance.UnitId);
                        if (AppDefines.IsOfflineVersion && cProxy.IsInMorton)
                        {
                            cProxy.LearningProxy.offlineClassData?.OnConnecStatusChanged(connectStatus);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Refuses a second entry while a course is already running, then sets up the learning
        /// context and acts on the chapter type. Being async void, its exceptions never reach the
        /// caller, so the try block logs them instead.
        /// </summary>
        public async void EnterChapter(UnitItemMoton morton, MortonUnitChapter chapterData, List<MortonUnitChapter> chapters, bool endImmediately = false)
        {
            // 记录节点为开始状态，对于不可点击节点，需要在内部修改记录为结束
            HotLog.LogTrack(Name,$"EnterChapter id:{chapterData?.id}-{chapterData?.name}");
            if (morton == null || chapterData == null)
                return;
            try
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var cProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
                
                if (cProxy.IsInMorton)
                {
                    HotLog.LogTrack(Name,"repeat enter chapter when in morton");
                    return;
                }
                
                var lessonLevelUnitUser = morton.lessonLevelUnitData.unitUser;
                var classInfo = model.classData?.GetClassItem(lessonLevelUnitUser.classId);
                
                // Interaction-message rules are set up outside live courses, or inside one when
                // the unit was built for an automatic chapter jump, and only when the model's
                // class data knows the unit's class.
                var first = morton.autoJumpToChapter;
                if ((!appProxy.isInLiveCourse || first) && classInfo != null)
                {
                    InteractionMessageHelper.Instance.InitInteractionMessageRule(
                        appProxy.UserId,
                        classInfo.counselorId, lessonLevelUnitUser.subjectId,
                        lessonLevelUnitUser.templateId, lessonLevelUnitUser.courseLevel,
                        lessonLevelUnitUser.unitSequence, lessonLevelUnitUser.unitId, new[] {chapterData.id});
                }

                appProxy.SetLearningSubjectId(morton.subjectId);
                appProxy.SetLearningUnitId(morton.unitId);
                appProxy.SetLearningUnit(morton);
                appProxy.SetLearningUnitDetailItem(morton.detailInfo); //学习课程详情 需要获取到父级的数据
                
                // Entries built from the homepage lesson list record a location unit so the
                // homepage can bring the same unit back into view on return; other sources leave
                // the stored location as it was.
                if (morton.fromViewName == "HomepageView_Lesson")
                {
                    var locationUnit = new LocationUnitData();
                    locationUnit.subjectId = morton.subjectId;
                    locationUnit.templateId = morton.templateId;
                    locationUnit.levelId = morton.levelId;
                    locationUnit.courseCategoryId = morton.categoryId;
                    locationUnit.unitId = morton.unitId;
                    locationUnit.fromClass = true;
                    locationUnit.categoryType = morton.categoryType;

                    model.locationUnit = locationUnit; // 跳到定位课
                }

                LessonLevelUnitData unitData = morton.lessonLevelUnitData;
                // EnterChapterSetData must run before the type handling, since it resets the
                // course proxy's learning data and sets the chapter fields the later steps read.
                // With endImmediately the chapter is ended at once with 0 as the second value.
                EnterChapterSetData(unitData, chapterData);
                if (endImmediately)
                {
                    cProxy.ChapterEnd(chapterData.id, 0f);
                }

                // When the unit differs from the one the messaging helper points at and the helper
                // is already connected, this unit's broadcast room is joined now; when not
                // connected, the room can only be joined from a connect callback such as the one
                // InitRongCloud installs.
                if (morton.classId > 0 && SubjectsDefine.IsFormalCourse(morton.subjectId, morton.categoryId))
                {
                    if (morton.classId != IMHelper.Instance.ClassId ||
                        morton.unitId != IMHelper.Instance.UnitId)
                    {
                        if (IMHelper.Instance.ConnectStatus == ConnectionStatus.Connected)
                        {
                            IMHelper.Instance.JoinBroadcastRoom(morton.classId, morton.unitId);
                        }
                    }
                }

                if (AppDefines.IsOfflineVersion)
                {
                    cProxy.lockScreenData.SetClassAndUnitId(morton.classId, morton.unitId);
                }

                // KeepLearnAIChapter sets delayInitRongCloud so that messaging starts from its
                // deferred hook instead of here.
                if (!model.delayInitRongCloud)
                    InitRongCloud(morton);

                cProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();

                switch (chapterData.itemType)
                {
                    // Preparation and learning-link chapters start the course through the command,
                    // using the chapter's arrangementId as mortonId and the chapter as parent; the
                    // node entry time is stamped after the command is sent.
                    case ChapterLearningType.PREPARATION:
                    case ChapterLearningType.LEARNING_LINK:
                        Facade.SendNotification(
                            "CMD_START_MORTON",
                            new StartMortonCommand.CommandParam
                            {
                                unitCfg = morton,
                                mortonId = chapterData.arrangementId,
                                parentId = chapterData.id,
                                unlocked = chapterData.finished,
                                unitFinished = morton.finishFlag,
                                isDebug = false,
                                parentType = chapterData.itemType.ToString()
                            });
                        appProxy.SetStartEnterNodeTime();
                        break;
                    case ChapterLearningType.PACKAGE_HOMEWORK:
                        var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;

                        // Homework chapters without their own arrangement borrow the arrangementId
                        // of the first learning-link chapter in the list, e.g. preparation, then a
                        // learning link with arrangement 55, gives 55; if none is found nothing is
                        // opened.
                        var courseId = chapterData.arrangementId;
                        if (courseId <= 0)
                        {
                            HotLog.Info("Homework chapter dont have course, find takephoto homewrok in learning chapter");
                            foreach (var c in chapters)
                            {
                                if (c.itemType == ChapterLearningType.LEARNING_LINK)
                                {
                                    courseId = c.arrangementId;
                                    break;
                                }
                            }
                        }
                        if (courseId > 0)
                        {
                            courseProxy.EnterHomeworkAsync(courseId, chapterData.id);
                        }
                        break;
                    case ChapterLearningType.LEARNING_REPORT:
                        // The report opens only once the unit is finished; otherwise a message box
                        // asks the learner to finish the lesson first and the method returns
                        // without opening it.
                        if(morton.finishFlag == false)
                        {
                            UIModule.MsgBox("Tips".I18N(),"请先完成上课过程哦！");
                            return;
                        }

                        cProxy.LearningProxy.ChangeActionObject(new LearningActionObject(chapterData.id,
                            EventBuilder.MortonObjectType.Chapter, morton.detailInfo.id,
                            EventBuilder.MortonObjectType.Unit));

                        var learningReport = LearningReport.CreateInstance(null,chapterData);
                        learningReport.Open();
                        break;
                    case ChapterLearningType.PRACTICE:
                        Facade.SendNotification(
                            "CMD_START_MORTON",
                            new StartMortonCommand.CommandParam
                            {
                                unitCfg = morton,
                                mortonId = chapterData.arrangementId,
                                parentId = chapterData.id,
                                unlocked = chapterData.finished,
                                unitFinished = morton.finishFlag,
                                isDebug = false,
                                parentType = chapterData.itemType.ToString()
                            });
                        break;
                    // Rest chapters switch the action object to this chapter, end the chapter on
                    // the unit data at once and show the eye-care window.
                    case ChapterLearningType.REST_TIME:
                        cProxy.LearningProxy.ChangeActionObject(new LearningActionObject(chapterData.id,
                            EventBuilder.MortonObjectType.Chapter, morton.detailInfo.id,
                            EventBuilder.MortonObjectType.Unit));
                        unitData?.ChapterEnd(chapterData.id);
                        Facade.ShowWindowAsync("PopupEyecareView.Common", chapterData);
                        break;
                    case ChapterLearningType.LIVE_STREAMING:
                        //修改标记
                        {
                            // Drops any start hook stored on the course proxy, such as the
                            // deferred entry KeepLearnAIChapter stores, before the live is
                            // entered.
                            var courseProxy0 = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
                            courseProxy0.OnStartMorton = null;
                        }
                        var liveProxy = Facade.RetrieveProxy("LiveProxy") as LiveProxy;
                        var liveInfo = unitData.unitLive?.liveInfo;
                        // Missing live info shows an error box and returns without entering
                        // anything.
                        if (liveInfo == null)
                        {
                            // 异常
                            var ret = await UIModule.MsgBox("错误","直播Chpater，无直播数据");
                            return;
                        }
                        
                        // Lives that are on or waiting are entered directly. Finished lives
                        // without a record URL show a replay-being-generated hint; a URL ending in
                        // .mp4 or .MP4 opens the replay popup, and any other URL goes back through
                        // EnterLive. Other statuses do nothing.
                        if (liveInfo.status == eLiveStatus.Living || liveInfo.status == eLiveStatus.Waiting)
                        {
                            // 进入直播
                            liveProxy.EnterLive(liveInfo);
                        }
                        else if (liveInfo.status == eLiveStatus.Finish)
                        {
                            if (string.IsNullOrEmpty(liveInfo.recordUrl))
                            {
                                // 转码中
                                Facade.ShowHint("回放生成中，请耐心等待");
                            }
                            else
                            {
                                // 播放回放视频
                                if (liveInfo.recordUrl.EndsWith(".mp4") || liveInfo.recordUrl.EndsWith(".MP4"))
                                {
                                    Facade.NavigateView("PopupLiveReplay.Morton",
                                        new object[] {liveInfo});
                                }
                                else
                                {
                                    liveProxy.EnterLive(liveInfo);
                                }
                            }
                        }
                        
                        break;
                    case ChapterLearningType.WRITE_HOMEWORK:
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("EnterChapter exception-"+e.ToString());
            }
        }

        /// <summary>
        /// A lighter entry than the overload above that passes isAuto on to mark automatic starts.
        /// It does not check for a running course, record a location unit, join a broadcast room or
        /// start messaging; its rest case also ends the chapter on the course proxy, and package
        /// homework does nothing here.
        /// </summary>
        public async void EnterChapter(UnitItemMoton morton, MortonUnitChapter chapterData,bool isAuto = false)
        {
            HotLog.LogTrack(Name,"EnterChapter1");
            if (morton == null || chapterData == null)
                return;
            try
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

                    
                var lessonLevelUnitUser = morton.lessonLevelUnitData.unitUser;
                var classInfo = model.classData?.GetClassItem(lessonLevelUnitUser.classId);

                // Unlike the other overload the auto-jump flag does not widen this check, so
                // inside a live course no interaction rules are set.
                if (!appProxy.isInLiveCourse && classInfo != null)
                {
                    InteractionMessageHelper.Instance.InitInteractionMessageRule(
                        appProxy.UserId,
                        classInfo.counselorId, lessonLevelUnitUser.subjectId,
                        lessonLevelUnitUser.templateId, lessonLevelUnitUser.courseLevel,
                        lessonLevelUnitUser.unitSequence, lessonLevelUnitUser.unitId, new[] {chapterData.id});
                }

                var cProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;

                LessonLevelUnitData unitData = morton.lessonLevelUnitData;
                EnterChapterSetData(unitData, chapterData);

                cProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();

                switch (chapterData.itemType)
                {
                    case ChapterLearningType.PREPARATION:
                    case ChapterLearningType.LEARNING_LINK:
                        Facade.SendNotification(
                            "CMD_START_MORTON",
                            new StartMortonCommand.CommandParam
                            {
                                unitCfg = morton,
                                mortonId = chapterData.arrangementId,
                                parentId = chapterData.id,
                                unlocked = chapterData.finished,
                                unitFinished = morton.finishFlag,
                                isDebug = false,
                                parentType = chapterData.itemType.ToString(),
                                isAuto = isAuto
                            });
                        break;
                    case ChapterLearningType.LEARNING_REPORT:
                        if(morton.finishFlag == false)
                        {
                            UIModule.MsgBox("Tips".I18N(),"请先完成上课过程哦！");
                            return;
                        }

                        cProxy.LearningProxy.ChangeActionObject(new LearningActionObject(chapterData.id,
                            EventBuilder.MortonObjectType.Chapter, morton.detailInfo.id,
                            EventBuilder.MortonObjectType.Unit));

                        var learningReport = LearningReport.CreateInstance(null, chapterData);
                        learningReport.Open();
                        break;
                    case ChapterLearningType.PRACTICE:
                        Facade.SendNotification(
                            "CMD_START_MORTON",
                            new StartMortonCommand.CommandParam
                            {
                                unitCfg = morton,
                                mortonId = chapterData.arrangementId,
                                parentId = chapterData.id,
                                unlocked = chapterData.finished,
                                unitFinished = morton.finishFlag,
                                isDebug = false,
                                parentType = chapterData.itemType.ToString(),
                                isAuto = isAuto
                            });
                        break;
                    case ChapterLearningType.REST_TIME:
                        cProxy.LearningProxy.ChangeActionObject(new LearningActionObject(chapterData.id,
                            EventBuilder.MortonObjectType.Chapter, morton.detailInfo.id,
                            EventBuilder.MortonObjectType.Unit));
                        unitData?.ChapterEnd(chapterData.id);
                        // The chapter is ended on the course proxy as well as on the unit data,
                        // with 0 as the second value, and isAuto is passed on to the eye-care
                        // window.
                        cProxy.ChapterEnd(chapterData.id, 0f);

                        Facade.ShowWindowAsync("PopupEyecareView.Common", chapterData, isAuto);
                        break;
                    case ChapterLearningType.LIVE_STREAMING:
                        var liveProxy = Facade.RetrieveProxy("LiveProxy") as LiveProxy;
                        var liveInfo = unitData.unitLive?.liveInfo;
                        if (liveInfo == null)
                        {
                            // 异常
                            var ret = await UIModule.MsgBox("错误", "直播Chpater，无直播数据");
                            return;
                        }

                        if (liveInfo.status == eLiveStatus.Living ||
                            liveInfo.status == eLiveStatus.Waiting)
                        {
                            // 进入直播
                            liveProxy.EnterLive(liveInfo);
                        }
                        else if (liveInfo.status == eLiveStatus.Finish)
                        {
                            if (string.IsNullOrEmpty(liveInfo.recordUrl))
                            {
                                // 转码中
                                Facade.ShowHint("回放生成中，请耐心等待");
                            }
                            else
                            {
                                // 播放回放视频
                                if (liveInfo.recordUrl.EndsWith(".mp4") || liveInfo.recordUrl.EndsWith(".MP4"))
                                {
                                    Facade.NavigateView("PopupLiveReplay.Morton",
                                        new object[] {liveInfo});
                                }
                                else
                                {
                                    liveProxy.EnterLive(liveInfo);
                                }
                            }
                        }

                        break;
                    case ChapterLearningType.WRITE_HOMEWORK:
                        break;
                    case ChapterLearningType.PACKAGE_HOMEWORK:
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("EnterChapter exception-"+e.ToString());
            }
        }

        /// <summary>
        /// Builds the begin-event parameters from the device model and operating system, lets the
        /// gold proxy add attendance reward fields for this chapter, then reports a begin event for
        /// the chapter inside the unit and tracks the chapter entry.
        /// </summary>
        public void ReportChapterBeginEvent(LessonLevelUnitData unitData,int unitId,int chapterId)
        {
            var cProxy = Facade.RetrieveProxy(nameof(Proxies.CourseProxy)) as Proxies.CourseProxy;
            var eventParamData = new LitJson.JsonData
            {
                ["deviceName"] = SystemInfo.deviceModel,
                ["osName"] = SystemInfo.operatingSystem,
            };
            //填充金币数据
            var goldProxy = Facade.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;
            goldProxy.FillAttendGoldInfo(unitData,eventParamData,chapterId);
            
            cProxy.LearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.Begin,
                EventBuilder.MortonObjectType.Chapter, chapterId,
                EventBuilder.MortonObjectType.Unit, unitId, eventParamData));
            cProxy.LearningProxy.TrackMortonChapterEnterEvent();
        }

        /// <summary>
        /// Resets the course proxy's learning data before setting chapter id, data and type, so
        /// state from the previous chapter does not carry into this one.
        /// </summary>
        public void EnterChapterSetData(LessonLevelUnitData unitData, MortonUnitChapter chapterData)
        {
            var cProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            cProxy.LearningProxy.ResetData();
            cProxy.LearningProxy.ChapterId = chapterData.id;
            cProxy.LearningProxy.ChapterData = chapterData;
            cProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();
            
            var unitUser = unitData.unitUser;

            var liveInfo = unitData?.unitLive?.liveInfo;
            var isBigClass = liveInfo != null && liveInfo.isBigClassLive;
            // A begin event is reported for every chapter except a live-streaming chapter of a
            // big-class live; a live chapter whose live info is absent still reports.
            if (!(chapterData.itemType == ChapterLearningType.LIVE_STREAMING && isBigClass))
            {
                ReportChapterBeginEvent(unitData,unitUser.unitId,chapterData.id);
            }

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            appProxy.HasCheckBluetoothKeyboard = false;

            // A unit-begin track is sent on every entry. attendTime is set to the current second
            // only while it is 0 or below, so the first attendance is kept, and a new session id
            // is drawn for every chapter entry.
            var param = appProxy.BuildTrackU3DData("u3d_unit_begin", unitUser.unitId, 0);
            WebAPI.Instance.TrackU3D(param);
            
            if (unitUser.attendTime <= 0)
            {
                unitUser.attendTime = TimeUtil.GetTimestampSecond();
            }
            appProxy.unitSessionId = Guid.NewGuid().ToString();
        }
        
        /// <summary>
        /// The subject id text from SubjectIds, leaving out 16, goes into the query. A model is
        /// built only for error code 0 with data; otherwise the result is null.
        /// </summary>
        public async FSTask<ExtendedCategoryModel> RequestExtendLessonCategories()
        {
            var mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var subjectIds = SubjectsDefine.SubjectIds(new List<int>{16});
            var requestUrl = string.Format($"/einstein-logic/v4/extendedLessonCategories?userId={mAppProxy.UserId}&subjectIds={subjectIds}");
            var response = await ViewTaskQueue.Instance.RequestAsync(requestUrl, "");
            if (response.errorCode == 0 && response.data != null)
            {
                var model = new ExtendedCategoryModel();
                model.FromJson(response.data);
                return model;
            }

            return null;
        }
        
        /// <summary>
        /// Same request shape as RequestExtendLessonCategories, on the activity category endpoint;
        /// null when the code is not 0 or no data came.
        /// </summary>
        public async FSTask<ActivityCategoryModel> RequestActivityLessonCategories()
        {
            var mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var subjectIds = SubjectsDefine.SubjectIds(new List<int>{16});
            var requestUrl = string.Format($"/einstein-logic/v2/activityLessonCategories?userId={mAppProxy.UserId}&subjectIds={subjectIds}");
            var response = await ViewTaskQueue.Instance.RequestAsync(requestUrl, "");
            if (response.errorCode == 0 && response.data != null)
            {
                var model = new ActivityCategoryModel();
                model.FromJson(response.data);
                return model;
            }

            return null;
        }
        
        /// <summary>
        /// Returns at once while an automatic next chapter is pending, which
        /// CheckNextChapterWhenLiveUnitFinish may have set, and when no learned unit is recorded or
        /// it is not finished.
        /// </summary>
        public void CheckIsHasQuestion(bool fromExtension = false)
        {
            var appProxy = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            if (appProxy.AutoEnterChapter != null)
            {
                return;
            }

            var learningUnit = model.learningUnit;
            string log = learningUnit == null ? "learningUnit is null" : "unitFinishFlag " + learningUnit.finishFlag;
            Debug.Log("CheckIsHasQuestion " + log);
            if (learningUnit == null || !learningUnit.finishFlag)
            {
                return;
            }

            // From an extension the learned unit's own fields are sent. Otherwise the unit is
            // looked up in memory data by template, level and unit id and must itself be finished;
            // its user fields supply the ids while sequence and category still come from the
            // learned unit.
            if (fromExtension)
            {
                appProxy.RequestQuestionData(appProxy.UserId, "unitFinish", learningUnit.unitId, learningUnit.subjectId, learningUnit.templateId,
                    learningUnit.classId, learningUnit.courseLevel, learningUnit.sequence, 0, learningUnit.categoryId);
            }
            else
            {
                LessonLevelUnitData lu = model.GetMemoryUnitData(learningUnit.templateId, learningUnit.levelId,
                    learningUnit.unitId);
                if (lu == null || !lu.IsFinished)
                {
                    return;
                }
                
                LessonUnitUser user = lu.unitUser;

                appProxy.RequestQuestionData(appProxy.UserId, "unitFinish", user.unitId, user.subjectId, user.templateId,
                    user.classId, user.courseLevel, learningUnit.sequence, 0, learningUnit.categoryId);
            }
        }

        /// <summary>
        /// Merges the in-memory unit data into the levels model by keeping the larger value:
        /// attendTime takes the later time and each chapter's completePercent the higher one.
        /// Percents merge position by position only when both arrays exist with equal length; e.g.
        /// stored [0.2, 1.0] and memory [0.5, 0.8] become [0.5, 1.0]. Units with no memory data are
        /// left as they are.
        /// </summary>
        public void UpdateLessonDetailData()
        {
            var lessonsModel = model.Get<NormalLessonLevelsModel>();
            if (lessonsModel != null)
            {
                var levelsDic = lessonsModel.levelsDic;
                foreach (var lessonLevel in levelsDic.Values)
                {
                    var unitsData = lessonLevel.unitsData;
                    if (unitsData != null)
                    {
                        foreach (var u in unitsData)
                        {
                            var replace = model.GetMemoryUnitData(lessonLevel.templateId, lessonLevel.courseId, u.unitUser.unitId);
                            if (replace != null)
                            {
                                if (replace.unitUser.attendTime > u.unitUser.attendTime)
                                {
                                    u.unitUser.attendTime = replace.unitUser.attendTime;
                                }
                                
                                var chapterCompletePercents = u.unitProgress.chapterCompletePercents;
                                var memCompletePercents = replace.unitProgress.chapterCompletePercents;
                                if (chapterCompletePercents != null && memCompletePercents != null &&
                                    chapterCompletePercents.Length == memCompletePercents.Length)
                                {
                                    for (var i = 0; i < chapterCompletePercents.Length; i++)
                                    {
                                        if (memCompletePercents[i].completePercent > chapterCompletePercents[i].completePercent)
                                        {
                                            chapterCompletePercents[i].completePercent = memCompletePercents[i].completePercent;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 直播课单元完成之后去获取新的数据，结课后直播章节会无法发现下一节，会导致报告继续学习看不到下一课
        /// </summary>
        public void CheckNextChapterWhenLiveUnitFinish()
        {
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            var chapter = courseProxy.LearningProxy?.ChapterData;
            HotLog.LogTrack("CheckNextChapterWhenLiveUnitFinish ", $" chapter is null? {chapter == null}");
            
            // Only acts when the current chapter is a live-streaming one; any other chapter, or
            // none, returns here.
            if (chapter == null || chapter.itemType != ChapterLearningType.LIVE_STREAMING)
                return;

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var unitDatailData = appProxy.GetLearningUnitDetailItem();
            if (unitDatailData == null)
            {
                HotLog.LogTrack("CheckNextChapterWhenLiveUnitFinish","unitDatailData is null");
                return;
            }
                
            // Walks forward from the live chapter, skipping rest chapters that are already
            // finished. It stops at the first chapter that is not rest, or at an unfinished rest
            // chapter, which then becomes the target; e.g. live, finished rest, practice gives
            // practice, while live, unfinished rest gives that rest.
            var nextChapter = unitDatailData.GetNextChapter(chapter.id);
            while (nextChapter != null)
            {
                if (nextChapter.itemType == ChapterLearningType.REST_TIME)
                {
                    if (!nextChapter.finished)
                    {
                        break;
                    }
                    
                    // 跳过休息
                    nextChapter = unitDatailData.GetNextChapter(nextChapter.id);
                }
                else
                {
                    break;
                }
            }

            HotLog.LogTrack("CheckNextChapterWhenLiveUnitFinish",$"nextChapter != null? {nextChapter != null}");
            // The target is stored as the pending automatic entry only when the live chapter
            // itself has autoNext; with no chapter left nothing is stored.
            if (nextChapter != null && chapter.autoNext)
            {
                appProxy.AutoEnterChapter = nextChapter;
                HotLog.LogTrack("CheckNextChapterWhenLiveUnitFinish",$"nextChapter id is {nextChapter.id}");
            }
        }
        
        /// <summary>
        /// Returns false for a null or empty list. Every course is checked, not just up to the
        /// first miss, so with request set a level task, marked as a live request, is queued for
        /// each course whose level is missing from the detail cache.
        /// </summary>
        public bool IsLiveCoursesUnitDataExist(LiveCourse[] liveCourses, bool request = false)
        {
            if (null == liveCourses || liveCourses.Length == 0)
                return false;

            LessonProxy mLessonProxy = (LessonProxy) Facade.RetrieveProxy(Name);
            
            bool exists = true;
            foreach (var course in liveCourses)
            {
                var lessonDetailModel  = mLessonProxy.model.lessonDataCache.GetDetail(course.subject,course.courseCategoryId);
                var level = lessonDetailModel?.GetLevelByCourseLevel(course.templateId,course.courseLevel);
                if (level == null)
                {
                    if (request)
                    {
                        var task = new NormalLessonLevelTask(this,course.subject,course.courseCategoryId ,course.templateId,course.courseId);
                        task.isLiveRequest = true;
                        ViewTaskQueue.Instance.Add(task);
                    }
                    exists = false;
                }
            }

            return exists;
        }

        /// <summary>
        /// Only for units that report IsGoldRewardUnit. One batch is built: an arrive task for the
        /// unit and a chapter-end task per visible learning chapter, each carrying the total count,
        /// so three visible chapters give four tasks with chapterCount 3. Exceptions are logged
        /// rather than thrown.
        /// </summary>
        public async FSTask PrepareGoldRewardData(LessonLevelUnitData unitData)
        {
            try
            {
                if (null != unitData && unitData.IsGoldRewardUnit())
                {
                    var goldRewardDataItem = model.GetGoldRewardData(unitData.unitUser);

                    var typeActionKey = "timely_unit_arrive";
                    var typeChallengeKey = "timely_chapter_end";

                    var webAPI = WebAPI.Instance;
                    var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                    var unitUserData = unitData.unitUser;

                    var taskArray = new LitJson.JsonData();
                    taskArray.SetJsonType(JsonType.Array);
                    
                    var attendClassTask = new LitJson.JsonData();
                    attendClassTask["keyName"] = typeActionKey;
                    attendClassTask["userId"] = appProxy.UserId;
                    attendClassTask["classId"] = unitUserData.classId;
                    attendClassTask["subjectId"] = unitUserData.subjectId;
                    attendClassTask["unitId"] = unitUserData.unitId;
                    attendClassTask["unlockTime"] = unitUserData.openTime;
                    taskArray.Add(attendClassTask);
                    
                    var chapterCompleteList = unitData.unitProgress.GetVisibleLearnChapters();
                    foreach (var item in chapterCompleteList)
                    {
                        var challengeTask = new LitJson.JsonData();
                        
                        challengeTask["keyName"] = typeChallengeKey;
                        challengeTask["userId"] = appProxy.UserId;
                        challengeTask["classId"] = unitUserData.classId;
                        challengeTask["subjectId"] = unitUserData.subjectId;
                        challengeTask["unitId"] = unitUserData.unitId;
                        challengeTask["chapterId"] = item.chapterId;
                        challengeTask["unlockTime"] = unitUserData.openTime;
                        challengeTask["chapterCount"] = chapterCompleteList.Count;
                        
                        taskArray.Add(challengeTask);
                    }

                    await webAPI.RequestTreasureBoxDataBatch(taskArray);
                    // On success a fresh reward item replaces whatever was cached; on failure the
                    // cached item, possibly null, is kept and reused below.
                    if (webAPI.errorCode == 0)
                    {
                        goldRewardDataItem = new GoldRewardDataItem();
                        var dataList = webAPI.requestedData["data"];
                        if (null != dataList && dataList.IsArray)
                        {
                            var curTimeMs = TimeUtil.GetTimestampMillisecond();
                            foreach (LitJson.JsonData jsonData in dataList)
                            {
                                var boxData = TreasureBoxData.TryParse(jsonData);
                                if (boxData.keyName == typeActionKey)
                                {
                                    goldRewardDataItem.attendClassReward.isHit = boxData.isHit;
                                    goldRewardDataItem.attendClassReward.isReceived = boxData.isOpened;
                                    // The reward cell is chosen by the time elapsed since the
                                    // unit's openTime against the current millisecond timestamp;
                                    // the attendance reward is flagged double when that cell's
                                    // max_duration is 1800 or less, and a missing cell gives 0
                                    // coins.
                                    var cell = boxData.GetRewardCountCell((curTimeMs - unitUserData.openTime));
                                    goldRewardDataItem.attendClassReward.coinNum = cell?.count ?? 0;
                                    goldRewardDataItem.attendClassReward.isDouble = false;
                                    if (cell != null && cell.max_duration <= 1800)
                                    {
                                        goldRewardDataItem.attendClassReward.isDouble = true;
                                    }
                                }
                                else if (boxData.keyName == typeChallengeKey)
                                {
                                    var data = new ChallengeReward();
                                    data.chapterId = boxData.chapterId;
                                    data.isReceived = boxData.isOpened;
                                    data.isHit = boxData.isHit;
                                    var cell = boxData.GetRewardCountCell((curTimeMs - unitUserData.openTime));
                                    data.coinNum = cell?.count ?? 0;
                                    goldRewardDataItem.challengeRewards.Add(data);
                                }
                            }

                            var rewards = goldRewardDataItem.challengeRewards;
                            if (rewards.Count > 0)
                            {
                                var last = goldRewardDataItem.challengeRewards[rewards.Count - 1];
                                last.isLastChapter = true;
                            }
                        }
                        else
                        {
                            Debug.Log($"{Name}{typeActionKey} data is null");
                        }
                    }
                    else
                    {
                        Debug.Log($"RequestTreasureBoxDataBatch errorCode = {webAPI.errorCode}, errorMsg={webAPI.errorMsg}");
                    }
                    
                    // The last challenge reward is marked as the lesson-completion box, then the
                    // item is stored; the update event is sent even when the request failed and
                    // nothing new was stored.
                    if (goldRewardDataItem != null)
                    {
                        // 最后一个宝箱是整节课课程完成的宝箱，所以这里需要标记一下
                        if (goldRewardDataItem.challengeRewards.Count > 0)
                        {
                            goldRewardDataItem.challengeRewards[goldRewardDataItem.challengeRewards.Count - 1].isLastChapter =
                                true;
                        }
                        
                        model.AddGoldRewardData(unitData.unitUser, goldRewardDataItem);
                    }
                    Facade.SendNotification("EVT_GOLD_REWARD_DATA_UPDATED");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"PrepareGoldRewardData exception:{ex.Message}  {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Refuses to run while the click lock is held, then takes it for one second before
        /// fetching the judge code, so even a failed fetch keeps the lock until the timer clears
        /// it. An empty code shows a hint and returns false.
        /// </summary>
        public async FSTask<bool> EnterOJ(int subjectId,RefBusinessOpenType openType ,string url)
        {
            if (delayClickTween != null)
            {
                return false;
            }
            
            delayClickTween = UtilityHelper.DelayedCall(1f, () =>
            {
                delayClickTween = null;
            });
            // 获取code
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var code = await appProxy.GetOJCode();
            var codeStr = code;

            if (codeStr == "")
            {
                Facade.ShowHint("获取Code失败，无法打开");
                
                return false;
            }
            
            var ojUrl = "";
            // Subject 19 uses the python callback path and 21 the cpp one, each on the testing
            // host when WebAPI.IsTesting; the code and user id go in the query.
            if (subjectId == 19)
            {
                if (WebAPI.IsTesting)
                {
                    ojUrl = string.Format("https://testing.oj.example/python/callback/code/?code={0}&userId={1}", codeStr, appProxy.UserId);
                }
                else
                {
                    ojUrl = string.Format("https://oj.example/python/callback/code/?code={0}&userId={1}", codeStr, appProxy.UserId);
                }
            }
            else if (subjectId == 21)
            {
                if (WebAPI.IsTesting)
                {
                    ojUrl = string.Format("https://testing.oj.example/cpp/callback/code/?code={0}&userId={1}", codeStr, appProxy.UserId);
                }
                else
                {
                    ojUrl= string.Format("https://oj.example/cpp/callback/code/?code={0}&userId={1}", codeStr, appProxy.UserId);
                }
            }

            // The practice URL is URL-encoded and passed as r, so a space becomes "+". The log
            // line masks the code with *** so it does not appear in logs.
            var encodeUrl = WebUtility.UrlEncode(url);
            
            ojUrl += "&r=" + encodeUrl;
            Debug.Log("EnterOJ ojUrl:" + (string.IsNullOrEmpty(codeStr) ? ojUrl : ojUrl.Replace(codeStr, "***")));
            
            // In-client links open the common web-view window titled for practice; any other open
            // type goes to the system browser through Application.OpenURL.
            if (openType == RefBusinessOpenType.CLIENT_INNER)
            {
                var data = new LitJson.JsonData();
                data["title"] = "练习题";
                data["url"] = ojUrl;
                Facade.ShowWindowAsync("PopupWebView.Common", data);
            }
            else
            {
                UnityEngine.Application.OpenURL(ojUrl);
            }
            return true;
        }
        
        /// <summary>
        /// Shares the click lock and code fetch with EnterOJ but appends code and user id with
        /// &amp; onto the given URL as it stands; in-client it opens an untitled web view that
        /// pauses eye protection.
        /// </summary>
        public async FSTask<bool> EnterTypingGame(RefBusinessOpenType openType ,string url)
        {
            if (delayClickTween != null)
            {
                return false;
            }
            
            delayClickTween = UtilityHelper.DelayedCall(1f, () =>
            {
                delayClickTween = null;
            });
            // 获取code
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var code = await appProxy.GetOJCode();
            var codeStr = code;

            if (codeStr == "")
            {
                Facade.ShowHint("获取Code失败，无法打开");
                return false;
            }

            var typingUrl = url + "&code=" + codeStr + "&userId=" + appProxy.UserId;
            
            Debug.Log("EnterTypingGame typingUrl:" + (string.IsNullOrEmpty(codeStr) ? typingUrl : typingUrl.Replace(codeStr, "***")));
            
            if (openType == RefBusinessOpenType.CLIENT_INNER)
            {
                var data = new LitJson.JsonData();
                data["title"] = "";
                data["url"] = typingUrl;
                data["pauseEyeProtect"] = true;
                Facade.ShowWindowAsync("PopupWebView.Common", data);
            }
            else
            {
                UnityEngine.Application.OpenURL(typingUrl);
            }
            return true;
        }
        
        /// <summary>
        /// Same flow as EnterOJ, including the subject-based judge path and encoded r parameter,
        /// with the match title on the in-client web view.
        /// </summary>
        public async FSTask<bool> EnterOJMatch(int subjectId,RefBusinessOpenType openType ,string url)
        {
            if (delayClickTween != null)
            {
                return false;
            }
            
            delayClickTween = UtilityHelper.DelayedCall(1f, () =>
            {
                delayClickTween = null;
            });
            // 获取code
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var code = await appProxy.GetOJCode();
            var codeStr = code;

            if (codeStr == "")
            {
                Facade.ShowHint("获取Code失败，无法打开");
                return false;
            }
            
            var ojUrl = "";
            if (subjectId == 19)
            {
                if (WebAPI.IsTesting)
                {
                    ojUrl = string.Format("https://testing.oj.example/python/callback/code/?code={0}&userId={1}", codeStr, appProxy.UserId);
                }
                else
                {
                    ojUrl = string.Format("https://oj.example/python/callback/code/?code={0}&userId={1}", codeStr, appProxy.UserId);
                }
            }
            else if (subjectId == 21)
            {
                if (WebAPI.IsTesting)
                {
                    ojUrl = string.Format("https://testing.oj.example/cpp/callback/code/?code={0}&userId={1}", codeStr, appProxy.UserId);
                }
                else
                {
                    ojUrl= string.Format("https://oj.example/cpp/callback/code/?code={0}&userId={1}", codeStr, appProxy.UserId);
                }
            }

            var encodeUrl = WebUtility.UrlEncode(url);
            
            ojUrl += "&r=" + encodeUrl;
            Debug.Log("EnterOJ MatchojUrl:" + (string.IsNullOrEmpty(codeStr) ? ojUrl : ojUrl.Replace(codeStr, "***")));
            
            if (openType == RefBusinessOpenType.CLIENT_INNER)
            {
                var data = new LitJson.JsonData();
                data["title"] = "银河争霸赛";
                data["url"] = ojUrl;
                Facade.ShowWindowAsync("PopupWebView.Common", data);
            }
            else
            {
                UnityEngine.Application.OpenURL(ojUrl);
            }
            return true;
        }

        /// <summary>
        /// Builds the practice list for a unit, changing the passed chapters in place. OJ and
        /// typing chapters are kept only when their status is not 2 and the matching A/B test hits;
        /// they unlock for status 0 or 1 once the unit is finished and count finished for status 1.
        /// Match chapters are always kept: unlocked from STARTED on once the unit is finished,
        /// finished when started and at least Submitted, ended when ENDED. Other types and status-2
        /// chapters are left out; null inputs give an empty list.
        /// </summary>
        public List<MortonUnitChapter> GetValidPracticeChapters(LessonLevelUnitData lud,List<MortonUnitChapter> originChapters)
        {
            var result = new List<MortonUnitChapter>();
            if (originChapters != null && lud != null)
            {
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                foreach (var chapter in originChapters)
                {
                    if (chapter.refBusinessType == RefBusinessType.OJ && lud.ojInfo.status != 2)
                    {
                        chapter.unlocked = lud.ojInfo.status >= 0 && lud.ojInfo.status <= 1 && lud.IsFinished;
                        chapter.finished = lud.ojInfo.status == 1;
                        if (appProxy.IsAbTestHit(AppProxy.EABTestBatchType.PracticeOJ))
                            result.Add(chapter);
                    }
                    else if (chapter.refBusinessType == RefBusinessType.TYPING_GAME && lud.typingInfo.status != 2)
                    {
                        chapter.unlocked = lud.typingInfo.status >= 0 && lud.typingInfo.status <= 1 && lud.IsFinished;
                        chapter.finished = lud.typingInfo.status == 1;
                        
                        if (appProxy.IsAbTestHit(AppProxy.EABTestBatchType.PracticeTyping))
                            result.Add(chapter);
                    }
                    else if (chapter.refBusinessType == RefBusinessType.OJ_MATCH)
                    {
                        chapter.unlocked = lud.ojMatchInfo.status >= OJMatchStatus.STARTED && lud.IsFinished;
                        chapter.finished = lud.ojMatchInfo.status == OJMatchStatus.STARTED &&
                                           lud.ojMatchInfo.completionStatus >= OJMatchCompletionStatus.Submitted;
                        chapter.ended = lud.ojMatchInfo.status == OJMatchStatus.ENDED;
                        result.Add(chapter);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves a live course to its cached unit by subject and category, then template and
        /// course level, then unit sequence. The unit is used only when it passes
        /// EnterUnitBasicCheck, which may show a hint, and is not live unless isRegularClassLive is
        /// set. Its live status is forced to Finish and the entry marked to jump to a chapter by
        /// itself; any miss returns null.
        /// </summary>
        public UnitItemMoton GetRefUnitItemMorton(LiveCourseInfo courseInfo, bool isRegularClassLive)
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var lessonDetailModel  = model.lessonDataCache.GetDetail(courseInfo.subject,courseInfo.courseCategoryId);
            var level = lessonDetailModel?.GetLevelByCourseLevel(courseInfo.templateId,courseInfo.courseLevel);
            var llud = level?.GetUnitByUnitSequence(courseInfo.unitSequence);
            
            var basicCheck = llud != null && EnterUnitBasicCheck(llud);
        
            Debug.Log("LessonProxyGetRefUnitItemMorton KeepLearnAIChapter llud == null ? " + (llud == null) + " basicCheck ? " + basicCheck);

            if (llud != null && basicCheck && (!llud.unitInfo.isLive || isRegularClassLive))
            {
                if (llud.unitLive != null)
                {
                    llud.unitLive.liveInfo.status = eLiveStatus.Finish;
                }

                var ud = BuildItemMorton(llud, "HomepageView_Lesson");
                ud.autoJumpToChapter = true;

                Debug.Log($"[46013] GetRefUnitItemMorton {ud.unitId}");
                return ud;
            }

            Debug.Log($"[46013] GetRefUnitItemMorton null");
            return null;
        }
        
        /// <summary>
        /// Uses the same unit lookup as GetRefUnitItemMorton, with the regular-class flag taken
        /// from the app proxy's current live class. A found unit is entered by force with the exit
        /// from the live course deferred into a hook on the course proxy; otherwise a location unit
        /// is stored so the homepage can find and enter the course itself.
        /// </summary>
        public async void KeepLearnAIChapter(LiveCourseInfo courseInfo, bool disposeMortonLiveCourse = true)
        {
            Debug.Log("LessonProxy KeepLearnAIChapter");

            var lessonProxy = Facade.RetrieveProxy(Name) as LessonProxy;

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var lessonDetailModel  = lessonProxy.model.lessonDataCache.GetDetail(courseInfo.subject,courseInfo.courseCategoryId);
            
            var level = lessonDetailModel?.GetLevelByCourseLevel(courseInfo.templateId,courseInfo.courseLevel);

            var llud = level?.GetUnitByUnitSequence(courseInfo.unitSequence);

            var basicCheck = llud != null && EnterUnitBasicCheck(llud);
        
            Debug.Log("LessonProxy KeepLearnAIChapter llud == null ? " + (llud == null) + " basicCheck ? " + basicCheck);

            if (llud != null && basicCheck && (!llud.unitInfo.isLive || appProxy.CurLiveClassInfo.isRegularClassLive))
            {
                if (llud.unitLive != null)
                {
                    llud.unitLive.liveInfo.status = eLiveStatus.Finish;
                }

                var ud = BuildItemMorton(llud, "HomepageView_Lesson");
                ud.autoJumpToChapter = true;

                var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;

                // The hook leaves the live course, or only removes the navigated views when
                // disposal is off, then in every case clears itself, puts the homepage on the view
                // stack, waits one second and starts messaging for the unit. delayInitRongCloud is
                // set below so EnterChapter does not start messaging before this hook does.
                async FSTask DelayEnter()
                {
                    try
                    {
                        if (disposeMortonLiveCourse)
                        {
                            var liveAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                            await liveAppProxy.DisposeMortonLiveCourse();
                        }
                        else
                        {
                            VeryFacade.Instance.SendNotificationImmediately("NAVIGATE", null, "__REMOVE_NAVIGATE_VIEWS");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("KeepLearnAIChapter 1 exception:" + e?.ToString());
                    }
                    finally
                    {
                        courseProxy.OnStartMorton = null;
                        NavigateUICommand.AddView("HomepageView.Universal");
                        await FSTask.Delay(1000);
                        lessonProxy.InitRongCloud(ud);
                    }
                }
                courseProxy.OnStartMorton = DelayEnter;
                lessonProxy.model.delayInitRongCloud = true;
                EnterUnit(ud, true);
            }
            else
            {
                try
                {
                    // Fallback when the unit is not cached or cannot be entered: the location unit
                    // carries the live course info with auto-enter and auto-jump flags, and the
                    // homepage opens in the finally block even if disposing the live course
                    // throws.
                    var toUnit = new LocationUnitData();
                    toUnit.subjectId = courseInfo.subject;
                    toUnit.courseCategoryId = courseInfo.courseCategoryId;
                    toUnit.liveCourseInfo = courseInfo;
                    toUnit.autoEnter = true;
                    toUnit.isHere = true;
                    toUnit.autoJumpToChapter = true;
                    lessonProxy.model.locationUnit = toUnit;

                    if (disposeMortonLiveCourse)
                    {
                        await appProxy.DisposeMortonLiveCourse();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("KeepLearnAIChapter 2 exception:" + e?.ToString());
                }
                finally
                {
                    NavigateUICommand.AddView("HomepageView.Universal");
                    Facade.NavigateView("HomepageView.Universal", null);
                }
            }
        }

        /// <summary>
        /// Builds the unit entry from lesson data and attaches an empty LessonLevelUnitData. It
        /// stores the same kind of deferred hook as KeepLearnAIChapter but waits 500 ms and does
        /// not set delayInitRongCloud, so EnterChapter may start messaging before the hook does.
        /// </summary>
        public void KeepLearnAIChapterByLessonData(LessonData lessonData, bool disposeMortonLiveCourse = true)
        {
            Debug.Log("LessonProxy KeepLearnAIChapterByLessonData");
            var mortonUnit = lessonData.ToUnitItemMotonV2();
            mortonUnit.lessonLevelUnitData = new LessonLevelUnitData();
            
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;

            async FSTask DelayEnter()
            {
                try
                {
                    if (disposeMortonLiveCourse)
                    {
                        var liveAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                        await liveAppProxy.DisposeMortonLiveCourse();
                    }
                    else
                    {
                        VeryFacade.Instance.SendNotificationImmediately("NAVIGATE", null, "__REMOVE_NAVIGATE_VIEWS");
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("KeepLearnAIChapterByLessonData exception:" + e?.ToString());
                }
                finally
                {
                    courseProxy.OnStartMorton = null;
                    NavigateUICommand.AddView("HomepageView.Universal");
                    await FSTask.Delay(500);
                    InitRongCloud(mortonUnit);
                }
            }

            courseProxy.OnStartMorton = DelayEnter;
            EnterUnit(mortonUnit, true);
        }
        
        /// <summary>
        /// 检查该直播的课节数据，缺失时重新预加载
        /// </summary>
        /// <param name="courseInfo"></param>
        public void CheckLiveRelatedUnitData(LiveCourseInfo courseInfo)
        {
            // Without a cached level frame for the template and course level, a frame task is
            // queued for the course's subject and category; with a frame but no level, a level
            // task is queued using the frame's template and course ids. When both exist nothing is
            // requested.
            if (courseInfo == null)
                return;
            NormalLessonFrameModel normalLessonFrameModel = model.Get<NormalLessonFrameModel>();
            LevelFrame lf = normalLessonFrameModel?.GetLevelFrameBySequence(courseInfo.templateId, courseInfo.courseLevel);
            if (lf == null)
            {
                var subjectIds = new int[] { courseInfo.subject };
                var categoryIds = new int[] { courseInfo.courseCategoryId };
                LessonDetailRequestParams paramData = new LessonDetailRequestParams
                {
                    subjectId = courseInfo.subject,
                    courseCategoryId = courseInfo.courseCategoryId,
                    templateId = courseInfo.templateId,
                    courseLevel = courseInfo.courseLevel
                };
                var task = new NormalLessonFrameTask(this, subjectIds, categoryIds,paramData);
                ViewTaskQueue.Instance.Add(task);
            }
            else
            {
                var lollsModel = model.Get<NormalLessonLevelsModel>();
                var level = lollsModel?.GetLevelByCourseLevel(courseInfo.templateId,courseInfo.courseLevel);
                if (level == null)
                {
                    var task = new NormalLessonLevelTask(this,courseInfo.subject,courseInfo.courseCategoryId ,lf.templateId,lf.courseId);
                    ViewTaskQueue.Instance.Add(task);
                }
            }
        }
        
        
        /// <summary>
        /// Joins the values with commas, skipping any found in excludes, e.g. [3, 5, 7] with
        /// excludes [5] gives "3,7"; an empty or fully excluded list gives an empty string, and
        /// duplicates are kept.
        /// </summary>
        public static string ToStringArgs(List<int> array, List<int> excludes = null)
        {
            var apps = "";
            foreach (var item in array)
            {
                if (excludes != null)
                {
                    if (excludes.Contains(item)) continue;
                }

                if (apps.Length == 0)
                {
                    apps = apps + item;
                }
                else
                {
                    apps = apps + "," + item;
                }
            }

            return apps;
        }

        /// <summary>
        /// Setting the array type first means an empty list still yields a JSON array.
        /// </summary>
        public static LitJson.JsonData ToJsonArray(List<int> array)
        {
            var jsonData = new LitJson.JsonData();
            jsonData.SetJsonType(JsonType.Array);
            foreach (var item in array)
            {
                jsonData.Add(item);
            }

            return jsonData;
        }
    

        /// <summary>
        /// Asks the URL of the paper (layout file) of a homework of a subject, for the paper kinds
        /// given; completes with the URL, or an empty text when none came.
        /// </summary>
        public static async FSTask<string> GetPaperURL(long[] paperTypes, int homeworkId, int subjectId)
        {
            // The body sends homework and subject ids with paperTypes as a JSON array; a null
            // paperTypes sends an empty array. The answer's data may be the URL text itself or an
            // object with a url field; a failed or unreadable answer gives an empty string.
            string url = Scripts.Hotfix.WebAPI.Instance.strHost + "/learning-business-gateway/homework/v1/paper/url";
            JsonData body = new JsonData();
            body["homeworkId"] = homeworkId;
            body["subjectId"] = subjectId;
            body["paperTypes"] = new JsonData();
            body["paperTypes"].SetJsonType(JsonType.Array);
            foreach (long type in paperTypes ?? new long[0])
            {
                body["paperTypes"].Add(type);
            }
            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", true);
            JsonData data = ReadAnswerData(response);
            if (data == null)
            {
                return string.Empty;
            }
            return data.IsString ? (string)data : data.ReadString("url", string.Empty);
        }

        /// <summary>
        /// Downloads the paper at <paramref name="url"/>; completes with the homework read from it
        /// (its paper and data group), or null when it could not be had or read.
        /// </summary>
        public static async FSTask<MortonHomework> GetPaperFromURL(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            // The downloaded text is parsed straight into a paper, and the homework takes that
            // paper and its lType.
            string content = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", true);
            Scripts.Application.Proxies.Teach.PaperHomework paper =
                Scripts.Application.Proxies.Teach.IOJsonStringUtility.FromJson<Scripts.Application.Proxies.Teach.PaperHomework>(content);
            if (paper == null)
            {
                return null;
            }
            MortonHomework homework = new MortonHomework();
            homework.paperData = paper;
            homework.lType = paper.lType;
            return homework;
        }

        /// <summary>
        /// Posts a homework answer (<paramref name="json"/>: the answer is JSON text, else plain
        /// text) with the query <paramref name="urlParams"/>; completes with the answer's text, or
        /// an empty text when none came.
        /// </summary>
        public static async FSTask<string> UploadAnswer(long[] paperTypes, string urlParams, string answer, bool json)
        {
            string url = Scripts.Hotfix.WebAPI.Instance.strHost + "/learning-business-gateway/homework/v1/paper/answer";
            // urlParams is appended after a ? exactly as given, so it must already be encoded; a
            // null answer is sent as empty text, and the content type follows json.
            if (!string.IsNullOrEmpty(urlParams))
            {
                url += "?" + urlParams;
            }
            string response = await HttpRequest.Instance.SendRequest(url, answer ?? string.Empty, "POST", true,
                json ? "application/json" : "text/plain");
            return response ?? string.Empty;
        }

        /// <summary>The "data" of a JSON answer whose code is 0, else null.</summary>
        private static JsonData ReadAnswerData(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            try
            {
                // A missing code reads as -1 and so counts as failure; an answer that is not an
                // object, has no data, or is not valid JSON also gives null, the last through the
                // caught JsonException.
                JsonData answer = JsonMapper.ToObject(response);
                if (answer == null || !answer.IsObject || answer.ReadInt("code", -1) != 0 || !answer.ContainsKey("data"))
                {
                    return null;
                }
                return answer["data"];
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
