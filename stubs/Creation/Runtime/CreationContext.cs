// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.CreationContext (the engine is not
// here): the running state of a creative project: play, pause, stop, and its message queue.
using System;
using System.Collections.Generic;

namespace VeryFS.Creation.Runtime
{
    /// <summary>
    /// The running state of a project. Play and Stop start and stop its object tree; messages
    /// sent while it runs stay until the next <see cref="Tick"/>, and each reader reads a message
    /// once.
    /// </summary>
    public class CreationContext
    {
        private readonly List<Message> mMessages = new List<Message>();
        private readonly Dictionary<int, HashSet<Message>> mRead = new Dictionary<int, HashSet<Message>>();
        private int mFrame;

        public CreationContext(GlobalContext global)
        {
            this.global = global ?? new GlobalContext();
        }

        /// <summary>The project-wide state: root object, UI root, components.</summary>
        public readonly GlobalContext global;

        /// <summary>Called just before the project starts playing.</summary>
        public Action BeforePlay;

        /// <summary>Called just before the project stops.</summary>
        public Action BeforeStop;

        /// <summary>Whether the project is playing (paused counts as playing).</summary>
        public bool IsRunning { get; private set; }

        /// <summary>Whether the playing project is paused.</summary>
        public bool IsPaused { get; private set; }

        /// <summary>Starts playing the project's object tree.</summary>
        public void Play()
        {
            if (IsRunning)
            {
                return;
            }
            BeforePlay?.Invoke();
            IsRunning = true;
            IsPaused = false;
            global.IsRunning = true;
            mFrame = 0;
            mMessages.Clear();
            mRead.Clear();
            global.root?.Play();
        }

        /// <summary>Stops the project and puts its objects back.</summary>
        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }
            BeforeStop?.Invoke();
            global.root?.Stop();
            IsRunning = false;
            IsPaused = false;
            global.IsRunning = false;
            mMessages.Clear();
            mRead.Clear();
        }

        /// <summary>Pauses the playing project.</summary>
        public void Pause()
        {
            if (IsRunning)
            {
                IsPaused = true;
            }
        }

        /// <summary>Resumes the paused project.</summary>
        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>Ends a frame: messages older than this frame are dropped.</summary>
        public void Tick()
        {
            if (!IsRunning || IsPaused)
            {
                return;
            }
            mFrame++;
            mMessages.RemoveAll(m => m.frame < mFrame - 1);
            foreach (var read in mRead.Values)
            {
                read.RemoveWhere(m => !mMessages.Contains(m));
            }
        }

        /// <summary>Sends a new message of type T and returns it to be filled in.</summary>
        /// <param name="onlyWhenRunning">When true, the message is kept only while the project runs.</param>
        public T AddMessage<T>(bool onlyWhenRunning = true)
            where T : Message, new()
        {
            var msg = new T { frame = mFrame };
            if (IsRunning || !onlyWhenRunning)
            {
                mMessages.Add(msg);
            }
            return msg;
        }

        /// <summary>
        /// The oldest message of type T that matches and that reader <paramref name="readerId"/>
        /// has not read yet (it is marked read), or null.
        /// </summary>
        public T SelectMessageById<T>(int readerId, Func<T, bool> match)
            where T : Message
        {
            if (!mRead.TryGetValue(readerId, out var read))
            {
                read = new HashSet<Message>();
                mRead[readerId] = read;
            }
            foreach (var m in mMessages)
            {
                if (m is T t && !read.Contains(m) && (match == null || match(t)))
                {
                    read.Add(m);
                    return t;
                }
            }
            return null;
        }
    }
}
