namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// What a node reports after a tick. The app's nodes spell the same status in several ways, so
    /// each status has its aliases: a node that has not started yet is <see cref="Ready"/> (0, the
    /// value nodes reset their own state to); one that is still working is <see cref="Running"/>;
    /// one that has finished is <see cref="Success"/> or <see cref="Failure"/>.
    /// <see cref="Suspended"/> is a status of its own that counts as still working, so a node can
    /// tell it apart from Running in its own state.
    /// </summary>
    public enum BTNodeStatus
    {
        Ready = 0,
        Idle = Ready,
        INIT = Ready,
        Invalid = Ready,
        Inactive = Ready,

        Running = 1,
        RUNNING = Running,
        Busy = Running,
        Wait = Running,

        Success = 2,
        Succeeded = Success,
        Succeed = Success,
        SUCCESS = Success,
        Completed = Success,

        Failure = 3,
        Fail = Failure,
        Failed = Failure,
        FAILURE = Failure,
        FAILED = Failure,
        Canceled = Failure,

        Suspended = 4,
    }
}
