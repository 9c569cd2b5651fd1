// Stand-in for the block IDE's Hetu.IDE.StorageState (the block IDE is not here): the state of a
// cloud storage operation.
namespace Hetu.IDE
{
    /// <summary>The state of a cloud storage operation.</summary>
    public enum StorageState
    {
        Invalid,
        Unavailable,
        Completed,
        Failed,
    }
}
