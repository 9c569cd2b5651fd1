/*
 * Small-class live room that, after the shared base registration, opens the live chat popup with
 * false as its only argument.
 */
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{

/// <summary>
/// 小班课 直播间
/// </summary>
[View("LiveRoomSmallClass.Main")]
public class LiveRoomSmallClassMediator : LiveRoomSmallClassBaseMediator
{
    public override string MediatorName => "LiveRoomSmallClassMediator";

    public override void OnRegister(object[] args)
    {
        base.OnRegister(args);
        base.Facade.ShowWindowAsync("PopupLiveChat.Main", new object[] { false });
    }
}
}
