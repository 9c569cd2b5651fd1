// Stand-in for PureMVC's PureMVC.Patterns.Observer.Notifier: the base of commands, mediators and
// proxies; sends through the facade.
using PureMVC.Interfaces;

namespace PureMVC.Patterns.Observer
{
    public class Notifier : INotifier
    {
        /// <summary>The facade this notifier sends through (the shared instance).</summary>
        protected IFacade Facade
        {
            get { return PureMVC.Patterns.Facade.Facade.GetInstance(); }
        }

        public virtual void SendNotification(string notificationName, object body = null, string type = null)
        {
            Facade.SendNotification(notificationName, body, type);
        }
    }
}
