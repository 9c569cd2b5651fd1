// Stand-in for FairyGUI's Transition (the UI library is not here): a named animation of a
// component. Nothing moves; playing it waits its duration (from the layout file, 0 by default) on
// the frame clock, then calls its hooks and its completion callback.
using System.Collections.Generic;

namespace FairyGUI
{
    public delegate void PlayCompleteCallback();

    public delegate void TransitionHook();

    /// <summary>A named animation of a component that calls back when played.</summary>
    public class Transition
    {
        private readonly Dictionary<string, TransitionHook> _hooks = new Dictionary<string, TransitionHook>();
        private readonly Dictionary<string, float> _labels = new Dictionary<string, float>();
        private readonly List<string> _hooksFired = new List<string>();
        private PlayCompleteCallback _onComplete;
        private TimerCallback _timer;
        private float _duration;
        private int _times;
        private bool _reversed;
        private bool _paused;

        public string name;
        public bool invalidateBatchingEveryFrame;

        public Transition(GComponent owner)
        {
            this.owner = owner;
        }

        public GComponent owner { get; private set; }

        public bool playing { get; private set; }

        public bool autoPlay { get; internal set; }

        public int autoPlayTimes = 1;

        public float autoPlayDelay;

        public float totalDuration
        {
            get { return _duration; }
        }

        /// <summary>Sets the duration and the label times (from the layout file).</summary>
        internal void Setup(float duration, IDictionary<string, float> labels)
        {
            _duration = duration;
            if (labels != null)
            {
                foreach (KeyValuePair<string, float> kv in labels)
                {
                    _labels[kv.Key] = kv.Value;
                }
            }
        }

        public void Play()
        {
            Play(1, 0, 0, -1, null, false);
        }

        public void Play(PlayCompleteCallback onComplete)
        {
            Play(1, 0, 0, -1, onComplete, false);
        }

        /// <summary>Plays times (-1: for ever) after delay seconds.</summary>
        public void Play(int times, float delay = 0, PlayCompleteCallback onComplete = null)
        {
            Play(times, delay, 0, -1, onComplete, false);
        }

        public void Play(int times, float delay, float startTime, float endTime, PlayCompleteCallback onComplete)
        {
            Play(times, delay, startTime, endTime, onComplete, false);
        }

        public void PlayReverse()
        {
            Play(1, 0, 0, -1, null, true);
        }

        public void PlayReverse(PlayCompleteCallback onComplete)
        {
            Play(1, 0, 0, -1, onComplete, true);
        }

        private void Play(int times, float delay, float startTime, float endTime, PlayCompleteCallback onComplete, bool reverse)
        {
            Stop(true, true);
            _times = times == 0 ? 1 : times;
            _reversed = reverse;
            _onComplete = onComplete;
            _hooksFired.Clear();
            playing = true;
            _paused = false;
            float end = endTime < 0 ? _duration : endTime;
            float one = end - startTime;
            if (one < 0)
            {
                one = 0;
            }

            if (_times < 0)
            {
                return;
            }

            // Nothing animates in this stub. The whole run is one timer of the delay plus one span
            // per repeat: for example, delay 0.2, duration 0.5 and times 2 give a single
            // completion after 1.2 seconds. FairyGUI steps the tweens frame by frame.
            _timer = OnTimer;
            Timers.inst.Add(delay + one * _times, 1, _timer);
        }

        private void OnTimer(object param)
        {
            _timer = null;
            Complete();
        }

        private void Complete()
        {
            // Every hook that has not fired yet runs at completion, whatever its label's time, and
            // _labels is never read. In FairyGUI a hook runs when play reaches its label.
            foreach (KeyValuePair<string, TransitionHook> kv in new List<KeyValuePair<string, TransitionHook>>(_hooks))
            {
                if (!_hooksFired.Contains(kv.Key))
                {
                    _hooksFired.Add(kv.Key);
                    kv.Value();
                }
            }

            playing = false;
            PlayCompleteCallback cb = _onComplete;
            _onComplete = null;
            if (cb != null)
            {
                cb();
            }
        }

        public void ChangePlayTimes(int value)
        {
            _times = value;
        }

        public void SetAutoPlay(bool value, int times, float delay)
        {
            autoPlay = value;
            autoPlayTimes = times;
            autoPlayDelay = delay;
        }

        public void Stop()
        {
            Stop(true, false);
        }

        /// <summary>Stops playing; with processCallback the completion callback is still called.</summary>
        public void Stop(bool setToComplete, bool processCallback)
        {
            if (!playing)
            {
                return;
            }

            // setToComplete is ignored by this stub. FairyGUI uses it to put the animated targets
            // into their end state on stop.
            if (_timer != null)
            {
                Timers.inst.Remove(_timer);
                _timer = null;
            }

            playing = false;
            PlayCompleteCallback cb = _onComplete;
            _onComplete = null;
            if (processCallback && cb != null)
            {
                cb();
            }
        }

        public void SetPaused(bool paused)
        {
            // Only the flag is stored, so the scheduled timer keeps running and completion still
            // comes on time. A paused FairyGUI transition stops advancing.
            _paused = paused;
        }

        public void SetHook(string label, TransitionHook callback)
        {
            if (callback == null)
            {
                _hooks.Remove(label);
            }
            else
            {
                _hooks[label] = callback;
            }
        }

        public void ClearHooks()
        {
            _hooks.Clear();
        }

        /// <summary>
        /// SetValue and SetTarget do nothing here. In FairyGUI they change the value or the target
        /// of the item at the label.
        /// </summary>
        public void SetValue(string label, params object[] aParams)
        {
        }

        public void SetTarget(string label, GObject newTarget)
        {
        }

        internal void OnOwnerAddedToStage()
        {
            if (autoPlay && !playing)
            {
                Play(autoPlayTimes, autoPlayDelay, null);
            }
        }

        public void Dispose()
        {
            Stop(false, false);
        }
    }
}
