// Stand-in for the block IDE's Hetu.Block.BlockDefineCollection (the block IDE is not here): the
// definitions an extension adds to one existing module.
using System.Collections.Generic;

namespace Hetu.Block
{
    /// <summary>Definitions that join the module <see cref="moduleId"/>.</summary>
    public class BlockDefineCollection
    {
        private readonly List<BlockDefine> mDefines = new List<BlockDefine>();

        /// <summary>The id of the module the definitions join.</summary>
        public readonly string moduleId;

        public BlockDefineCollection(string moduleId)
        {
            this.moduleId = moduleId;
        }

        /// <summary>Adds a definition (null is ignored).</summary>
        public void AddDefine(BlockDefine define)
        {
            if (define != null)
            {
                mDefines.Add(define);
            }
        }

        /// <summary>Registers the collected definitions with <paramref name="service"/>.</summary>
        public void RegisterAll(BlockService service)
        {
            foreach (var define in mDefines)
            {
                service.Register(define, moduleId);
            }
        }
    }
}
