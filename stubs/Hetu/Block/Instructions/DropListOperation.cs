// Stand-in for the block IDE's Hetu.Block.Instructions.DropListOperation (the block IDE is not
// here): a block parameter chosen from a list.
using System;
using VeryFS.Creation.Runtime;

namespace Hetu.Block.Instructions
{
    /// <summary>
    /// A parameter chosen from a list. It reports the chosen value; until one is chosen, the
    /// first entry's value.
    /// </summary>
    public class DropListOperation : Operation
    {
        private readonly string[] mItems;
        private bool mChosen;

        public DropListOperation()
            : this((string[])null)
        {
        }

        public DropListOperation(string[] items)
        {
            mItems = items ?? Array.Empty<string>();
        }

        /// <summary>The entries to show for <paramref name="stack"/>.</summary>
        public virtual string[] GetItems(IInstructionStack stack)
        {
            return mItems;
        }

        /// <summary>The entries and values to show for <paramref name="stack"/>.</summary>
        public virtual DropListItem GetDropListItem(IInstructionStack stack)
        {
            return new DropListItem(GetItems(stack));
        }

        /// <summary>Chooses <paramref name="val"/>.</summary>
        public virtual void SetValue(string val)
        {
            mChosen = true;
            mValue.Set(val);
        }

        public override SimpleValue ReturnValue(IInstructionStack stack)
        {
            if (!mChosen)
            {
                var item = GetDropListItem(stack);
                if (item != null && item.values.Length > 0)
                {
                    mValue.Set(item.values[0]);
                }
            }
            return mValue;
        }
    }
}
