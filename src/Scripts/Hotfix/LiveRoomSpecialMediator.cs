/*
 * Binds the shared live-room base mediator to the "LiveRoomSpecial.Main" view and, after base
 * registration, opens "PopupLiveChat.Main" with the argument false.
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
    [View("LiveRoomSpecial.Main")]
    public class LiveRoomSpecialMediator : LiveRoomSpecialBaseMediator
    {
        public override string MediatorName => "LiveRoomSpecialMediator";

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Not awaited, so OnRegister returns without waiting for the popup; the pad variant
            // passes true here.
            Facade.ShowWindowAsync("PopupLiveChat.Main", new object[] { false });
        }
    }
}
