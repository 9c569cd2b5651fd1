/*
 * Attaches the shared fake-speech mediator behaviour to the PC and Pad small-class replay views;
 * each subclass supplies only its own mediator name.
 */
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveReplaySmallClassPC.Main", 0)]
    public class LiveReplayPCFakeSpeechMediator : LiveRoomFakeSpeechMediatorBase
    {
        public override string MediatorName => "LiveReplayPCFakeSpeechMediator";
    }

    [View("LiveReplaySmallClassPad.Main", 0)]
    public class LiveReplayPadFakeSpeechMediator : LiveRoomFakeSpeechMediatorBase
    {
        public override string MediatorName => "LiveReplayPadFakeSpeechMediator";
    }
}
