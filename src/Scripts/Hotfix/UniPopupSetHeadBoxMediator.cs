using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using UniversalUtilities;
using FairyGUI;
using PartyManage;
using Scripts.Application;
using VeryFS.Utilities.Async;
using VeryFS.Utilities.Async.Promise;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Registers the universal profile-picture popup view under its own view name while reusing all
    /// behaviour from the base mediator.
    /// </summary>
    [View("PopupSetHeadBox.Universal")]
    public class UniPopupSetHeadBoxMediator : PopupSetHeadBoxMediator
    {
    }
}
