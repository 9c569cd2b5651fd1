// Stand-in for PureMVC's PureMVC.Patterns.Mediator.Mediator: a named view controller.
using PureMVC.Interfaces;
using PureMVC.Patterns.Observer;

namespace PureMVC.Patterns.Mediator
{
    public class Mediator : Notifier, IMediator
    {
        public const string NAME = "Mediator";

        private string _mediatorName;

        public Mediator(string mediatorName = null, object viewComponent = null)
        {
            _mediatorName = mediatorName ?? NAME;
            ((IMediator)this).ViewComponent = viewComponent;
        }

        public virtual string MediatorName
        {
            get { return _mediatorName; }
        }

        /// <summary>
        /// This property is explicit here, so code must reach it through IMediator; PureMVC's
        /// Mediator makes ViewComponent a public property.
        /// </summary>
        object IMediator.ViewComponent { get; set; }

        public virtual string[] ListNotificationInterests()
        {
            return new string[0];
        }

        public virtual void HandleNotification(INotification notification)
        {
        }

        public virtual void OnRegister()
        {
        }

        public virtual void OnRemove()
        {
        }
    }
}
