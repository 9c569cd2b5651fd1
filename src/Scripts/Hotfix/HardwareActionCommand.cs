/*
 * Opens the hardware-action popup, passing the notification body as window arguments when it is an
 * object array, otherwise null.
 */
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 不带返回值的硬件动作
    /// 设备->PC
    /// </summary>
    public class HardwareActionCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            var param = notification.Body as object[];

            VeryFacade.Instance.ShowWindowAsync(ViewNames.PopupNewHardwareAction_Hardware, param);
        }

    }
}
