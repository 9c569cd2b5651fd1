// Stand-in for the block IDE's UI context (the block IDE is not here): what the IDE's views share.
namespace IDEGUI
{
    /// <summary>What the IDE's views share: the UI manager.</summary>
    public class UIContext
    {
        /// <summary>The IDE's UI manager.</summary>
        public UIManager uiManager = new UIManager();
    }
}
