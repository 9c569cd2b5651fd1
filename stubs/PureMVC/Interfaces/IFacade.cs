// Stand-in for PureMVC's PureMVC.Interfaces.IFacade: one place for proxies, mediators and commands.
using System;

namespace PureMVC.Interfaces
{
    public interface IFacade : INotifier
    {
    }
}
