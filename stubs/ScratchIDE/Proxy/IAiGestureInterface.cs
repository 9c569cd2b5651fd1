// Stand-in for the block IDE's ScratchIDE.Proxy.IAiGestureInterface (the block IDE is not here): what the IDE's gesture blocks talk to; the app's AiGestureProxy is one.
namespace ScratchIDE.Proxy
{
    /// <summary>What the IDE's gesture blocks talk to. The stand-in IDE calls nothing on it.</summary>
    public interface IAiGestureInterface
    {
    }
}
