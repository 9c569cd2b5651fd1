// Stand-in for the block IDE's ScratchIDE.Proxy.BlockOperationRecord (the block IDE is not here):
// how often the learner used one kind of block.
using System.Collections.Generic;

namespace ScratchIDE.Proxy
{
    /// <summary>How often the learner used one kind of block (by opcode).</summary>
    public class BlockOperationRecord
    {
        public BlockOperationRecord(string opcode)
        {
            Opcode = opcode;
        }

        /// <summary>The block's opcode.</summary>
        public string Opcode { get; }

        /// <summary>How many such blocks the project holds.</summary>
        public int Count { get; set; }

        /// <summary>How many times such a block was dragged.</summary>
        public int DragTimes { get; set; }

        /// <summary>How many times a value was typed into such a block.</summary>
        public int AssignTimes { get; set; }

        /// <summary>A copy of one record.</summary>
        public BlockOperationRecord Clone()
        {
            return new BlockOperationRecord(Opcode) { Count = Count, DragTimes = DragTimes, AssignTimes = AssignTimes };
        }

        /// <summary>A table of copies of the records (null gives an empty table).</summary>
        public static Dictionary<string, BlockOperationRecord> Copy(Dictionary<string, BlockOperationRecord> records)
        {
            var copy = new Dictionary<string, BlockOperationRecord>();
            if (records != null)
            {
                foreach (var kv in records)
                {
                    copy[kv.Key] = kv.Value?.Clone();
                }
            }
            return copy;
        }
    }
}
