/*
 * Releases subsystems at shutdown, in this order: the hardware manager is closed and destroyed,
 * the IM helper is destroyed, and the live player and live replay managers are uninitialised.
 */
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class ShutdownCommandHot : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            Debug.Log("ShutdownCommand");

            // The hardware manager is closed before OnDestory is called on it.
            Singleton<HardwareManager>.Instance.Close(true);
            HardwareManager.Instance.OnDestory();

            IMHelper.Instance.Destroy();

            //清理live use资源
            LivePlayerManager.Instance.UnInit();
            LiveReplayManager.Instance.UnInit();
        }
    }
}
