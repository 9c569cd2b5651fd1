/*
 * Supplies a block drop-down listing the names of the ad entries that IngameAdsManager reports for
 * the running target. When the chosen value actually changes, it asks the owning block's UI to
 * resync.
 */
using Hetu.IDE;
using System;
using System.Collections.Generic;
using System.Linq;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    using Object = VeryFS.Creation.Runtime.Object;
    using Hetu.Block;
    public class ADContainerList : Hetu.Block.Instructions.DropListOperation
    {
        private Block _owner;
        public ADContainerList(Block owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Builds the options fresh on each call, in the order the manager returns the ads. An
        /// empty ad list gives an empty drop-down.
        /// </summary>
        public override Hetu.Block.Instructions.DropListItem GetDropListItem(Hetu.Block.IInstructionStack stack)
        {
            var target = stack.Target;

            List<string> list = new List<string>();
            
            var addsList = IngameAdsManager.Instance.GetObjectAdsList(target);
            foreach (var skin in addsList)
            {
                list.Add(skin.Name);
            }

            return new Hetu.Block.Instructions.DropListItem(
                list.ToArray()
            );
        }

        public override void SetValue(string val)
        {
            // Equal values are skipped to avoid a needless sync, and a missing owner or UI makes
            // the sync a no-op.
            if (val != this.mValue.AsString)
            {
                base.SetValue(val);
                _owner?.ui?.Sync();
            }
        }
    }
}
