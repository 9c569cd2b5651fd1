// Stand-in for the block IDE's ScratchIDE.Proxy.ScratchIDEMode (the block IDE is not here): which
// Scratch runtime the IDE page loads.
namespace ScratchIDE.Proxy
{
    /// <summary>Which Scratch runtime the IDE page loads.</summary>
    public enum ScratchIDEMode
    {
        PureSB3Mode,
        HardwareSB3Mode,
        RabbitRobotPython,
    }
}
