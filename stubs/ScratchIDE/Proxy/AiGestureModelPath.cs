// Stand-in for the block IDE's ScratchIDE.Proxy.AiGestureModelPath (the block IDE is not here):
// where the hand-gesture model runs.
namespace ScratchIDE.Proxy
{
    /// <summary>Where the hand-gesture model runs.</summary>
    public enum AiGestureModelPath
    {
        Auto,
        Local,
        Network,
    }
}
