/*
 * Hands its notification to an async method with an empty body, so executing this command has no
 * effect.
 */
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using LitJson;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

public class VideoPlayEndCommand : VeryCommand
{
    public override void Execute(PureMVC.Interfaces.INotification notification)
    {
        ExecuteAsync(notification);
    }

    async private void ExecuteAsync(PureMVC.Interfaces.INotification notification)
    {
    }
}
