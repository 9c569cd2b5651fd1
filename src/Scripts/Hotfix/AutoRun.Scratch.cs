/*
 * Starts the Scratch IDE with a true flag whenever this command is executed.
 */
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
/// <summary>
/// 自动启动Scratch命令
/// </summary>
public class AutoRunScratchCommand : VeryCommand
{
    public override void Execute(INotification notification)
    {
        ScratchIDEProxy.StartScratch(true);
    }
}
}
