// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.PropertyGroup (the engine is not
// here): the panel group a property is shown in.
namespace VeryFS.Creation.Runtime
{
    /// <summary>The group of the property panel a property is shown in.</summary>
    public enum PropertyGroup
    {
        General,
        Transform,
        Property,
        Custom,
    }
}
