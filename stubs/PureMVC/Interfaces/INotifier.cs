// Stand-in for PureMVC's PureMVC.Interfaces.INotifier: something that can send notifications.
namespace PureMVC.Interfaces
{
    public interface INotifier
    {
        void SendNotification(string notificationName, object body = null, string type = null);
    }
}
