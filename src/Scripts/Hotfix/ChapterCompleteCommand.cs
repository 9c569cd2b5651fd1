/*
 * Handles chapter completion: for project-type chapters it can first upload the current sb3
 * project and post it as a draft, then posts learning progress, stores the returned progress and
 * either finishes the unit, shows a chapter-complete popup or starts the next chapter. Repeated
 * notifications for the same chapter within 2 seconds are ignored through the static passChapter
 * and passTime, which every instance shares. Failures are tracked through
 * TrackTechKeyPointChapterError with code 20001 or 20030 and logged, and some are also shown in a
 * message box.
 */
using UnityEngine;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;
using Scripts.Hotfix.Proxies;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
/// <summary>
/// 章节完成的处理命令
/// </summary>
public class ChapterCompleteCommand : VeryCommand
{
    static float passTime = 0f;
    static ChapterItem passChapter = null;
    public override void Execute(INotification notification)
    {
        ExecuteAsync(notification);
    }

    private async void ExecuteAsync(INotification notification)
    {
        // 获取必要的代理
        var mainProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
        var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

        try
        {
            // 获取当前章节
            var chapter = mainProxy.GetCurrentChapter();
            // The timestamp moves only when a completion is processed: same chapter at 10.0 s and
            // 11.5 s ignores the second, while one at 12.1 s is processed and resets the window.
            if (passChapter != null && (passChapter.id == chapter.id && (Time.realtimeSinceStartup - passTime) < 2))
            {
                return;
            }
            passChapter = chapter;
            passTime = Time.realtimeSinceStartup;
            var api = WebAPI.Instance;

            bool isSb3Project = chapter.itemType == "PROJECT";

            if (isSb3Project)
            {
                // 上传sb3文件
                bool needSaveSb3 = false;
                if (notification.Body != null)
                {
                    // A non-null body must be a bool; any other type throws here and ends in the
                    // catch with code 20001.
                    needSaveSb3 = (bool)notification.Body;
                }
                if(needSaveSb3)
                {
                    byte[] sb3Data = await ScratchIDEProxy.GetSb3Data();
                    // Missing project data stops the whole command, so no learning progress is
                    // posted either.
                    if(sb3Data == null || sb3Data.Length == 0)
                    {
                        mainProxy.TrackTechKeyPointChapterError(20001, "SaveDraft sb3Data invalid");
                        HotLog.Error("SaveDraft sb3Data invalid");
                        return;
                    }

                    string destFileName = string.Format("{0}-{1}.sb3", appProxy.UserId, TimeSource.UnixTimeMilliseconds());
                    // An empty URL means the upload failed and aborts before progress is posted.
                    string uploadUrl = await api.UploadToOss(appProxy.UserId, sb3Data, ".sb3", "sb2", MultiCdnUpload.SceneId.Project);
                    if (!string.IsNullOrEmpty(uploadUrl))
                    {
                        HotLog.Debug("SaveDraft sb3 success, url is " + uploadUrl);
                        JsonData data = mainProxy.FillSaveFileDataBody(uploadUrl,"DRAFT", appProxy.UserId);
                        await api.PostHomework(data);
                        // Success is read from the shared WebAPI instance's errorCode after the
                        // request, and a failed draft post also skips progress posting.
                        if (api.errorCode != 0)
                        {
                            mainProxy.TrackTechKeyPointChapterError(20030, "PostHomework errorCode " + api.errorCode.ToString());
                            HotLog.Error("SaveDraft Failed with errCode " + api.errorCode.ToString());
                            return;
                        }
                    }
                    else
                    {
                        mainProxy.TrackTechKeyPointChapterError(20001, "SaveDraft upload sb3 failed");
                        HotLog.Error("SaveDraft sb3 failed, uploadurl is null");
                        return;
                    }
                }
            }

            JsonData postData = mainProxy.GetPostLearningProgressData(appProxy.UserId);
            await api.PostLearningProgress(postData);
            if (api.errorCode != 0)
            {
                HotLog.Error(api.errorMsg);
                mainProxy.TrackTechKeyPointChapterError(20030, "PostLearningProgress errorCode " + api.errorCode.ToString());
                await UIModule.MsgBox(I18NEx.Str("Error"), I18NEx.Str("PostLearningProgressError"));
                return;
            }
            // The response body is read from the same shared instance, so it reflects the
            // PostLearningProgress call just made.
            JsonData dataBody = api.requestedData["data"];
            if (dataBody != null)
            {
                LearningProgressItem progressData = new LearningProgressItem();
                progressData.TryParse(dataBody);
                mainProxy.LearningProgressData.Add(progressData);
                // completeChapter is copied only when the response has it; otherwise the selected
                // unit keeps its old value.
                if(dataBody.ContainsKey("completeChapter"))
                    mainProxy.SelectedUnit.completeChapter = (int)dataBody["completeChapter"];

                // 埋点：完成章节
                mainProxy.LearningEventFinishChapter();

                // Students in a live course still get progress posted, but the unit-finish flow
                // after the last chapter is skipped.
                bool liveCourseSkipUnitFinish = appProxy.isInLiveCourse && appProxy.isStudent;

                // Both branches finish the unit on the last chapter; otherwise project chapters
                // show a popup while other chapters start the next one directly via
                // CMD_START_CHAPTER.
                if (isSb3Project)
                {
                    if (mainProxy.IsLastChapter(mainProxy.CurrentLearningChapterId))
                    {
                        if (!liveCourseSkipUnitFinish)
                        {
                            await CompleteCourse(mainProxy);
                        }
                    }
                    else
                    {
                        await Facade.ShowWindowAsync("PopupChapterComplete.Scratch");
                    }
                }
                else
                {
                    if (mainProxy.IsLastChapter(mainProxy.CurrentLearningChapterId))
                    {
                        if (!liveCourseSkipUnitFinish)
                        {
                            await CompleteCourse(mainProxy);
                        }
                    }
                    else
                    {
                        ChapterItem learningChapter = mainProxy.GetNextChapter(mainProxy.CurrentLearningChapterId);
                        SendNotification("CMD_START_CHAPTER", learningChapter);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            mainProxy.TrackTechKeyPointChapterError(20001, "ChapterComplete " + e.Message);
            HotLog.Error(e.Message);
            await UIModule.MsgBox(I18NEx.Str("Error"), e.Message);
        }
    }

    /// <summary>
    /// Shows the unit-finish popup, passing the homework URL when there is homework; a return value
    /// of 1 leaves the course by tracking, closing IM, exiting, loading the main scene, navigating
    /// back and clearing cached resources, and any other value shows the jump-scene popup.
    /// </summary>
    private async FSTask CompleteCourse(Scratch2DProxy mainProxy)
    {
        var isHomeVisible = await Facade.ShowWindowAsync("PopupUnitFinish.Morton", args: mainProxy.HasHomework ? new object[] {mainProxy.Homework.mpurl} : null);
        if (isHomeVisible == 1)
        {
            mainProxy.TrackLeaveChapter();
            mainProxy.TrackExitClassRoom();
            SendNotification(NotifyConst.CLOSE_IM_VIEW);

            VeryFacade.Instance.SendNotification("EXIT_SCRATCH_COURSE");
            await AppModule.ChangeSceneAsync("main");
            VeryFacade.Instance.NavigateBack();

            // 清理初始化资源
            mainProxy.ClearResCache();
        }
        else
        {
            await Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
        }
    }
}
}
