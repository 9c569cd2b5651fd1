/*
 * Decides which blocks scripts on UI view sprites may use. A block qualifies when its name is
 * listed in UIConsts.careBlocks or its define accepts UIView as an object type. GetBlockTemplates
 * then drops base templates that the target's SpriteUIView rejects in IsValidBlock, whose default
 * case calls StaticIsTargetBlock again.
 */
using Hetu.IDE;
using System;
using Hetu.Block;
using VeryFS.Creation.Runtime;

namespace Scripts.Hotfix
{
    [HetuExtension("UI")]
    public class SpriteUIViewAPI : SpriteAPI
    {
        public override bool IsInstance(Sprite target)
        {
            return target is SpriteUIView;
        }

        protected override bool IsTargetBlock(Block block)
        {
            return StaticIsTargetBlock(block);
        }

        public static bool StaticIsTargetBlock(Block block)
        {
            if (UIConsts.careBlocks.Contains(block.define.Name))
            {
                return true;
            }

            return block.define.IsValidObjectType(typeof(UIView));
        }

        public override Block[] GetBlockTemplates(IInstructionStack stack, string category, bool removeVariableBlocksIfNoVariable = true)
        {
            var blocks = base.GetBlockTemplates(stack, category, removeVariableBlocksIfNoVariable);
            var lstblocks = new System.Collections.Generic.List<Block>();
            lstblocks.AddRange(blocks);

            var view = stack.Target as UIView;
            if (view != null)
            {
                var project = ProjectRunner.Instance.Project as CreativeProject;
                var sprite = project.SpriteManager.FindSpriteFromObject(view);
                // When no sprite wraps the view, the templates are returned unfiltered.
                if (sprite != null)
                {
                    lstblocks.RemoveAll(x => !sprite.IsValidBlock(x));
                }
            }


            return lstblocks.ToArray();
        }
    }
}
