/*
 * Holds the number of option columns read from config, and keeps 1 when no config is given.
 */
using Dravilix.Morton3D.Player.Config;

namespace Dravilix.Morton3D.Player
{
    public class OptionsArrangementType
    {
        public int columns = 1;  //选项排列列数：1两列，0一列

        public OptionsArrangementType(IConfig config = null)
        {
            if(config != null)
                columns = config.ReadInt("columns", 1);
        }
    }
}
