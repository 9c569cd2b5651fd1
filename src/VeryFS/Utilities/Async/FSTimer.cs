using System;
using VeryFS.Utilities;

namespace VeryFS.Utilities.Async
{
    /// <summary>
    /// A one-shot timer on the caller's thread: after the given milliseconds its callback runs
    /// once with <see cref="canceled"/> false; <see cref="Cancel()"/> before that runs it at once
    /// with <see cref="canceled"/> true, and then the timer never fires. Either way the callback
    /// runs exactly once.
    /// </summary>
    public class FSTimer
    {
        private readonly Action<FSTimer> _callback;
        private bool _finished;

        private FSTimer(Action<FSTimer> callback)
        {
            _callback = callback;
        }

        /// <summary>When the timer is due to fire, in Unix milliseconds (UTC).</summary>
        public long time { get; private set; }

        /// <summary>Whether the timer was cancelled before it fired.</summary>
        public bool canceled { get; private set; }

        /// <summary>Starts a timer whose callback gets whether it was cancelled.</summary>
        public static FSTimer Create(int milliseconds, Action<bool> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }
            return CreateEx(milliseconds, timer => callback(timer.canceled));
        }

        /// <summary>Starts a timer whose callback gets the timer itself.</summary>
        public static FSTimer CreateEx(int milliseconds, Action<FSTimer> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }
            var timer = new FSTimer(callback);
            timer.time = TimeSource.UnixTimeMilliseconds() + Math.Max(0, milliseconds);
            timer.Run(milliseconds);
            return timer;
        }

        /// <summary>Cancels the timer (if any) and clears the reference.</summary>
        public static void Cancel(ref FSTimer timer)
        {
            if (timer != null)
            {
                timer.Cancel();
            }
            timer = null;
        }

        /// <summary>Cancels the timer: its callback runs now with canceled set, unless it has
        /// already run.</summary>
        public void Cancel()
        {
            if (_finished)
            {
                return;
            }
            _finished = true;
            canceled = true;
            _callback(this);
        }

        private async void Run(int milliseconds)
        {
            await FSTask.Delay(milliseconds);
            if (_finished)
            {
                return;
            }
            _finished = true;
            try
            {
                _callback(this);
            }
            catch (Exception e)
            {
                FSTask.ReportUnobserved(e);
            }
        }
    }
}
