// Stand-in for the block IDE's Hetu.Block.BlockService (the block IDE is not here): the table of
// registered block definitions.
using System;
using System.Collections.Generic;

namespace Hetu.Block
{
    /// <summary>Holds the registered block definitions by name.</summary>
    public class BlockService
    {
        private readonly Dictionary<string, BlockDefine> mDefines = new Dictionary<string, BlockDefine>();
        private readonly List<BlockDefine> mOrdered = new List<BlockDefine>();

        /// <summary>Every registered definition, in the order of registration.</summary>
        public IReadOnlyList<BlockDefine> Defines => mOrdered;

        /// <summary>Registers <paramref name="define"/> under <paramref name="category"/>; a define of the same name is replaced.</summary>
        public void Register(BlockDefine define, string category, params Type[] limitTypes)
        {
            if (define == null)
            {
                throw new ArgumentNullException(nameof(define));
            }
            define.Service = this;
            define.Category = category;
            define.SetLimitTypes(limitTypes);
            if (mDefines.TryGetValue(define.Name, out var old))
            {
                mOrdered.Remove(old);
            }
            mDefines[define.Name] = define;
            mOrdered.Add(define);
        }
    }
}
