// Stand-in for ZenFulcrum Embedded Browser's ZenFulcrum.EmbeddedBrowser.KeyAction (the browser is
// not here): how Browser.PressKey presses a key.
namespace ZenFulcrum.EmbeddedBrowser
{
    /// <summary>Press, release, or both.</summary>
    public enum KeyAction
    {
        Press,
        Release,
        PressAndRelease
    }
}
