// Stand-in for the block IDE's IDEGUI.UIManager (the block IDE is not here): the IDE's UI, reached
// through its global context.
namespace IDEGUI
{
    /// <summary>The block IDE's UI: its panels, reached through <see cref="GlobalContext"/>.</summary>
    public class UIManager
    {
        /// <summary>The IDE's shared context, which holds the UI manager.</summary>
        public static UIContext GlobalContext { get; } = new UIContext();

        /// <summary>The stage's asset panel (roles, sounds, materials).</summary>
        public StageAssetPanel StageAssetPanel { get; } = new StageAssetPanel();

        /// <summary>The panel listing the current target's costumes, backdrops and sounds.</summary>
        public RoleEditorPanelView RolesEditorPanel { get; } = new RoleEditorPanelView();
    }
}
