// Stand-in for PureMVC's PureMVC.Interfaces.IMediator: a named view controller that hears the
// notifications it lists.
namespace PureMVC.Interfaces
{
    public interface IMediator : INotifier
    {
        string MediatorName { get; }

        object ViewComponent { get; set; }

        string[] ListNotificationInterests();

        void HandleNotification(INotification notification);

        void OnRegister();

        void OnRemove();
    }
}
