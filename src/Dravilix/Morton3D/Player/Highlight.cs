/*
 * Reads one highlighted region of the program code from config. A single "row" key serves as the
 * fallback for both the start row and the end row, and any bound left unset is -1.
 */
using Dravilix.Morton3D.Player.Config;

namespace Dravilix.Morton3D.Player
{
    public class Highlight
    {
        public readonly string id;
        public readonly int startRow;
        public readonly int endRow;
        public readonly int startCol;
        public readonly int endCol;

        public Highlight(IConfig config)
        {
            id = config.ReadString("id", string.Empty);
            startRow = config.ReadInt("startRow", config.ReadInt("row", -1));
            endRow = config.ReadInt("endRow", config.ReadInt("row", -1));
            startCol = config.ReadInt("startCol", -1);
            endCol = config.ReadInt("endCol", -1);
        }
    }
}
