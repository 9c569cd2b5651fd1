// Stand-in for the block IDE's Hetu.Block.BlockModuleExtensionAttribute (the block IDE is not
// here): marks a class as a block module that an extension adds.
using System;

namespace Hetu.Block
{
    /// <summary>Marks a <see cref="BlockModule"/> class; <see cref="uid"/> names the module.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class BlockModuleExtensionAttribute : Attribute
    {
        public readonly string uid;

        public BlockModuleExtensionAttribute(string uid)
        {
            this.uid = uid;
        }
    }
}
