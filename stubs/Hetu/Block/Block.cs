// Stand-in for the block IDE's Hetu.Block.Block (the block IDE is not here): one block of a script,
// its sections of labels and parameters, and the instruction it runs.
using System.Collections.Generic;
using Hetu.Block.Instructions;
using VeryFS.Creation.Runtime;

namespace Hetu.Block
{
    /// <summary>
    /// A block: made by its <see cref="BlockDefine"/>, laid out in sections of labels and
    /// parameters, and run through its <see cref="Instruction"/>.
    /// </summary>
    public class Block
    {
        private static int sNextId;

        private readonly List<Section> mSections = new List<Section>();

        /// <summary>The service the block belongs to.</summary>
        public readonly BlockService service;

        /// <summary>The definition that made this block.</summary>
        public readonly BlockDefine define;

        /// <summary>The instruction the block runs.</summary>
        public readonly Instruction instruction;

        /// <summary>A number that tells this block from others.</summary>
        public readonly int id;

        /// <summary>The view of the block in the editor, or null when it is not shown.</summary>
        public BlockUI ui;

        public Block(BlockService service, BlockDefine define, Instruction instruction)
        {
            this.service = service;
            this.define = define;
            this.instruction = instruction;
            id = ++sNextId;
            if (instruction != null)
            {
                instruction.block = this;
            }
        }

        /// <summary>All parameters of all sections, in order.</summary>
        public IList<Operation> Parameters
        {
            get
            {
                var list = new List<Operation>();
                foreach (var section in mSections)
                {
                    list.AddRange(section.Parameters);
                }
                return list;
            }
        }

        /// <summary>The section at <paramref name="index"/>; sections up to it are made as needed.</summary>
        public Section GetSection(int index)
        {
            while (mSections.Count <= index)
            {
                mSections.Add(new Section(this));
            }
            return mSections[index];
        }

        /// <summary>The value of parameter <paramref name="index"/> (counted over all sections).</summary>
        public SimpleValue GetParameterValue(IInstructionStack stack, int index)
        {
            var parameters = Parameters;
            if (index < 0 || index >= parameters.Count)
            {
                return new SimpleValue();
            }
            return parameters[index].ReturnValue(stack);
        }

        /// <summary>The text of the block: its labels and parameter values in order.</summary>
        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var section in mSections)
            {
                parts.Add(section.ToString());
            }
            return (define != null ? define.Name + ": " : string.Empty) + string.Join(" ", parts);
        }
    }
}
