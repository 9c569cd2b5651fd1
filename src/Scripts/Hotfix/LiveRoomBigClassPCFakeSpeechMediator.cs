/*
 * Attaches the shared fake-speech mediator behaviour to the big-class PC main view, under its own
 * mediator name.
 */
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveRoomBigClassPC.Main", 0)]
    public class LiveRoomBigClassPCFakeSpeechMediator : LiveRoomFakeSpeechMediatorBase
    {
        public override string MediatorName => "LiveRoomBigClassFakeSpeechMediator";
    }
}
