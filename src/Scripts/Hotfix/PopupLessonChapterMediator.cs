/*
 * Shows the chapter list for a chosen learning unit, and serves as the learning proxy's current
 * action object for event tracking. OnRegister records the unit in AppProxy, raises the loading
 * and cloud views, fills the LessonChapters model from the unit's first part, and forwards
 * per-frame updates to the LessonChapterContent built in OnCreate. The content is redrawn by three
 * triggers: a chapters refresh carrying Success; an app resume or a closed web-view popup, which
 * queues a throttled level reload; and that reload's success, which writes the fresh unit data
 * back first. Closing clears the learning unit and action object, or quits the application for
 * preview units.
 */
using System;
using FairyGUI;
using Dravilix.Morton3D.Player;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using VeryFS.Utilities.Async;
using LitJson;
using EventBuilder = Dravilix.Morton3D.Player.EventBuilder;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    [View("PopupLessonChapterView.Universal")]
    public class PopupLessonChapterMediator : VeryMediator, IActionObject
    {
        /// <summary>
        /// These are a chapters refresh, app resume, and status changes of queued view tasks.
        /// </summary>
        static readonly string[] notificationInterests = new[] 
        {
            "EVENT_REFRESH_CHAPTERSDATA",
            "APP_RESUME",
            "EVENT_VIEWTASK_STATUS_CHANGED"
        };

        AppProxy appProxy;
        CourseProxy courseProxy;
        LessonProxy lessonProxy;
        LessonChapterContent content;

        UnitItemMoton unitItem; //当前学习的单元

        public override string MediatorName { get => nameof(PopupLessonChapterMediator); }
        PopupWindow Window { get => ViewComponent as PopupWindow; }

        /// <summary>
        /// For tracking, this object reports a fixed source id of -1 and the unit as its parent.
        /// ParentId needs unitItem to be set, which OnRegister does.
        /// </summary>
        public int SourceId { get => -1; }
        public int SourceIdRaw { get => SourceId; }
        public int ParentId { get => unitItem.unitId; }
        public EventBuilder.MortonObjectType SourceType { get => EventBuilder.MortonObjectType.ChapterList; }
        public EventBuilder.MortonObjectType ParentType { get => EventBuilder.MortonObjectType.Unit; }
        public string BusinessKey { get => ""; }
        public float StartTimeActivity { get; set; }
        public long StartTimestamp { get; set; }

        /// <summary>
        /// Event data and snapshots are both empty JSON objects, and the state argument is ignored.
        /// </summary>
        public JsonData GetEventData()
        {
            var data = new JsonData();
            data.SetJsonType(JsonType.Object);
            return data;
        }

        public JsonData GetSnapshot(int state = 0)
        {
            var data = new JsonData();
            data.SetJsonType(JsonType.Object);
            return data;
        }

        public override string[] ListNotificationInterests()
		{
			return notificationInterests;
		}

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_REFRESH_CHAPTERSDATA":
                {
                    // Body must be a boxed RequestTask.Status. Only Success redraws the content,
                    // and other statuses are ignored.
                    var status = (RequestTask.Status)notification.Body;
                    if (status == RequestTask.Status.Success)
                    {
                        SetStatus(status);
                    }
                }
                break;
                case "APP_RESUME":
                {
                    HandleAppResume();
                }
                break;
                case "EVENT_VIEWTASK_STATUS_CHANGED":
                {
                    // A body of another type becomes null, which the type test in
                    // HandleViewTaskStatusChanged then rejects.
                    HandleViewTaskStatusChanged(notification.Body as ViewRequestTask);
                }
                break;
            }
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.contentPane.GetChild("closeButton").SetClick(() =>
            {
                // Preview launches quit the application instead of closing the popup, so none of
                // the cleanup below runs.
                var prepareArgs = AppModule.LaunchArgument as Scripts.Application.PrepareCourseArgument;
                if (prepareArgs != null && prepareArgs.data.IsPreviewUnit()) 
                {   
                    UnityEngine.Application.Quit();
                    return ;
                }
                Window.Hide();
                // Tracking runs after Hide but still reads unitItem, which is only cleared
                // indirectly through AppProxy below.
                UniversalEventTrack.TrackCodingLearningClassCardChapterCardClick(unitItem,
                                                                                 "close",
                                                                                 "close",
                                                                                 GetLiveClassInfo());
                var courseProxy = (CourseProxy)Facade.RetrieveProxy(nameof(CourseProxy));
                courseProxy.LearningProxy.TrackMortonUnitLeaveEvent();

                var appProxy = (AppProxy)Facade.RetrieveProxy(nameof(AppProxy));
                // Clearing the learning unit and action object stops later tracking from
                // attributing events to this unit.
                appProxy.SetLearningUnit(null);
                courseProxy.LearningProxy.ChangeActionObject(null);
            }, "clickhand");

            // SetStatus and OnUpdate both go through this content object, so it must exist before
            // OnRegister.
            content = new LessonChapterContent(this.Window, Window.contentPane);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.LogTrack(MediatorName, "OnRegister");
            SetStatus(RequestTask.Status.Activated);

            // The static popup event is detached again in OnRemove.
            UIPopup.OnPopupShow += HandlePopupShow;

            var unitCfg = args[0] as UnitItemMoton;
            unitItem = unitCfg;
            appProxy = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            courseProxy = Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            lessonProxy = Facade.RetrieveProxy(nameof(LessonProxy)) as LessonProxy;
            appProxy.SetLearningSubjectId(unitCfg.subjectId);
            appProxy.SetLearningUnitId(unitCfg.unitId);
            appProxy.SetLearningUnit(unitCfg);
            
            // If the loading view is on stage, it is raised above this popup.
            var screeningMediator = Facade.RetrieveMediator(nameof(PopupLoadingMediator));
            if(screeningMediator != null)
            {
                var go = screeningMediator.ViewComponent as GObject;
                if(go != null && go.onStage)
                {
					UIUtil.BringViewToFront(go);
                }
            }

            Facade.SendNotificationImmediately("EVT_BRING_CLOUD_VIEW_TO_FRONT", null);
            courseProxy?.LearningProxy.ChangeActionObject(this);

            bool fastEnter = false;
            // args[1] is an optional fast-enter flag. For example, {unit, true} with a
            // LocationUnit set hides the popup at once, which skips the chapter load, the update
            // hook and the show tracking.
            if(args.Length > 1 && args[1] is bool && (bool)args[1])
            {
                fastEnter = true;
            }
            if(fastEnter && appProxy.LocationUnit != null)
            {
                Window.Hide();
                return;
            }

            var chaptersModel = lessonProxy.model.Get<LessonChapters>();
            chaptersModel.unitCfg = args[0] as UnitItemMoton;
            // Only the first part's chapters are used, so parts must contain at least one entry.
            chaptersModel.chapters = chaptersModel.unitCfg.detailInfo.parts[0].chapters;
            unitItem = chaptersModel.unitCfg;
            lessonProxy.UpdateChaptersData(chaptersModel.unitCfg, chaptersModel.chapters);
            // Homework data is requested only when the unit was opened from the homepage view.
            if(chaptersModel.unitCfg.fromViewName == "HomepageView.Universal")
            {
                lessonProxy.RequestHomeworkData(chaptersModel.unitCfg);
            }

            AppModule.onUpdate += OnUpdate;
            
            UniversalEventTrack.TrackCodingLearningClassCardChapterCardShow(unitItem, 
                                                                            GetLiveClassInfo());
            GRoot.inst.touchable = true;
        }

        /// <summary>
        /// Returns null without a unit. Otherwise it starts from the service live found by
        /// template, level and sequence, and replaces it with the unit's own live info when the
        /// unit is live and has one.
        /// </summary>
        public LiveClassInfo GetLiveClassInfo()
        {
            if (unitItem == null)
            {
                return null;
            }
            var info = lessonProxy.model.GetServiceLive(unitItem.templateId, unitItem.courseLevel, unitItem.sequence);
            LessonLevelUnitData unitData = unitItem.lessonLevelUnitData;
            if (unitData.unitInfo.isLive && unitData.unitLive != null)
            {
                info = unitData.unitLive.liveInfo;
            }
            return info;
        }

        /// <summary>
        /// Unsubscribing happens synchronously. The async tail re-enables touch on the root only
        /// after the delay, even though the mediator is already removed.
        /// </summary>
        public override async void OnRemove()
        {
            base.OnRemove();
            HotLog.LogTrack(MediatorName, "OnRemove");
            
            UIPopup.OnPopupShow -= HandlePopupShow;

            Window.contentPane.alpha = 1;

            AppModule.onUpdate -= OnUpdate; 

            await FSTask.Delay(1000);
            GRoot.inst.touchable = true;
        }

        void OnUpdate()
        {
            content?.OnUpdate();
        }


        /// <summary>
        /// Starting at -100 lets the first resume pass the 10-second check. For example, at 3 s, 3
        /// - (-100) = 103 &gt; 10.
        /// </summary>
        float _practiceUpdateTime = -100;
        private void HandleAppResume()
        {
            var unit = appProxy.GetLearningUnit();
            var unitData = unit?.lessonLevelUnitData;
            // A reload happens only while the OJ or typing practice status is 0.
            if(unitData != null && ( unitData.ojInfo.status == 0 || unitData.typingInfo.status == 0 ))
            {
                // This throttles reloads to at most one per 10 seconds of real time.
                if(Time.realtimeSinceStartup - _practiceUpdateTime > 10)
                {
                    _practiceUpdateTime = Time.realtimeSinceStartup;
                    var userUnit = unitData.unitUser;
                    //闯关打字练习更新数据
                    ViewTaskQueue.Instance
                                 .Add(
                                      new NormalLessonLevelTask(this, 
                                                                userUnit.subjectId, 
                                                                userUnit.courseCategoryId, 
                                                                userUnit.templateId, 
                                                                userUnit.courseId
                                                               ), 
                                      true
                                     );
                }
            }
        }

        private void HandleViewTaskStatusChanged(ViewRequestTask viewRequestTask)
        {
            // Only successful NormalLessonLevelTask results are acted on.
            if (viewRequestTask is NormalLessonLevelTask task)
            {
                if (viewRequestTask.status == RequestTask.Status.Success)
                {
                    var unit = appProxy.GetLearningUnit();
                    var unitData = unit?.lessonLevelUnitData;
                    if(unitData != null && ( unitData.ojInfo.status == 0 || unitData.typingInfo.status == 0 ))
                    {
                        var levels = lessonProxy.model.Get<NormalLessonLevelsModel>();
                        if(levels != null)
                        {
                            var level = levels.GetLevel(unit.levelId);
                            var unitData2 = level?.GetUnit(unit.unitId);
                            // The unit takes the fresh level entry if one is found. The content is
                            // redrawn either way.
                            if (unitData2 != null) unit.lessonLevelUnitData = unitData2;
                            content.SetStatus(lessonProxy, RequestTask.Status.Success);
                        }
                    }
                }
            }
        }

        private void HandlePopupShow(UIPopup popup, bool show)
        {
            // Events about this popup itself are ignored. For other popups, showing is ignored,
            // and closing a web-view popup is treated like an app resume.
            if(popup.Component == ViewComponent)
            {
                //自身关闭，不需要处理
            }else{
                if(show)
                {
                    return;
                }else{
                    if(popup.ViewName == "PopupWebView.Common")
                    {
                        HandleAppResume();
                    }
                }
            }
        }

        void SetStatus(RequestTask.Status status)
        {
            content.SetStatus(lessonProxy, status);
        }
    }
}
