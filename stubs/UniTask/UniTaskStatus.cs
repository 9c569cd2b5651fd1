// Stand-in for UniTask's Cysharp.Threading.Tasks.UniTaskStatus (the library is not here): the state
// of a task.
namespace Cysharp.Threading.Tasks
{
    /// <summary>The state of a <see cref="UniTask"/>.</summary>
    public enum UniTaskStatus
    {
        Pending,
        Succeeded,
        Faulted,
        Canceled
    }
}
