/*
 * Runs the flow for entering a unit. It first refuses re-entry, then records the unit and resets
 * gold state, and fetches the unit detail. Units whose first practice chapter is B2C go straight
 * to a web page built by OpenB2CUrl. Other units load chapters, class info and learning progress,
 * and mark chapters finished or unlocked from that progress. A unit with an unfinished live
 * session enters the live room and gets a course download task from CourseRequestTaskQueue; any
 * other unit sends CMD_ENTER_MORTON_CHAPTERS. The flag lessonProxy.model.isEnteringMorton is set
 * before the first await and cleared in finally, which blocks overlapping runs.
 */
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using PureMVC.Interfaces;
using UnityEngine.Profiling;
using System.Diagnostics;
using LitJson;
using System.Text.RegularExpressions;
using Scripts.Hotfix.Proxies;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public class EnterMortonUnitV2Command : VeryCommand
    {
        private const string TAG = "[EnterMortonUnitV2Command]";
        /// <summary>
        /// Static, so once the JS code check has run, later unit entries in the same process skip
        /// it.
        /// </summary>
        public static bool isJsCodeUpdated = false;
        /// <summary>
        /// Kept as a field because OpenB2CUrl reads UserId from it after ExecuteAsync has assigned
        /// it.
        /// </summary>
        private AppProxy appProxy;

        /// <summary>
        /// Starts the async flow without awaiting it, so Execute returns before any network call
        /// finishes.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        /// <summary>
        /// Because this is async void, an exception rethrown from the catch block goes to the
        /// synchronization context, not to Execute's caller.
        /// </summary>
        private async void ExecuteAsync(INotification notification)
        {
            UnitItemMoton unitCfg = (UnitItemMoton)notification.Body;
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            CourseProxy cProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            // Continues only when the status is neither None nor ClassCenter_Chapter, no entry is
            // in progress, and the course is not already in Morton. For example, Status None
            // returns here before any state is touched.
            if (!(appProxy.Status != AppStatus.None && appProxy.Status != AppStatus.ClassCenter_Chapter && !lessonProxy.model.isEnteringMorton) || cProxy.IsInMorton)
            {
                HotLog.Debug($"[EnterMortonUnitV2Command]repeat enter EnterMortonUnitV2Command, status=>{appProxy.Status}");
                return;
            }
            try
            {
                LessonLevelUnitData unitData = unitCfg.lessonLevelUnitData;                
                // This runs inside try, so every return below passes through finally, which closes
                // the wait dialog and clears isEnteringMorton.
                lessonProxy.model.AddMemoryUnitData(unitData);
                appProxy.QuestManager.TerminateWeeklyStudyQuest();
                GoldProxy goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
                goldProxy.model.showAttendGold = "none";
                goldProxy.model.ShowGoldWhenComplete = false;
                // The entry time is taken in milliseconds before any network wait.
                goldProxy.model.UnitEnterTimestamp = TimeUtil.GetTimestampMillisecond();
                goldProxy.model.InitUnitGoldData(appProxy.UserId, unitCfg);
                // Set before the first await so a second notification arriving during the requests
                // fails the guard above.
                lessonProxy.model.isEnteringMorton = true;

                UIModule.ShowModalWait();

                Stopwatch sw = new Stopwatch();
                sw.Start();
                // One stopwatch times each request in turn with Restart and Stop, and each timing
                // is logged under the endpoint label that follows it.
                UnitItemDetailInfo detailInfo = await appProxy.GetUnitItemDetailInfoV2(unitCfg.subjectId, unitCfg.templateId, unitCfg.levelId, unitCfg.unitId, unitCfg.categoryId);
                // A missing detail shows a hint and ends the flow; finally still resets the wait
                // dialog and the flag.
                if (detailInfo == null)
                {
                    Facade.ShowHint(I18NEx.Str("NoUnitDetailData"));
                    return;
                }

                //老师课直接跳转H5页面
                if (detailInfo.parts.Count > 0 && detailInfo.parts[0].practiceChapters.Count > 0
                    && detailInfo.parts[0].practiceChapters[0].refBusinessType == RefBusinessType.B2C)
                {
                    //如果在直播课程中，需要先退出直播课程，然后进入首页
                    if (appProxy.LiveOverGoBtcCourse())
                    {
                        // The live course is disposed and the homepage shown before the external
                        // page opens, so the app is not left in the live room behind it.
                        await appProxy.DisposeMortonLiveCourse();
                        NavigateUICommand.AddView("HomepageView.Universal");
                        Facade.NavigateView("HomepageView.Universal");
                    }
                    MortonUnitChapter chapter = detailInfo.parts[0].practiceChapters[0];
                    await OpenB2CUrl(chapter.refBusiness.url);
                    return;
                }

                // The chapters request with getStrategy=true: it fetches the unit's strategy file
                // and leaves it in PendingStrategyJson for the stage's RuleProxy.
                await appProxy.GetNewUnitItemByLeanEngine(unitCfg.subjectId, unitCfg.templateId, unitCfg.levelId, unitCfg.unitId, unitCfg.categoryId);
                sw.Stop();
                HotLog.LogTrack("[MessageCost]", "/einstein-logic/v3/chapters", sw.ElapsedMilliseconds.ToString());

                sw.Restart();
                // Class info is requested only for a positive classId.
                if (unitCfg.classId > 0)
                {
                    await appProxy.GetClassInfoV2(unitCfg.classId, true);
                }
                sw.Stop();
                HotLog.LogTrack("[MessageCost]", "live-api/v1/crm/teacherInfo", sw.ElapsedMilliseconds.ToString());

                sw.Restart();
                UnitLearningProgress learningProgress = await lessonProxy.GetUnitLearningProgress(appProxy.UserId, unitCfg.classId, unitCfg.subjectId, unitCfg.templateId, unitCfg.unitId, unitCfg.extendLesson);
                sw.Stop();
                HotLog.LogTrack("[MessageCost]", "einstein-logic/v1/listProgress", sw.ElapsedMilliseconds.ToString());
                // Without progress data the chapters keep their unlocked and finished values from
                // the detail response.
                if (learningProgress != null)
                {
                    bool previewUnit = false;

                    LaunchArgument argument = AppModule.LaunchArgument;
                    Scripts.Application.PrepareCourseArgument pcourseArg = argument as Scripts.Application.PrepareCourseArgument;
                    if (pcourseArg != null)
                    {
                        // Preview is detected only when the launch argument is a
                        // PrepareCourseArgument.
                        if (pcourseArg.data.IsPreviewUnit())    // 这里有旁听进来课程，需要全部解锁
                        {
                            previewUnit = true;
                        }
                    }

                    // Only the chapters of the first part are adjusted.
                    foreach (MortonUnitChapter chapter in detailInfo.parts[0].chapters)
                    {
                        ChapterEndTime endData = learningProgress.GetChapterEndTime(chapter.id);
                        // A chapter becomes unlocked and finished only if progress has an end-time
                        // entry for it and either that end time is positive or the chapter is
                        // already finished. An entry with end time 0 on an unfinished chapter
                        // changes nothing, and a chapter with no entry is never marked here.
                        if (endData != null && (endData.chapterEndTime > 0 || chapter.finished))
                        {
                            chapter.unlocked = true;
                            chapter.finished = true;
                        }
                        // Preview unlocks every chapter but does not mark it finished.
                        if (previewUnit)
                        {
                            chapter.unlocked = true;
                        }
                    }
                }
                sw.Restart();
                sw.Stop();
                HotLog.LogTrack("[MessageCost]", "/achievement/v2/timely/rules_check_batch", sw.ElapsedMilliseconds.ToString());

                if (detailInfo.customLabels.Contains("3D编程"))
                {
                    // Unity reports systemMemorySize in megabytes, so a phone reporting 1800 is
                    // refused, while a desktop passes whatever its memory.
                    if (SystemInfo.systemMemorySize < 1900 && UnityEngine.Application.isMobilePlatform)
                    {
                        // The wait dialog is closed first so the message box is not hidden behind
                        // it.
                        UIModule.CloseModalWait();
                        await UIModule.MsgBox("提示", "当前设备不支持！3D课程对设备性能要求较高（内存至少2G），请使用更高配置的电脑！");
                        return;
                    }
                }

                // Checked again after the awaits, because another entry may have started loading
                // while the requests were pending.
                if (cProxy.IsInMorton || appProxy.Status == AppStatus.LOADING)
                {
                    //在加载课程过程中有重复请求
                    HotLog.LogTrack(TAG, $"repeat enter, repeat set unit data");
                    return;
                }

                // The detail is attached to unitCfg and the learning unit is recorded on appProxy
                // before any notification is sent, because the chapter flow receives unitCfg.
                unitCfg.detailInfo = detailInfo;
                appProxy.SetLearningSubjectId(unitCfg.subjectId);
                appProxy.SetLearningUnitId(unitCfg.unitId);
                appProxy.SetLearningUnit(unitCfg);
                appProxy.SetLearningUnitDetailItem(detailInfo);

                appProxy.UploadDeviceInfo(unitCfg.unitId);

                bool silent = false;
                bool enterLiveRoom = false;
                // 现在直播课直接可点开进入，也走老师课打卡的CourseRequestTaskQueue流程
                if (unitData != null && unitData.unitInfo.isLive && unitData.unitLive != null && unitData.unitLive.liveInfo.status != eLiveStatus.Finish)
                {
                    MortonUnitChapter chapter = detailInfo.GetFirstChapter();
                    if (chapter != null)
                    {
                        lessonProxy.EnterChapterSetData(unitData, chapter);
                    }
                    // silent is passed to the CourseRequestTask created below.
                    silent = true;
                    enterLiveRoom = true;

                    unitData.unitUser.locked = false;
                    LiveProxy liveProxy = Facade.RetrieveProxy("LiveProxy") as LiveProxy;
                    liveProxy.EnterLive(unitData.unitLive.liveInfo);
                }

                if (!isJsCodeUpdated)
                {
                    sw.Restart();
                    // The wait dialog is shown again for the check and closed right after it.
                    UIModule.ShowModalWait();
                    Debug.Log($" call PythonSoftUtil.CheckJsCodeUpdate() start");
                    await PythonSoftUtil.CheckJsCodeUpdate();
                    UIModule.CloseModalWait();
                    Debug.Log($" call PythonSoftUtil.CheckJsCodeUpdate() end");
                    sw.Stop();
                    HotLog.LogTrack("[MessageCost]", "CheckJsCodeUpdate", sw.ElapsedMilliseconds.ToString());
                    isJsCodeUpdated = true;
                }

                // Units that do not enter a live room fetch the link tag and hand off to the
                // chapter flow, so the download queue below is used only for live units.
                if (!enterLiveRoom)
                {
                    await appProxy.FetchLinkTagAsync(unitCfg.classId, appProxy.UserId, unitCfg.sequence);
                    SendNotification("CMD_ENTER_MORTON_CHAPTERS", unitCfg);
                    return;
                }

                CourseRequestTask courseTask = new CourseRequestTask(unitCfg, silent);
                // If an equal task is already running, that task is reused and neither Prepare nor
                // Add runs.
                if (CourseRequestTaskQueue.Instance.IsRunning(courseTask, out CourseRequestTask task))
                {
                    courseTask = task;
                }
                else
                {
                    sw.Restart();
                    CourseRequestTask.PrepareResult prepareResult = await courseTask.Prepare();
                    sw.Stop();
                    HotLog.LogTrack("[MessageCost]", "courseTask.Prepare()", sw.ElapsedMilliseconds.ToString());
                    // Failed ends the flow, and NoDownload applies the texture processing and ends
                    // it without queuing.
                    if (prepareResult == CourseRequestTask.PrepareResult.Failed)
                    {
                        return;
                    }
                    else if (prepareResult == CourseRequestTask.PrepareResult.NoDownload)
                    {
                        AppProxy.CompressTextureSpecialProcess(detailInfo);

                        if (!enterLiveRoom)
                            SendNotification("CMD_ENTER_MORTON_CHAPTERS", unitCfg);
                        return;
                    }

                    // The instance returned by Add is kept and used in place of the one just
                    // built.
                    courseTask = CourseRequestTaskQueue.Instance.Add(courseTask);
                }

                UIModule.CloseModalWait();

                //眼保健操开了先显示眼保健操, 直播也不弹窗
                if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Show | enterLiveRoom)
                {
                    Debug.Log(TAG + $" eyeStatus:{EyeProtection.Instance.EyeProtectonStatus} enterLiveRoom:{enterLiveRoom}");
                    return;
                }

                // 埋点
                UniversalEventTrack.TrackCodingLearningClassCardDownloadBegin(unitCfg);
                float startTime = Time.time;

                lessonProxy.model.isEnteringMorton = false;
                // 弹窗传参
                int windowResult = 0;
                if (unitData != null && unitData.isFunnyCUnit())
                {
                    windowResult = await Facade.ShowWindowAsync("PopupCommonCodeLoading.Common", new object[] { unitCfg, courseTask }, true);
                }
                else
                {
                    windowResult = await Facade.ShowWindowAsync("PopupLoading.Common", new object[] { unitCfg, courseTask }, true);
                }

                UniversalEventTrack.TrackCodingLearningClassCardDownloadResult(unitCfg, windowResult == 1, Time.time - startTime);
                if (windowResult == 1)
                {
                    AppProxy.CompressTextureSpecialProcess(detailInfo);
                }
                return;
            }
            catch (System.Exception e)
            {
                // Any exception is logged. Only NetworkException is rethrown; every other
                // exception ends the flow silently.
                UnityEngine.Debug.LogError("EnterMortonUnitV2Command exception-" + e.ToString());
                if (e is VeryFS.Framework.App.NetworkException)
                {
                    throw e;
                }
                return;
            }
            finally
            {
                // Runs on every exit after the guard, including the B2C and device-memory returns,
                // so no path leaves the wait dialog open or the flag set.
                UIModule.CloseModalWait();
                lessonProxy.model.isEnteringMorton = false;
            }
        }

        /// <summary>
        /// The URL is unescaped, and b2cClassId and schoolId are read from its query. The B2C user,
        /// class and token are then fetched and appended, and the result is opened.
        /// </summary>
        private async FSTask OpenB2CUrl(string url)
        {
            url = Regex.Unescape(url);
            VeryFS.Framework.App.Log.Info("b2c orinal url=" + url);

            // 提取 b2cClassId 和 schoolId 作为 int
            string b2cClassIdPattern = @"[?&]b2cClassId=(\d+)";
            Match b2cClassIdMatch = Regex.Match(url, b2cClassIdPattern);
            // A missing parameter defaults to "0". For example, "…?b2cClassId=42&schoolId=7"
            // yields 42 and 7.
            string b2cClassIdValue = b2cClassIdMatch.Success ? b2cClassIdMatch.Groups[1].Value : "0";

            string schoolIdPattern = @"[?&]schoolId=(\d+)";
            Match schoolIdMatch = Regex.Match(url, schoolIdPattern);
            string schoolIdValue = schoolIdMatch.Success ? schoolIdMatch.Groups[1].Value : "0";

            int b2cClassId = 0;
            int schoolId = 0;
            // TryParse leaves 0 when the digits do not fit in an int, such as a ten-digit id above
            // int.MaxValue.
            int.TryParse(b2cClassIdValue, out b2cClassId);
            int.TryParse(schoolIdValue, out schoolId);

            // 调用接口获取 userId、classId（映射到 b2cClassId）、token
            string resultStr = await WebAPI.Instance.GetB2CInfo(appProxy.UserId, b2cClassId, schoolId);

            JsonData rootJson = JsonMapper.ToObject(resultStr);
            // Success requires an errcode key equal to 0. Otherwise errmsg is logged if present,
            // and a hint asks the user to contact the teacher.
            if (rootJson.ContainsKey("errcode") && (int)rootJson["errcode"] == 0)
            {
                JsonData dataJson = rootJson["data"];
                long userId = dataJson.ReadLong("b2cUserId", 0);
                long classId = dataJson.ReadInt("b2cClassId", 0);
                string token = dataJson.ReadString("b2cToken", "");

                // 拼接最终 URL
                url = $"{url}&userId={userId}&classId={classId}&token={System.Uri.EscapeDataString(token)}";
                // The logged copy replaces the token value with *** up to the next '&'.
                VeryFS.Framework.App.Log.Info("b2c final url=" + Regex.Replace(url, @"([?&]token=)[^&]*", "$1***"));
                UtilityHelper.OpenURL(url);
            }
            else
            {
                if (rootJson.ContainsKey("errmsg"))
                {
                    VeryFS.Framework.App.Log.Error(rootJson["errmsg"]);
                }
                this.Facade.ShowHint("内容获取失败，请联系老师");
            }
        }

    }
}
