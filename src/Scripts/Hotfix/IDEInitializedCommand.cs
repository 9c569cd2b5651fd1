/*
 * Opens the Morton Scratch2D popup for an IDE-initialized notification, choosing how to open it
 * from the Mode of the PopupScratch2DMortonParam in the body. The two CGS modes navigate straight
 * to the popup view. XJ first navigates to the stage view and then shows the popup window. Every
 * other mode only shows the window. ExecuteAsync contains no await, so it completes synchronously
 * inside Execute.
 */
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using PopupScratch2DMortonParam = Scripts.Hotfix.PopupScratch2DMorton.PopupScratch2DMortonParam;
using PureMVC.Interfaces;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class IDEInitializedCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        } 
        
        async void ExecuteAsync(INotification notification)
        {
            // The body must be a PopupScratch2DMortonParam; any other body leaves info null, and
            // reading Mode then throws.
            var info = (notification.Body as PopupScratch2DMortonParam);
            switch (info.Mode)
            {
                // Both CGS modes fall through to the same branch, which navigates to the popup
                // view instead of showing it as a window.
                case ScratchIDEProxy.IDEMode.CGSIDE: //天梯赛
                case ScratchIDEProxy.IDEMode.CGSCODEIDE: //天梯赛代码
                    //天梯赛打开popup界面
                    VeryFacade.Instance.NavigateView("PopupScratch2DMorton.Morton", new object[] { info });
                    break;
                // In XJ mode, navigation to the stage happens before the popup is shown, so the XJ
                // IDE is set up before the normal IDE is closed.
                case ScratchIDEProxy.IDEMode.XJ:
                    //Init XJ IDE before normal IDE closed.
                    Facade.NavigateView("Stage.Morton", null);
                    VeryFacade.Instance.ShowWindowAsync("PopupScratch2DMorton.Morton", new object[] { info }, false);
                    break;
                default:
                    VeryFacade.Instance.ShowWindowAsync("PopupScratch2DMorton.Morton", new object[] { info }, false);
                    break;
            }
        }
    }

}
