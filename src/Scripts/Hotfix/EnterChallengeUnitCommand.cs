/*
 * Requests the unit's detail config and, if data comes back, enters the unit through the inherited
 * EnterUnit; otherwise it shows the NoUnitDetailData hint.
 */
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
/// <summary>
/// 进入挑战单元命令处理器
/// </summary>
public class EnterChallengeUnitCommand : EnterMortonUnitCommand
{
    public override void Execute(INotification notification)
    {
        ExecuteAsync(notification);
    }

    private async void ExecuteAsync(INotification notification)
    {
        var unitCfg = (UnitItemMoton)notification.Body;
        var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        // The response is only tested for null; EnterUnit receives the original unit config.
        var detailInfo = await appProxy.RequestUnitDetailConfig(CGSData.CGSSubjectID, unitCfg.unitId);
        if(detailInfo == null)
        {
            Facade.ShowHint(I18NEx.Str("NoUnitDetailData"));
            return;
        }
        await EnterUnit(unitCfg);
    }
}
}
