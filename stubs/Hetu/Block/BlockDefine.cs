// Stand-in for the block IDE's Hetu.Block.BlockDefine (the block IDE is not here): the definition
// that makes blocks of one kind.
using System;
using System.Collections.Generic;

namespace Hetu.Block
{
    /// <summary>Makes blocks of one kind and says which objects they may act on.</summary>
    public abstract class BlockDefine
    {
        private readonly List<Type> mLimitTypes = new List<Type>();

        /// <summary>The name the block is known by; the class name unless overridden.</summary>
        public virtual string Name => GetType().Name;

        /// <summary>The place of the block in its category.</summary>
        public virtual int SortId => 0;

        /// <summary>The block's place among its category's blocks (with <see cref="SortId"/>).</summary>
        public virtual int OrderId => 0;

        /// <summary>Whether the block is shown in the palette by default.</summary>
        public virtual bool IsDefault => false;

        /// <summary>The service the define is registered with.</summary>
        public BlockService Service { get; internal set; }

        /// <summary>The category (module) of the define, set when registered.</summary>
        public string Category { get; internal set; }

        /// <summary>Makes a new block of this kind.</summary>
        public virtual Block Create()
        {
            return new Block(Service, this, NewInstruction());
        }

        /// <summary>Makes the instruction a new block runs.</summary>
        public abstract Instruction NewInstruction();

        /// <summary>Whether blocks of this kind may act on objects of <paramref name="type"/>.</summary>
        public bool IsValidObjectType(Type type)
        {
            if (mLimitTypes.Count == 0)
            {
                return true;
            }
            foreach (var limit in mLimitTypes)
            {
                if (type != null && limit.IsAssignableFrom(type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Limits the blocks to objects of <paramref name="types"/> (none: any object).</summary>
        protected void SetObjectTypes(params Type[] types)
        {
            SetLimitTypes(types);
        }

        internal void SetLimitTypes(Type[] types)
        {
            mLimitTypes.Clear();
            if (types != null)
            {
                mLimitTypes.AddRange(types);
            }
        }
    }
}
