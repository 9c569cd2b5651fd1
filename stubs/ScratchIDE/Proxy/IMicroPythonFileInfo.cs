// Stand-in for the block IDE's ScratchIDE.Proxy.IMicroPythonFileInfo (the block IDE is not here): one file to copy to a MicroPython board; the app's HardwarePythonFileInfo is one.
namespace ScratchIDE.Proxy
{
    /// <summary>A file to copy to a MicroPython board. The stand-in IDE reads nothing of it.</summary>
    public interface IMicroPythonFileInfo
    {
    }
}
