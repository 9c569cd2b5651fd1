using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using PureMVC.Patterns.Mediator;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// A screen's controller. One is made by a factory (see <see cref="RegisterFactory"/>) for each
    /// view object, which sets <see cref="ViewComponent"/> and calls <see cref="OnCreate"/> once.
    /// Each time the view is shown the mediator is registered with <see cref="VeryFacade"/>
    /// (<see cref="OnRegister(object[])"/> with the show arguments, then it hears the
    /// notifications it lists); each time it is hidden it is removed (<see cref="OnRemove"/>).
    /// </summary>
    public class VeryMediator : Mediator, IMediator
    {
        /// <summary>A factory and whether it stands alone for its view name.</summary>
        private sealed class FactoryEntry
        {
            public Func<UIObject, VeryMediator> Create;
            public bool Mutex;
        }

        private static readonly Dictionary<string, List<FactoryEntry>> Factories = new Dictionary<string, List<FactoryEntry>>();

        private object[] _registerArgs;

        /// <summary>
        /// Registers a factory that makes a mediator for each view object named
        /// <paramref name="viewName"/>. A view may have several mediators, one from each factory
        /// registered under its name. With <paramref name="mutex"/> the factory replaces every
        /// factory registered before under that name.
        /// </summary>
        public static void RegisterFactory(string viewName, Func<UIObject, VeryMediator> factory, bool mutex = false)
        {
            if (string.IsNullOrEmpty(viewName) || factory == null)
            {
                return;
            }
            List<FactoryEntry> list;
            if (!Factories.TryGetValue(viewName, out list))
            {
                list = new List<FactoryEntry>();
                Factories[viewName] = list;
            }
            if (mutex)
            {
                list.Clear();
            }
            list.Add(new FactoryEntry { Create = factory, Mutex = mutex });
        }

        /// <summary>Whether any factory is registered for the view name.</summary>
        public static bool HasFactory(string viewName)
        {
            List<FactoryEntry> list;
            return viewName != null && Factories.TryGetValue(viewName, out list) && list.Count > 0;
        }

        /// <summary>Makes one mediator from each factory of the view object's name.</summary>
        public static List<VeryMediator> CreateMediators(UIObject uiObject)
        {
            List<VeryMediator> mediators = new List<VeryMediator>();
            List<FactoryEntry> list;
            if (uiObject == null || !Factories.TryGetValue(uiObject.ViewName, out list))
            {
                return mediators;
            }
            foreach (FactoryEntry entry in list.ToArray())
            {
                VeryMediator mediator = entry.Create(uiObject);
                if (mediator != null)
                {
                    mediator.ViewName = uiObject.ViewName;
                    mediator.UIObject = uiObject;
                    mediators.Add(mediator);
                }
            }
            return mediators;
        }

        public VeryMediator()
            : base(null, null)
        {
        }

        /// <summary>The name the mediator is registered and retrieved by (its class name by default).</summary>
        public override string MediatorName
        {
            get { return GetType().Name; }
        }

        /// <summary>The view's root component (for a popup, its <see cref="PopupWindow"/>).</summary>
        public GComponent ViewComponent { get; set; }

        object IMediator.ViewComponent
        {
            get { return ViewComponent; }
            set { ViewComponent = value as GComponent; }
        }

        /// <summary>The name of the view this mediator belongs to, "Resource.Package".</summary>
        public string ViewName { get; set; }

        /// <summary>The view object this mediator belongs to.</summary>
        public UIObject UIObject { get; set; }

        /// <summary>The app's facade.</summary>
        public new VeryFacade Facade
        {
            get { return VeryFacade.Instance; }
        }

        /// <summary>Whether the mediator is registered (its view is showing).</summary>
        public bool IsRegistered { get; private set; }

        /// <summary>Called once, after <see cref="ViewComponent"/> is set: find children, add handlers.</summary>
        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// Called each time the view is shown, with the arguments it was shown with (may be null).
        /// </summary>
        public virtual void OnRegister(object[] args)
        {
        }

        /// <summary>Registers with <paramref name="args"/> as the arguments of <see cref="OnRegister(object[])"/>.</summary>
        internal void PrepareRegister(object[] args)
        {
            _registerArgs = args;
        }

        public override void OnRegister()
        {
            object[] args = _registerArgs;
            _registerArgs = null;
            IsRegistered = true;
            OnRegister(args);
        }

        /// <summary>Called each time the view is hidden or the mediator is removed.</summary>
        public override void OnRemove()
        {
            IsRegistered = false;
        }

        /// <summary>Queues a notification for the next frame (see <see cref="VeryFacade.SendNotification"/>).</summary>
        public override void SendNotification(string notificationName, object body = null, string type = null)
        {
            VeryFacade.Instance.SendNotification(notificationName, body, type);
        }
    }
}
