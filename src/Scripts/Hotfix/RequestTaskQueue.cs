/*
 * Schedules request tasks from the app update loop, with up to MaxSimultaneous of them running at
 * once. Tasks move between the pending, running, delay, failed and cleanup lists. Each update
 * first releases the cleanup list and starts pending tasks from the head. It then sorts finished
 * running tasks into retry, failure or loop delay, and wakes delayed tasks whose time has come.
 * The first Add or AddDelay hooks the queue into AppModule.onUpdate and the static task status
 * event, and Cancel unhooks it. List lookups use the task's type-based Equals, so another instance
 * of the same class counts as the same entry.
 */
using System;
using System.Collections.Generic;

using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;


namespace Scripts.Hotfix {

    public abstract class RequestTaskQueue<T> where T : RequestTask {
        protected List<T> _queue;
        protected List<T> _runningQueue;
        protected List<T> _failedQueue;
        /// <summary>
        /// Entries keep an absolute wake time in task.delay, which is compared against Time.time.
        /// </summary>
        protected List<T> _delayQueue;
        /// <summary>
        /// Tasks that have left the running list wait here until the next update, which calls
        /// ClearResponse on them.
        /// </summary>
        protected List<T> _cleanupQueue;
        protected List<T> _finishedQueue;

        private bool _isStarted;

        public Action<T> OnStatusChangedEvent;
        /// <summary>
        /// A static field in a generic class, so each closed queue type has its own flag.
        /// </summary>
        public static bool enableDebug;

        protected virtual int MaxSimultaneous => 10;

        protected RequestTaskQueue() {
            _queue = new List<T>();
            _runningQueue = new List<T>();
            _failedQueue = new List<T>();
            _delayQueue = new List<T>();
            _cleanupQueue = new List<T>();
            _finishedQueue = new List<T>();
        }

        /// <summary>
        /// Because lookup uses type equality, running returns the instance already running, which
        /// may be a different object from task.
        /// </summary>
        public bool IsRunning(T task, out T running) {
            int index = _runningQueue.IndexOf(task);

            running = null;

            if (index != -1) {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTask<{GetType().Name}>]task {task} is running, ignore it!");
                }

                running = _runningQueue[index];

                return true;
            }

            return false;
        }

        public bool ExistFailed() {
            return _failedQueue.Count > 0;
        }

        public T Add(T task, bool reInit = true) {
            if (!_isStarted) {
                _isStarted = true;

                AppModule.onUpdate += Update;

                RequestTask.OnStatusChangedEvent += HandleTaskStatusChangedEvent;
            }

            // A running task of the same class wins: the caller gets that instance, and the passed
            // task is not queued.
            int index = _runningQueue.IndexOf(task);
            if (index != -1) {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTask<{GetType().Name}>]task {task} is running, ignore it!");
                }

                return _runningQueue[index];
            }

            if (_failedQueue.Contains(task)) {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTas<{GetType().Name}>]task {task} is removed from failed queue");
                }

                _failedQueue.Remove(task);
            }

            if (_delayQueue.Contains(task)) {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTas<{GetType().Name}>]task {task} is removed from delay queue");
                }

                _delayQueue.Remove(task);
            }

            // An entry that is already pending moves to the head only if CanRequest allows it.
            // Otherwise it keeps its place and the stored instance stays, though the passed task
            // is still returned.
            if (_queue.Contains(task)) {
                if (task.CanRequest) {
                    if (enableDebug) {
                        HotLog.Debug($"[RequestTask<{GetType().Name}>]task {task} is in wait queue, insert it to head");
                    }
                    _queue.Remove(task);

                    _queue.Insert(0, task);

                    // With reInit false the try count and last request time are kept, which
                    // retries and delay wake-ups rely on.
                    if (reInit) {
                        task.Activate();
                    }
                }
            } else {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTask<{GetType().Name}>]task {task} is added to queue");
                }

                _queue.Add(task);

                if (reInit) {
                    task.Activate();
                }
            }

            return task;
        }

        /// <summary>
        /// delay is an absolute Time.time value, not a duration; Update passes the current time
        /// plus loopInterval.
        /// </summary>
        public void AddDelay(T task, float delay) {
            if (!_isStarted) {
                _isStarted = true;

                AppModule.onUpdate += Update;

                RequestTask.OnStatusChangedEvent += HandleTaskStatusChangedEvent;
            }

            if (_runningQueue.Contains(task)) {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTask<{GetType().Name}>]AddDelay task {task} is running, ignore it!");
                }

                return;
            }

            if (_queue.Contains(task)) {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTas<{GetType().Name}>]AddDelay task {task} is removed from queue");
                }

                return;
            }

            if (_failedQueue.Contains(task)) {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTas<{GetType().Name}>]AddDelay task {task} is removed from failed queue");
                }

                _failedQueue.Remove(task);
            }

            int index = _delayQueue.IndexOf(task);

            // Set before the comparison, so the earlier of the two wake times wins. For example, a
            // stored wake at 12 is replaced by a new one at 10, while a new 15 leaves the 12 in
            // place.
            task.SetDelay(delay);

            if (index != -1) {
                var t = _delayQueue[index];

                if (t.delay > task.delay) {
                    if (enableDebug) {
                        HotLog.Debug($"[RequestTas<{GetType().Name}>]AddDelay task {task} is before {t}");
                    }

                    _delayQueue.Remove(t);

                    _delayQueue.Add(task);
                } else {
                    if (enableDebug) {
                        HotLog.Debug($"[RequestTas<{GetType().Name}>]AddDelay task {task} is after {t}, ignore it");
                    }
                }

            } else {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTas<{GetType().Name}>]AddDelay task {task}");
                }

                _delayQueue.Add(task);
            }
        }

        /// <summary>
        /// The pending, failed and delay lists are emptied without cancelling their tasks; only
        /// running tasks get Cancel.
        /// </summary>
        public void Cancel() {
            _isStarted = false;

            _queue.Clear();
            _failedQueue.Clear();
            _delayQueue.Clear();

            foreach (var task in _runningQueue) {
                task.Cancel();
            }

            _runningQueue.Clear();

            AppModule.onUpdate -= Update;

            RequestTask.OnStatusChangedEvent -= HandleTaskStatusChangedEvent;
        }

        public void Remove(T task) {
            if (_runningQueue.Contains(task)) {
                task.Cancel();
            }

            _runningQueue.Remove(task);
            _queue.Remove(task);
            _failedQueue.Remove(task);
            _delayQueue.Remove(task);
        }

        public void RemoveFromContext(object context) {
            try {
                // The index advances only when nothing was removed, because Remove shrinks the
                // list and shifts the next task into slot i.
                for (int i = 0; i < _runningQueue.Count;) {
                    var task = _runningQueue[i];

                    // Contexts are matched with Equals here, and tasks with a null context are
                    // never removed.
                    if (task.context != null && task.context.Equals(context)) {
                        Remove(task);
                    } else {
                        i++;
                    }
                }

                for (int i = 0; i < _delayQueue.Count;) {
                    var task = _delayQueue[i];

                    if (task.context != null && task.context.Equals(context)) {
                        Remove(task);
                    } else {
                        i++;
                    }
                }

                for (int i = 0; i < _failedQueue.Count;) {
                    var task = _failedQueue[i];

                    if (task.context != null && task.context.Equals(context)) {
                        Remove(task);
                    } else {
                        i++;
                    }
                }
            } catch (Exception e) {
                UnityEngine.Debug.Log($"[RequestTask]RemoveFromContext error, e={e}");
            }


        }

        public bool ExistAny(object context) {
            // Compares contexts with ==, which for object means reference identity; a running task
            // counts only while its status is still Running.
            if (_queue.Find(x => x.context == context) != null) {
                return true;
            }

            if (_runningQueue.Find(x => x.context == context && x.status == RequestTask.Status.Running) != null) {
                return true;
            }

            return false;
        }

        public virtual void Retry() {
            HotLog.Debug($"[RequestTask<{GetType().Name}>]Retry, failed queue {_failedQueue.Count}");

            // Each failed task goes back through Add with reInit true, so it is activated again
            // with a fresh try count.
            while (_failedQueue.Count > 0) {
                T task = _failedQueue[0];
                _failedQueue.RemoveAt(0);
                Add(task, true);
            }
        }

        private void Update() {
            // Holds the absolute Time.time, despite the name; the loop and delay checks compare it
            // against task.delay.
            float delta = UnityEngine.Time.time;

            // Tasks moved here during the previous update are handed to ClearResponse before
            // anything new starts.
            while (_cleanupQueue.Count > 0) {
                T task = _cleanupQueue[0];
                task.ClearResponse();
                _cleanupQueue.RemoveAt(0);
            }

            if (_runningQueue.Count < MaxSimultaneous) {
                // Starts no more than the free slots allow. For example, with a maximum of 10, 7
                // running and 5 pending, 3 start now and 2 wait.
                int id = UnityEngine.Mathf.Min(_queue.Count, MaxSimultaneous - _runningQueue.Count);

                if (enableDebug && id > 0) {
                    HotLog.Debug($"[RequestTask]<{GetType().Name}>task in running {_runningQueue.Count}, pending {_queue.Count}, will add {id}, max {MaxSimultaneous}");
                }

                for (int i = 0; i < id; i++) {
                    T task = _queue[0];
                    _runningQueue.Add(task);
                    _queue.RemoveAt(0);
                    task.Start();
                }
            }

            for (int i = 0; i < _runningQueue.Count;) {
                T task = _runningQueue[i];
                task.Update();

                // Any status other than Running, including Success, Failed or a cancel, takes the
                // task off the running list.
                if (task.status != RequestTask.Status.Running) {
                    _runningQueue.RemoveAt(i);

                    _cleanupQueue.Add(task);

                    if (task.status == RequestTask.Status.Error) {
                        // A retry re-enters at the tail of the pending list without Activate, so
                        // the try count keeps climbing; with retryCount 3, the third error leads
                        // to Failed.
                        if (task.CanRetry) {
                            if (enableDebug) {
                                HotLog.Debug("[RequestTask]task {0} failed, retry it", task.GetType().Name);
                            }
                            Add(task, false);
                        } else {
                            // Without addToFailedQueue the task is dropped, and Retry cannot bring
                            // it back.
                            if (task.addToFailedQueue) {
                                if (enableDebug) {
                                    HotLog.Debug("[RequestTask]task {0} failed, add to failed queue=>{1}", task.GetType().Name, task.addToFailedQueue);
                                }
                                _failedQueue.Add(task);
                            }
                            task.Failed();
                        }
                    } else if (task.IsLoop) {
                        if (enableDebug) {
                            HotLog.Debug("[RequestTask]task {0} is loop type, add to delay queue", task.GetType().Name);
                        }
                        // Only tasks that did not end in Error reach this point. A loop task is
                        // rescheduled for the current time plus its interval; for example, 20 + 5
                        // wakes at 25.
                        AddDelay(task, delta + task.loopInterval);
                    }
                } else {
                    i++;
                }
            }

            for (int i = 0; i < _delayQueue.Count;) {
                T task = _delayQueue[i];

                // Woken tasks go to the pending list without reactivation and start on a later
                // update, since the start step has already run.
                if (delta >= task.delay) {
                    if (enableDebug) {
                        HotLog.Debug($"[RequestTask]<{GetType().Name}>Task {task} awake");
                    }
                    _delayQueue.RemoveAt(i);

                    Add(task, false);
                } else {
                    i++;
                }
            }
        }

        private void HandleTaskStatusChangedEvent(RequestTask task) {
            // IsSubclassOf is true only for strict subclasses, so a task whose runtime type is
            // exactly T is not forwarded. Matching tasks that live in other queues are forwarded
            // too.
            if (task.GetType().IsSubclassOf(typeof(T))) {
                if (enableDebug) {
                    HotLog.Debug($"[RequestTask]<{typeof(T).Name}>Task {task} status changed, status=>{task.status}");
                }

                OnStatusChangedEvent?.Invoke(task as T);
            }
        }
    }
}
