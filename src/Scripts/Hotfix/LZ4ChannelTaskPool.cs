using System;
using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The queue of tasks sent over the (LZ4-packed) channel to a board: tasks run one after the
    /// other in the order queued. No board is connected here (<see cref="IsConnected"/>).
    /// </summary>
    public static class LZ4ChannelTaskPool
    {
        private static readonly Queue<ChannelTask> _queue = new Queue<ChannelTask>();
        private static ChannelTask _running;

        /// <summary>Whether a board answers on the channel.</summary>
        public static bool IsConnected { get; set; }

        /// <summary>Gets the board's hardware info (JSON text) when it answers.</summary>
        public static Action<string> reqSysHardwareInfoRet;

        /// <summary>Gets the pool ready: clears what a previous session left.</summary>
        public static FSTask Init()
        {
            _queue.Clear();
            _running = null;
            return FSTask.CompletedTask;
        }

        /// <summary>Queues <paramref name="task"/>; it starts when the tasks before it have finished.</summary>
        public static ChannelTask QueueTask(ChannelTask task)
        {
            if (task == null)
            {
                return null;
            }
            _queue.Enqueue(task);
            RunNext();
            return task;
        }

        private static void RunNext()
        {
            if (_running != null && !_running.isFinish)
            {
                return;
            }
            if (_queue.Count == 0)
            {
                _running = null;
                return;
            }
            _running = _queue.Dequeue();
            _running.StartTask(ok => RunNext());
        }
    }
}
