// Stand-in for the block IDE's ScratchIDE.Proxy.IAIDogInterface (the block IDE is not here): what the IDE's robot-dog blocks talk to; the app's AIDogProxy is one.
namespace ScratchIDE.Proxy
{
    /// <summary>What the IDE's robot-dog blocks talk to. The stand-in IDE calls nothing on it.</summary>
    public interface IAIDogInterface
    {
    }
}
