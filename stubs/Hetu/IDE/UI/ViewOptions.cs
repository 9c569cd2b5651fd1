// Stand-in for the block IDE's Hetu.IDE.UI.ViewOptions (the block IDE is not here): the layer
// options the IDE's windows ask for.
namespace Hetu.IDE.UI
{
    /// <summary>The layer options the IDE's windows ask for (ViewAttribute's layer).</summary>
    public static class ViewOptions
    {

        /// <summary>The core layer, stacking views (each hides the one below).</summary>
        public const int CORELAYER_VIEWSTACK = 1;
    }
}
