/*
 * Runs the homepage view. OnCreate finds the content list, and OnRegister then takes the tab
 * content from that list's first child, so OnCreate must run first. OnRegister also resolves
 * HomepageProxy, saves and overrides multi-touch, blocks an invalid launch, and sends startup
 * tracking. HandleNotification forwards local-compilation events to the toolbar item whichever tab
 * is active. It then drops everything else unless the homepage tab is active, and routes the rest
 * by notification name, and for view-task status changes by task type, to the matching content
 * items. OnRemove restores the saved multi-touch setting.
 */
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using SystemUtil = VeryFS.Framework.Utility.SystemUtil;

namespace Scripts.Hotfix 
{
    using System.Runtime.CompilerServices;
    
    using VeryFS.Framework.Utility;
    using VeryFS.Utilities.Async;
    
    [View("HomepageView.Universal")]
    public class HomepageMediator: VeryMediator
    {
        /// <summary>
        /// Compared with proxy.model.activateIndex. When another tab is active, HandleNotification
        /// ignores every notification except the local-compilation ones forwarded before that
        /// check.
        /// </summary>
        private const int TAB_INDEX = 0;
        public const string Name = "HomepageMediator";
        private HomepageTabContent content;
        private HomepageProxy proxy;

        public override string MediatorName => Name;

        public override void OnCreate()
        {
            var root = ViewComponent.GetChild("root").asCom;
            _contentList = root.GetChild("contentList").asList;
        }

        /// <summary>
        /// Shared static array returned on every call to ListNotificationInterests, so PureMVC
        /// delivers only these names. EVT_CPP_LOCAL_COMPILATION_CPP_PROCESS_RESULT is not in the
        /// direct-forward group, so it reaches content.HandleNotification only while the homepage
        /// tab is active.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]{
            "EVENT_VIEWTASK_STATUS_CHANGED", 
            "EVENT_ALLTASK_FAILED", 
            "EVENT_TUTORIAL_STEP_FINISHED",
            "EVT_RELATED_EXTENDED_LESSON_UPDATED",
            "EVENT_QUESTION_SHOW",
            "EVT_GOLD_REWARD_DATA_UPDATED",
            "EVENT_UNIT_LEARN_PROGRESS_CHAPTER",
            "EVENT_QUEST_ANIM_FINISHED",
            "EVENT_ADD_AVATAR_TIP",
            "EVENT_CLEAR_AVATAR_TIP",
            "EVENT_CLEAR_AVATAR_TIPINFO",
            "EVENT_REFRESH_HOMEPAGE_USERPROFILE",
            "EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_START",
            "EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_RESULT",
            "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_START",
            "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_RESULT",
            "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS",
            "EVT_CPP_LOCAL_COMPILATION_CPP_PROCESS_RESULT",
        };
        
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            //部分消息无需判断当前状态，直接执行即可
            if (notification.Name == "EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_START" ||
                notification.Name == "EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_RESULT" ||
                notification.Name == "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_START" ||
                notification.Name == "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_RESULT" ||
                notification.Name == "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS")
            {

                // No return follows this call. When the homepage tab is active, these events also
                // run through the chain below, fall into the final else and reach
                // content.HandleNotification as well.
                content.Get<HomepageToolbarsModule>().Get<HomePageLocallCCItem>().OnLocalCCMsg(notification);
            }
            
            if (proxy.model.activateIndex != TAB_INDEX) return;

            if (notification.Name == "EVENT_ALLTASK_FAILED")
            {
                // Reference comparison: only a failure whose body is this mediator's own
                // HomepageProxy switches the content to Failed. Failures raised for other proxies
                // are ignored.
                if (notification.Body == proxy)
                    content.SetStatus(proxy, RequestTask.Status.Failed);
            }
            else if (notification.Name == "EVT_RELATED_EXTENDED_LESSON_UPDATED")
            {
                content.Get<HomepageRecommendLevelItem>().UpdateRelatedExtendLesson();
            }
            else if (notification.Name == "EVENT_REFRESH_HOMEPAGE_USERPROFILE")
            {
                // Re-applies the item's own current status with this proxy rather than setting a
                // new one.
                content.Get<HomepageUserProfileItem>().SetStatus(proxy, content.Get<HomepageUserProfileItem>().Status);
            } 
            else if (notification.Name == "EVENT_VIEWTASK_STATUS_CHANGED")
            {
                var task = notification.Body as ViewRequestTask;
                // Whenever the model reports any network, the whole content is marked Success,
                // whatever this task's status is. Otherwise the content follows only a task that
                // has just become Activated, so a single task's Success or Failed does not change
                // it here.
                if (proxy.model.ExistAnyNetwork())
                {
                    content.SetStatus(proxy, RequestTask.Status.Success);
                }
                else
                {
                    if (task.status == RequestTask.Status.Activated)
                        content.SetStatus(proxy, task.status);    
                }

                // Each known task type updates its matching sub-item. Any type not listed falls
                // through to content.ProcessTask at the end.
                if (task is HomepageRecommendTask)
                {
                    content.Get<HomepageRecommendLevelItem>().SetStatus(proxy, task.status);
                    // On recommendation success this branch shows the CPP OJ entry, checks
                    // tutorials, may queue a related extended-course request, and then asks
                    // LessonProxy to check for a pending question.
                    if (task.status == RequestTask.Status.Success)
                    {
                        (content as HomepageContent).ShowCppOJ();
                        content.CheckTutorials();
                        
                        LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        var homepageRecommendLevel = proxy.GetRecommendLevel();
                        if (homepageRecommendLevel.unitData != null)
                        {
                            // The extended-course request is considered only while
                            // unitUser.attendTime is 0.
                            if (homepageRecommendLevel.unitData.unitUser.attendTime == 0)
                            {
                                int subjectId = homepageRecommendLevel.unitData.unitUser.subjectId;
                                int templateId = homepageRecommendLevel.unitData.unitUser.templateId;
                                int courseLevelId = homepageRecommendLevel.unitData.unitUser.courseLevel;
                                var relatedExtendCourseModel = lessonProxy.model.Get<RelatedExtendCourseModel>();
                                long lastRequestTime = relatedExtendCourseModel.GetRequestTime(templateId, courseLevelId);
                                long currentTime = TimeUtil.GetTimestampSecond();
                                // Throttles the request to one per 300 seconds per template and
                                // course level. For example, with the last request at 1000, a
                                // current time of 1200 gives 200 and nothing is sent, while 1301
                                // gives 301 and a request is queued.
                                if (currentTime - lastRequestTime > 60 * 5) //5分钟内不再请求拓展课
                                {
                                    ViewTaskQueue.Instance.Add(new RelatedExtendCourseTask(this, subjectId, templateId, courseLevelId), true);
                                    // The time is stored as soon as the task is queued, so the
                                    // five-minute window counts from the request, not from its
                                    // completion or failure.
                                    relatedExtendCourseModel.AddRequestTime(templateId, courseLevelId, currentTime);
                                }
                            }
                        }
                        
                        lessonProxy.CheckIsHasQuestion();
                    }
                } else if (task is HomepageUserProfileTask)
                {
                    content.Get<HomepageUserProfileItem>().SetStatus(proxy, task.status);
                } else if (task is HomepagePlayerShopTask)
                {
                    content.Get<HomepagePlayerShopItem>().SetStatus(proxy, task.status);
                } else if (task is HomepageBannerTask)
                {
                    content.Get<HomepageBannerItem>().SetStatus(proxy, task.status);
                } else if (task is HomepageLiveTask)
                {
                    content.Get<HomepageLiveItem>()?.SetStatus(proxy, task.status);
                    //由于网络异常导致EVENT_HOMEPAGE_LIVE_TASK_SUCCESS没有被发送，直接将右下角课程按钮显示改到这里
                    var liveBtn = content.Get<HomepageToolbarsModule>().Get<HomepageToolLiveItem>();
                    if (task.status == RequestTask.Status.Success)
                    {
                        var model = proxy.model.Get<HomepageLive>();
                        // Clears the badge first, so it stays off when the live model or its
                        // futures array is missing.
                        liveBtn.SetNew(false, 0);
                        if (model  != null && model.model.futures != null)
                        {
                            int count = 0;
                            // Sums counts over every future except KeQian ones. For example,
                            // futures of KeQian 2, another type 3 and another type 1 give 4, so
                            // the badge shows 4.
                            for (int index = 0; index < model.model.futures.Length; index++)
                            {
                                LiveFuture item = model.model.futures[index];
                                if (item.btype != eLiveType.KeQian)
                                    count += item.count;
                            }
                            liveBtn.SetNew(count > 0, count);
                        }

                        LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        lessonProxy.OnHomepageLiveTask();
                    }
                }
                else if (task is RelatedExtendCourseTask)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        content.Get<HomepageRecommendLevelItem>().UpdateRelatedExtendLesson();
                    }
                }
                else if(task is LessonLevelRelatedLiveTask)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        content.Get<HomepageRecommendLevelItem>().UpdateServiceLiveBar();
                    }
                }
                else if (task is HomepageChangeDescTask)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        content.Get<HomepageRecommendLevelItem>().UpdateLeadToOneStatus(proxy);
                        proxy.CheckLeadToOne();
                    }
                }
                else
                {
                    // The base HomepageTabContent.ProcessTask does nothing, so these tasks matter
                    // only to subclasses that override it.
                    content.ProcessTask(task);
                }
            }
            else if (notification.Name == "EVENT_QUESTION_SHOW")
            {
                JsonData jd = notification.Body as JsonData;
                Facade.ShowWindowAsync("PopupQuestion.Main", new []{jd}, true);
            } 
            else if (notification.Name == "EVENT_UNIT_LEARN_PROGRESS_CHAPTER")
            {
                content.Get<HomepageRecommendLevelItem>().HandleUnitLearnProgressChapter(notification.Body as UnitLearningProgress);
            }
            else 
            {
                content.HandleNotification(notification);
            }
        }
        
        /// <summary>
        /// Callers cannot await an async void method, so the message box and quit on an invalid
        /// launch happen after OnRegister has returned.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);

            proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            Debug.LogFormat("资源版本{0}", AppModule.GetVersionString());

            // Saves the current setting before applying the device's, so OnRemove can put it back.
            _multiTouch = Input.multiTouchEnabled;
            Input.multiTouchEnabled = DeviceInfo.IsMultiTouchEnable;
            proxy.model.lastNavigateTime = 0;

            // The tab content is the data object attached to the list's first child. _contentList
            // must already be set by OnCreate.
            content = _contentList.GetChildAt(0).data as HomepageTabContent;

			//外部安装禁止进入
			if (!SystemUtil.IsValidLaunch())
            {
                // On an invalid launch the app waits 100 ms, shows a message box and quits. The
                // return stops the hardware check and startup tracking from running.
                await FSTask.Delay(100);
                await UIUtil.MsgBox("MsgBoxStyle1.Common", "安装错误", "MAC用户请拖入应用程序安装后使用", "关闭");
                UnityEngine.Application.Quit();
                return;
            }

            //显示硬件问题
            if (!hasShowedHardwareErr)
            {
                // The flag is static, so the hardware error is tried at most once per process,
                // even if the mediator is registered again.
                hasShowedHardwareErr = true;
                UniversalUtils.TryShowHardwareErr(true);
            }

            if (!BaseLauncher.HasSendStartupResult && GlobalDefine.SendStartupResult)
            {
                var mProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                Dictionary<string,object> commonProps = mProxy.BuildCommonTrackProperties(false);
                // Seconds since BaseLauncher.LaunchStartRealtime. Below it is cut to whole
                // milliseconds, so 2.3456 s becomes 2345.
                double startTime = Time.realtimeSinceStartupAsDouble - BaseLauncher.LaunchStartRealtime;
                 
                commonProps["exit_type"] = BaseLauncher.LastStartSuccess ? "0" : "1";
                commonProps["detail_value"] = (int)(startTime * 1000);//APP首感知响应(下载启动共计总时间)
                commonProps["elevel"] = "info";
                commonProps["firstEnter"] = BaseLauncher.FirstEnter;//true:首次进入启动窗口 false：非首次启动
                // The event name is chosen by BaseLauncher.HasHotUpdate. Both names carry the same
                // properties.
                if (BaseLauncher.HasHotUpdate)
                    SensorsAnalytics.SensorsDataAPI.Track("u3d_app_start_up_result_with_updating", commonProps);
                else
                    SensorsAnalytics.SensorsDataAPI.Track("u3d_app_start_up_result", commonProps);
                // The startup flag file is deleted only on this path, after the event has been
                // tracked.
                BaseLauncher.DeleteStartUpFlagFile();
            }
        }

        public override void OnRemove()
        {
            Input.multiTouchEnabled = _multiTouch;
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
        }

        /// <summary>
        /// Set in OnCreate and read in OnRegister to find the tab content.
        /// </summary>
        private GList _contentList;
        private bool _multiTouch;
        
        private static bool hasShowedHardwareErr = false;
    }
}
