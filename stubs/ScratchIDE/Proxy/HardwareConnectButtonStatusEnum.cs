// Stand-in for the block IDE's ScratchIDE.Proxy.HardwareConnectButtonStatusEnum (the block IDE is
// not here): the states of the hardware connect button.
namespace ScratchIDE.Proxy
{
    /// <summary>The states of the hardware connect button.</summary>
    public enum HardwareConnectButtonStatusEnum
    {
        CONNECT,
        CONNECTING,
        CONNECT_SUCCESS,
        CONNECT_FAIL,
    }
}
