// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.ReadOnlyAttribute (the engine is not here):
// marks a property's field as not editable in the property panel.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Marks a property's field as not editable in the property panel.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }
}
