/*
 * Opens a homework in the Scratch player. The main proxy's InHomework flag keeps a second start
 * out. The IDE proxy is initialized with unit, user and homework-url data, and only tracking
 * events are forwarded to the course proxy. It then loads the S3Player scene and navigates to the
 * homework view.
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

public class StartHomeworkCommand : VeryCommand
{
    public override void Execute(PureMVC.Interfaces.INotification notification)
    {
        ExecuteAsync(notification);
    }

    async private void ExecuteAsync(PureMVC.Interfaces.INotification notification)
    {
        var mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
        var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
        var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

        // InHomework is reset below only when an exception occurs; after a successful start it
        // stays true.
        if (mainProxy.InHomework) return;

        mainProxy.InHomework = true;

        try
        {
            var userInfo = appProxy.UserInfo;

            // Chapter and project ids are passed as -1, and the homework url goes through
            // AddHttpPrefix.
            ScratchIDEProxy.InitializeIDEData(appProxy.GetLearningSubjectId(), mainProxy.SelectedUnit.levelId, mainProxy.SelectedUnit.unitId, -1, -1, mainProxy.SelectedUnit.classId,
                WebAPI.AddHttpPrefix(mainProxy.Homework.url), false, "", "", "breakthrough", "AUTO",
                userInfo.id, userInfo.age, userInfo.childAvatar, userInfo.gender == UserGender.Girl, userInfo.childNickname, "");
            ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.Normal, false);
            ScratchIDEProxy.SetHost(WebAPI.Instance.strHost, WebAPI.Instance.AssetHost);

            // Only the tracking slot does work. courseProxy comes from an as-cast and may be null,
            // in which case events are dropped.
            ScratchIDEProxy.RegisterListener(() => { }, (bool needSaveSb3) => {}, (string sb3url) => { }, (Action<int> act) => {}, (string actionType, string customParam) => {
                courseProxy?.TrackReportEvent(actionType, customParam);
            }, null, null, null, null, null, null, null);

            await FSTask.Delay(100);
            SceneManager.LoadScene("S3Player");
            CourseProxy.Stop_SW(false);

            await FSTask.Delay(500);

            Facade.NavigateView("Homework.Scratch");
        }
        catch (Exception e)
        {
            HotLog.Error(e.Message);
            await UIModule.MsgBox(I18NEx.Str("Error"), e.Message, MsgBoxType.OK);
            mainProxy.InHomework = false;
        }
    }
}
