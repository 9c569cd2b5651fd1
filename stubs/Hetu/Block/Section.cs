// Stand-in for the block IDE's Hetu.Block.Section (the block IDE is not here): one row of a block,
// made of labels and parameters.
using System.Collections.Generic;
using System.Text;
using Hetu.Block.Instructions;

namespace Hetu.Block
{
    /// <summary>A row of a block: labels and parameters in order. Each Add returns the section.</summary>
    public class Section
    {
        private readonly List<object> mItems = new List<object>();
        private readonly List<Operation> mParameters = new List<Operation>();

        /// <summary>The block this section belongs to.</summary>
        public readonly Block owner;

        public Section(Block owner)
        {
            this.owner = owner;
        }

        /// <summary>The parameters of this section, in order.</summary>
        public IList<Operation> Parameters => mParameters;

        /// <summary>Adds a fixed text.</summary>
        public Section AddLabel(string text)
        {
            mItems.Add(text);
            return this;
        }

        /// <summary>Adds a parameter that starts at <paramref name="defaultValue"/>.</summary>
        public Section AddVariable(string defaultValue, VariablePopupType type = VariablePopupType.Text)
        {
            return AddParameter(new LiteralOperation(defaultValue, type));
        }

        /// <summary>Adds a parameter chosen from a drop list.</summary>
        public Section AddVariable(DropListOperation dropList)
        {
            return AddParameter(dropList);
        }

        /// <summary>Adds a drop list that cannot take a reporter block.</summary>
        public Section AddFixedDroplist(DropListOperation dropList)
        {
            return AddParameter(dropList);
        }

        /// <summary>Adds a drop list of fixed items.</summary>
        public Section AddFixedDroplist(string[] items)
        {
            return AddParameter(new DropListOperation(items));
        }

        private Section AddParameter(Operation operation)
        {
            operation.block = owner;
            mItems.Add(operation);
            mParameters.Add(operation);
            return this;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var item in mItems)
            {
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                if (item is Operation op)
                {
                    sb.Append('(').Append(op.ReturnValue(null).AsString).Append(')');
                }
                else
                {
                    sb.Append(item);
                }
            }
            return sb.ToString();
        }
    }
}
