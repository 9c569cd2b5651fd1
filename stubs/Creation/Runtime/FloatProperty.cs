// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.FloatProperty (the engine is not
// here): a property holding a float.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A property holding a float.</summary>
    public class FloatProperty : Property<float>
    {
        public FloatProperty(string name, float defaultValue)
            : base(name, defaultValue)
        {
        }
    }
}
