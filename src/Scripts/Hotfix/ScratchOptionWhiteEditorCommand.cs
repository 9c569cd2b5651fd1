/*
 * Opens the white option editor popup, passing the notification's string list as the only window
 * argument, or null if the body has another type.
 */
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using static VeryFS.Framework.Runtime.UIModule;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using System.Collections.Generic;
using FairyGUI;

using Formatting = Newtonsoft.Json.Formatting;
using Newtonsoft.Json;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 刷新Option白板
    /// </summary>
    public class ScratchOptionWhiteEditorCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            var body = notification.Body as List<string>;

            // The window is shown without being awaited, so Execute returns before it is open.
            VeryFacade.Instance.ShowWindowAsync(ViewNames.PopupOptionWhiteEditor_Morton, new object[] { body });

        }
    }
}
