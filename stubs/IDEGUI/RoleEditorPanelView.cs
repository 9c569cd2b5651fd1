// Stand-in for the block IDE's IDEGUI.RoleEditorPanelView (the block IDE is not here): the panel
// that lists the current target's costumes, backdrops or sounds.
using System;

namespace IDEGUI
{
    /// <summary>The role editor panel: its lists are refreshed by kind.</summary>
    public class RoleEditorPanelView
    {
        /// <summary>The lists the panel shows (order as the IDE's tabs; the real numbers are not known).</summary>
        public enum ItemType
        {
            Costumes,
            Backgrounds,
            Sounds,
        }

        /// <summary>Raised when a list is refreshed.</summary>
        public event Action<ItemType> ListUpdated;

        /// <summary>Refreshes the <paramref name="type"/> list.</summary>
        public void UpdateList(ItemType type)
        {
            ListUpdated?.Invoke(type);
        }
    }
}
