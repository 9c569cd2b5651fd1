// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.BoolProperty (the engine is not
// here): a property holding a bool.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A property holding a bool.</summary>
    public class BoolProperty : Property<bool>
    {
        public BoolProperty(string name, bool defaultValue)
            : base(name, defaultValue)
        {
        }
    }
}
