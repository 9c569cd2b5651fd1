// Stand-in for UniTask's Cysharp.Threading.Tasks.PlayerLoopTiming and UniTaskStatus (the library
// is not here): the point of the frame at which a wait resumes, and the state of a task.
namespace Cysharp.Threading.Tasks
{
    /// <summary>Where in the frame a frame-based wait resumes (all run on the frame tick here).</summary>
    public enum PlayerLoopTiming
    {
        Initialization,
        LastInitialization,
        EarlyUpdate,
        LastEarlyUpdate,
        FixedUpdate,
        LastFixedUpdate,
        PreUpdate,
        LastPreUpdate,
        Update,
        LastUpdate,
        PreLateUpdate,
        LastPreLateUpdate,
        PostLateUpdate,
        LastPostLateUpdate
    }

    /// <summary>The state of a <see cref="UniTask"/>.</summary>
    public enum UniTaskStatus
    {
        Pending,
        Succeeded,
        Faulted,
        Canceled
    }
}
