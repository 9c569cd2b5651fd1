// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.ValueType (the engine is not here):
// the kind of value a property holds, which picks its editor in the property panel.
namespace VeryFS.Creation.Runtime
{
    /// <summary>The kind of value a property holds.</summary>
    public enum ValueType
    {
        String,
        Int,
        Float,
        Bool,
        Color,
        Vector,
        Link,
        Other,
    }
}
