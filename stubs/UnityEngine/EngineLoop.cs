// Stand-in for the player loop of Unity (the engine is not here): the host calls
// EngineLoop.Tick(deltaTime) once a frame; it advances Time, runs Start/Update/LateUpdate of active
// MonoBehaviours, steps coroutines and Invoke calls, completes async operations (web requests) and
// destroys objects at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop of the stand-in engine. The host calls <see cref="Tick"/> once per frame on the
    /// main thread; everything the engine would do in a frame happens inside that call:
    /// <code>
    /// while (!EngineLoop.QuitRequested)
    /// {
    ///     context.Pump();                  // the host's SynchronizationContext
    ///     EngineLoop.Tick(1f / 30f);       // real seconds since the last frame
    ///     Thread.Sleep(33);
    /// }
    /// EngineLoop.Shutdown();               // OnApplicationQuit, Application.quitting
    /// </code>
    /// Order inside a frame: Time advances, Post()ed actions, FrameStarted, Start (first frame of a
    /// behaviour), FixedUpdate, Update, finished async operations (web requests complete here and
    /// raise `completed`), Invoke/InvokeRepeating, coroutines, LateUpdate, WaitForEndOfFrame
    /// coroutines, FrameEnded, then the Destroy calls that are due.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        private static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<Action> nextFrameActions = new List<Action>();
        private static readonly object actionLock = new object();
        private static bool quitting;

        static EngineLoop()
        {
            // The engine's runtime carries the legacy code pages (GB2312 for zip entry names, ...);
            // .NET has them once registered.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>Raised at the start of every frame, after Time has advanced.</summary>
        public static event Action FrameStarted;

        /// <summary>Raised at the end of every frame, after end-of-frame coroutines.</summary>
        public static event Action FrameEnded;

        /// <summary>True once Application.Quit was called; the host should stop running frames.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Queues an action to run at the start of the next frame (thread-safe).</summary>
        public static void Post(Action action)
        {
            lock (actionLock)
            {
                nextFrameActions.Add(action);
            }
        }

        /// <summary>
        /// Runs one frame: Time advances by <paramref name="deltaTime"/> real seconds, then queued
        /// actions, Start, Update, coroutines and Invoke, async operations, LateUpdate, end-of-frame
        /// coroutines and pending Destroy calls.
        /// </summary>
        public static void Tick(float deltaTime)
        {
            Time.Advance(deltaTime);
            RunPosted();
            Raise(FrameStarted);

            MonoBehaviour[] current = behaviours.ToArray();
            foreach (MonoBehaviour b in current)
            {
                if (b.isActiveAndEnabled)
                {
                    b.RunStartIfNeeded();
                }
            }
            foreach (MonoBehaviour b in current)
            {
                if (b.isActiveAndEnabled && b.Started)
                {
                    b.Call(b.Methods.FixedUpdate);
                }
            }
            foreach (MonoBehaviour b in current)
            {
                if (b.isActiveAndEnabled && b.Started)
                {
                    b.Call(b.Methods.Update);
                }
            }

            PollOperations();
            RunInvokes();
            StepCoroutines(false);

            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.isActiveAndEnabled && b.Started)
                {
                    b.Call(b.Methods.LateUpdate);
                }
            }

            StepCoroutines(true);
            Raise(FrameEnded);
            RunDestroys();
        }

        /// <summary>Calls OnApplicationQuit on every behaviour and raises Application.quitting (once).</summary>
        public static void Shutdown()
        {
            if (quitting)
            {
                return;
            }
            quitting = true;
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                b.Call(b.Methods.OnApplicationQuit);
            }
            Application.RaiseQuitting();
        }

        /// <summary>The exit code given to Application.Quit.</summary>
        public static int ExitCode { get; private set; }

        internal static void RequestQuit(int exitCode)
        {
            ExitCode = exitCode;
            QuitRequested = true;
        }

        private static void Raise(Action handler)
        {
            if (handler == null)
            {
                return;
            }
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void RunPosted()
        {
            Action[] actions;
            lock (actionLock)
            {
                if (nextFrameActions.Count == 0)
                {
                    return;
                }
                actions = nextFrameActions.ToArray();
                nextFrameActions.Clear();
            }
            foreach (Action a in actions)
            {
                Raise(a);
            }
        }

        internal static void Register(MonoBehaviour b)
        {
            if (!behaviours.Contains(b))
            {
                behaviours.Add(b);
            }
        }

        internal static void Unregister(MonoBehaviour b)
        {
            behaviours.Remove(b);
        }

        internal static void Track(AsyncOperation op)
        {
            operations.Add(op);
        }

        private static void PollOperations()
        {
            foreach (AsyncOperation op in operations.ToArray())
            {
                bool done;
                try
                {
                    done = op.PollDone();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                }
                if (done)
                {
                    operations.Remove(op);
                    op.Finish();
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new PendingDestroy { Target = obj, AtTime = Time.time + delay });
        }

        private static void RunDestroys()
        {
            foreach (PendingDestroy d in destroyQueue.ToArray())
            {
                if (d.AtTime <= Time.time)
                {
                    destroyQueue.Remove(d);
                    try
                    {
                        d.Target.DestroyNow();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            c.Done = true;
            coroutines.Remove(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Owner == (object)owner && match(c))
                {
                    StopCoroutine(c);
                }
            }
        }

        /// <summary>Steps every coroutine whose wait is over (end-of-frame ones only when asked).</summary>
        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Done)
                {
                    continue;
                }
                if (ReadyToResume(c, endOfFrame))
                {
                    Advance(c);
                }
            }
        }

        private static bool ReadyToResume(Coroutine c, bool endOfFrame)
        {
            object wait = c.Waiting;
            if (wait is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= c.ResumeTime;
            }
            Coroutine other = wait as Coroutine;
            if (other != null)
            {
                return other.Done;
            }
            AsyncOperation op = wait as AsyncOperation;
            if (op != null)
            {
                return op.isDone;
            }
            return Time.frameCount > c.YieldFrame;
        }

        /// <summary>Runs the coroutine until its next wait (or its end).</summary>
        private static void Advance(Coroutine c)
        {
            while (!c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.Owner);
                    Finish(c);
                    return;
                }
                if (c.Done)
                {
                    return;
                }
                if (!more)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    c.Stack.Push(nested);
                    if (nested is CustomYieldInstruction)
                    {
                        // A custom wait is checked first on the next frame.
                        c.Waiting = null;
                        c.YieldFrame = Time.frameCount;
                        return;
                    }
                    continue;
                }
                c.Waiting = yielded;
                c.YieldFrame = Time.frameCount;
                WaitForSeconds seconds = yielded as WaitForSeconds;
                if (seconds != null)
                {
                    c.ResumeTime = Time.time + seconds.Seconds;
                }
                Coroutine other = yielded as Coroutine;
                if (other != null && other.Done)
                {
                    continue;
                }
                AsyncOperation op = yielded as AsyncOperation;
                if (op != null && op.isDone)
                {
                    continue;
                }
                return;
            }
        }

        /// <summary>Ends a coroutine; those waiting for it go on at once, as in the engine.</summary>
        private static void Finish(Coroutine c)
        {
            c.Done = true;
            coroutines.Remove(c);
            foreach (Coroutine waiting in coroutines.ToArray())
            {
                if (!waiting.Done && waiting.Waiting == (object)c)
                {
                    Advance(waiting);
                }
            }
        }

        internal static void CancelInvokes(MonoBehaviour owner, string name)
        {
            invokes.RemoveAll(i => i.Owner == (object)owner && (name == null || i.Name == name));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.AtTime > Time.time)
                {
                    continue;
                }
                if (i.Owner.destroyed)
                {
                    invokes.Remove(i);
                    continue;
                }
                if (i.RepeatRate > 0f)
                {
                    i.AtTime += i.RepeatRate;
                }
                else
                {
                    invokes.Remove(i);
                }
                if (i.Owner.isActiveAndEnabled || i.RepeatRate <= 0f)
                {
                    i.Owner.Call(i.Method);
                }
            }
        }

        private sealed class PendingDestroy
        {
            public Object Target;
            public float AtTime;
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Name;
            public System.Reflection.MethodInfo Method;
            public float AtTime;
            public float RepeatRate;
        }
    }
}
