// Stand-in for PureMVC's PureMVC.Patterns.Observer.Observer: one listener of one notification
// name, a method to call and the object it belongs to.
using System;
using PureMVC.Interfaces;

namespace PureMVC.Patterns.Observer
{
    public class Observer
    {
        public Observer(Action<INotification> notifyMethod, object notifyContext)
        {
            NotifyMethod = notifyMethod;
            NotifyContext = notifyContext;
        }

        public Action<INotification> NotifyMethod { get; set; }

        public object NotifyContext { get; set; }

        public void NotifyObserver(INotification notification)
        {
            NotifyMethod?.Invoke(notification);
        }

        public bool CompareNotifyContext(object obj)
        {
            return ReferenceEquals(NotifyContext, obj);
        }
    }
}
