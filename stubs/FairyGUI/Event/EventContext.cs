// Stand-in for FairyGUI's EventContext (the UI library is not here): what a handler gets.
namespace FairyGUI
{
    /// <summary>The context of one dispatched event.</summary>
    public class EventContext
    {
        internal bool _stopsPropagation;
        internal bool _defaultPrevented;
        internal bool _touchCapture;

        /// <summary>The dispatcher whose listener is being called.</summary>
        public EventDispatcher sender { get; internal set; }

        /// <summary>The object where the event started (differs from sender while bubbling).</summary>
        public object initiator { get; internal set; }

        /// <summary>The event's type, e.g. "onClick".</summary>
        public string type;

        /// <summary>The event's data.</summary>
        public object data;

        /// <summary>The touch, mouse or key input behind the event.</summary>
        public InputEvent inputEvent { get; internal set; }

        public void StopPropagation()
        {
            _stopsPropagation = true;
        }

        public void PreventDefault()
        {
            _defaultPrevented = true;
        }

        /// <summary>Keeps the touch on the sender until it ends.</summary>
        public void CaptureTouch()
        {
            _touchCapture = true;
        }
    }
}
