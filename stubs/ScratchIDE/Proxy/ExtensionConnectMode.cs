// Stand-in for the block IDE's ScratchIDE.Proxy.ExtensionConnectMode (the block IDE is not here):
// how a board's modules connect (the values ExtensionManager.GetExtensionMode returns).
namespace ScratchIDE.Proxy
{
    /// <summary>How a board's modules connect.</summary>
    public static class ExtensionConnectMode
    {
        /// <summary>The board is not known to the IDE.</summary>
        public const int None = 0;

        /// <summary>The modules are added through the IDE.</summary>
        public const int IDE = 1;
    }
}
