/*
 * Starts a chapter of the old Scratch course from a notification whose body is the chapter item,
 * and branches on the chapter's item type. Exam chapters fetch the user's exam history and switch
 * the Classroom scene to the exam view. Project chapters fetch the last committed homework,
 * configure the Scratch IDE proxy with course and user data plus callbacks, and load the loading
 * scene. Any other type is treated as video, and its split sections are marked finished from exam
 * history. A static flag stops a second start while one is in progress. Failures are tracked with
 * an error code, shown in a message box and followed by IDE_QUIT.
 */
using Scripts.Application;
using Scripts.Brush;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

public class StartChapterCommand : VeryCommand
{
    /// <summary>
    /// Static, so every instance of this command shares it. It is set once the guard passes, and
    /// cleared on the unsupported-course return, at the end of a normal run and in the catch block.
    /// </summary>
    private static bool running = false;
    public override void Execute(PureMVC.Interfaces.INotification notification)
    {
        // ExecuteAsync is async void, so Execute returns at its first await and cannot observe its
        // completion. Errors are handled only by ExecuteAsync's own try/catch.
        ExecuteAsync(notification);
    }

    async private void ExecuteAsync(PureMVC.Interfaces.INotification notification)
    {
        var mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
        var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");

        // Default code reported to TrackTechKeyChapterLoad when an exception is caught. It is
        // replaced only when fetching the last homework fails.
        int errorCode = 10001;
        try
        {
            if (running)
            {
                Scripts.Hotfix.HotLog.Info($"Another start chapter command is running");
                // This return leaves the flag set, because the run that set it still owns it and
                // clears it itself.
                return;
            }
            running = true;

            if (!appProxy.IsOldScratchCourse())
            {
                await UIModule.MsgBox(I18NEx.Str("Tips"), I18NEx.Str("OnlySupportScratchClass"), MsgBoxType.OK);
                running = false;
                return;                
            }

            // Start_SW is balanced by Stop_SW in the video branch, in the IDE callback that hides
            // the loading popup, and in the catch block. The exam branch does not call Stop_SW
            // here.
            CourseProxy.Start_SW(false);

            // A null body skips every branch and only clears the running flag. A body of another
            // type makes the cast throw, which lands in the catch block.
            var chapter = (ChapterItem)notification.Body;
            if (chapter != null)
            {
                VeryFacade.Instance.SendNotificationImmediately("EVT_HIDE_SCRATCH_MORTON_POPUP");
                
                int lastId = mainProxy.CurrentLearningChapterId;
                mainProxy.CurrentLearningChapterId = chapter.id;
                mainProxy.TrackEnterChapter();
                mainProxy.TrackTechKeyChapterEnter();

                if (chapter.itemType == "EXAM")
                {
                    var examInfo = chapter.info as ChapterItemExamInfo;
                    var api = WebAPI.Instance;
                    var userInfo = appProxy.UserInfo;
                    var examHistory = new ExamHistoryInfo();

                    // If the request fails, examHistory stays the freshly constructed instance and
                    // the exam view still opens with it.
                    await api.GetExamHistory(userInfo.id, examInfo.exam.externalId);

                    if (api.errorCode == 0)
                    {
                        var bodyData = (LitJson.JsonData)api.requestedData["data"];
                        if (bodyData.Count > 0)
                        {
                            // Only the last entry of the returned array is parsed; for a
                            // three-entry array that is index 2.
                            examHistory.TryParse(bodyData[bodyData.Count - 1]);
                        }
                    }
                    
                    SceneManager.LoadScene("Classroom");
                    // Unity's LoadScene completes on a later frame rather than inside the call, so
                    // the delay lets Classroom load before the view switch is requested. The
                    // notification type "exam" selects the view.
                    await FSTask.Delay(100);
                    Facade.SendNotification("SWITCH_COURSE_VIEW", new object[] { chapter.info, examHistory }, "exam");
                }
                else if (chapter.itemType == "PROJECT")
                {
                    // The loading popup shown here is hidden by the IDE callback that also calls
                    // Stop_SW.
                    Facade.ShowWindowAsync("PopupLoading.Common", null, true);
                    // A fresh instance is assigned first, so review types that skip the request
                    // below carry no homework data from an earlier chapter.
                    mainProxy.LastCommitHomeworkData = new LastCommitHomeworkData();
                    var projectInfo = (ChapterItemProjectInfo)chapter.info;

                    var api = WebAPI.Instance;
                    var userInfo = appProxy.UserInfo;
                    // Only NONE and SAVED load the last committed homework; StartUnitCommand sets
                    // SAVED when editing homework.
                    if (mainProxy.ReviewType == EReviewType.NONE || mainProxy.ReviewType == EReviewType.SAVED)
                    {
                        await api.RequestLastCommitHomework(userInfo.id, appProxy.GetLearningSubjectId(), mainProxy.SelectedUnit.unitId, projectInfo.id, 0);
                        if (api.errorCode != 0)
                        {
                            // A failed request records 20012 and throws, so the catch block
                            // reports that code and sends IDE_QUIT.
                            errorCode = 20012;
                            throw new Exception(I18NEx.Str("GetLastHomeworkError"));
                        }
                        var dataBody = (LitJson.JsonData)api.requestedData["data"];
                        if (dataBody != null)
                        {
                            mainProxy.LastCommitHomeworkData.TryParse(dataBody);
                        }
                    }

                    string lastCommitHomeworkData = null;
                    if (mainProxy.LastCommitHomeworkData != null)
                        lastCommitHomeworkData = mainProxy.LastCommitHomeworkData.url;

                    // Only the scheme "https:" is prepended to projectUrl. The keyboard flag is
                    // true for any keyboardType other than "NONE". The last committed homework
                    // url, possibly null, is the final argument.
                    ScratchIDEProxy.InitializeIDEData(appProxy.GetLearningSubjectId(), mainProxy.SelectedUnit.levelId, mainProxy.SelectedUnit.unitId, chapter.id, projectInfo.id, mainProxy.SelectedUnit.classId,
                        "https:"+projectInfo.projectUrl, projectInfo.keyboardType != "NONE", projectInfo.name, projectInfo.description, "breakthrough", projectInfo.correctType,
                        userInfo.id, userInfo.age, userInfo.childAvatar, userInfo.gender == UserGender.Girl, userInfo.childNickname, lastCommitHomeworkData);
                    // MANUAL-corrected projects open the IDE in Edit mode; every other correctType
                    // uses Normal.
                    ScratchIDEProxy.SetIDEMode(projectInfo.correctType == "MANUAL" ? ScratchIDEProxy.IDEMode.Edit : ScratchIDEProxy.IDEMode.Normal,false);
                    ScratchIDEProxy.SetHost(WebAPI.Instance.strHost, WebAPI.Instance.AssetHost);
                    // Wires IDE events back into the app. Entering sends CMD_IDE_ENTERED, and
                    // completion sends CMD_CHAPTER_COMPLETE with the save flag. An sb3 url starts
                    // the snapshot upload, and tracking and learning events go to the main proxy.
                    // Two callbacks start and stop the SW state, one also hiding the loading
                    // popup, and a text/progress pair updates the loading UI. Null entries leave
                    // those slots without a handler.
                    ScratchIDEProxy.RegisterListener(() => { SendNotification("CMD_IDE_ENTERED"); }, (bool needSaveSb3) => {
                        SendNotification("CMD_CHAPTER_COMPLETE", needSaveSb3);
                    }, (string sb3url) =>
                    {
                        SaveSnapshotAsync(sb3url);
                    }, null, (string actionType, string customParam) =>
                    {
                        mainProxy.TrackLearningContent(actionType, customParam);
                    }, null, (int eventCode, string eventData) =>
                    {
                        mainProxy.SendLearningEvent(eventCode, eventData);
                    }, null, () => {
                        CourseProxy.Start_SW(false);
                    }, () => {
                        VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
                        CourseProxy.Stop_SW(false);
                    }, (tip, progress) => {
                        VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", tip);
                        VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", progress);
                    }, null);

                    // LoadingScene is loaded between two delays. Afterwards the method clears the
                    // running flag, while the registered callbacks keep handling IDE events later.
                    await FSTask.Delay(100);
                    SceneManager.LoadScene("LoadingScene");
                    await FSTask.Delay(500);
                }
                else
                {
                    // The as-cast yields null for any other info type, which skips the split scan.
                    var videoInfo = chapter.info as ChapterItemVideoInfo;
                    if (videoInfo != null && videoInfo.splitInfos != null)
                    {
                        foreach (var splitInfo in videoInfo.splitInfos)
                        {
                            // A split counts as finished when the exam chapter of its first
                            // project has any history entries. Splits are checked one at a time,
                            // each request awaited in turn, before the scene loads.
                            if (splitInfo.splitProjectInfos != null && splitInfo.splitProjectInfos.Count > 0)
                            {
                                var chapterId = splitInfo.splitProjectInfos[0].chapterId;
                                var examChapter = mainProxy.GetChapterById(chapterId);
                                var examInfo = examChapter.info as ChapterItemExamInfo;
                                var api = WebAPI.Instance;
                                var userInfo = appProxy.UserInfo;
                                var examHistory = new ExamHistoryInfo();

                                await api.GetExamHistory(userInfo.id, examInfo.exam.externalId);

                                if (api.errorCode == 0)
                                {
                                    var bodyData = (LitJson.JsonData)api.requestedData["data"];
                                    if (bodyData.Count > 0)
                                    {
                                        splitInfo.finished = true;
                                    }
                                }
                            }
                        }
                    }

                    SceneManager.LoadScene("Classroom");
                    await FSTask.Delay(100);
                    HotLog.Info($"SendNotification SWITCH_COURSE_VIEW");
                    Facade.SendNotification("SWITCH_COURSE_VIEW", new object[] { chapter.info }, "video");
                    CourseProxy.Stop_SW(false);
                }
            }

            running = false;
        }
        catch (Exception e)
        {
            // Every failure reports errorCode and logs the message, then awaits the message box.
            // Only after that does it clear the flag, stop the SW state and send IDE_QUIT.
            mainProxy.TrackTechKeyChapterLoad(errorCode, e.Message, "");
            HotLog.Error(e.Message);
            await UIModule.MsgBox(I18NEx.Str("Error"), e.Message, MsgBoxType.OK);
            running = false;
            CourseProxy.Stop_SW(false);
            SendNotification("IDE_QUIT");
        }
    }
    
    /// <summary>
    /// Wraps SaveDraftAsync around a callback. The callback gets 0 on success and -1 when the IDE
    /// returns no sb3 data or the upload yields no url. It gets the API error code when posting the
    /// homework fails.
    /// </summary>
    private void SaveDraft(Action<int> callback)
    {
        SaveDraftAsync(callback);
    }

    async private void SaveDraftAsync(Action<int> callback)
    {
        var mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
        var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");

        var api = WebAPI.Instance;
        var sb3Data = await ScratchIDEProxy.GetSb3Data();
        // Missing or empty sb3 data stops here with -1 before any upload, tracked as 20001.
        if (sb3Data == null || sb3Data.Length == 0)
        {
            mainProxy.TrackTechKeyPointChapterError(20001, "SaveDraft sb3Data invalid", "");
            HotLog.Error($"SaveDraft sb3Data invalid");
            callback?.Invoke(-1);
            return;
        }
        var destFileName = $"{appProxy.UserId}-{TimeSource.UnixTimeMilliseconds()}.sb3";
        // Uploads under the Project scene with the ".sb3" extension; a null or empty url counts as
        // failure.
        var uploadUrl = await api.UploadToOss(appProxy.UserId, sb3Data, ".sb3", "sb2", MultiCdnUpload.SceneId.Project);
        if (!string.IsNullOrEmpty(uploadUrl))
        {
            HotLog.Debug($"SaveDraft sb3 success, url is {uploadUrl}");
            // The uploaded url is posted as a DRAFT homework record for the current user; a post
            // failure is tracked as 20030.
            var bodyData = mainProxy.FillSaveFileDataBody(uploadUrl, "DRAFT", appProxy.UserId);            
            await api.PostHomework(bodyData);
            if (api.errorCode != 0)
            {
                HotLog.Error($"SaveDraft Failed with errCode {api.errorCode}");
                mainProxy.TrackTechKeyPointChapterError(20030, "PostHomework errorCode " + api.errorCode.ToString(), "");
                callback?.Invoke(api.errorCode);
                return;
            }
        }
        else
        {
            mainProxy.TrackTechKeyPointChapterError(20001, "SaveDraft upload sb3Data failed", "");
            HotLog.Error("SaveDraft sb3 failed, uploadurl is null");
            callback?.Invoke(-1);
            return;
        }

        callback?.Invoke(0);
    }

    /// <summary>
    /// Started by the IDE's sb3-url callback and not awaited there. Failures only log and track
    /// 20001, and nothing is reported back to the IDE.
    /// </summary>
    async private void SaveSnapshotAsync(string sb3url)
    {
        var mainProxy = (Scratch2DProxy)VeryFacade.Instance.RetrieveProxy("Scratch2DProxy");
        var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");

        var snapData = await ScratchIDEProxy.GetSnapshotZipData();
        if (snapData == null || snapData.Length == 0)
        {
            mainProxy.TrackTechKeyPointChapterError(20001, "SaveSnapshot snapData invalid", "");
            HotLog.Error($"SaveSnapshot snapData invalid");
            return;
        }
        var webApi = WebAPI.Instance;
        var destFileName = $"{appProxy.UserId}-{TimeSource.UnixTimeMilliseconds()}.zip";
        // Learning-content parameters are captured before the upload is awaited, then sent with
        // the tracking call afterwards.
        var eventParams = mainProxy.GenLearningContentParam();
        var uploadUrl = await webApi.UploadToOss(appProxy.UserId, snapData, ".zip", "sb2", MultiCdnUpload.SceneId.OnlineClass);
        if (!string.IsNullOrEmpty(uploadUrl))
        {
            HotLog.Debug($"SaveSnapshot zip success, url is {uploadUrl}");
            // On success the zip url is handed back to the IDE. A learning snapshot event and a
            // tracking record holding both the sb3 and zip urls follow.
            ScratchIDEProxy.SetSnapshotUrl(uploadUrl);                       
            mainProxy.LearningEventSnapshot();
            mainProxy.TrackSnapshot(eventParams, sb3url, uploadUrl);
        }
        else
        {
            mainProxy.TrackTechKeyPointChapterError(20001, "upload SaveSnapshot failed", "");
            HotLog.Error("SaveSnapshot zip failed, uploadurl is null");
        }
    }
}
