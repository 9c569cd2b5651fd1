// Stand-in for the block IDE's Hetu.Block.UI.ContextMenu (the block IDE is not here): the editor's
// right-click menu and its copy/paste board.
using LitJson;

namespace Hetu.Block.UI
{
    /// <summary>The editor's right-click menu; holds what was copied for pasting.</summary>
    public class ContextMenu
    {
        /// <summary>What was copied: its kind and data.</summary>
        public class CopyPasteData
        {
            public string type;
            public JsonData value;
        }

        private static ContextMenu sInst;

        public static ContextMenu inst => sInst ?? (sInst = new ContextMenu());

        /// <summary>What was copied last (null: nothing).</summary>
        public CopyPasteData CopyData;
    }
}
