/*
 * Attaches the shared fake-speech mediator behaviour to the big-class Pad main view, under its own
 * mediator name.
 */
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveRoomBigClassPad.Main", 0)]
    public class LiveRoomBigClassPadFakeSpeechMediator : LiveRoomFakeSpeechMediatorBase
    {
        public override string MediatorName => "LiveRoomBigClassPadFakeSpeechMediator";
    }
}
