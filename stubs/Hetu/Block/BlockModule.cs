// Stand-in for the block IDE's Hetu.Block.BlockModule (the block IDE is not here): a group of block
// definitions that registers itself.
using System;

namespace Hetu.Block
{
    /// <summary>A category of blocks; RegisterAll puts its definitions into a service.</summary>
    public abstract class BlockModule
    {
        /// <summary>The category name of the module's blocks.</summary>
        public virtual string Category => GetType().Name;

        /// <summary>Registers every definition of the module with <paramref name="service"/>.</summary>
        public abstract void RegisterAll(BlockService service);

        /// <summary>Registers one definition, limited to <paramref name="limitTypes"/> (none: any object).</summary>
        protected void Register(BlockService service, BlockDefine define, params Type[] limitTypes)
        {
            service.Register(define, Category, limitTypes);
        }
    }
}
