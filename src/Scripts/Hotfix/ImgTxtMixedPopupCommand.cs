/*
 * Opens the mixed image and text popup, using the notification type as the title and the body's
 * element list sorted by ascending sequence.
 */
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using static VeryFS.Framework.Runtime.UIModule;
using System.Collections.Generic;
using UnityEngine;
using Dravilix.Morton3D.Player;
using VeryFS.Framework.Runtime;
using FairyGUI;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 图文混合排列弹窗
    /// </summary>
    public class ImgTxtMixedPopupCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            if (notification.Body == null) return;
            var title = notification.Type;
            var elements = notification.Body as List<MixElement>;
            // A null, non-list or empty body shows no popup.
            if (elements == null || elements.Count == 0)
            {
                return;
            }
            
            // Sorts the caller's list in place; equal sequences compare as 0, and List.Sort does
            // not keep their original order.
            elements.Sort((a, b) =>
            {
                if (a.sequence < b.sequence) return -1;
                else if(a.sequence > b.sequence) return 1;
                return 0;
            });

            // The popup opens only after a 0.1 second wait.
            await new WaitForSeconds(0.1f).AsTask(); 
           
            Facade.ShowWindowAsync(ViewNames.PopupTaskTextImg_Morton, new object[] { title , elements} );

        }
    }
}
