using PureMVC.Patterns.Command;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// A command of the app: registered with <see cref="VeryFacade.RegisterCommand"/> under a
    /// notification name; a new one is made and executed for every notification of that name.
    /// </summary>
    public class VeryCommand : SimpleCommand
    {
        /// <summary>The app's facade.</summary>
        public new VeryFacade Facade
        {
            get { return VeryFacade.Instance; }
        }

        /// <summary>Queues a notification for the next frame (see <see cref="VeryFacade.SendNotification"/>).</summary>
        public override void SendNotification(string notificationName, object body = null, string type = null)
        {
            VeryFacade.Instance.SendNotification(notificationName, body, type);
        }
    }
}
