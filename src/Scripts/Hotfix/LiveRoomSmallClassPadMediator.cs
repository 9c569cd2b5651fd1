/*
 * Pad variant of the small-class live room; after the shared base registration it opens the live
 * chat popup with true as its argument.
 */
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{

/// <summary>
/// 小班课 直播间
/// </summary>
[View("LiveRoomSmallClassPad.Main")]
public class LiveRoomSmallClassPadMediator : LiveRoomSmallClassBaseMediator
{
    public override string MediatorName => "LiveRoomSmallClassPadMediator";

    public override void OnRegister(object[] args)
    {
        base.OnRegister(args);
        base.Facade.ShowWindowAsync("PopupLiveChat.Main", new object[] { true });
    }
}
}
