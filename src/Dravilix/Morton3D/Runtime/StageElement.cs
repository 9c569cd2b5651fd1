/*
 * Base for everything placed on the stage, carrying a name and an id, with empty Dispose and
 * per-frame OnUpdate hooks for subclasses.
 */
using FairyGUI;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 舞台上用来表达内容的各种元素：图片、文字、特效等
    /// </summary>
    public abstract class StageElement : EventDispatcher
    {
        public string name;

        /// <summary>
        /// 元素的唯一id，保留0-65535之间的数值
        /// </summary>
        public int id;

        public virtual void Dispose()
        {
        }

        public virtual void OnUpdate()
        {
        }
    }
}
