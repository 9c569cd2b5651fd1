using System.Collections.Generic;
using FairyGUI;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// A made view: its view object and the mediators made for it, one from each factory
    /// registered under its name (made once, with the view object). Registering the mediators
    /// shows the view to them (OnRegister with arguments); removing them ends that (OnRemove).
    /// </summary>
    public class ViewComponent
    {
        private List<VeryMediator> _mediators;

        public ViewComponent(string name, UIObject uiObject)
        {
            Name = name;
            Object = uiObject;
        }

        /// <summary>The view's root component (null for no view).</summary>
        public static implicit operator GComponent(ViewComponent view)
        {
            return view != null && view.Object != null ? view.Object.Component : null;
        }

        /// <summary>The view name, "Resource.Package".</summary>
        public string Name { get; }

        /// <summary>The view object.</summary>
        public UIObject Object { get; }

        /// <summary>The view's mediators (made on first use).</summary>
        public IList<VeryMediator> Mediators
        {
            get
            {
                if (_mediators == null)
                {
                    _mediators = VeryMediator.CreateMediators(Object);
                }
                return _mediators;
            }
        }

        /// <summary>Whether the mediators are registered with the facade.</summary>
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Registers the view's mediators with the facade, each getting <paramref name="args"/>
        /// in OnRegister. Mediators already registered are removed first.
        /// </summary>
        public void RegisterMediators(object[] args)
        {
            if (IsRegistered)
            {
                RemoveMediators();
            }
            IsRegistered = true;
            foreach (VeryMediator mediator in Mediators)
            {
                VeryFacade.Instance.RegisterMediator(mediator, args);
            }
        }

        /// <summary>Removes the view's mediators from the facade (each gets OnRemove).</summary>
        public void RemoveMediators()
        {
            if (!IsRegistered)
            {
                return;
            }
            IsRegistered = false;
            if (_mediators == null)
            {
                return;
            }
            foreach (VeryMediator mediator in _mediators.ToArray())
            {
                if (ReferenceEquals(VeryFacade.Instance.RetrieveMediator(mediator.MediatorName), mediator))
                {
                    VeryFacade.Instance.RemoveMediator(mediator.MediatorName);
                }
            }
        }
    }
}
