/*
 * Base for actions on a named stage element. It holds the element name, an optional tween and
 * duration, and a status shared with tween callbacks, which OnEnter resets to 0 so tweens restart
 * on each run. The node name drops the last "Action" from the type name, so a HideAction named bg
 * becomes "Hide bg".
 */
using FairyGUI;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public abstract class StageElementAction : ActionNode
    {
        protected readonly string _elementName;
        protected GTweener _tweener;
        protected float _duration = 0;

        protected BTNodeStatus _tmpstatus = 0;

        protected StageElementAction(string name)
        {
            _elementName = name;
            var typeName = GetType().Name;
            int index = typeName.LastIndexOf("Action", System.StringComparison.Ordinal);
            if (index > 0)
            {
                typeName = typeName.Substring(0, index);
            }
            this.name = typeName + " " + name;
        }

        protected override void OnEnter()
        {
            _tmpstatus = 0;
        }

        protected override void OnReset()
        {
            _tweener?.Kill();
            _tweener = null;
        }
    }
}
