/*
 * Feeds the homepage from a Homepage model. It queues the recommend request task and patches the
 * recommended unit with locally cached attend and finish times. It picks live rooms to show or
 * recommend, and routes taps into units, extend lessons or live rooms through the lesson, app and
 * live proxies. Most reads go through model.Get<T>(), and they return null or empty results when
 * that section is not loaded.
 */
using LitJson;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using System;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using SensorsAnalyticsSDK;
using VeryFS.Framework.Runtime;
using DG.Tweening;
using Scripts.Hotfix;
using UnityEngine.Networking;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class HomepageProxy : VeryProxy
    {
        public new const string Name = "HomepageProxy";
        public new const string NAME = Name;
        public override string ProxyName { get; } = "HomepageProxy";
        
        
        /// <summary>
        /// Priority for GetRecommendLive: a lower index sorts first. Types not listed get index -1
        /// and sort ahead of all listed ones.
        /// </summary>
        static readonly eLiveType[] RECOMMEND_LIVE_SORTMAP = new eLiveType[] {
            eLiveType.SaiShi,
            eLiveType.JieDuan,
            eLiveType.KeQian,
            eLiveType.XiangMu,
            eLiveType.KaiYing,
            eLiveType.JieYing,
            eLiveType.XiaoZao,
        };
        
        public Homepage model { get; private set; }
        
        #region lifecycle

        public override void OnRegister()
        {
            model = new Homepage();            
        }

        public override void OnRemove()
        {
            ClearModel();
        }

        public void ClearModel()
        {
            model = new Homepage();
        }

        /// <summary>
        /// Queues the quest-based recommend task when the quest feature is on, otherwise the plain
        /// one. silent turns off the Activated status event for this request.
        /// </summary>
        public void AddRecommendTask(bool silent = false)
        {
            AppProxy appModel = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;

            ViewRequestTask task = null;
            if (appModel.QuestManager.IsFeatureEnabled)
            {
                task = new HomepageRecommendQuestTask(this);
            }
            else
            {
                task = new HomepageRecommendTask(this);
            }  
            
            task.EnableStatusEvent(RequestTask.Status.Activated, !silent);
            ViewTaskQueue.Instance.Add(task, true);   
        }

        public async void CheckLeadToOne() 
        {
            var changeDescData = model.Get<HomepageChangeDescData>();
            if (changeDescData != null)
            {
                // The popup only appears when the description asks for it. The PC app name and
                // alert text may be null if no PC info exists.
                if (changeDescData.leadToOne)
                {
                    string name = "";
                    string text = "";
                    name = changeDescData.appInfo.PC?.appName;
                    text = changeDescData.appInfo.PC?.alertText;
                    await Facade.ShowWindowAsync("PopupCourseChangeView.Universal", true, name, text, changeDescData.allSubjects);
                }
            }
        }
        
        #endregion

        /// <summary>
        /// 获取当前最新的关卡推荐
        /// </summary>
        /// <returns></returns>
        public HomepageRecommend GetRecommendLevel()
        {
            var recommend = model.Get<HomepageRecommend>();
            return PatchRecommend(recommend);
        }

        /// <summary>
        /// Server attend and finish times win when positive; otherwise the local memory copy is
        /// used. For example, server attendTime 0 with local 5000 yields 5000. Afterwards the
        /// recommendation is hidden if the unit is not ready to open, or if it is finished while
        /// the quest feature is off. On an exception the object is returned with any changes made
        /// so far.
        /// </summary>
        public HomepageRecommend PatchRecommend(HomepageRecommend recommend)
        {
            try
            {
                var lessonProxy = ((LessonProxy) Facade.RetrieveProxy(LessonProxy.Name));
                var appProxy = ((AppProxy) Facade.RetrieveProxy(AppProxy.Name));
                var memoryData = lessonProxy.model.GetMemoryUnitData(recommend.unitData.unitUser.templateId, recommend.id, recommend.unitData.unitUser.unitId);
                
                HotLog.Debug($"[Universal]GetRecommendLevel, server attendtime={recommend.unitData.unitUser.attendTime}, server finishtime={recommend.unitData.unitUser.finishTime}");
                
                if (memoryData != null)
                {
                    HotLog.Debug($"[Universal]GetRecommendLevel, local attendtime={memoryData.unitUser.attendTime}, local finishtime={memoryData.unitUser.finishTime}");
                    recommend.unitData.unitUser.attendTime = recommend.unitData.unitUser.attendTime > 0 ? recommend.unitData.unitUser.attendTime : memoryData.unitUser.attendTime;
                    recommend.unitData.unitUser.finishTime = recommend.unitData.unitUser.finishTime > 0 ? recommend.unitData.unitUser.finishTime : memoryData.unitUser.finishTime;
                }
                
                if (recommend.unitData.IsFinished && !appProxy.QuestManager.IsFeatureEnabled)
                {
                    recommend.existRecommend = false;
                }
                if (!recommend.unitData.IsReadyToOpen)
                {
                    recommend.existRecommend = false;
                }
                
                return recommend;
            }
            catch (Exception e)
            {
                Debug.Log($"[HomepageProxy]Error={e}");
                return recommend;
            }
        }

        public LiveInfo[] GetOpenedLiveInfos()
        {
            var live = model.Get<HomepageLive>();
            // Unlike GetWillOpenLiveInfos, an empty lives array also returns empty here.
            if(live == null || live.model.lives == null || live.model.lives.Length == 0)
            {
                return Array.Empty<LiveInfo>();
            }
            return Array.FindAll(live.model.lives, x=>x.IsOpen);
        }

        public LiveInfo[] GetWillOpenLiveInfos()
        {
            var live = model.Get<HomepageLive>();
            if(live == null || live.model.lives == null)
            {
                return Array.Empty<LiveInfo>();
            }
            var willOpens = Array.FindAll(live.model.lives, x=>x.WillOpen);
            // When no room is about to open, placeholders are built from futures instead. Each
            // future adds count entries of its btype with status 1. For example, one future with
            // count 2 gives two entries.
            if(willOpens.Length == 0)
            {
                // start_time排序后无预计开播的直播间, 这里用futures补恰当的人数
                List<LiveInfo> lives = new List<LiveInfo>();
                for(int i = 0; i < live.model.futures.Length; i++)
                {
                    LiveFuture future = live.model.futures[i];
                    for(int j = 0; j < future.count; j++)
                    {
                        LiveInfo info = new LiveInfo();
                        info.btype = future.btype;
                        info.status = 1;
                        
                        lives.Add(info);
                    }
                }
                return lives.ToArray();
            }
            else
            {
                return willOpens;
            }
        }
        
        

        /// <summary>
        /// 获取当前最新的开播推荐
        /// </summary>
        /// <returns></returns>
        public LiveRecommend GetRecommendLive()
        {
            var live = model.Get<HomepageLive>();
            if(live == null)
            {
                return null;
            }
            
            // Without a live list, the server's own recommendation is returned unchanged.
            if(live.model.lives == null || live.model.lives.Length == 0)
            {
                return live.model.recommend;
            }
            // DaBan rooms are never recommended; if only DaBan rooms exist, null is returned.
            var items = live.model.lives.ToList().Where(x=>x.btype != eLiveType.DaBan).ToList();
            if(items == null || items.Count == 0)
            {
                return null;
            }
            
            // Orders by position in RECOMMEND_LIVE_SORTMAP, then later start time first. For
            // example, SaiShi (index 0) comes before KeQian (index 2) whatever their times.
            items.Sort((x, y) => {
                int xOrder = Array.FindIndex(RECOMMEND_LIVE_SORTMAP, a=>x.btype == a);
                int yOrder = Array.FindIndex(RECOMMEND_LIVE_SORTMAP, b=>y.btype == b);
                if(xOrder != yOrder)
                {
                    return xOrder < yOrder ? -1 : 1;
                }
                return x.startTime > y.startTime ? -1 : 1;
            });
            
            LiveInfo liveInfo = items[0];
            return new LiveRecommend() {
               liveId = liveInfo.liveId,
               liveName = liveInfo.liveName,
               userId = liveInfo.userId,
               nickName = liveInfo.nickName,
               status = liveInfo.status,
               courseTime = liveInfo.startTime,
               btype = liveInfo.btype,
            };
        }

        public void EnterRecommendLive(LiveRecommend live)
        {
            if (live == null)
            {
                return;
            }
            // A room that is not open yet only shows a hint with its open date, as year.month.day
            // hour:minute with two-digit parts.
            if (!live.IsOpen)
            {
                var d = live.OpenDate;
                // "将于 2020.03.03 08:00 开播";
                var hint = $"将于 {d.Year}.{d.Month:D2}.{d.Day:D2} {d.Hour:D2}:{d.Minute:D2} 开播";
                Facade.ShowHint(hint, false);
                return;
            }
            
            LiveProxy liveProxy = Facade.RetrieveProxy(LiveProxy.Name) as LiveProxy;
            
            var appProxy = ((AppProxy) VeryFacade.Instance.RetrieveProxy(AppProxy.Name));
            // The live mode is set before entering, and the full LiveInfo is looked up by liveId
            // in the cached homepage live data.
            appProxy.EnterLiveMode = (int)LiveComeType.Universal;
            liveProxy.EnterLive(model.Get<HomepageLive>().model.GetInfo(live.liveId));
        }

        public bool ExistOpenedLive()
        {
            var live = model.Get<HomepageLive>();
            if (live == null || live.model.lives == null)
            {
                return false;
            }

            foreach (var item in live.model.lives)
            {
                if (item.IsOpen)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 进入推荐的关卡
        /// </summary>
        public void EnterUnit(HomepageRecommend recommend)
        {
            if (recommend == null)
            {
                return;
            }
          
            var lessonProxy = ((LessonProxy)Facade.RetrieveProxy(LessonProxy.Name));
            // Every entry goes through the lesson proxy's basic check first; on failure nothing is
            // entered.
            if (!lessonProxy.EnterUnitBasicCheck(recommend.unitData))
            {//统一准入拦截
                return;
            }

            lessonProxy.EnterUnit(BuildItemMorton(recommend.unitData));
        }

        public async void EnterUnitRelatedExtendLesson(HomepageRecommend recommend) 
        {
            if (recommend == null) return; 
            var lessonProxy = ((LessonProxy) Facade.RetrieveProxy(LessonProxy.Name));
            var relatedCourseModel = lessonProxy.model.Get<RelatedExtendCourseModel>();
            if (relatedCourseModel == null)
            {
                return;
            } 
            
            var unitUser = recommend.unitData.unitUser;
            // The extend lesson is found by template, course level and unit sequence; a missing
            // lesson or a DONE card ends the call.
            LessonData extendLesson = relatedCourseModel.Get(unitUser.templateId,unitUser.courseLevel,unitUser.unitSequence);
            
            if (extendLesson == null || extendLesson.cardStatus == "DONE")
            {
                HotLog.Debug("extend card status is done");
                return;
            }
            
            if (extendLesson != null)
            {
                var appProxy = ((AppProxy) Facade.RetrieveProxy(AppProxy.Name));
                var mortonUnit = extendLesson.ToUnitItemMoton();
                // The entered unit gets a new empty unit data object rather than the recommend's
                // data. Entry happens before the attend request and tracking, which run after it.
                mortonUnit.lessonLevelUnitData = new LessonLevelUnitData();
                lessonProxy.EnterUnit(mortonUnit,false);   
                await WebAPI.Instance.OnAttendClass(appProxy.UserId, mortonUnit.categoryId, extendLesson.id); // 签到
                UniversalEventTrack.TrackCodingMajorClassCardGuideClick(recommend,extendLesson, null);
            }
        }

        public async FSTask<string> GetBannerCode()
        {
            var webApi = WebAPI.Instance;
            await webApi.GetOJCode();
            
            // Any request error yields an empty string instead of a code.
            if(webApi.errorCode != 0)
            {
                return "";
            }
            
            var result = webApi.requestedData["data"];
            return result["code"].ToString();
        }

        #region private

        

        /// <summary>
        /// Copies the unit and user fields into a UnitItemMoton. levelId comes from courseId and
        /// beginTime from openTime. finishFlag is true only when finishTime is positive. The source
        /// view is fixed to the homepage view.
        /// </summary>
        public UnitItemMoton BuildItemMorton(LessonLevelUnitData unitData)
        {
            var item = new UnitItemMoton();
            var unitUser = unitData.unitUser;
            var info = unitData.unitInfo;

            item.classId = unitUser.classId;
            item.subjectId = unitUser.subjectId;
            item.templateId = unitUser.templateId;
            item.levelId = unitUser.courseId;
            item.unitId = info.unitId;
            item.categoryId = unitUser.courseCategoryId;
            item.name = info.name;
            item.sequence = unitUser.unitSequence;
            item.courseLevel = unitUser.courseLevel;
            item.unitContentType = info.unitContentType;
            item.unitShowType = info.unitShowType;
            item.unitType = info.unitType;
            item.beginTime = unitUser.openTime;
            item.finishFlag = unitUser.finishTime > 0;
            item.avatar = info.avatar;
            item.fromViewName = "HomepageView.Universal";

            item.lessonLevelUnitData = unitData;
            item.unitShowName = unitData.unitInfo.unitShowName;
            return item;
        }
        #endregion
    }
}
