/*
 * Behavior-tree action that holds the tree while the eye-protection view is up. An Active status
 * shows the view for the given source, and the node reports Running for as long as the status
 * reads Show.
 */
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class EyeProtectionAction : LearningAction
    {
        private IActionObject _source;
        public EyeProtectionAction(IPlayer player, IActionObject source) : base(player)
        {
            _source = source;
        }

        protected override BTNodeStatus OnExecute()
        {
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active)
            {
                EyeProtection.Instance.ShowEyeProtectionView(false, true, _source);
            }

            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Show)
            {
                return BTNodeStatus.Running;
            }
            return base.OnExecute();
        }
    }
}
