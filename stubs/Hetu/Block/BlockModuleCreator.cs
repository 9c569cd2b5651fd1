// Stand-in for the block IDE's Hetu.Block.BlockModuleCreator (the block IDE is not here): makes a
// block module on demand.
using System;

namespace Hetu.Block
{
    /// <summary>Makes a <see cref="BlockModule"/> known by <see cref="uid"/>.</summary>
    public class BlockModuleCreator
    {
        private readonly Func<BlockModule> mCreator;

        /// <summary>The module's id; unique within its category.</summary>
        public readonly string uid;

        public BlockModuleCreator(Func<BlockModule> creator, string uid)
        {
            mCreator = creator;
            this.uid = uid;
        }

        /// <summary>Makes the module.</summary>
        public BlockModule Create()
        {
            return mCreator?.Invoke();
        }
    }
}
