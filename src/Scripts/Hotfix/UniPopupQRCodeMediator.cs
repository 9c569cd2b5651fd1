/*
 * Binds the base QR code popup mediator, unchanged, to the universal popup view.
 */
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using FairyGUI;
using Scripts.Application;

namespace Scripts.Hotfix
{
    [View("PopupQRCode.Universal")]
    public class UniPopupQRCodeMediator : PopupQRCodeMediator
    {
    }
}
