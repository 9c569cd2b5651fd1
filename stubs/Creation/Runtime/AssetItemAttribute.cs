// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.AssetItemAttribute (the engine is not here):
// marks a text property that holds an asset chosen in the picker.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Marks a text property that holds an asset chosen in the picker; id is the picker kind (see ScratchIDE.AssetType).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AssetItemAttribute : Attribute
    {
        public readonly int id;

        public AssetItemAttribute(int id)
        {
            this.id = id;
        }
    }
}
