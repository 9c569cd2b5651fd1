// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.DynamicOptionsAttribute (the engine is not here):
// marks a text property whose options the sprite builds (Sprite.BuildOptions).
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Marks a text property whose options the sprite builds.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DynamicOptionsAttribute : Attribute
    {
    }
}
