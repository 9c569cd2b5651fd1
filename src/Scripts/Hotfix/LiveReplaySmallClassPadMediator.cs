/*
 * Pad layout of the small-class replay: chat is not an inline list but a separate PopupLiveChat
 * window, opened on register, and the chat button sends EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST to show
 * its list.
 */
using Common;
using Newtonsoft.Json;
using PureMVC.Patterns.Facade;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using static PureMVC.Patterns.Facade.Facade;

namespace Scripts.Hotfix
{
    [View("LiveReplaySmallClassPad.Main", ViewStackOrder=0)]
    public class LiveReplaySmallClassPadMediator : LiveReplaySmallClassMediator
    {
        public override string MediatorName => nameof(LiveReplaySmallClassPadMediator);

        public override void OnCreate()
        {
            ViewComponent.GetChild("btnChat").onClick.Add(() =>
            {
                Facade.SendNotification("EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST");
            });
            base.OnCreate();
        }
        public override void OnRegister(object[] args)
        {
            // The chat window is requested before base.OnRegister runs.
            Facade.ShowWindowAsync("PopupLiveChat.Main", new object[] { true, true }, false);
            base.OnRegister(args);
        }
    }
}
