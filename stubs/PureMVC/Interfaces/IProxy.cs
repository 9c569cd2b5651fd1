// Stand-in for PureMVC's PureMVC.Interfaces.IProxy: a named holder of data, found again by name.
namespace PureMVC.Interfaces
{
    public interface IProxy : INotifier
    {
        string ProxyName { get; }

        void OnRegister();

        void OnRemove();
    }
}
