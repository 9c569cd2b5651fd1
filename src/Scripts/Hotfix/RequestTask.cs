/*
 * Models one request as a small state machine. A queue activates a task and starts it; the task
 * then reports Success, Error or Failed, or returns to Inactivate on cancel. Each transition sets
 * the status, runs a protected hook for subclasses, and then raises a static event, gated by a
 * per-task bitmask. The queue reads the virtual values for try count, request spacing and loop
 * spacing to decide retries, re-adds and delays. WaitResult lets async callers poll for the
 * outcome.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix {

    public abstract class RequestResponse {
        public int errorCode;
        public string errorMessage;
        public LitJson.JsonData data;


    }

    public abstract class RequestTask {

        public enum Status {
            Inactivate,
            Activated,
            Running,
            Success,
            Error,
            Failed
        }

        protected CancellationTokenSource _source;

        /// <summary>
        /// Static, so one subscription receives transitions from tasks of every type;
        /// RequestTaskQueue subscribes here and filters by type.
        /// </summary>
        public static Action<RequestTask> OnStatusChangedEvent;

        private float _lastRequestTime;
        private int _tryCount;
        private object _context;
        private int _statusEventMask;
        private bool _canceled;
        private RequestResponse _response;


        public RequestResponse response {
            get => _response;
            protected set {
                if (_response != null) {
                    _response = null;
                }

                _response = value;
            }
        }

        public virtual float requestInterval => 0;

        public virtual float loopInterval => 0;

        public virtual int retryCount => 3;

        public virtual bool addToFailedQueue => false;

        public object context {
            get => _context;
            set => _context = value;
        }

        public Status status {
            get; private set;
        }

        public float delay { get; private set; }

        /// <summary>
        /// Spacing is measured from the last Activate. For example, with requestInterval 2 and
        /// activation at time 10, this stays false until Time.time reaches 12; an interval of zero
        /// or less always allows.
        /// </summary>
        public bool CanRequest => requestInterval > 0 ? UnityEngine.Time.time - _lastRequestTime >= requestInterval : true;

        /// <summary>
        /// _tryCount counts Starts since the last Activate, so with the default of 3 a task gets
        /// three attempts before it stops being retryable.
        /// </summary>
        public bool CanRetry => _tryCount < retryCount;

        public bool IsLoop => loopInterval > 0;


        /// <summary>
        /// Equality is by runtime type only, so any two tasks of the same class are equal. Queue
        /// lookups with IndexOf, Contains and Remove therefore treat them as one entry, and a newly
        /// built task matches an older instance of its class.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (GetType() == obj.GetType()) {
                return true;
            }

            return false;
        }

        public override int GetHashCode() {
            return GetType().GetHashCode();
        }

        public RequestTask(object context) {
            _context = context;
            // -1 sets every bit, so every status raises events until EnableStatusEvent clears one.
            _statusEventMask = -1;
        }

        public void EnableStatusEvent(Status status, bool enable) {
            if (enable) {
                // The bit index is the enum value; for example, Error (4) maps to bit value 16.
                _statusEventMask |= 1 << (int)status;
            } else {
                _statusEventMask &= ~(1 << (int)status);
            }
        }

        public void ClearResponse() {
            if (response != null) {
            }
        }

        public void Activate() {
            status = Status.Activated;

            _lastRequestTime = UnityEngine.Time.time;

            // Resetting here is what gives a re-activated task a fresh set of tries; queue retries
            // pass reInit false so the count is kept.
            _tryCount = 0;

            _canceled = false;

            OnActivate();

            FireStatusEvent();
        }

        public void Start() {
            status = Status.Running;

            _tryCount++;

            StartAsync();

            FireStatusEvent();
        }

        /// <summary>
        /// Declared async void so Start does not wait on it; an exception from OnStart becomes an
        /// Error transition instead of escaping.
        /// </summary>
        private async void StartAsync() {
            try {
                await OnStart();
            } catch (Exception e) {
                Error($"{e}");
            }
        }

        public void Finished() {
            status = Status.Success;

            OnFinished();

            FireStatusEvent();
        }

        public void Error(string error) {
            HotLog.Info($"[RequestTask]Error message={error}, task={GetType()}");

            status = Status.Error;

            OnError(error);

            FireStatusEvent();
        }

        public void Failed() {
            status = Status.Failed;

            OnFailed();

            FireStatusEvent();
        }

        public void Cancel() {
            status = Status.Inactivate;

            _canceled = true;

            if (_source != null) {
                _source.Cancel();
                _source = null;
            }

            OnCancel();

            FireStatusEvent();
        }

        public void SetDelay(float time) {
            delay = time;
        }

        public void Update() {
            OnUpdate();
        }

        protected virtual void OnActivate() {

        }

        protected virtual async FSTask OnStart() {
            await FSTask.CompletedTask;
        }

        protected virtual void OnFinished() {

        }

        protected virtual void OnError(string error) {

        }

        protected virtual void OnFailed() {

        }

        protected virtual void OnCancel() {

        }

        protected virtual void OnUpdate() {

        }

        public override string ToString() {
            return GetType().Name ?? "";
        }

        public async FSTask<RequestResponse> WaitResult() {
            // Polls once per end of frame. Only Success or a cancel end the loop; Error and Failed
            // keep it waiting.
            while (!(status == Status.Success || _canceled)) {
                await new UnityEngine.WaitForEndOfFrame().AsTask();
            }

            return response;
        }

        private void FireStatusEvent() {
            // When the status bit is cleared, both the static event and the virtual hook are
            // skipped.
            if ((_statusEventMask & (1 << (int)status)) != 0) {
                OnStatusChangedEvent?.Invoke(this);

                HandleStatusChanged(status);
            }
        }

        protected virtual void HandleStatusChanged(Status status) {
            OnStatusChanged(status);
        }

        protected virtual void OnStatusChanged(Status status) {
        }
    }

}
