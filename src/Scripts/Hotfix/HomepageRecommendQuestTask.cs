/*
 * Loads the homepage recommendation for the weekly-study quest flow as an asynchronous view
 * request task. OnStart resets the quest manager's unlock time and coin total, then fetches the
 * subscribed subjects. Only when at least one subject exists does it build a JSON map from subject
 * id to id list, request the recommended unit with tasks, and possibly request pending make-up
 * courses and a coin sum for the last seven days. Results stay in the task's public fields until
 * OnStatusChanged sees Success. It then copies them into the homepage model and quest manager and
 * derives the next unlock time from them.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Request task whose three public fields are filled during OnStart and pushed to shared models
    /// only on success.
    /// </summary>
    public class HomepageRecommendQuestTask : ViewRequestTask
    {
        private const string TAG = "HomepageRecommendQuestTask";

        /// <summary>
        /// Recreated empty at each OnStart, and filled from the recommend response only when
        /// subjects exist.
        /// </summary>
        public HomepageRecommend data;
        /// <summary>
        /// Filled only when the patched recommendation has courses, a recommendation and an
        /// unfinished unit; otherwise it stays an empty instance.
        /// </summary>
        public HomepageMissedCourses missedCourses;   // 首页补课数据
        /// <summary>
        /// Stays 0 unless the weekly finished flag is set and every unit quest is complete, and is
        /// forced back to 0 if that block throws.
        /// </summary>
        public int rewardCoins;

        public HomepageRecommendQuestTask(object context)
            : base(context)
        {
        }

        /// <summary>
        /// Calls Finished at the end on every path that gets past the awaits, including a null
        /// subjects model or zero subjects, where no further request is made.
        /// </summary>
        protected override async FSTask OnStart()
        {
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            HomepageProxy homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            HotLog.LogTrack(TAG, "OnStart");
            data = new HomepageRecommend();
            missedCourses = new HomepageMissedCourses();
            // Both values are cleared before any request, and OnStatusChanged writes them again
            // from the new data on success.
            appProxy.QuestManager.SetNextWeekStudyUnlockTime(0);
            appProxy.QuestManager.TotalRewardCoins = 0;
            // 获取订阅课程
            SubjectsModel subjectsModel = await lessonProxy.RequestSubjects(false);
            // A null subjects model skips every request, leaving data and missedCourses as empty
            // instances.
            if (subjectsModel != null)
            {
                lessonProxy.model.Set(subjectsModel);

                // 填getLive需要的参数
                data.existCourses = subjectsModel.subjects.Length > 0;
                // With zero subjects existCourses is false and nothing else is requested.
                if (data.existCourses)
                {
                    // Converted into a JSON object of arrays, keyed by subject id string, which
                    // both request bodies share.
                    Dictionary<string, List<int>> subjectIdCCIDs = subjectsModel.GetSubjectIDCCIDs();
                    JsonData subjectIdCCIDsData = new JsonData();
                    foreach (var kvp in subjectIdCCIDs)
                    {
                        // The entry whose key equals this constant's code is left out of both
                        // request bodies.
                        if (kvp.Key == $"{SubjectIDConst.RobotAndNewChineseSchoolLifeCourse.Code}")
                        {
                            continue;
                        }
                        var list = new JsonData();
                        // Set to Array so an id list with no elements still has array type rather
                        // than an untyped JsonData.
                        list.SetJsonType(JsonType.Array);
                        foreach (var ccid in kvp.Value)
                        {
                            list.Add(ccid);
                        }
                        subjectIdCCIDsData[kvp.Key] = list;
                    }

                    HotLog.LogTrack(TAG, "OnStart 请求任务首页推荐Unit");
                    // The 1500 ms wait happens only when the weekly-study quest is both finished
                    // and expired; otherwise the request goes out at once.
                    if (appProxy.QuestManager.IsQuestFinishedExpired(QuestBigType.WeeklyStudy))
                    {
                        HotLog.LogTrack(TAG, "OnStart 任务过期完成没有表现，等待一定时间拉取最新数据");
                        await FSTask.Delay(1500);
                    }
                    // response is reused by each request in this method, so every block reads it
                    // right after its own await.
                    response = await RequestAsync("/einstein-logic/v5/gwpub/recommendHomeWithTasks", new JsonData
                    {
                        ["userId"] = appProxy.UserId,
                        ["appId"] = "u3d",
                        ["subjectIdCCID"] = subjectIdCCIDsData,
                        ["getLive"] = true,
                        ["getTemplate"] = true,
                        ["getTasks"] = true
                    });
                    data.FromJson(response.data);

                    // The make-up check below uses the object PatchRecommend returns, not data
                    // itself.
                    HomepageRecommend localCached = homepageProxy.PatchRecommend(data);
                    if (localCached.existCourses && localCached.existRecommend && !localCached.unitData.IsFinished)
                    {
                        HotLog.LogTrack(TAG, "OnStart 请求任务首页补课数据");
                        // Sends the same subject map with limit 10 and asks for template,
                        // progress, unit and live details.
                        response = await RequestAsync("/einstein-logic/v5/gwpub/pendingMakeup", new JsonData
                        {
                            ["userId"] = appProxy.UserId,
                            ["subjectIdCCID"] = subjectIdCCIDsData,
                            ["limit"] = 10,
                            ["getTemplate"] = true,
                            ["getProgress"] = true,
                            ["getUnit"] = true,
                            ["getLive"] = true
                        });
                        missedCourses.FromJson(response.data);
                    }

                    // 本周任务是否存在完成过期，则展示本周金币获得数量
                    try
                    {
                        // Only a set weekly finished flag leads to the coin request. Any exception
                        // in this block, including from the request, is logged and resets
                        // rewardCoins to 0 instead of leaving the task unfinished.
                        if (appProxy.QuestManager.IsQuestFinishedFlagSet(QuestBigType.WeeklyStudy))
                        {
                            HotLog.LogTrack(TAG, "OnStart 请求本周金币获得数量，判断需要展示任务完成");
                            // Starts true, so a missing unit or a missing quest array counts as
                            // all complete. Example: with three quests where the second is
                            // incomplete, the loop sets false at i = 1 and stops.
                            bool isAllCompletedQuest = true;
                            if (data.unitData != null && data.unitData.unitQuests != null)
                            {
                                for (int i = 0; i < data.unitData.unitQuests.Length; ++i)
                                {
                                    if (!data.unitData.unitQuests[i].IsCompleted)
                                    {
                                        isAllCompletedQuest = false;
                                        break;
                                    }
                                }
                            }

                            if (isAllCompletedQuest)
                            {
                                HotLog.LogTrack(TAG, "OnStart 请求本周金币获得数量，跟产品确认使用当前时间-7天");
                                // The range runs from now minus 604800 seconds (7 × 24 × 3600) up
                                // to now, in seconds.
                                response = await RequestAsync("/einstein-logic/v1/gwpub/getUserCoinSumByTimeRange", new JsonData
                                {
                                    ["userId"] = appProxy.UserId,
                                    ["startTime"] = TimeUtil.GetTimestampSecond() - 604800,
                                    ["endTime"] = TimeUtil.GetTimestampSecond()
                                });
                                // Falls back to 0 when the response has no sum.
                                rewardCoins = response.data.ReadInt("sum", 0);
                            }
                        }
                        else
                        {
                            HotLog.LogTrack(TAG, "OnStart 请求本周金币获得数量，没有任务完成表现需求，不请求");
                        }
                    }
                    catch (Exception e)
                    {
                        HotLog.LogTrack(TAG, $"OnStart 请求本周金币获得数量异常, error={e}");
                        rewardCoins = 0;
                    }
                }
            }
            Finished();
        }

        /// <summary>
        /// Commits results only on Success; other statuses leave the models and quest manager
        /// untouched. The models are set first because GetRecommendLevel and the missed-courses
        /// reads below go through homepageProxy.model.
        /// </summary>
        protected override void OnStatusChanged(Status status)
        {
            if (status == Status.Success)
            {
                HomepageProxy homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                homepageProxy.model.Set(data);
                homepageProxy.model.Set(missedCourses);
                appProxy.QuestManager.TotalRewardCoins = rewardCoins;
                appProxy.QuestManager.SetHomepageRecommend(homepageProxy.GetRecommendLevel());
                appProxy.QuestManager.RefreshWeeklyStudyQuestStatus();
                // The next unlock time comes from the first pre-plan task's unlockTime, else from
                // the CoursePlanSimple courseTime. If neither exists it keeps the 0 set in
                // OnStart.
                CoursePlanTask firstTask = homepageProxy.model.Get<HomepageMissedCourses>().GetFirstPrePlanTask();
                if (firstTask != null)
                {
                    appProxy.QuestManager.SetNextWeekStudyUnlockTime(firstTask.unlockTime);
                }
                else
                {
                    CoursePlanSimple coursePlanSimple = homepageProxy.model.Get<HomepageMissedCourses>().Get<CoursePlanSimple>();
                    if (coursePlanSimple != null)
                    {
                        appProxy.QuestManager.SetNextWeekStudyUnlockTime(coursePlanSimple.courseTime);
                    }
                }
            }
        }
    }
}
