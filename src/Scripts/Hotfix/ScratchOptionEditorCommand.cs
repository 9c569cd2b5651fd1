/*
 * Opens the option editor popup with the notification body as its argument.
 */
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using static VeryFS.Framework.Runtime.UIModule;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;
using System.Collections.Generic;
using FairyGUI;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class ScratchOptionEditorCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {

            var body = notification.Body as List<string>;

            // The list is wrapped in an object array as the window's only argument; a body of
            // another type arrives as null.
            VeryFacade.Instance.ShowWindowAsync(ViewNames.PopupOptionEditor_Morton, new object[] { body });
            
        }
    }
}
