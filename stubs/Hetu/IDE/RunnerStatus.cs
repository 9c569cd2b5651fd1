// Stand-in for the block IDE's Hetu.IDE.RunnerStatus (the block IDE is not here): the state of the
// project runner.
namespace Hetu.IDE
{
    /// <summary>The state of the project runner.</summary>
    public enum RunnerStatus
    {
        Pending,
        Loading,
        Running,
        Failed,
        Fault,
    }
}
