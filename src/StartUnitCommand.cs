/*
 * Prepares a unit of the old Scratch course behind the loading view, then starts a chapter. Only
 * learning subject 1 is accepted. It joins the unit's broadcast room and loads progress and
 * chapter data into the main proxy. It then loads a sound, the homework and each cached resource
 * while pushing progress from 10 to 100. Finally it sends CMD_START_CHAPTER with the homework's
 * chapter when the notification type is EditHomework, otherwise with the proxy's next chapter.
 * Request failures navigate back from the loading view, and any exception is shown in a message
 * box.
 */
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

public class StartUnitCommand : VeryCommand
{
    public override void Execute(PureMVC.Interfaces.INotification notification)
    {
        ExecuteAsync(notification);
    }

    async private void ExecuteAsync(PureMVC.Interfaces.INotification notification)
    {
        try
        {
            var mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
            var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            if (appProxy.GetLearningSubjectId() != 1)
            {
                await UIModule.MsgBox(I18NEx.Str("Tips"), I18NEx.Str("OnlySupportScratchClass"), MsgBoxType.OK);
                return;
            }

            bool isEditHomework = notification.Type != null && notification.Type == "EditHomework";
            bool unitFinished = mainProxy.SelectedUnit.completeChapter > 0 && mainProxy.SelectedUnit.completeChapter >= mainProxy.SelectedUnit.totalChapter;

            // Learning and review types are reset on each run; the edit path later switches
            // ReviewType to SAVED.
            mainProxy.LearningType = ELearningType.NORMAL;
            mainProxy.ReviewType = EReviewType.NONE;

            var unitData = (UnitItemMoton)notification.Body;
            appProxy.SetLearningUnitId(unitData.unitId);
            Facade.NavigateView("Loading.Common");
            await FSTask.Delay(50);
            Facade.SendNotificationImmediately("UI_LOADING_TEXT", "读取配置...");

            var api = WebAPI.Instance;
            var userInfo = appProxy.UserInfo;
            
            await IMHelper.Instance.JoinBroadcastRoom(unitData.classId, unitData.unitId);

            // A canceled request state after joining the room abandons the load and returns from
            // the loading view.
            if (api.IsRequestCanceled)
            {
                Facade.NavigateBack();
                return;
            }

            await api.RequestUnitLearningProgress(userInfo.id, unitData.levelId, unitData.unitId, mainProxy.CourseCategoryId);
            if (api.errorCode != 0)
            {
                // A failed progress request only logs and navigates back, with no message box.
                HotLog.Error(api.errorMsg);
                Facade.NavigateBack();
                return;
            }
            Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 10);
            var dataBody = (LitJson.JsonData)api.requestedData["data"];
            if (dataBody != null)
            {
                mainProxy.LearningProgressData.TryParse(dataBody);
            }

            await api.RequestChaptersDataAsync(userInfo.id, unitData.unitId, appProxy.GetLearningSubjectId(), mainProxy.CourseCategoryId);
            if (api.errorCode != 0)
            {
                HotLog.Error(api.errorMsg);
                // Like the progress failure, this path leaves the loading view after the
                // message box.
                await UIModule.MsgBox(I18NEx.Str("Error"), I18NEx.Str("GetChapterDataError"), MsgBoxType.OK);
                Facade.NavigateBack();
                return;
            }
            Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 20);
            dataBody = (LitJson.JsonData)api.requestedData["data"];
            if (dataBody != null)
            {
                var chapters = dataBody["chapters"];
                if (chapters != null)
                {
                    mainProxy.ChaptersData.TryParse(chapters);
                    // The current chapter id is set to -1 whenever chapter data parses, and stays
                    // so until StartChapterCommand assigns one.
                    mainProxy.CurrentLearningChapterId = -1;
                }
            }
            await AudioModule.LoadSound("audio/manfen.mp3");
            await mainProxy.GetHomework(appProxy.UserId);
            mainProxy.InitResCache();
            int resCount = mainProxy.ResCache.Count;
            // Resources share the range 20 to 100. With 4 resources step is 20, and progress reads
            // 40, 60, 80 and 100. With none, float division gives infinity, but the loop is
            // skipped and progress jumps to 100.
            float step = 80f / resCount;
            if (resCount > 0)
            {
                int loadedCount = 0;
                foreach(var res in mainProxy.ResCache)
                {
                    await res.Value.LoadRes();
                    loadedCount++;
                    Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", (int)(20f+step*loadedCount));
                }
            }
            Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
            
            mainProxy.TrackEnterUnit();
            mainProxy.TrackClassLoadingSuccess(unitData.unitId);

            if (isEditHomework)
            {
                // SAVED makes StartChapterCommand load the last committed homework when the
                // chapter is a project.
                mainProxy.ReviewType = EReviewType.SAVED;
                var learningChapter = mainProxy.GetChapterById(mainProxy.Homework.chapterId);
                // If no chapter is found, nothing is navigated or sent, and the loading view
                // remains.
                if (learningChapter != null)
                {
                    Facade.NavigateView("OldScratchCourse.Scratch");
                    Facade.SendNotification("CMD_START_CHAPTER", learningChapter);
                }
            }
            else
            {
                var learningChapter = mainProxy.GetNextChapter();
                if (learningChapter != null)
                {
                    Facade.NavigateView("OldScratchCourse.Scratch");
                    Facade.SendNotification("CMD_START_CHAPTER", learningChapter);
                }
            }
        }
        catch (Exception e)
        {
            HotLog.Error(e.Message);
            await UIModule.MsgBox(I18NEx.Str("Error"), e.Message, MsgBoxType.OK);
        }
    }
}
