/*
 * Handles the end of a challenge level: a "retry" type does nothing, any other type returns to the
 * main scene, shuts down the course proxy and navigates back, and "next" also enters the following
 * unit of the current learning level. Errors are caught inside the async void method, logged and
 * shown in a message box.
 */
using UnityEngine;
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
/// <summary>
/// 挑战关完成的处理命令
/// </summary>
public class ChallengeCompleteCommand : VeryCommand
{
    static float passTime = 0f;
    static ChapterItem passChapter = null;

    public override void Execute(INotification notification)
    {
        ExecuteAsync(notification);
    }

    private async void ExecuteAsync(INotification notification)
    {
        try
        {
            // 获取必要的代理
            var mainProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            bool isRetry = notification.Type == "retry";
            bool next = notification.Type == "next";
            
            // Retry returns before any scene change, so the player stays on the current level.
            if(isRetry)
            {
                return;
            }
            await AppModule.ChangeSceneAsync("main");

            /// 关闭聊天框
            var corseProxy = Facade.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
            await corseProxy.Shutdown(true);
            
            VeryFacade.Instance.NavigateBack();
            CGSData cgsData = mainProxy.GetCGSData();
            if(next)
            {
                UnitItemMoton nextUnit = null;
                CourseLevel courseLevel =cgsData.GetLearningLevel();
                
                if (courseLevel != null)
                {
                    // Finds the current learning unit by id and takes the one after it, e.g. units
                    // A, B, C with B current gives C; if the current unit is last or absent,
                    // nextUnit stays null and nothing is entered.
                    for (int i = 0; i < courseLevel.units.Count; i++)
                    {
                        if (courseLevel.units[i].unitId == cgsData.GetLearningUnit().unitId)
                        {
                            if (i < courseLevel.units.Count - 1)
                            {
                                nextUnit = courseLevel.units[i + 1];
                            }
                        }
                    }
                }
                if(nextUnit!=null)
                {
                    // The next unit is made current in the CGS data before the enter notification
                    // is sent, after a short FSTask delay.
                    await FSTask.Delay(100);
                    cgsData.SetCurrentUnit(nextUnit);
                    Facade.SendNotification("CMD_ENTER_MORTON_UNIT", nextUnit);
                }

            }
        }
        catch (System.Exception e)
        {
            HotLog.Error(e.Message);
            await UIModule.MsgBox(I18NEx.Str("Error"), e.Message);
        }
    }
}
}
