// Stand-in for UniTask's Cysharp.Threading.Tasks.PlayerLoopTiming (the library is not here): the
// point of the frame at which a wait resumes.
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
}
