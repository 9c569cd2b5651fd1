/*
 * Base class for per-object actions read from config. The constructor reads the action's id,
 * display name, default flag and type string. Subclasses override BuildBTNode to append their
 * behavior-tree nodes, and BuildVar to register scene variables. ObjectCommand finds an action by
 * object and action id, and then asks it for its nodes and for IsImmediately.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using VeryFS.Framework.Runtime;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Utilities;

using Dravilix.Morton3D.Runtime;
using FairyGUI;

namespace Dravilix.Morton3D.Player.Config
{
    public abstract class ObjectAction {

        public readonly int id;
        public readonly string name;
        public readonly bool isDefault;
        public readonly SceneObject obj;
        /// <summary>
        /// The initializer is always overwritten by the constructor, which falls back to "unknown"
        /// when the key is absent.
        /// </summary>
        public readonly string actionType = "default";

        protected  ObjectAction(SceneObject o, IConfig config) {

            obj = o;
            id = config.ReadInt("actionId");
            name = config.ReadString("actionName", "noName");
            isDefault = config.ReadBool("isDefault", false);
            actionType = config.ReadString("actionType", "unknown");
        }

        public virtual void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // The base version only logs a warning and adds no node, so a subclass that does not
            // override this contributes nothing to the tree.
            MortonLog.Warn(GetType().Name + ".BuildBTNode() is not support.");
        }

        public virtual void BuildVar(IPlayer player,Scene scene, SceneObject so) { }

        public virtual void Load() { }

        public virtual void Unload() { }

        /// <summary>
        /// Defaults to true; ObjectCommand.IsImmediately returns this value whenever it resolves
        /// the action.
        /// </summary>
        public virtual bool IsImmediately() { return true; }
    }
}
