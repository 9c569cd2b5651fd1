/*
 * Holds one directed link between two course nodes, read from config by node id, with the
 * variables it listens to and an optional condition script that gates the jump.
 */
using System.Linq;
using LitJson;

namespace Dravilix.Morton3D.Player.Config
{
    public class CourseEdge
    {
        public int from = 0;
        public int to = 0;

        public string[] listenVars;
        public string conditionCodeScript; //触发语句，为空则永真，即有listenVars的情况下，listenVars发生变化后，为null时立即跳转下一个节点；但如果为非空，则需要触发语句为真的时候才跳转下一节点

        public CourseEdge()
        {
        }
        public CourseEdge(IConfig config)
        {
            // Both ids are required: a missing key throws KeyNotFoundException, while a key
            // holding null reads as 0.
            this.from = config.ReadInt("sourceNodeId");
            this.to = config.ReadInt("targetNodeId");
            this.listenVars = config.ReadStringArray("listenVars");
            this.conditionCodeScript = config.ReadString("conditionCodeScript");
        }
    }
}
