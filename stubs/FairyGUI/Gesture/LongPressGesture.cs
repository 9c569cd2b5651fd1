// Stand-in for FairyGUI's LongPressGesture (the UI library is not here): a press held on an object;
// after touch begin it fires onBegin at trigger seconds, then onAction every interval seconds
// (once: only once) until touch end, which fires onEnd.
namespace FairyGUI
{
    /// <summary>Recognises a long press on an object.</summary>
    public class LongPressGesture : EventDispatcher
    {
        public static float TRIGGER = 1.5f;
        public static float INTERVAL = 1f;

        private readonly EventCallback1 _touchBegin;
        private readonly EventCallback1 _touchEnd;
        private readonly TimerCallback _timer;
        private bool _started;

        public float trigger;
        public float interval;
        public bool once;
        /// <summary>
        /// Nothing in this stub reads this radius, so a press that drifts keeps firing. FairyGUI
        /// cancels the gesture once the touch leaves this radius around where it began.
        /// </summary>
        public int holdRangeRadius = 50;

        public LongPressGesture(GObject host)
        {
            this.host = host;
            trigger = TRIGGER;
            interval = INTERVAL;
            _touchBegin = OnTouchBegin;
            _touchEnd = OnTouchEnd;
            _timer = OnTimer;
            Enable(true);
        }

        public GObject host { get; private set; }

        public EventListener onBegin { get { return GetListener("onLongPressBegin"); } }
        public EventListener onEnd { get { return GetListener("onLongPressEnd"); } }
        public EventListener onAction { get { return GetListener("onLongPressAction"); } }

        public void Enable(bool value)
        {
            if (host == null)
            {
                return;
            }

            if (value)
            {
                host.onTouchBegin.Add(_touchBegin);
                host.onTouchEnd.Add(_touchEnd);
            }
            else
            {
                host.onTouchBegin.Remove(_touchBegin);
                host.onTouchEnd.Remove(_touchEnd);
                Timers.inst.Remove(_timer);
            }
        }

        public void Cancel()
        {
            Timers.inst.Remove(_timer);
            _started = false;
        }

        public void Dispose()
        {
            Enable(false);
            host = null;
        }

        private void OnTouchBegin(EventContext context)
        {
            _started = false;
            Timers.inst.Add(trigger, 1, _timer);
        }

        private void OnTimer(object param)
        {
            if (!_started)
            {
                _started = true;
                DispatchEvent("onLongPressBegin");
                // Unless once is set, the first onAction here waits a further interval. FairyGUI
                // fires onAction straight after onBegin in both cases.
                if (!once)
                {
                    Timers.inst.Add(interval, 0, _timer);
                }
                else
                {
                    DispatchEvent("onLongPressAction");
                }
            }
            else
            {
                DispatchEvent("onLongPressAction");
            }
        }

        private void OnTouchEnd(EventContext context)
        {
            Timers.inst.Remove(_timer);
            if (_started)
            {
                _started = false;
                DispatchEvent("onLongPressEnd");
            }
        }
    }
}
