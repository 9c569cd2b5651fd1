namespace Platforms
{
    /// <summary>The bridge of the Windows desktop player.</summary>
    public class BridgeWindows : BridgeBase
    {
    }
}
