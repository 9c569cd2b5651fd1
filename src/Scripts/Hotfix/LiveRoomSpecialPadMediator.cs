/*
 * Pad counterpart of LiveRoomSpecialMediator: bound to "LiveRoomSpecialPad.Main", it runs the same
 * base registration, then opens "PopupLiveChat.Main" with true instead of false.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Cysharp.Threading.Tasks;

namespace Scripts.Hotfix
{
    [View("LiveRoomSpecialPad.Main")]
    public class LiveRoomSpecialPadMediator : LiveRoomSpecialBaseMediator
    {
        public override string MediatorName => "LiveRoomSpecialPadMediator";

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Called after base.OnRegister, so the base setup runs first, and not awaited.
            Facade.ShowWindowAsync("PopupLiveChat.Main", new object[] { true });
        }
    }
}
