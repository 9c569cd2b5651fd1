/*
 * Links a system button and its popup button group through one controller. Rolling over either one
 * selects page 1. Rolling out of the popup selects page 0 at once; rolling out of the button
 * selects it after a 0.1 s delay, which a rollover on either one cancels. The popup's buttons
 * minimize the window or leave the course for the main scene.
 */
using FairyGUI;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

public class SystemButtonsWidget
{
    public SystemButtonsWidget()
    {
        
    }

    public void InitSystemButton(Controller controller, GComponent btnSystem, GComponent popupBtns)
    {
        // Shared by all four roll handlers through closure, so the delayed reset started by
        // btnSystem can be cancelled when the pointer reaches popupBtns.
        GTweener delayCall = null;

        btnSystem.onRollOver.Set((() =>
        {
            delayCall?.Kill();
            controller.selectedIndex = 1;
            delayCall?.Kill();
        }));
        
        btnSystem.onRollOut.Set((() =>
        {
            delayCall?.Kill();
            delayCall = GTween.DelayedCall(0.1f);
            delayCall.OnComplete(() => controller.selectedIndex = 0);
        }));
        
        popupBtns.onRollOver.Set((() =>
        {
            delayCall?.Kill();
            controller.selectedIndex = 1;
        }));
        
        popupBtns.onRollOut.Set((() =>
        {
            delayCall?.Kill();
            controller.selectedIndex = 0;
        }));

        HotLog.Debug($"aaa {popupBtns.GetChild("btnMinimize")?.ToString() == null}");

        popupBtns.GetChild("btnMinimize").onClick.Set(() =>
        {
            Platform.PlatformUtils.MinimizeWindow();
        });
        popupBtns.GetChild("btnExitClass").onClick.Set(async () =>
        {
            var mainProxy = (Scratch2DProxy)VeryFacade.Instance.RetrieveProxy(nameof(Scratch2DProxy));
            mainProxy.TrackLeaveChapter();
            VeryFacade.Instance.SendNotification(NotificationNames.EXIT_SCRATCH_COURSE);
            await AppModule.ChangeSceneAsync("main");
            VeryFacade.Instance.NavigateBack();
            mainProxy.ClearResCache();
        });
    }
}
