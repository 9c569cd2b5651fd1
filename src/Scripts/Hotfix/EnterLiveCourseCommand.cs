/*
 * Takes a live class from a notification and prepares it for the live room: it starts Morton
 * course initialization and waits for it, checks the unit data, downloads the course, builds the
 * multi-window layout, then opens the room or replay view that fits the live type and screen
 * shape. Each stage sends text and a progress value to the multi-window loading popup through
 * immediate notifications. AppProxy holds the shared state, and the polling loops read its flags
 * while its own work runs. Every failed check or caught exception shows a message and ends in
 * ExceptionExit, which disposes the course and returns to the home view.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.LiveCourseMorton;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class EnterLiveCourseCommand : VeryCommand
    {
        /// <summary>
        /// ExecuteAsync is started without await, so Execute returns while loading is still
        /// running. Errors are handled inside ExecuteAsync's own catch blocks.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        /// <summary>
        /// Progress moves through fixed stages. It goes 0, 5, then up to 15 while initialization is
        /// polled. During the download it starts at 20 and is held at 80 on timeout, then it goes
        /// to 90 and 100.
        /// </summary>
        private async void ExecuteAsync(INotification notification)
        {
            var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            var courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            try
            {
                var liveInfo = notification.Body as LiveClassInfo;
                // Both the body type and its courseInfo are checked, but the later steps read the
                // course ids from liveMortonCourseInfo.
                if (liveInfo == null || liveInfo.courseInfo == null)
                {
                    await UIModule.MsgBox(I18NEx.Str("Error"), "直播课数据错误，请重新进入直播课！");
                    return;
                }

                //-----------为了保证课程正常加载, 暂时恢复原来的拟真效果------------
                EyeProtection.Instance.Dispose();

                var progress = 0.0;
                // The loading window is opened only when it is not already visible, and
                // ShowWindowAsync is not awaited.
                if (!PopupLoadingMultiMainMediator.IsVisible)
                    VeryFacade.Instance.ShowWindowAsync("PopupLoadingMulti.MultiWindowMain");
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_UI_LOADING_TEXT", "初始化直播间...");
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);
                await VeryFS.Utilities.Async.FSTask.Delay(100);

                // Closes the open windows. The loading window is the one name passed in the list,
                // and later steps keep sending it text and progress.
                UIModule.CloseAllWindows(false, new System.Collections.Generic.List<System.String> { "PopupLoadingMulti.MultiWindowMain" });

                // The tuple gives the ids in order: Item1 class, Item2 subject, Item3 template,
                // Item4 level, Item5 unit.
                var courseInfo = liveInfo.liveMortonCourseInfo;
                var learningData = new learningData
                {
                    liveId = liveInfo.liveId,
                    classId = courseInfo.Item1,
                    subjectId = courseInfo.Item2,
                    templateId = courseInfo.Item3,
                    levelId = courseInfo.Item4,
                    unitId = courseInfo.Item5
                };

                // The room and group ids are stored before LiveCourseInit runs, so they are
                // in place when initialization starts.
                appProxy.LiveRoomId = liveInfo.liveId;
                appProxy.LiveGroupId = liveInfo.group;

                progress = 5;
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_UI_LOADING_TEXT", "初始化莫顿课...");
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);
                // LiveCourseInit is not awaited. The loop below learns that it finished only
                // through appProxy.isMortonInitialed.
                appProxy.LiveCourseInit(learningData, true);

                await VeryFS.Utilities.Async.FSTask.Delay(500);

                // Polls once a second and raises progress by one each time. After the 500 ms wait
                // this allows at most ten checks (5 to 15), about ten seconds, before giving up.
                while (progress < 15)
                {
                    progress++;
                    Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);
                    await VeryFS.Utilities.Async.FSTask.Delay(1000);

                    if (appProxy.isMortonInitialed)
                    {
                        break;
                    }
                }

                // Checked again because the loop can also end with progress at 15 while the flag
                // is still false.
                if (!appProxy.isMortonInitialed)
                {
                    await UIModule.MsgBox(I18NEx.Str("Error"), "获取直播间课程信息失败, 请退出重试");
                    ExceptionExit();
                    return;
                }

                progress = 15;
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_UI_LOADING_TEXT", "获取课程信息...");
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);
                await VeryFS.Utilities.Async.FSTask.Delay(200);

                //异步的话 连续进入可打开两次相同界面
                var learningUnitInfo = appProxy.GetLiveCourseLearningUnitData();
                // Both the tuple's first item and its detailInfo must be present. If either is
                // missing, the entry ends on the error path.
                if (learningUnitInfo.Item1 == null || learningUnitInfo.Item1.detailInfo == null)
                {
                    await UIModule.MsgBox(I18NEx.Str("Error"), "获取课程信息失败，请退出重试");
                    ExceptionExit();
                    return;
                }

                progress = 20;
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_UI_LOADING_TEXT", "正在下载莫顿课...");
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);

                // The cancel flag is cleared before downloading so that a cancel left over from an
                // earlier attempt does not end the wait loop at once.
                appProxy.unitUrlData.downloadCanceled = false;
                await appProxy.DownloadMortonCourseSync(courseProxy);

                await VeryFS.Utilities.Async.FSTask.Delay(400);

                // Progress rises by one every 1.5 s from 20. Passing 80 takes 61 rounds, about 91
                // seconds, before the timeout prompt appears.
                while (!appProxy.isMortonDownloaded)
                {
                    progress++;
                    Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);

                    await VeryFS.Utilities.Async.FSTask.Delay(1500);

                    if (appProxy.unitUrlData.downloadCanceled)
                    {
                        await UIModule.MsgBox(I18NEx.Str("Error"), "课程下载已取消！");
                        ExceptionExit();
                        return;
                    }

                    // Progress is set back to 80 before asking. Each later round therefore raises
                    // it to 81 again, and the prompt repeats after a 5 s pause until the download
                    // finishes or the user declines. A Yes/No result of 0 counts as declining: it
                    // sets the cancel flag and abandons the entry.
                    if (progress > 80 && !appProxy.isMortonDownloaded)
                    {
                        //下载超过最大时间 提示是否继续
                        progress = 80;
                        var rest = await UIModule.MsgBox(I18NEx.Str("Error"), "下载课程超时, 是否继续等待?", MsgBoxType.YesNo);
                        if (rest == 0)
                        {
                            appProxy.unitUrlData.downloadCanceled = true;
                            ExceptionExit();
                            return;
                        }
                        await VeryFS.Utilities.Async.FSTask.Delay(5000);
                    }
                }

                progress = 90;
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_UI_LOADING_TEXT", "莫顿课下载完成...");
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);

                await VeryFS.Utilities.Async.FSTask.Delay(100);

                progress = 100;
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_UI_LOADING_TEXT", "等待进入直播间...");
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);

                await VeryFS.Utilities.Async.FSTask.Delay(200);

                // Hides the generic loading popup, then builds the multi-window layout over the
                // whole FairyGUI root area using the subject id from the tuple.
                Facade.SendNotificationImmediately("EVT_HIDE_POPUP_LOADING");
                await MortonMultiWindowUtils.InitMultiWinodw(GRoot.inst.size, GRoot.inst.xy, subjectId: learningData.subjectId);

                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_UI_LOADING_TEXT", "正在进入直播间...");

                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", 100d);

                // A finished live opens as a replay, with IsRecord set on the info first. A
                // width-to-height ratio above 14:9 (about 1.556) picks the PC view, so 1920x1080
                // (1.78) is PC and 2048x1536 (1.33) gets the Pad view.
                if (liveInfo.status == eLiveStatus.Finish)
                {
                    var width = Screen.width;
                    var height = Screen.height;
                    liveInfo.IsRecord = true;
                    if ((float)width / height > 14f / 9)
                        VeryFacade.Instance.SendNotificationImmediately("CMD_NAVIGATE_MAIN_VIEW", new object[] { liveInfo }, "LiveReplaySmallClassPC.Main");
                    else
                        VeryFacade.Instance.SendNotificationImmediately("CMD_NAVIGATE_MAIN_VIEW", new object[] { liveInfo }, "LiveReplaySmallClassPad.Main");
                }
                else
                {
                    // Small classes choose between the adaptive and the fixed room. Big classes
                    // use the same 14:9 test as replay. Any other live type is rejected with a
                    // message and ExceptionExit.
                    if (liveInfo.isSmallClassLive)
                    {
                        if (liveInfo.isAdaptSmallClassLive)
                        {
                            VeryFacade.Instance.SendNotificationImmediately("CMD_NAVIGATE_MAIN_VIEW", new object[] { liveInfo }, "LiveRoomAdaptSmallClass.Main");
                        }
                        else
                        {
                            VeryFacade.Instance.SendNotificationImmediately("CMD_NAVIGATE_MAIN_VIEW", new object[] { liveInfo }, "LiveRoomSmallClass.Main");
                        }
                    }
                    else if (liveInfo.isBigClassLive)
                    {
                        var width = Screen.width;
                        var height = Screen.height;
                        if ((float)width / height > 14f / 9)
                            VeryFacade.Instance.SendNotificationImmediately("CMD_NAVIGATE_MAIN_VIEW", new object[] { liveInfo }, "LiveRoomBigClassPC.Main");
                        else
                            VeryFacade.Instance.SendNotificationImmediately("CMD_NAVIGATE_MAIN_VIEW", new object[] { liveInfo }, "LiveRoomBigClassPad.Main");
                    }
                    else
                    {
                        await UIModule.MsgBoxMultiMian("错误", $"不支持当前直播类型: {liveInfo.liveType}");
                        ExceptionExit();
                        return;
                    }
                }

                // Chapter bookkeeping runs only for regular-class lives with chapter data, after
                // the navigation above has been sent.
                var chapterData = appProxy.CurLiveClassInfo.Chapter;

                LessonLevelUnitData lud = null;
                
                var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                if (chapterData != null && liveInfo.isRegularClassLive)
                {
                    courseProxy.LearningProxy.ChapterId = chapterData.id;
                    courseProxy.LearningProxy.ChapterData = chapterData;
                    courseProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();
                    
                    var courseInfo1 = appProxy.CurLiveClassInfo.courseInfo;
                    if (courseInfo1 != null)
                    {
                        // Each lookup uses null-conditional access, so a missing cache, detail or
                        // level leaves lud null. The begin event is still reported with the unit
                        // id and chapter id.
                        var lessonDetailModel = lessonProxy.model.lessonDataCache?.GetDetail(courseInfo1.subject, courseInfo1.courseCategoryId);
                        var levelData = lessonDetailModel?.GetLevelByCourseLevel(courseInfo1.templateId, courseInfo1.courseLevel);
                        lud = levelData?.GetUnit(learningData.unitId);
                    }
                    
                    lessonProxy.ReportChapterBeginEvent(lud, learningData.unitId, appProxy.CurLiveClassInfo.ChapterId);
                    courseProxy.LearningProxy.TrackMortonChapterEnterEvent();
                    courseProxy.LearningProxy.ChapterStartTime = TimeUtil.GetActiveTimeSecond();
                }

                // From here on, HTTP response logging follows the testing flag.
                AppDefines.isLogHttpResponse = AppDefines.IsTesting;
                await VeryFS.Utilities.Async.FSTask.Delay(200);
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_HIDE_POPUP_LOADING");
                
                // The attendance gold check needs the unit data found above. It is skipped when
                // lud stayed null or the unit is not a gold reward unit.
                if (lud != null && lessonProxy.IsGoldRewardUnit(lud))
                {
                    var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
                    goldProxy.CheckAndShowAttendClassGold(lud);
                }
            }
            catch (VeryFS.Framework.Runtime.ResourceLoaderException e)
            {
                // Resource loading failures show a fixed message instead of the exception text.
                // ApplicationException and the general catch show the exception message.
                HotLog.Error(e.Message);
                await UIModule.MsgBox(I18NEx.Str("ResError"), "资源加载异常，退出重试");
                ExceptionExit();
            }
            catch (ApplicationException e)
            {
                HotLog.Error(e.Message);
                await UIModule.MsgBox(I18NEx.Str("Error"), e.Message);
                ExceptionExit();
            }
            catch (VeryFS.Framework.App.HttpRequestException e)
            {
                HotLog.Error(e.ToString());
                // HTTP error code 100 leaves the room directly. Other HTTP errors show a message
                // first, then leave the room as well.
                if (e.errorCode != 100)
                {
                    await UIModule.MsgBox(I18NEx.Str("Error"), e.Message);
                }
                ExceptionExit();
            }
            catch (Exception e) //全局异常捕获
            {
                // Catches whatever the earlier blocks did not, since catch blocks are tried in
                // order from the most specific type.
                HotLog.Error(e.ToString());
                await UIModule.MsgBox(I18NEx.Str("Error"), $"启动异常: {e.Message}");
                ExceptionExit();
            }
        }

        /// <summary>
        /// Calls Init only when the status reports None and leaves any other status as it is.
        /// </summary>
        private void RevertEyeProtection()
        {
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.None)
            {
                EyeProtection.Instance.Init();
            }
        }

        /// <summary>
        /// Called without await, so the caller returns before disposal and navigation finish. It
        /// waits for the Morton course to be disposed, restores eye protection, then opens the
        /// universal homepage or the main view according to GlobalDefine.UseUniversal.
        /// </summary>
        private async void ExceptionExit()
        {
            var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            await appProxy.DisposeMortonLiveCourse();

            RevertEyeProtection();
            if (GlobalDefine.UseUniversal)
            {
                VeryFacade.Instance.NavigateView("HomepageView.Universal");
            }
            else
            {
                VeryFacade.Instance.NavigateView("Main.Main");
            }
        }
    }
}
