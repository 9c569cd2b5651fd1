// Stand-in for the block IDE's Hetu.IDE.SpriteAPI (the block IDE is not here): which blocks the
// palette offers for one kind of sprite.
using System;
using System.Collections.Generic;
using Hetu.Block;

namespace Hetu.IDE
{
    /// <summary>Says which blocks the palette offers for one kind of sprite.</summary>
    public abstract class SpriteAPI
    {
        /// <summary>Extra rule: (sprite, block template) → false hides the template.</summary>
        public static event Func<Sprite, Hetu.Block.Block, bool> BlockTemplatesFilter;

        /// <summary>The block service the templates come from.</summary>
        public static BlockService Service { get; set; }

        /// <summary>Whether this API serves <paramref name="target"/>.</summary>
        public abstract bool IsInstance(Sprite target);

        /// <summary>Whether <paramref name="block"/> belongs to this API's palette.</summary>
        protected virtual bool IsTargetBlock(Hetu.Block.Block block)
        {
            return true;
        }

        /// <summary>
        /// The block templates of <paramref name="category"/> for the stack's target: one block of
        /// each registered define of the category that is a target block of this API and may act
        /// on the target.
        /// </summary>
        public virtual Hetu.Block.Block[] GetBlockTemplates(IInstructionStack stack, string category, bool removeVariableBlocksIfNoVariable = true)
        {
            var list = new List<Hetu.Block.Block>();
            var service = Service;
            if (service == null)
            {
                return list.ToArray();
            }
            var targetType = stack?.Target?.GetType();
            foreach (var define in service.Defines)
            {
                if (category != null && define.Category != category)
                {
                    continue;
                }
                if (targetType != null && !define.IsValidObjectType(targetType))
                {
                    continue;
                }
                var block = define.Create();
                if (IsTargetBlock(block))
                {
                    list.Add(block);
                }
            }
            return list.ToArray();
        }
    }
}
