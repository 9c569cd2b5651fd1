// Stand-in for PureMVC's PureMVC.Patterns.Facade.Facade (no registry serves PureMVC for net10):
// the model (proxies by name), the view (mediators by name and the observers of each
// notification name) and the controller (a command factory per notification name) in one object.
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns.Observer;

namespace PureMVC.Patterns.Facade
{
    /// <summary>
    /// Holds its own maps in place of PureMVC's separate Model, View and Controller singletons, so
    /// the facade's InitializeModel, InitializeController and InitializeView hooks do not exist
    /// here.
    /// </summary>
    public class Facade : IFacade
    {
        private static Facade _instance;
        private static readonly object StaticLock = new object();

        private readonly Dictionary<string, IProxy> _proxyMap = new Dictionary<string, IProxy>();
        private readonly Dictionary<string, IMediator> _mediatorMap = new Dictionary<string, IMediator>();
        private readonly Dictionary<string, List<Observer.Observer>> _observerMap = new Dictionary<string, List<Observer.Observer>>();
        private readonly Dictionary<string, Func<ICommand>> _commandMap = new Dictionary<string, Func<ICommand>>();

        /// <summary>
        /// Makes this the shared facade if none is set yet, as PureMVC's singleton facade does.
        /// </summary>
        public Facade()
        {
            // A second construction is ignored and leaves the first facade shared, whereas
            // PureMVC's facade constructor throws when one already exists; no InitializeFacade
            // call follows either.
            lock (StaticLock)
            {
                if (_instance == null)
                {
                    _instance = this;
                }
            }
        }

        /// <summary>The shared facade, made on first use with <paramref name="factory"/>.</summary>
        public static IFacade GetInstance(Func<Facade> factory = null)
        {
            lock (StaticLock)
            {
                if (_instance == null)
                {
                    _instance = factory != null ? factory() : new Facade();
                }
                return _instance;
            }
        }

        // ----- model -----

        public virtual void RegisterProxy(IProxy proxy)
        {
            if (proxy == null)
            {
                return;
            }
            _proxyMap[proxy.ProxyName] = proxy;
            proxy.OnRegister();
        }

        public virtual IProxy RetrieveProxy(string proxyName)
        {
            IProxy proxy;
            return proxyName != null && _proxyMap.TryGetValue(proxyName, out proxy) ? proxy : null;
        }

        public virtual IProxy RemoveProxy(string proxyName)
        {
            IProxy proxy;
            if (proxyName != null && _proxyMap.TryGetValue(proxyName, out proxy))
            {
                _proxyMap.Remove(proxyName);
                proxy.OnRemove();
                return proxy;
            }
            return null;
        }

        public virtual bool HasProxy(string proxyName)
        {
            return proxyName != null && _proxyMap.ContainsKey(proxyName);
        }

        /// <summary>Every registered proxy.</summary>
        protected IEnumerable<IProxy> Proxies
        {
            get { return _proxyMap.Values; }
        }

        // ----- controller -----

        public virtual void RegisterCommand(string notificationName, Func<ICommand> commandFunc)
        {
            if (!_commandMap.ContainsKey(notificationName))
            {
                RegisterObserver(notificationName, new Observer.Observer(ExecuteCommand, this));
            }
            _commandMap[notificationName] = commandFunc;
        }

        public virtual void RemoveCommand(string notificationName)
        {
            if (notificationName != null && _commandMap.Remove(notificationName))
            {
                RemoveObserver(notificationName, this);
            }
        }

        public virtual bool HasCommand(string notificationName)
        {
            return notificationName != null && _commandMap.ContainsKey(notificationName);
        }

        /// <summary>Makes a new command for the notification's name and runs it.</summary>
        public virtual void ExecuteCommand(INotification notification)
        {
            Func<ICommand> factory;
            if (_commandMap.TryGetValue(notification.Name, out factory))
            {
                ICommand command = factory();
                command.Execute(notification);
            }
        }

        // ----- view -----

        public virtual void RegisterMediator(IMediator mediator)
        {
            if (mediator == null || _mediatorMap.ContainsKey(mediator.MediatorName))
            {
                return;
            }
            _mediatorMap[mediator.MediatorName] = mediator;
            string[] interests = mediator.ListNotificationInterests();
            if (interests != null)
            {
                Observer.Observer observer = new Observer.Observer(mediator.HandleNotification, mediator);
                foreach (string interest in interests)
                {
                    RegisterObserver(interest, observer);
                }
            }
            mediator.OnRegister();
        }

        public virtual IMediator RetrieveMediator(string mediatorName)
        {
            IMediator mediator;
            return mediatorName != null && _mediatorMap.TryGetValue(mediatorName, out mediator) ? mediator : null;
        }

        public virtual IMediator RemoveMediator(string mediatorName)
        {
            IMediator mediator;
            if (mediatorName == null || !_mediatorMap.TryGetValue(mediatorName, out mediator))
            {
                return null;
            }
            string[] interests = mediator.ListNotificationInterests();
            if (interests != null)
            {
                foreach (string interest in interests)
                {
                    RemoveObserver(interest, mediator);
                }
            }
            _mediatorMap.Remove(mediatorName);
            mediator.OnRemove();
            return mediator;
        }

        public virtual bool HasMediator(string mediatorName)
        {
            return mediatorName != null && _mediatorMap.ContainsKey(mediatorName);
        }

        public virtual void RegisterObserver(string notificationName, Observer.Observer observer)
        {
            if (notificationName == null)
            {
                return;
            }
            List<Observer.Observer> observers;
            if (!_observerMap.TryGetValue(notificationName, out observers))
            {
                observers = new List<Observer.Observer>();
                _observerMap[notificationName] = observers;
            }
            observers.Add(observer);
        }

        public virtual void RemoveObserver(string notificationName, object notifyContext)
        {
            List<Observer.Observer> observers;
            if (notificationName == null || !_observerMap.TryGetValue(notificationName, out observers))
            {
                return;
            }
            for (int i = 0; i < observers.Count; i++)
            {
                if (observers[i].CompareNotifyContext(notifyContext))
                {
                    observers.RemoveAt(i);
                    break;
                }
            }
            if (observers.Count == 0)
            {
                _observerMap.Remove(notificationName);
            }
        }

        /// <summary>
        /// Calls every observer of the notification's name, in the order they registered. The
        /// list is copied first, so observers may add or remove observers while being notified.
        /// </summary>
        public virtual void NotifyObservers(INotification notification)
        {
            List<Observer.Observer> observers;
            if (notification == null || notification.Name == null || !_observerMap.TryGetValue(notification.Name, out observers))
            {
                return;
            }
            Observer.Observer[] copy = observers.ToArray();
            foreach (Observer.Observer observer in copy)
            {
                observer.NotifyObserver(notification);
            }
        }

        public virtual void SendNotification(string notificationName, object body = null, string type = null)
        {
            NotifyObservers(new Notification(notificationName, body, type));
        }
    }
}
