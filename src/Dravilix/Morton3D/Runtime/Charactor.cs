/*
 * Holds no state or behavior; its constructor does nothing.
 */
using FairyGUI;

namespace Dravilix.Morton3D.Runtime
{
    public class Charactor
    {
        public Charactor()
        {

        }
    }
}
