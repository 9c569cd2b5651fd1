// Stand-in for PureMVC's PureMVC.Interfaces.ICommand: run once for each notification that names it.
namespace PureMVC.Interfaces
{
    public interface ICommand : INotifier
    {
        void Execute(INotification notification);
    }
}
