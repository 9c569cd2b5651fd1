/*
 * Reuses PopupSetHeadBoxMediator unchanged, under the View attribute for the Universal head box
 * popup.
 */
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using Scripts.Application;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupSetHeadBox.Universal")]
    public class UniPopupSetHeadBoxMediator : PopupSetHeadBoxMediator
    {
    }
}
