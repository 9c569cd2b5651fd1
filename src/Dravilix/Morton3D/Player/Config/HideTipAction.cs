/*
 * Hides the tip attached to a scene object. It marks the object's tip as not shown and removes the
 * tip element from the stage when one exists, succeeding in either case.
 */
using UnityEngine;
using FairyGUI;
using VeryFS.BehaviorTree.Runtime;
using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class HideTipAction : StageElementAction
    {
        private readonly string _tipName;

        private SceneObject _targetObject;

        public HideTipAction(SceneObject obj) : base(obj.uniqueName)
        {
            _targetObject = obj;
            this.name = "HideTip " + this.name;
            // The tip element's name is derived from the object's element name, the same way
            // ShowTipAction derives it, so both actions act on one tip.
            _tipName = SceneObject.GetTipUniqueName(_elementName);
        }

        protected override BTNodeStatus OnExecute()
        {
            // Cleared before the lookup, so the flag is false even when no tip element is found.
            _targetObject.tipShow = false;
            AVGStage stage = AVGStage.Instance;
            GUIElement tip = stage.GetElement(_tipName, false) as GUIElement;
            if (tip == null) return BTNodeStatus.Success;

            tip.RemoveFromStage();
            return BTNodeStatus.Success;
        }
    }
}
