/*
 * Adds one behavior-tree step that looks up this action's object on the stage as a GUIElement,
 * switches off dragging on its FairyGUI object and reports success at once, without waiting.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class DisableDragAction : ObjectAction
    {
        public DisableDragAction(SceneObject o, IConfig config) : base(o, config) { }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Do("Disable Drag", () =>
            {
                AVGStage stage = AVGStage.Instance;
                GUIElement go = stage.GetElement(obj.uniqueName, true) as GUIElement;
                go.go.draggable = false;
                return BTNodeStatus.Success;
            });
        }
    }
}
